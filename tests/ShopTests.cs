using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace KardboardKings.Tests
{
    // The shop (cafeBaba), entered as the menu or the intro leaves it: a new game's first day, its clock and events, the night, the save.
    public class ShopTests
    {
        // Into the shop, then Giuseppe's day-1 tutorial: his welcome, the news, the laptop, and his selling lesson that starts the clock.
        static readonly string[] Tutorial =
        {
            "wait 2", "point EnterShop", "click", "wait 1", "point Giuseppe", "click", "wait 3", "point Continue", "click", "wait 3",
            "point Giuseppe", "point Continue", "click", "wait 3", "hold S", "wait 1", "point NewsPost(Clone)", "click", "wait 1", "release S", "wait 1",
            "point LaptopDot", "point Laptop", "click", "wait 2", "point ExitToRoom", "click", "wait 3",
            "point Continue", "click", "wait 3", "point Giuseppe", "point Continue", "click", "wait 1",
        };

        static GameRun NewGame()
        {
            SceneCommunicatorUtility.continueGame = false;
            SceneCommunicatorUtility.currentSaveIndex = 0;
            SceneCommunicatorUtility.kingOfGamesEnabled = false;
            return new GameRun("cafeBaba");
        }

        static GameRun Continue(string dataPath, bool kingOfGames = false)
        {
            SceneCommunicatorUtility.continueGame = true;
            SceneCommunicatorUtility.currentSaveIndex = 0;
            SceneCommunicatorUtility.kingOfGamesEnabled = kingOfGames;
            return new GameRun("cafeBaba", dataPath);
        }

        // The game's own DaySpeedOverride for today, applied as the start of the day applies it
        static void SpeedUpToday(float speed)
        {
            var days = UnityEngine.Object.FindObjectOfType<DayEventManager>();
            int turn = UnityEngine.Object.FindObjectOfType<GameTurnManager>().CurrentTurn;
            days.daySpeedOverrides.Add(new Types.DaySpeedOverride { turn = turn, daySpeedMultiplier = speed, description = "" });
            days.CheckDaySpeedOverride(turn);
        }

        static string Clock(GameRun run) => run.Run("show ClockTime").Trim();

        // Waits for the evening (the door closed), up to a limit
        static bool WaitForEvening(GameRun run, int seconds)
        {
            for (int i = 0; i < seconds; i++)
            {
                if (run.Run("wait 1", "show ClosedDoor").Contains("ClosedDoor"))
                {
                    return true;
                }
            }
            return false;
        }

        static void EndDay(GameRun run)
        {
            run.Run("point DoorMesh", "point Door", "click", "wait 5", "point NextDay", "click", "wait 10");
        }

        [Fact]
        public void ANewGameStartsWithTheStartingBalanceAndCardsAndTheFirstDayWaitsForGiuseppe()
        {
            using var run = NewGame();
            run.Run("wait 2");
            Assert.Contains("BalanceText: @20.00", run.Run("show BalanceText"));
            Assert.Equal(11, run.Run("show CollectionCards").Split("titleGO:").Length - 1);
            Assert.Contains("EnterShop", run.Run("show MorningShopExteriorState"));

            run.Run("point EnterShop", "click", "wait 5");
            Assert.Equal("ClockTime: 7:00", Clock(run));
            run.Run("point Giuseppe", "click", "wait 3");
            Assert.Contains("Name: Giuseppe", run.Run("show Dialogue"));
            run.Run("wait 3");
            Assert.Equal("ClockTime: 7:00", Clock(run));
        }

        [Fact]
        public void AfterTheTutorialTheClockRunsTheDoorOpensAtNineAndTheDayEndsIntoTheNextWhichIsSaved()
        {
            using var run = NewGame();
            run.Run(Tutorial);
            string morning = Clock(run);
            Assert.NotEqual("ClockTime: 7:00", morning);
            Assert.DoesNotContain("OpenDoor", run.Run("show Room"));

            SpeedUpToday(6f);
            run.Run("wait 3");
            Assert.Contains("OpenDoor", run.Run("show OpenDoor"));
            Assert.True(WaitForEvening(run, 30));
            Assert.DoesNotContain("OpenDoor", run.Run("show Room"));

            run.Run("point DoorMesh", "point Door", "click", "wait 5");
            Assert.Contains("Tip: ", run.Run("show DailyTip"));
            run.Run("point NextDay", "click", "wait 10");
            Assert.Contains("MiniNotification: Game saved...", run.Run("show MiniNotification"));
            Assert.StartsWith("ClockTime: 7:", Clock(run));

            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            Assert.Equal(3, save.gameTurn);
            Assert.Equal(20f, save.balance);
            Assert.Equal(11, save.ownedCards.Length);
        }
    }
}
