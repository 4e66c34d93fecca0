using UnityEngine;

namespace KkUtilities
{
    public static class EnvironmentUtility
    {
        public enum Environment
        {
            Debug,
            Dev,
            Development,
            Demo,
            BlockbenchDemo,
            PressBuild,
            Full,
            Release,
            Production,
            Live,
            Local,
            Editor,
            platform
        }

        // The build this is: the full game as released
        public static Environment environment = Environment.Release;

        public static bool deepDebug = false;

        private const string debugFileName = "debug.txt";

        // A file of this name in the save folder turns the debug hotkeys on in a release build
        public static bool DebugFilePresent()
        {
            return System.IO.File.Exists(Application.persistentDataPath + "/" + debugFileName);
        }
    }
}
