/*
 * Drives the main menu scene through GameRun with scripted player commands (point, click, button,
 * frames, wait, show) and checks the scene dumps, the run's output log and the static fields of
 * SceneCommunicatorUtility. Click and Pad expand names into command sequences, and Menu opens a
 * run already past the menu card's turn. SavedGames writes saves in a throwaway run and returns
 * its data folder, and a later Menu opened on that folder sees those saves. The static fields
 * outlive each run, so tests read them straight after the action that sets them.
 */
using System.Linq;
using Xunit;

namespace KardboardKings.Tests
{
    public class MainMenuTests
    {
        // Points at each object in turn and clicks it, letting the game take each click before the next.
        static string[] Click(params string[] objects)
        {
            // Each object becomes three commands, so Click("A", "B") yields point A, click, frames
            // 3, point B, click, frames 3.
            return objects.SelectMany(o => new[] { "point " + o, "click", "frames 3" }).ToArray();
        }

        // Presses each pad button in turn, letting the game take each press before the next.
        static string[] Pad(params string[] buttons)
        {
            // Two commands per button: Pad("DPadDown", "SelectButton") yields button DPadDown,
            // frames 3, button SelectButton, frames 3.
            return buttons.SelectMany(b => new[] { "button " + b, "frames 3" }).ToArray();
        }

        // The menu's buttons answer once the menu card has risen, flipped and lowered.
        static GameRun Menu(string dataPath = null)
        {
            // The data folder is passed through so the menu can read saves written by SavedGames.
            var run = new GameRun("mainMenu", dataPath);
            run.Run(Click("MenuCard"));
            // Without this wait the clicks that follow arrive too early, as the first test shows
            // when Credits is clicked before the card.
            run.Run("wait 1");
            return run;
        }

        /// <summary>
        /// The slot index is zero-based, so slot 0 appears as SaveSlot#1. The cards count only
        /// sizes ownedCards with default entries, which the slot shows as "2 Cards". In these tests
        /// a save at turn 5 reads as Day 4. setOrder is the list that the reorder test rewrites.
        /// </summary>
        static SaveUtility.SaveData Save(int slot, int turn, int cards = 2)
        {
            return new SaveUtility.SaveData
            {
                saveSlotIndex = slot, gameTurn = turn, reputationBracket = "Average", ownedCards = new SaveUtility.SavedPhysicalCard[cards],
                releasedSetIds = new[] { 0, 1, 2 }, setOrder = new[] { 0, 1, 2, 3, 4, 5 },
            };
        }

        // Writes the saves through the game's own SaveUtility, as the shop would, into a fresh save folder.
        static string SavedGames(params SaveUtility.SaveData[] saves)
        {
            // The run only hosts SaveUtility, which writes into this run's data folder. DataPath
            // is read before the using disposes the run at the end of the method.
            using var run = new GameRun("mainMenu");
            // Static fields outlive a single GameRun, so they are reset here before any save is
            // written.
            SceneCommunicatorUtility.kingOfGamesUnlocked = false;
            SceneCommunicatorUtility.kingOfGamesEnabled = false;
            foreach (SaveUtility.SaveData save in saves)
            {
                SaveUtility.SaveGame(save);
            }
            return run.DataPath;
        }

        [Fact]
        public void MenuButtonsAnswerOnlyAfterTheCardIsSelectedThenCreditsShowAndCloseAndQuitEndsThePlayer()
        {
            using var run = new GameRun("mainMenu");
            run.Run(Click("Credits"));
            // An empty show result means no CreditsPanel is displayed, so the click made before
            // the card turned did nothing.
            Assert.Equal("", run.Run("show CreditsPanel"));

            run.Run(Click("MenuCard"));
            run.Run("wait 1");
            run.Run(Click("Credits"));
            Assert.Contains("Published by</size></color><br>Torralor", run.Run("show CreditsText"));
            run.Run(Click("CreditsText"));
            Assert.Equal("", run.Run("show CreditsPanel"));

            run.Run("wait 0.3");
            run.Run(Click("Quit"));
            // Quitting is checked through the run's output log because the scene itself gives
            // nothing to show.
            Assert.Contains("Application quit", run.Output);
        }

