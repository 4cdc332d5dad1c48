// Stand-in for Unity's engine (not the real engine): the pointer, whose position the host sets.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition;
    }
}
