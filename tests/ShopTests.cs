/*
 * Plays the cafeBaba scene through GameRun scripts of point, click, key and wait commands, and
 * reads the UI back with "show" and parses it. Each test starts either from NewGame or from
 * Continue on a data path written by SavedDay. SavedDay plays a new game briefly, saves through
 * GameTurnManager, then edits turn, balance, unlocks and tax in slot 0. The static
 * SceneCommunicatorUtility flags are set before each GameRun is constructed, since they outlive
 * the previous test. Days are moved along by a sped-up clock, waiting for the evening, the night
 * summary and the next-day button.
 */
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

        /// <summary>
        /// All three flags are reset, because they are static. No data path is passed here;
        /// SavedDay reads the one in use back through run.DataPath.
        /// </summary>
        static GameRun NewGame()
        {
            SceneCommunicatorUtility.continueGame = false;
            SceneCommunicatorUtility.currentSaveIndex = 0;
            SceneCommunicatorUtility.kingOfGamesEnabled = false;
            return new GameRun("cafeBaba");
        }

        /// <summary>
        /// kingOfGames sets the mode for this session apart from what the save was played with; the
        /// tooltip test uses this to turn it on for a save made without it.
        /// </summary>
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
            // The entry is keyed to the current turn, and CheckDaySpeedOverride is then called
            // with that turn so the multiplier applies to the day already running.
            days.daySpeedOverrides.Add(new Types.DaySpeedOverride { turn = turn, daySpeedMultiplier = speed, description = "" });
            days.CheckDaySpeedOverride(turn);
        }

        /// <summary>
        /// Returns the whole "ClockTime: H:MM" text; Minutes strips the prefix.
        /// </summary>
        static string Clock(GameRun run) => run.Run("show ClockTime").Trim();

        // Waits for the evening (the door closed again after the day), up to a limit
        static bool WaitForEvening(GameRun run, int seconds)
        {
            for (int i = 0; i < seconds; i++)
            {
                // The door is also shut before nine, so a clock past 17:00 is required as well;
                // for example, 17:01 is 1021 minutes, just over 1020.
                if (run.Run("wait 1", "show ClosedDoor").Contains("ClosedDoor") && Minutes(Clock(run)) > 17 * 60)
                {
                    return true;
                }
            }
            // Gives up after one check per second of the limit; callers assert on the result.
            return false;
        }

        // Selects the door, waits for the night summary's next button (the price changes take their time), then the next day
        static void NightSummary(GameRun run)
        {
            run.Run("point DoorMesh", "point Door", "click");
            // The loop body is empty: the condition itself waits a second and looks for NextDay,
            // up to 20 times, and falls through even if the button never shows.
            for (int i = 0; i < 20 && !run.Run("wait 1", "show NextDay").Contains("NextDay"); i++)
            {
            }
        }

        static void EndDay(GameRun run)
        {
            NightSummary(run);
            // The ten seconds cover the move into the next morning.
            run.Run("point NextDay", "click", "wait 10");
        }

        // A save of the first day written by the game's own GameTurnManager, then set to the given turn and balance
        static string SavedDay(int gameTurn, decimal balance, bool kingOfGames = false)
        {
            // The run is disposed when the method returns, leaving only the save files under its
            // data path for Continue to open.
            using var run = NewGame();
            run.Run("wait 1");
            UnityEngine.Object.FindObjectOfType<GameTurnManager>().SaveGameState();
            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            save.gameTurn = gameTurn;
            // SaveData.balance is a float, so the decimal is cast; 37.5 and 20 are exact in float.
            save.balance = (float)balance;
            // The calendar and binder are unlocked so the station test can open them.
            save.calendarUnlocked = save.binderUnlocked = true;
            SceneCommunicatorUtility.kingOfGamesEnabled = kingOfGames;
            // A King of Games save gets a tax of 5 due on the saved turn; without the mode the tax
            // period is null.
            save.currentTaxPeriod = kingOfGames ? new TaxManager.TaxPeriod { amount = 5m, turnDue = gameTurn } : null;
            SaveUtility.SaveGame(save);
            return run.DataPath;
        }

        /// <summary>
        /// For example, "ClockTime: 17:05" becomes "17:05", which is split into 17 * 60 + 5 = 1025.
        /// A clock with seconds or a missing colon would not parse.
        /// </summary>
        static int Minutes(string clock)
        {
            string[] time = clock.Replace("ClockTime: ", "").Split(':');
            return int.Parse(time[0]) * 60 + int.Parse(time[1]);
        }

        [Fact]
        public void ANewGameStartsWithTheStartingBalanceAndCardsAndTheFirstDayWaitsForGiuseppe()
        {
            using var run = NewGame();
            run.Run("wait 2");
            Assert.Contains("BalanceText: @20.00", run.Run("show BalanceText"));
            // Splitting on the "titleGO:" marker gives one more piece than there are markers,
            // hence the minus one: eleven starting cards.
            Assert.Equal(11, run.Run("show CollectionCards").Split("titleGO:").Length - 1);
            Assert.Contains("EnterShop", run.Run("show MorningShopExteriorState"));

            run.Run("point EnterShop", "click", "wait 5");
            Assert.Equal("ClockTime: 7:00", Clock(run));
            run.Run("point Giuseppe", "click", "wait 3");
            Assert.Contains("Name: Giuseppe", run.Run("show Dialogue"));
            run.Run("wait 3");
            // The clock still reads 7:00 after Giuseppe's first lines, so the day has not started.
            Assert.Equal("ClockTime: 7:00", Clock(run));
        }

        [Fact]
        public void AfterTheTutorialTheClockRunsTheDoorOpensAtNineAndTheDayEndsIntoTheNextWhichIsSaved()
        {
            using var run = NewGame();
            run.Run(Tutorial);
            string morning = Clock(run);
            // The tutorial's end starts the clock, so it has moved off 7:00, while the door stays
            // shut before nine.
            Assert.NotEqual("ClockTime: 7:00", morning);
            Assert.DoesNotContain("OpenDoor", run.Run("show Room"));

            SpeedUpToday(6f);
            run.Run("wait 3");
            Assert.Contains("OpenDoor", run.Run("show OpenDoor"));
            Assert.True(WaitForEvening(run, 30));
            Assert.DoesNotContain("OpenDoor", run.Run("show Room"));

            NightSummary(run);
            Assert.Contains("Tip: ", run.Run("show DailyTip"));
            run.Run("point NextDay", "click", "wait 10");
            Assert.Contains("MiniNotification: Game saved...", run.Run("show MiniNotification"));
            Assert.StartsWith("ClockTime: 7:", Clock(run));

            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            // The saved gameTurn runs one ahead of CurrentTurn, just as SavedDay(5) opens on turn
            // 4 in the next test.
            Assert.Equal(3, save.gameTurn);
            Assert.Equal(20f, save.balance);
            Assert.Equal(11, save.ownedCards.Length);
        }
    

        [Fact]
        public void ContinueOpensTheSavedDayWithItsBalanceAndCards()
        {
            using var run = Continue(SavedDay(5, 37.5m));
            run.Run("wait 2");
            // Saved gameTurn 5 opens as CurrentTurn 4.
            Assert.Equal(4, UnityEngine.Object.FindObjectOfType<GameTurnManager>().CurrentTurn);
            Assert.Contains("BalanceText: @37.50", run.Run("show BalanceText"));
            Assert.Equal(11, run.Run("show CollectionCards").Split("titleGO:").Length - 1);
            run.Run("point EnterShop", "click", "wait 2");
            // A continued day has no tutorial to hold the clock, so it has moved within two
            // seconds of entering.
            Assert.NotEqual("ClockTime: 7:00", Clock(run));
        }

        [Fact]
        public void SelectingTheClockBeforeNineSpeedsUpTheMorning()
        {
            using var run = Continue(SavedDay(5, 20m));
            run.Run("wait 1", "point EnterShop", "click");
            int start = Minutes(Clock(run));
            run.Run("wait 2");
            int slow = Minutes(Clock(run)) - start;
            run.Run("point ClockMesh", "point Clock", "click");
            start = Minutes(Clock(run));
            run.Run("wait 2");
            int fast = Minutes(Clock(run)) - start;
            // slow is the minutes that pass in two seconds of the normal morning, and fast the
            // minutes in two seconds after the click; for example, with slow at 4, fast must be 9
            // or more.
            Assert.True(fast > 2 * slow, $"morning {slow} min, sped up {fast} min");
        }

        [Fact]
        public void PointingAtEachStationFocusesItAndSelectingItOpensItsStateUntilTheExitButton()
        {
            using var run = Continue(SavedDay(5, 20m));
            run.Run("wait 1", "point EnterShop", "click", "wait 1");
            foreach ((string station, string state) in new[] { ("Laptop", "LaptopState"), ("Binder", "CardBinderState"), ("Calendar", "CalendarState"), ("Radio", "RadioState"), ("CardList", "MagazineState") })
            {
                // The mesh is pointed at first and then the station itself; the tooltip body must
                // name the station.
                run.Run("point " + station + "Mesh", "point " + station);
                Assert.Contains("TooltipBodyText: " + station, run.Run("show Tooltip"));
                run.Run("click", "wait 1");
                Assert.Contains("ExitToRoom", run.Run("show " + state));
                run.Run("point ExitToRoom", "click", "wait 1");
                // Once ExitToRoom is clicked, the state shows nothing at all.
                Assert.Equal("", run.Run("show " + state).Trim());
            }
        }

        [Fact]
        public void EscapePausesTheClockAndQuitToMenuLeavesWithoutSaving()
        {
            string dataPath = SavedDay(5, 20m);
            using var run = Continue(dataPath);
            run.Run("wait 1", "point EnterShop", "click", "wait 1", "key Escape", "wait 1");
            Assert.Contains("Resume: Resume", run.Run("show PauseMenu"));
            string paused = Clock(run);
            run.Run("wait 2");
            // While paused, two seconds leave the clock unchanged.
            Assert.Equal(paused, Clock(run));

            run.Run("point Resume", "click", "wait 2");
            Assert.NotEqual(paused, Clock(run));

            // A few frames pass after QuitToMenu before ConfirmQuit is pointed at.
            run.Run("key Escape", "wait 1", "point QuitToMenu", "click", "frames 3", "point ConfirmQuit", "click", "wait 2");
            Assert.Contains("SwitchScene CALLED scene:MainMenu", run.Output);
            // Slot 0 still holds the gameTurn of 5 that SavedDay wrote, so leaving through the
            // menu wrote no save.
            Assert.Equal(5, SaveUtility.GetSavedData().saveSlots[0].gameTurn);
        }
    

        // Turn 8's tomorrow is a quiet Monday: no customer stays to talk. The tax of 5 falls due on it.
        [Fact]
        public void InKingOfGamesTheNightRanksTheDayAndTheNextDayTakesTheTaxDue()
        {
            // The mode is on in both places: the save has its tax period, and the session flag is
            // set.
            using var run = Continue(SavedDay(9, 20m, true), true);
            run.Run("wait 1", "point EnterShop", "click");
            string room = run.Run("show RoomState");
            Assert.Contains("KingOfGamesCrown", room);
            Assert.Contains("TaxAmount: 5", room);
            Assert.Contains("TaxDue: 1 Day", room);
            SpeedUpToday(10f);
            Assert.True(WaitForEvening(run, 40));

            NightSummary(run);
            Assert.Contains("FINAL SCORE : ", run.Output);
            Assert.Contains("CurrentStreak: ", run.Run("show DailyRank"));
            run.Run("point NextDay", "click", "wait 16");
            // 20 less the tax of 5 leaves 15.00.
            Assert.Contains("BalanceText: @15.00", run.Run("show BalanceText"));
            Assert.Contains("TaxDue: 4 Days", run.Run("show Tax"));
        }
    

        // King of Games ticked for a save played without it: its tooltip shows, and its continue button gives the room back
        [Fact]
        public void KingOfGamesTurnedOnShowsItsTooltipWhoseContinueButtonGivesTheRoomBack()
        {
            // The save was written without the mode and has no tax period, but the session turns
            // it on.
            using var run = Continue(SavedDay(9, 20m), true);
            run.Run("wait 1", "point EnterShop", "click", "wait 6");
            Assert.Contains("KoGContinue", run.Run("show KoGTooltip"));
            run.Run("point KoGContinue", "click", "point Laptop", "click", "wait 1");
            // The laptop opening after KoGContinue shows that the room takes clicks again.
            Assert.Equal(UIStateManager.UIStateType.LaptopState, ManagerUtility.GetManager<UIStateManager>().GetCurrentState());
        }

        // Turn 4's tomorrow is an average Thursday: one customer comes to talk, and waits to be served
        [Fact]
        public void TheEveningWaitsForTheLastCustomer()
        {
            using var run = Continue(SavedDay(5, 20m));
            run.Run("wait 1", "point EnterShop", "click");
            SpeedUpToday(10f);
            run.Run("wait 14");
            string timeUp = Clock(run);
            run.Run("wait 2");
            // At ten times speed, fourteen seconds bring the clock to 17:xx, where it stops for
            // the next two seconds while the door stays open and a customer remains in the store.
            Assert.Equal(timeUp, Clock(run));
            Assert.StartsWith("ClockTime: 17:", timeUp);
            Assert.Contains("OpenDoor", run.Run("show OpenDoor"));
            Assert.NotEmpty(UnityEngine.Object.FindObjectOfType<CustomerManager>().GetCustomersInStore());
        }

        // The night sets up the next day's weather from its month's chance of rain
        [Fact]
        public void ADayInAMonthThatAlwaysRainsShowsRain()
        {
            using var run = Continue(SavedDay(9, 20m));
            run.Run("wait 1", "point EnterShop", "click");
            // The day already set up is dry.
            Assert.Equal("", run.Run("show Rain").Trim());
            // Every month's chance of rain is set to 1, so the night's roll for the next day gives
            // rain whatever month it falls in.
            UnityEngine.Object.FindObjectOfType<WeekManager>().months.ForEach(month => month.chanceOfRain = 1f);
            SpeedUpToday(10f);
            Assert.True(WaitForEvening(run, 40));
            EndDay(run);
            Assert.Equal("Rain", run.Run("show Rain").Trim());
        }
    }
}
