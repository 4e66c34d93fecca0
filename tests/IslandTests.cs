using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace KardboardKings.Tests
{
    // Card Game Island: the flight from the shop, a run across the map from the starting node, its shop, campfire, deck and rulebook.
    public class IslandTests
    {
        // The shop continued on a later day after the island's first trip, a legendary owned (written by the game itself, then changed as those days would have it)
        static GameRun Shop(int turn, bool islandLost = false)
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            SceneCommunicatorUtility.currentSaveIndex = 0;
            SceneCommunicatorUtility.continueGame = SceneCommunicatorUtility.kingOfGamesEnabled = false;
            using (var first = new GameRun("cafeBaba", dataPath))
            {
                first.Run("wait 1");
                ManagerUtility.GetManager<GameTurnManager>().SaveGameState();
            }
            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            save.gameTurn = turn;
            save.cgiTutorialSeen = true;
            save.legendaryCards[1].unlocked = true;
            SaveUtility.SaveGame(save);
            SceneCommunicatorUtility.continueGame = true;
            SceneCommunicatorUtility.triggerIslandLossCutscene = islandLost; // as a lost run's return to the shop sets it
            return new GameRun("cafeBaba", dataPath);
        }

        // The day run fast to its evening (the game's own DaySpeedOverride), customers who wait to talk talked to; then the door and the night summary
        static string Night(GameRun run)
        {
            string talks = "";
            var days = UnityEngine.Object.FindObjectOfType<DayEventManager>();
            int turn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
            days.daySpeedOverrides.Add(new Types.DaySpeedOverride { turn = turn, daySpeedMultiplier = 10f, description = "" });
            days.CheckDaySpeedOverride(turn);
            for (int second = 0; second < 60 && ManagerUtility.GetManager<GameTurnManager>().turnState != GameTurnManager.TurnState.Evening; second++)
            {
                string talker = Regex.Match(run.Run("wait 1", "show"), @"\n(\S[^\n]*)\(Clone\)\n(?:  [^\n]*\n)*?  SpeechBubble\n").Groups[1].Value;
                string talk = run.Run("show Dialogue");
                if (!talk.Contains("Line:") && talker != "")
                {
                    talk = run.Run("point " + talker, "click", "wait 0.5", "show Dialogue");
                }
                for (int line = 0; line < 10 && talk.Contains("Line:"); line++)
                {
                    talks += talk;
                    talk = run.Run(talk.Contains("Option1") ? "point Option1" : talk.Contains("Option0") ? "point Option0" : "point Continue", "click", "wait 0.5", "show Dialogue");
                }
                // A deck bet: the decks viewed, the first picked
                if (run.Run("show ViewDecks") != "")
                {
                    run.Run("point ViewDecks", "click", "wait 0.5");
                }
                if (run.Run("show PickDeck1") != "")
                {
                    run.Run("point PickDeck1", "click", "wait 7");
                }
            }
            run.Run("point DoorMesh", "point Door", "click", "wait 12", "point NextDay", "click", "wait 3");
            return talks;
        }

        [Fact]
        public void WithTheAirlineTicketTheNightOffersTheLegendariesOwnedAndTheOneChosenFliesToTheIsland()
        {
            using var run = Shop(12);
            run.Run("wait 3", "point EnterShop", "click", "wait 1");
            // The ticket bought on the laptop today (the buying job's checkout)
            ManagerUtility.GetManager<CgiAirlineManager>().hasAirlineTicket = true;
            Night(run);
            string choice = run.Run("show LegendaryCardForCgiState");
            Assert.Matches("LegendaryChoice2\\s+Card\\s+Description", choice);
            Assert.Equal(5, Regex.Matches(choice, "Locked").Count);

            Assert.Contains("ActiveScene:cardGameIsland", run.Run("point LegendaryChoice2", "click", "wait 8"));
            Assert.Equal(Types.LegendaryCardUnlock.TalkToPostie, SceneCommunicatorUtility.legendaryCardForCgi);
            Assert.Equal(13, SaveUtility.GetSavedData().saveSlots[0].gameTurn);
            Assert.Contains("CoinCount: x3", run.Run("show IslandCoins"));
        }

        [Fact]
        public void AfterARunLostTheShopsDayBringsGiuseppesVisitAndTheSaveRecordsIt()
        {
            using var run = Shop(13, true);
            run.Run("wait 3", "point EnterShop", "click", "wait 1");
            Assert.Contains("Line: Back from Card Game Island already?", Night(run));
            Assert.True(SaveUtility.GetSavedData().saveSlots[0].cgiFailureSeen);
        }

        // The island scene as the main menu opens it: a new run, or the saved one when continuing the slot.
        static GameRun Island(string dataPath = null, bool continueGame = false)
        {
            SceneCommunicatorUtility.continueGame = continueGame;
            SceneCommunicatorUtility.legendaryCardForCgi = Types.LegendaryCardUnlock.GivenByPhantomMask;
            var run = new GameRun("cardGameIsland", dataPath);
            if (run.Run("wait 7", "show Dialogue").Contains("Line:"))
            {
                Talk(run);
            }
            return run;
        }

        // Reads a talk to its end: the first click shows the whole line, the next goes on.
        static void Talk(GameRun run)
        {
            run.Run("point Continue", "click", "click", "wait 2");
        }

        static int DeckSize(GameRun run)
        {
            run.Run("key Q", "wait 3");
            int cards = Regex.Matches(run.Run("show DeckCards"), "DeckCard\\(Clone\\)").Count;
            run.Run("point DeckBackButton", "click", "wait 3");
            return cards;
        }

        [Fact]
        public void ANewRunIsSavedAndContinuingReturnsToTheSameNodeDeckAndCoins()
        {
            string dataPath;
            using (var first = Island())
            {
                dataPath = first.DataPath;
                Assert.Contains("CoinCount: x3", first.Run("show IslandCoins"));
                Assert.Equal(22, DeckSize(first));
                first.Run("point ShopNode", "click", "wait 5", "point BuyButton", "click", "wait 1", "point VendingBackButton", "click", "wait 3");
                Assert.Contains("SaveGameNotification: ", first.Run("show SaveGameNotification"));
            }

            using (var second = Island(dataPath, true))
            {
                Assert.Contains("CoinCount: x1", second.Run("show IslandCoins"));
                string map = second.Run("show Nodes");
                Assert.Matches("CampfireNode\\s+Selectable", map);
                Assert.DoesNotMatch("FirstBattleNode\\s+Selectable", map);
                Assert.Equal(24, DeckSize(second));
            }
            SceneCommunicatorUtility.continueGame = false;
        }

        [Fact]
        public void ABattleDealsAHandThatPlaysToTheCreatureAndSupportAreasAfterTheOpponentsTurn()
        {
            using var run = Island();
            run.Run("point FirstBattleNode", "click", "wait 5");
            Assert.Contains("Name: Kevin", run.Run("show Dialogue"));
            Talk(run);
            Assert.Contains("TurnText: Opponent's Turn", run.Run("wait 4", "show TurnText"));
            run.Run("wait 20");
            Assert.Matches("OpponentCreature1\\s+CardOnTable", run.Run("show Board"));
            string battle = run.Run("show BattleUi");
            Assert.Contains("TurnText: Your Turn", battle);
            Assert.Contains("TutorialText: Drag a card from your hand to the creature area", battle);
            Assert.Equal(5, Regex.Matches(run.Run("show Hand"), "HandCard\\(Clone\\)").Count);

            run.Run("point HandCard(Clone)", "down", "frames 2", "point CreatureDropArea", "frames 2", "up", "wait 1");
            Assert.Contains("cardTitle:", run.Run("show PlayerCreature1"));
            Assert.Contains("TutorialText: Now drag a card of the same colour to the support area", run.Run("show TutorialText"));
            run.Run("point HandCard(Clone)", "down", "frames 2", "point SupportDropArea", "frames 2", "up", "wait 1");
            Assert.Contains("cardTitle:", run.Run("show PlayerSupport1"));
            Assert.Equal(3, Regex.Matches(run.Run("show Hand"), "HandCard\\(Clone\\)").Count);
            Assert.Contains("Text: Combat Phase", run.Run("show NextPhaseButton"));
        }

        [Fact]
        public void TheLegendaryAbilityAsksToConfirmThenSpendsAWarlockToken()
        {
            string dataPath;
            using (var first = Island())
            {
                dataPath = first.DataPath;
                first.Run("point ShopNode", "click", "wait 5", "point VendingBackButton", "click", "wait 3");
            }

            // A later trip skips the tutorial: the legendary is there from the first turn
            using var run = Island(dataPath);
            run.Run("point FirstBattleNode", "click", "wait 5");
            Talk(run);
            run.Run("wait 24");
            Assert.Contains("TurnText: Your Turn", run.Run("show TurnText"));
            Assert.Contains("LegendaryName: Knowledge", run.Run("show LegendaryButtons"));
            run.Run("point UseLegendaryButton", "click");
            Assert.Contains("ConfirmLegendaryButton", run.Run("show LegendaryButtons"));
            run.Run("point ConfirmLegendaryButton", "click", "wait 1");
            Assert.Contains("WarlockTokenCount: x0", run.Run("show IslandCoins"));
            Assert.Contains("LegendaryAnimation", run.Run("show BattleUi"));
            run.Run("wait 8");
            Assert.DoesNotMatch("Creature\\d\\s+CardOnTable", run.Run("show Board"));
        }

        [Fact]
        public void OnlyANextNodeCanBeTravelledTo()
        {
            using var run = Island();
            run.Run("point FinalBattleNode", "click", "wait 5");
            Assert.DoesNotContain("VendingMachine", run.Run("show"));
            Assert.Matches("ShopNode\\s+Selectable", run.Run("show Nodes"));

            run.Run("point ShopNode", "click", "wait 5");
            Assert.Contains("BuyButton", run.Run("show VendingMachine"));
        }

        [Fact]
        public void TheVendingMachineSellsTwoCopiesForItsPriceAndRefusesWithTooFewCoins()
        {
            using var run = Island();
            run.Run("point ShopNode", "click", "wait 5");
            Assert.Contains("Price: x2", run.Run("show Price"));
            run.Run("point BuyButton", "click", "wait 1");
            Assert.Contains("Sold: SOLD", run.Run("frames 1", "show Item"));
            Assert.Contains("CoinCount: x1", run.Run("show IslandCoins"));

            run.Run("key RightArrow", "frames 1");
            Assert.Contains("Price: x2", run.Run("show Price"));
            run.Run("point BuyButton", "click", "wait 1");
            string coins = run.Run("show IslandCoins");
            Assert.Contains("CoinCount: x1", coins);
            Assert.Contains("NotEnoughCoins", coins);
            Assert.DoesNotContain("SOLD", run.Run("show Item"));
        }

        [Fact]
        public void TheCampfireCanTakeACardOutOfTheDeck()
        {
            using var run = Island();
            run.Run("point ShopNode", "click", "wait 5", "point VendingBackButton", "click", "wait 3", "point CampfireNode", "click", "wait 5");
            string option = Regex.Match(run.Run("show Campfire"), "(CampfireOption\\d)\\s+OptionText: Remove a card from your deck").Groups[1].Value;
            run.Run("point " + option, "click", "wait 3");
            Assert.Equal(22, Regex.Matches(run.Run("show DeckCards"), "RemovableDeckCard\\(Clone\\)").Count);

            run.Run("point RemoveCardButton", "click", "wait 4");
            Assert.Contains("SaveGameNotification: ", run.Run("show SaveGameNotification"));
            Assert.Equal(21, DeckSize(run));
        }

        [Fact]
        public void TheDeckShowsFromTheMapAndTheMapPreviewReturnsToIt()
        {
            using var run = Island();
            run.Run("key Q", "wait 3");
            Assert.Contains("ViewMapButton", run.Run("show Deck"));
            run.Run("point ViewMapButton", "click", "wait 3");
            Assert.Contains("MapBackButton", run.Run("show Map"));
            run.Run("point MapBackButton", "click", "wait 3");
            run.Run("point DeckBackButton", "click", "wait 3");
            Assert.Matches("ShopNode\\s+Selectable", run.Run("show Nodes"));
        }

        [Fact]
        public void TheRulebookTurnsItsPagesWithTheShouldersAndBackClosesIt()
        {
            using var run = Island();
            Assert.Contains("TipText: During your End Phase", run.Run("show Tip"));
            run.Run("key S", "wait 3");
            Assert.Contains("PageCount: 1 / 3", run.Run("show Rulebook"));
            run.Run("key W", "frames 1");
            Assert.Contains("Page2: Attack", run.Run("show Rulebook"));
            run.Run("key A", "frames 1");
            Assert.Contains("PageCount: 1 / 3", run.Run("show Rulebook"));

            run.Run("button BackButton", "wait 3");
            Assert.DoesNotContain("Rulebook", run.Run("show"));
            Assert.Contains("Nodes", run.Run("show Map"));
        }
    }
}
