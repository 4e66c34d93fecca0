using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace KardboardKings.Tests
{
    // The store's events: booked in the calendar, run on their night.
    public class StoreEventTests
    {
        // A game saved on the given day with the store's events unlocked (written by the game itself, then changed as a later day would have it)
        static GameRun Shop(int turn, Action<SaveUtility.SaveData> set = null)
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            SceneCommunicatorUtility.currentSaveIndex = 0;
            using (var first = new GameRun("cafeBaba", dataPath))
            {
                // Day 1 stands still for Giuseppe's tutorial, before the news that later days' saves list
                first.Run("wait 1");
                typeof(ChangeCardPriceManager).GetField("availableGlobalEventTemplates", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(ManagerUtility.GetManager<ChangeCardPriceManager>(), new List<Types.GlobalEventTemplate>());
                ManagerUtility.GetManager<GameTurnManager>().SaveGameState();
            }
            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            save.gameTurn = turn;
            save.reputation = 80;
            save.balance = 100f;
            save.calendarUnlocked = save.tournamentsUnlocked = save.boosterDraftUnlocked = save.clearanceSaleUnlocked = save.setReleasesUnlocked = true;
            set?.Invoke(save);
            SaveUtility.SaveGame(save);
            SceneCommunicatorUtility.continueGame = true;
            return new GameRun("cafeBaba", dataPath);
        }

        // Into the shop from its front, then the calendar opened
        static void OpenCalendar(GameRun run)
        {
            run.Run("wait 3", "point EnterShop", "click", "wait 1", "point Calendar", "click", "wait 1");
        }

        [Fact]
        public void ATournamentIsBookedOnlyWithTheRequiredSetsAndItsFee()
        {
            using (var run = Shop(10))
            {
                OpenCalendar(run);
                run.Run("point PlanTournament", "click", "point BookDay", "click", "point SetSelector(Clone)", "click", "point ConfirmTournament", "click");
                Assert.Contains("SetsSelected: 1/2 Sets selected", run.Run("show TournamentSets"));
                Assert.Contains("SetsMissing", run.Run("show TournamentSets"));

                run.Run("point SetSelector(Clone)#2", "click", "point ConfirmTournament", "click", "wait 1");
                Assert.Contains("LockedMessage: Tournament already booked in", run.Run("show PlanTournament"));
                Assert.Contains("BalanceText: @90.00", run.Run("show BalanceText"));
            }

            using (var poor = Shop(10, save => save.balance = 5f))
            {
                OpenCalendar(poor);
                poor.Run("point PlanTournament", "click", "point BookDay", "click", "point SetSelector(Clone)", "click", "point SetSelector(Clone)#2", "click",
                    "point ConfirmTournament", "click", "wait 1");
                string calendar = poor.Run("show CalendarState");
                Assert.Contains("SetsSelected: 2/2 Sets selected", calendar);
                Assert.DoesNotContain("already booked", calendar);
                Assert.Contains("BalanceText: @5.00", poor.Run("show BalanceText"));
            }
        }
    }
}
