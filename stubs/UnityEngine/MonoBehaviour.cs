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

        // As in Unity, this stops only a coroutine started by its method name, and not one that
        // was started from an IEnumerator; the game starts all of its own that way, so nothing
        // matches.
        public void StopCoroutine(string methodName)
        {
        }
    }
}
