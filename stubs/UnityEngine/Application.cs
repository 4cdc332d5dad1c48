// Stand-in for Unity's engine (not the real engine): opening an address prints it.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static void OpenURL(string url)
        {
            Console.WriteLine("Open URL: " + url);
        }
    }
}
