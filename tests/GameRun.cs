using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KardboardKings.Tests
{
    // Runs the game through the Player as a user would, in a save folder of its own, and keeps what it prints.
    public sealed class GameRun : IDisposable
    {
        /// <summary>
        /// The console writers in place before the run, restored on Dispose.
        /// </summary>
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;
        readonly TextWriter errors = Console.Error;
        public readonly Player.Session Session;
        public readonly string DataPath;

        public GameRun(string scene = Player.Session.FirstScene, string dataPath = null)
        {
            // With no folder given, a new one is made; passing a run's DataPath opens that save
            // again.
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            // Console and the game's statics are shared by the whole process, which is why tests
            // do not run in parallel. Errors go to the same writer, so Output interleaves both.
            Console.SetOut(output);
            Console.SetError(output);
            TimerUtility.ClearTimers(); // as a fresh launch: no timer left by an earlier run
            // The Session is made after the redirect so that what it prints at start is captured.
            Session = new Player.Session(DataPath, scene);
        }

        public string Output => output.ToString();

        // Runs the commands and returns what the game printed while they ran.
        public string Run(params string[] commands)
        {
            // Run returns only the text printed since this offset.
            int start = output.GetStringBuilder().Length;
            foreach (string command in commands)
            {
                Session.Run(command);
            }
            return output.ToString().Substring(start);
        }

        /// <summary>
        /// Dispose leaves the save folder on disk for a later run to reopen.
        /// </summary>
        public void Dispose()
        {
            Console.SetOut(console);
            Console.SetError(errors);
        }

        // A new game's first day in the first slot, saved by the game's own GameTurnManager, then changed as a later day would
        // have it; returns the save folder
        public static string SavedFirstDay(Action<SaveUtility.SaveData> change)
        {
            // A new game in slot 0 regardless of what an earlier test left in these statics.
            SceneCommunicatorUtility.currentSaveIndex = 0;
            SceneCommunicatorUtility.continueGame = SceneCommunicatorUtility.kingOfGamesEnabled = false;
            using var first = new GameRun("cafeBaba");
            first.Run("wait 1");
            ManagerUtility.GetManager<GameTurnManager>().SaveGameState();
            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            // The change is made to the game's own save before it is written back, so the fields
            // left alone stay as the game wrote them.
            change(save);
            SaveUtility.SaveGame(save);
            return first.DataPath;
        }
    }
}
