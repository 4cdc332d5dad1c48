// Stand-in for Unity's engine (not the real engine): a script with Awake, Start, Update and
// coroutines, driven by UnityHost's frame loop.
using System.Collections;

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

        // Stops only coroutines started by this method name; StartCoroutine(IEnumerator) starts
        // none by name.
        public void StopCoroutine(string methodName)
        {
            UnityHost.StopCoroutine(this, methodName);
        }
    }
}
