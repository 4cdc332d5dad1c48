using System.Collections.Generic;

namespace LorvaNix.Utils
{
    public static class DataUtils
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates) with Unity's random generator.
        /// </summary>
        public static void Shuffle<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
