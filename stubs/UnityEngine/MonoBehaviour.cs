// Stand-in for Unity's engine (not the real engine): a script with Awake, Start, Update and
// coroutines, driven by UnityHost's frame loop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        // Runs the coroutine at once up to its first yield.
        public void StartCoroutine(IEnumerator routine)
        {
            UnityHost.StartCoroutine(this, routine);
        }

        // Starts this script's coroutine method of that name, handing it value when it takes one.
        public void StartCoroutine(string methodName, object value = null)
        {
            MethodInfo method = UnityHost.FindMethod(GetType(), methodName);
            object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { value };
            UnityHost.StartCoroutine(this, (IEnumerator)method.Invoke(this, arguments), methodName);
        }

        // As in Unity, this stops only the coroutines started by that method name, and not one
        // that was started from an IEnumerator.
        public void StopCoroutine(string methodName)
        {
            UnityHost.StopCoroutine(this, methodName);
        }
    }
}
