// Stand-in for the Unity engine (UnityEngine): Application, Screen, Display, Cursor and QualitySettings (settings kept for reading back).
using System;
using System.Reflection;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        FullScreenWindow = 1,
        Windowed = 3
    }

    public enum CursorLockMode
    {
        None = 0
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KardboardKings");

        /// <summary>
        /// Read from the entry assembly's version, cut to three parts, not from Unity's player
        /// settings.
        /// </summary>
        public static string version => (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version.ToString(3);

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            EngineHost.QuitRequested = true;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        internal static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size reads back at once; in Unity a resolution change takes effect only at
            // the end of the frame.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    // The stand-in's one display is 1920 pixels wide, the size the screen starts at.
    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => 1920;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
