// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in one file in the data folder and written on each change.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private static Dictionary<string, int> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length == 2 && int.TryParse(parts[1], out int value))
                            {
                                values[parts[0]] = value;
                            }
                        }
                    }
                }
                return values;
            }
        }

        internal static void Reload()
        {
            values = null;
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Write();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Write();
        }

        private static void Write()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> entry in Values)
            {
                // Each key is one key, tab, value line in a text file, not an entry in the
                // platform store Unity uses, such as the Windows registry.
                lines.Add(entry.Key + "\t" + entry.Value);
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, lines);
        }
    }
}
