// Stand-in for Unity's engine (not the real engine): game time, advanced by UnityHost's frames.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        // The stand-in has no clock of its own: real time is the simulated time.
        public static float realtimeSinceStartup
        {
            get { return time; }
        }
    }
}
