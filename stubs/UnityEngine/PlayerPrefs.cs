// Stand-in for Unity's engine (not the real engine): values kept in a file, so that they survive
// a restart. The file is named by PLAYERPREFS_FILE, else playerprefs.txt in the working folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
                if (string.IsNullOrEmpty(path))
                    path = "playerprefs.txt";
                if (values == null || loadedFrom != path)
                {
                    values = new Dictionary<string, string>();
                    loadedFrom = path;
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            string[] pair = line.Split('\t', 2);
                            if (pair.Length == 2)
                                values[pair[0]] = pair[1];
                        }
                    }
                }
                return values;
            }
        }

        // Drops what was read, so that the next access reads the file again as a new process would.
        internal static void Forget()
        {
            values = null;
        }

        static void Write()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values)
                lines.Add(pair.Key + "\t" + pair.Value);
            File.WriteAllLines(loadedFrom, lines);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) ? int.Parse(value) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString();
            Write();
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Write();
        }
    }
}
