// Stand-in for Unity's engine (not the real engine): the log, written to standard error as
// Unity writes its player log apart from the screen.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }
    }
}
