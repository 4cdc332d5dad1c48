using UnityEngine;

namespace LorvaNix.Utils
{
    /// <summary>
    /// The project's log, written to Unity's.
    /// </summary>
    public static class Quasarlog
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
