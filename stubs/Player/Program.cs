// Stand-in for the Unity player: starts the game's first scene, runs frames and takes typed commands as the player's input.
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = Session.FirstScene;
            string data = Environment.GetEnvironmentVariable("KK_SAVE_DIR");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                // --scene picks the start scene; a Unity player always opens build scene 0.
                if (args[i] == "--scene") scene = args[i + 1];
                else if (args[i] == "--data") data = args[i + 1];
            }
            if (string.IsNullOrEmpty(data))
            {
                data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KardboardKings");
            }

            var session = new Session(data, scene);
            string line;
            while (!session.Quit && (line = Console.ReadLine()) != null)
            {
                session.Run(line);
            }
            return 0;
        }
    }
}