        [Fact]
        public void NewGameInAnEmptySlotStartsTheIntroCutsceneForThatSlot()
        {
            using var run = Menu();
            run.Run(Click("NewGame"));
            // Splitting on the label gives one more piece than it has occurrences, so Length - 1
            // counts the empty slots. Three means all three are empty.
            Assert.Equal(3, run.Run("show SlotScreen").Split("SaveSlot: NEW GAME").Length - 1);

            run.Run(Click("SaveSlot#2"));
            run.Run("wait 0.2");
            // The slot pointer is one-based and the index zero-based, so SaveSlot#2 gives 1.
            Assert.Equal(1, SceneCommunicatorUtility.currentSaveIndex);
            Assert.False(SceneCommunicatorUtility.continueGame);
            Assert.Equal(CutsceneManager.Cutscene.IntroWarlockCompany, SceneCommunicatorUtility.cutsceneToLoad);
            Assert.Contains("SwitchScene CALLED scene:Cutscene", run.Output);
        }

        // The pad alone: its first press turns the menu card, down reaches Settings, an option row takes right, back leaves the pages
        [Fact]
        public void ThePadAloneChangesASettingThenStartsANewGameInTheSecondSlot()
        {
            using var run = new GameRun("mainMenu");
            // The wait gives the card time to turn before the next presses are taken as menu
            // navigation.
            run.Run("button DPadDown", "wait 1");
            run.Run(Pad("DPadDown", "SelectButton", "DPadDown", "SelectButton", "SelectButton", "DPadRight"));
            Assert.Contains("MasterVolumeValue: 6", run.Run("show MasterVolumeValue"));

            // The three Backs climb out of the settings pages to the menu. There the pad selects
            // New Game, DPadRight moves from the first slot to the second, and Select starts it,
            // giving index 1.
            run.Run(Pad("BackButton", "BackButton", "BackButton", "SelectButton", "DPadRight", "SelectButton"));
            run.Run("wait 0.2");
            Assert.Equal(1, SceneCommunicatorUtility.currentSaveIndex);
            Assert.Contains("SwitchScene CALLED scene:Cutscene", run.Output);
        }

        [Fact]
        public void NewGameOverASaveWarnsFirstAndBackReturnsToTheSlots()
        {
            // Save(0, 5) fills the first slot, so SaveSlot#1 is the occupied one.
            using var run = Menu(SavedGames(Save(0, 5)));
            run.Run(Click("NewGame", "SaveSlot#1"));
            string warning = run.Run("show SaveSlots");
            Assert.Contains("WarningText: This slot holds a save.", warning);
            // The warning replaces the slot screen rather than sitting on top of it.
            Assert.DoesNotContain("SlotScreen", warning);

            run.Run(Click("CancelNewGame"));
            Assert.Contains("SaveSlot: Day 4", run.Run("show SlotScreen"));
            // Cancelling must not start anything: the scene switch only shows in the log after
            // ConfirmNewGame.
            Assert.DoesNotContain("SwitchScene", run.Output);

            run.Run(Click("SaveSlot#1", "ConfirmNewGame"));
            run.Run("wait 0.2");
            Assert.Equal(0, SceneCommunicatorUtility.currentSaveIndex);
            Assert.Contains("SwitchScene CALLED scene:Cutscene", run.Output);
        }

        [Fact]
        public void ContinueShowsTheSavesAndLoadsTheShopOrTheIsland()
        {
            using (var fresh = new GameRun("mainMenu"))
            {
                // A run opened without a saved folder offers no Continue button.
                Assert.DoesNotContain("Continue", fresh.Run("show Menu"));
            }

            // Slot index 2 becomes SaveSlot#3, with 7 cards, and the island flag decides which
            // scene Continue loads.
            SaveUtility.SaveData island = Save(2, 12, 7);
            island.cardGameIslandSavedState.onCardGameIsland = true;
            string dataPath = SavedGames(Save(0, 5), island);
            using (var run = Menu(dataPath))
            {
                run.Run(Click("Continue"));
                string slots = run.Run("show SlotScreen");
                Assert.Contains("SaveSlot: Day 4<br><br>2 Cards<br><br>Average Reputation", slots);
                Assert.Contains("SaveSlot: Empty", slots);

                run.Run(Click("SaveSlot#2"));
                run.Run("wait 0.2");
                // Picking the empty second slot under Continue leaves the scene as it is.
                Assert.DoesNotContain("SwitchScene", run.Output);

                run.Run(Click("SaveSlot#1"));
                run.Run("wait 0.2");
                Assert.True(SceneCommunicatorUtility.continueGame);
                Assert.Contains("SwitchScene CALLED scene:CafeBaba", run.Output);
            }
            // A second run is opened on the same folder because the first has already switched
            // scenes.
            using (var run = Menu(dataPath))
            {
                run.Run(Click("Continue", "SaveSlot#3"));
                run.Run("wait 0.2");
                Assert.Contains("SwitchScene CALLED scene:CardGameIsland", run.Output);
            }
        }

