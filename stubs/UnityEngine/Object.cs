// Stand-in for Unity's engine (not the real engine): the base of every scene object.
namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = a is null || a.destroyed;
            bool bIsNull = b is null || b.destroyed;
            if (aIsNull || bIsNull)
                return aIsNull && bIsNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        // Copies a prefab's hierarchy; the game instantiates GameObjects only.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)(Object)UnityHost.Instantiate(original as GameObject, parent);
        }

        public static void Destroy(Object obj)
        {
            UnityHost.Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            UnityHost.Destroy(obj, t);
        }
    }
}