        [Fact]
        public void KingOfGamesToggleShowsOnlyOnceASaveReachedTurn33AndTickingItEnablesTheMode()
        {
            // Turn 32 falls one short of the turn at which the toggle appears.
            using (var run = Menu(SavedGames(Save(0, 32))))
            {
                run.Run(Click("NewGame"));
                // The slot is only pointed at, not clicked, because a click would start the new
                // game before the toggle could be checked.
                run.Run("point SaveSlot#2", "frames 3");
                Assert.DoesNotContain("KingOfGamesToggle", run.Run("show SlotScreen"));
            }

            using (var run = Menu(SavedGames(Save(0, 33))))
            {
                run.Run(Click("NewGame"));
                run.Run("point SaveSlot#2", "frames 3");
                Assert.Contains("KingOfGamesToggle: King of Games", run.Run("show SlotScreen"));
                run.Run(Click("KingOfGamesToggle"));
                Assert.Contains("KingOfGamesTick", run.Run("show SlotScreen"));

                // Starting the game with the tick set carries the mode into the static flag.
                run.Run(Click("SaveSlot#2"));
                Assert.True(SceneCommunicatorUtility.kingOfGamesEnabled);
            }
        }

        [Fact]
        public void ReorderingFutureSetsSavesTheNewOrderIntoThatSlot()
        {
            using var run = Menu(SavedGames(Save(0, 5)));
            // Picking SaveSlot#1 opens the order stored in that slot's save.
            run.Run(Click("Settings", "ReorderSets", "SaveSlot#1"));
            string sets = run.Run("show SetList");
            // The list shows the sets in their stored order. Sets beyond those released follow
            // positions 3, 4 and 5 of setOrder.
            Assert.True(sets.IndexOf("Shadow Circus") < sets.IndexOf("Wild Woods") && sets.IndexOf("Wild Woods") < sets.IndexOf("Midnight Kings"));
            Assert.DoesNotContain("Sun Spirits", sets);

            run.Run(Click("MoveSetDown", "ReorderSetsBack"));
            // MoveSetDown moves the first listed set down one place, swapping entries 3 and 4 of
            // {0,1,2,3,4,5}. ReorderSetsBack writes the result into slot 0's save.
            Assert.Equal(new[] { 0, 1, 2, 4, 3, 5 }, SaveUtility.GetSavedData().saveSlots[0].setOrder);

            run.Run("wait 0.5");
            run.Run(Click("Settings", "ReorderSets", "SaveSlot#1"));
            sets = run.Run("show SetList");
            // Reopening the list reads the saved order back, so the swap shows.
            Assert.True(sets.IndexOf("Wild Woods") < sets.IndexOf("Shadow Circus"));
        }

        [Fact]
        public void SettingsKeepTheChangedOptionsForTheNextLaunchAndALanguageChangeRelocalisesTheMenu()
        {
            string dataPath;
            using (var run = Menu())
            {
                dataPath = run.DataPath;
                // Each decrease or increase steps its option by one. Apply is clicked on the video
                // page before leaving it.
                run.Run(Click("Settings", "Options", "AudioOptions", "MusicVolumeDecrease", "Back", "VideoOptions", "ScreenResolutionIncrease", "Apply", "Back",
                    "GameplayOptions", "TextSpeedDecrease", "LanguageIncrease"));
                Assert.Contains("LanguageValue: Français", run.Run("show LanguageValue"));

                run.Run(Click("Back"));
                // Leaving settings after a language change reloads the MainMenu scene, which is
                // how the menu text picks up the new language.
                Assert.Contains("SwitchScene CALLED scene:MainMenu", run.Output);
                Assert.Contains("Settings: Paramètres", run.Run("show Menu"));
            }

            // A new run on the same folder stands for the next launch, so every value read here
            // comes from what the first run stored.
            using (var next = Menu(dataPath))
            {
                next.Run(Click("Settings", "Options", "AudioOptions"));
                Assert.Contains("MusicVolumeValue: 4", next.Run("show MusicVolumeValue"));
                next.Run(Click("Back", "VideoOptions"));
                Assert.Contains("ScreenResolutionValue: 1600 x 900", next.Run("show ScreenResolutionValue"));
                next.Run(Click("Back", "GameplayOptions"));
                // The text speed value also appears in the stored language.
                Assert.Contains("TextSpeedValue: Lente", next.Run("show TextSpeedValue"));

                next.Run(Click("Back", "Back", "Back"));
                // A bare show dumps the whole scene. After three Backs no pause menu is left among
                // its objects.
                Assert.DoesNotContain("PauseMenu", next.Run("show"));
            }
        }
    }
}
