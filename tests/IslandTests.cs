/*
 * Drives Card Game Island through GameRun, asserting on the text each Run returns and on manager
 * and save state. Shop saves are written by the game for its first day and then edited by
 * ShopSave. Island opens the island scene as new or continued and reads past any opening talk.
 * SavedRun opens and closes the island once on a shop save so the slot holds an island state, then
 * rewrites that state's node, legendary and deck and continues it. The static
 * SceneCommunicatorUtility fields carry the chosen legendary and the continue flag between scenes
 * and from one test to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CardGameIsland;
using Xunit;

namespace KardboardKings.Tests
{
    // Card Game Island: the flight from the shop, a run across the map from the starting node, its shop, campfire, deck and rulebook.
    public class IslandTests
    {
        // The shop continued on a later day after the island's first trip, a legendary owned (written by the game itself, then changed as those days would have it)
        static GameRun Shop(int turn, float balance = 0)
        {
            string dataPath = ShopSave(turn, balance);
            // The static flag is set before the run starts the scene and stays set afterwards; the
            // save test clears it at its end.
            SceneCommunicatorUtility.continueGame = true;
            return new GameRun("cafeBaba", dataPath);
        }

        static string ShopSave(int turn, float balance = 0)
        {
            return GameRun.SavedFirstDay(save =>
            {
                save.gameTurn = turn;
                // Math.Max never lowers the first day's balance: with balance 1000 the save holds
                // at least 1000, and the default 0 leaves it as saved.
                save.balance = Math.Max(save.balance, balance);
                save.cgiTutorialSeen = true;
                // Index 1 is the legendary the player owns; the airline test expects it as
                // LegendaryChoice2.
                save.legendaryCards[1].unlocked = true;
            });
        }

        // The day run fast to its evening (the game's own DaySpeedOverride), customers who wait to talk talked to; then the door and the night summary
        static string Night(GameRun run)
        {
            // Every dialogue dump read is appended here, so callers can search the whole day's
            // talk.
            string talks = "";
            var days = UnityEngine.Object.FindObjectOfType<DayEventManager>();
            int turn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
            // An override for the current turn at ten times speed, applied at once by
            // CheckDaySpeedOverride for that turn.
            days.daySpeedOverrides.Add(new Types.DaySpeedOverride { turn = turn, daySpeedMultiplier = 10f, description = "" });
            days.CheckDaySpeedOverride(turn);
            // At most 60 one-second steps; the loop ends early once the turn state is Evening.
            for (int second = 0; second < 60 && ManagerUtility.GetManager<GameTurnManager>().turnState != GameTurnManager.TurnState.Evening; second++)
            {
                // Matches an unindented name ending in (Clone) with a SpeechBubble line indented
                // under it in the full dump; group 1 is the name without (Clone), and empty when
                // nothing matches.
                string talker = Regex.Match(run.Run("wait 1", "show"), @"\n(\S[^\n]*)\(Clone\)\n(?:  [^\n]*\n)*?  SpeechBubble\n").Groups[1].Value;
                string talk = run.Run("show Dialogue");
                // A customer is clicked only when no talk is already open.
                if (!talk.Contains("Line:") && talker != "")
                {
                    talk = run.Run("point " + talker, "click", "wait 0.5", "show Dialogue");
                }
                for (int line = 0; line < 10 && talk.Contains("Line:"); line++)
                {
                    talks += talk;
                    // Option1 is taken over Option0, and Continue only when neither is offered; at
                    // most ten lines per talk.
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

        // The island's airline advertises on the laptop on the week's first day from turn 35 on: its ticket bought, the night offers
        // the legendaries owned and the one chosen saves and flies to the island
        [Fact]
        public void TheTicketBoughtOnTheLaptopMakesTheNightOfferTheLegendariesOwnedAndTheOneChosenFliesToTheIsland()
        {
            // Turn 42, with the balance raised to at least 1000 so the ticket can be paid.
            using var run = Shop(42, 1000);
            run.Run("wait 3", "point EnterShop", "click", "wait 1", "point Laptop", "click", "wait 2");
            // The laptop's second shop button opens the airline's page.
            Assert.Contains("ShopName: Island Air", run.Run("point ShopButton#2", "click", "wait 1", "show ShopPage"));
            run.Run("point Listing(Clone)", "click", "point Checkout", "click");
            Assert.Contains("Name: Card Game Island Ticket", run.Run("show CheckoutPage"));
            Assert.Contains("CheckoutSucceeded", run.Run("point Pay", "click", "wait 1", "show CheckoutSucceeded"));
            Assert.True(ManagerUtility.GetManager<CgiAirlineManager>().hasAirlineTicket);
            run.Run("point ExitToRoom", "click", "wait 3");
            Night(run);
            string choice = run.Run("show LegendaryCardForCgiState");
            Assert.Matches("LegendaryChoice2\\s+Card\\s+Description", choice);
            Assert.Equal(5, Regex.Matches(choice, "Locked").Count);

            // Picking the owned legendary switches to the island scene within eight seconds.
            Assert.Contains("ActiveScene:cardGameIsland", run.Run("point LegendaryChoice2", "click", "wait 8"));
            // The chosen legendary is carried to the island in a static field.
            Assert.Equal(Types.LegendaryCardUnlock.TalkToPostie, SceneCommunicatorUtility.legendaryCardForCgi);
            // The save written before the flight already holds the next turn, 43.
            Assert.Equal(43, SaveUtility.GetSavedData().saveSlots[0].gameTurn);
            // A first run starts with three coins.
            Assert.Contains("CoinCount: x3", run.Run("show IslandCoins"));
        }

        // The island scene as the main menu opens it: a new run, or the saved one when continuing the slot.
        static GameRun Island(string dataPath = null, bool continueGame = false)
        {
            SceneCommunicatorUtility.continueGame = continueGame;
            // Reset on every call to GivenByPhantomMask, whatever an earlier test left there.
            SceneCommunicatorUtility.legendaryCardForCgi = Types.LegendaryCardUnlock.GivenByPhantomMask;
            var run = new GameRun("cardGameIsland", dataPath);
            // Seven seconds for the scene; an opening talk, if shown, is read to its end before
            // the run is returned.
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

        // A run saved at a node with a deck of one card (the game's own SaveCgiState, its deck and node changed as the run would have them)
        static GameRun SavedRun(int nodeId, int cardId, Types.LegendaryCardUnlock legendary = Types.LegendaryCardUnlock.GivenByPhantomMask)
        {
            // A shop save at turn 13; opening and closing the island on it once leaves slot 0 with
            // an island state to edit.
            string dataPath = ShopSave(13);
            Island(dataPath).Dispose();
            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            save.cgiTutorialSeen = true;
            save.cardGameIslandSavedState.playerAtNodeId = nodeId;
            save.cardGameIslandSavedState.legendary = legendary;
            // Twenty-two mint copies of the one card, each turned into its saved form; the
            // continued run loads them as the deck.
            save.cardGameIslandSavedState.playerDeck = Enumerable.Range(0, 22).Select(_ => new SaveUtility.SavedPhysicalCard(CardLibraryManager.GeneratePhysicalCard(CardLibraryManager.GetCardById(cardId), Types.CardCondition.Mint))).ToArray();
            SaveUtility.SaveGame(save);
            return Island(dataPath, true);
        }

        /// <summary>
        /// Each card is wrapped in its own fresh CardBattleState and the first is asked for its
        /// advantage over the second; PlayToTheEnd compares the two directions to see which beats
        /// which.
        /// </summary>
        static int Advantage(PlayingCardHandler card, PlayingCardHandler other)
        {
            return new CardBattleManager.CardBattleState { creature = card.card }.GetCurrentAdvantage(new CardBattleManager.CardBattleState { creature = other.card });
        }

        // Plays a battle to its end: two creatures and the rest as supports; each creature attacks one it beats (or, to lose, one that beats it),
        // supports added for power to win, passed to lose
        static string PlayToTheEnd(GameRun run, bool win)
        {
            var game = ManagerUtility.GetManager<CardGameManager>();
            var ui = ManagerUtility.GetManager<CardGameUiManager>();
            // The first handler among the spots that holds a card and passes the filter, or null
            // when none does.
            PlayingCardHandler Spot(System.Collections.Generic.List<UnityEngine.GameObject> spots, Func<PlayingCardHandler, bool> which)
            {
                return spots.Select(s => s.GetComponent<PlayingCardHandler>()).FirstOrDefault(h => h.cardInSpot && which(h));
            }
            // At most 400 steps, one action each, chosen by the game's state; the loop stops as
            // soon as the game is finished.
            for (int step = 0; step < 400 && !game.GameFinished; step++)
            {
                // Read once, before this step's actions.
                bool next = ui.nextPhaseButton.activeInHierarchy;
                if (game.PlayersTurn && ui.PlayerCanInteract && game.CurrentGameState == CardGameManager.CardGameState.MainPhase)
                {
                    // Up to five drags from the hand: creatures until two are down, then supports
                    // until three. From an empty board with five cards that is two creatures and
                    // three supports.
                    for (int card = 0; card < 5 && game.playerGameState.hand.Count > 0 && game.playerGameState.supports.Count < 3; card++)
                    {
                        run.Run("point HandCard(Clone)", "down", "frames 2", "point " + (game.playerGameState.creatures.Count < 2 ? "CreatureDropArea" : "SupportDropArea"), "frames 2", "up", "wait 1");
                    }
                    run.Run("point NextPhaseButton", "click", "wait 1");
                }
                else if (game.PlayersTurn && next && ui.CurrentBattleState == CardGameUiManager.CardBattleUiState.WaitingForPlayerToPickAttackingCreature)
                {
                    var attacker = Spot(ui.playerUiElements.creatureCards, h => !h.exhausted);
                    // To win, the defender is one the attacker has the greater advantage over; to
                    // lose, one with the greater advantage over the attacker. With no free
                    // attacker or no such defender the phase is ended instead.
                    var defender = attacker == null ? null : Spot(ui.opponentUiElements.creatureCards, h =>
                        Advantage(win ? attacker : h, win ? h : attacker) > Advantage(win ? h : attacker, win ? attacker : h));
                    run.Run(attacker != null && defender != null ? new[] { "point " + attacker.name, "click", "wait 1", "point " + defender.name, "click", "wait 3" } : new[] { "point NextPhaseButton", "click", "wait 1" });
                }
                else if (ui.passBattleButton.activeInHierarchy)
                {
                    var support = Spot(ui.playerUiElements.supportCards, h => !h.revealed);
                    // In a support battle an unrevealed support is spent for power when winning;
                    // when losing, or with none left, the battle is passed.
                    run.Run(win && support != null ? new[] { "point " + support.name, "click", "frames 2", "point SupportAsPowerButton", "click", "wait 3" } : new[] { "point PassButton", "click", "wait 3" });
                }
                else
                {
                    run.Run("wait 1");
                }
            }
            // Twelve seconds for the results screen, whose dump is returned.
            return run.Run("wait 12", "show GameResults");
        }

        static int DeckSize(GameRun run)
        {
            // Q opens the deck view; its DeckCard clones are counted, then the view is closed
            // again so the map is as it was.
            run.Run("key Q", "wait 3");
            int cards = Regex.Matches(run.Run("show DeckCards"), "DeckCard\\(Clone\\)").Count;
            run.Run("point DeckBackButton", "click", "wait 3");
            return cards;
        }

        [Fact]
        public void ARunIsSavedAndContinuingReturnsToTheSameNodeDeckAndCoins()
        {
            string dataPath;
            // Node 1 with 22 copies of card 6.
            using (var first = SavedRun(1, 6))
            {
                dataPath = first.DataPath;
                Assert.Contains("CoinCount: x3", first.Run("show IslandCoins"));
                Assert.Equal(22, DeckSize(first));
                // One buy at the shop node: three coins less its price of 2 leaves one, and the
                // two copies bought join the deck.
                first.Run("point ShopNode", "click", "wait 5", "point BuyButton", "click", "wait 1", "point VendingBackButton", "click", "wait 3");
                Assert.Contains("SaveGameNotification: ", first.Run("show SaveGameNotification"));
            }

            // Continued on the same data folder: one coin, the campfire next rather than the first
            // battle, and 22 + 2 = 24 cards.
            using (var second = Island(dataPath, true))
            {
                Assert.Contains("CoinCount: x1", second.Run("show IslandCoins"));
                string map = second.Run("show Nodes");
                Assert.Matches("CampfireNode\\s+Selectable", map);
                Assert.DoesNotMatch("FirstBattleNode\\s+Selectable", map);
                Assert.Equal(24, DeckSize(second));
            }
            // Clears the static flag the continued runs left set.
            SceneCommunicatorUtility.continueGame = false;
        }

        [Fact]
        public void ABattleDealsAHandThatPlaysToTheCreatureAndSupportAreasAfterTheOpponentsTurn()
        {
            using var run = Island();
            // The first battle node opens with Kevin's talk, and the opponent moves first.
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

            // A drag: press on a hand card, two frames, move over the creature area, two frames,
            // release.
            run.Run("point HandCard(Clone)", "down", "frames 2", "point CreatureDropArea", "frames 2", "up", "wait 1");
            Assert.Contains("cardTitle:", run.Run("show PlayerCreature1"));
            Assert.Contains("TutorialText: Now drag a card of the same colour to the support area", run.Run("show TutorialText"));
            run.Run("point HandCard(Clone)", "down", "frames 2", "point SupportDropArea", "frames 2", "up", "wait 1");
            Assert.Contains("cardTitle:", run.Run("show PlayerSupport1"));
            // Two of the five played leaves three in hand.
            Assert.Equal(3, Regex.Matches(run.Run("show Hand"), "HandCard\\(Clone\\)").Count);
            Assert.Contains("Text: Combat Phase", run.Run("show NextPhaseButton"));
        }

        [Fact]
        public void TheLegendaryAbilityAsksToConfirmThenSpendsAWarlockToken()
        {
            // A later trip skips the tutorial: the legendary is there from the first turn
            using var run = Island(ShopSave(13));
            run.Run("point FirstBattleNode", "click", "wait 5");
            Talk(run);
            run.Run("wait 24");
            Assert.Contains("TurnText: Your Turn", run.Run("show TurnText"));
            Assert.Contains("LegendaryName: Knowledge", run.Run("show LegendaryButtons"));
            run.Run("point UseLegendaryButton", "click");
            Assert.Contains("ConfirmLegendaryButton", run.Run("show LegendaryButtons"));
            run.Run("point ConfirmLegendaryButton", "click", "wait 1");
            // Using the legendary spends the warlock token, leaving none.
            Assert.Contains("WarlockTokenCount: x0", run.Run("show IslandCoins"));
            Assert.Contains("LegendaryAnimation", run.Run("show BattleUi"));
            run.Run("wait 8");
            // After the animation no creature of either side is on the table: the pattern matches
            // both PlayerCreature and OpponentCreature.
            Assert.DoesNotMatch("Creature\\d\\s+CardOnTable", run.Run("show Board"));
        }

        [Fact]
        public void OnlyANextNodeCanBeTravelledTo()
        {
            // A new run: the start leads to the first battle only, so nothing is bought before it and the deck is the 22 starting cards
            using var run = Island();
            run.Run("point ShopNode", "click", "wait 5", "point BuyButton", "click", "wait 1");
            Assert.DoesNotContain("VendingMachine", run.Run("show"));
            Assert.Equal(22, DeckSize(run));
            Assert.Matches("FirstBattleNode\\s+Selectable", run.Run("show Nodes"));
        }

        [Fact]
        public void TheVendingMachineSellsTwoCopiesForItsPriceAndRefusesWithTooFewCoins()
        {
            using var run = SavedRun(1, 6);
            run.Run("point ShopNode", "click", "wait 5");
            Assert.Contains("Price: x2", run.Run("show Price"));
            run.Run("point BuyButton", "click");
            // One frame is enough for the bought item to read SOLD.
            Assert.Contains("Sold: SOLD", run.Run("frames 1", "show Item"));

            // the next item tried before the coins' count has caught up: the one coin left is what it's checked against
            run.Run("key RightArrow", "frames 1");
            Assert.Contains("Price: x2", run.Run("show Price"));
            // One coin against a price of 2: the buy is refused and the item stays unsold.
            run.Run("point BuyButton", "click", "wait 1");
            string coins = run.Run("show IslandCoins");
            Assert.Contains("CoinCount: x1", coins);
            Assert.Contains("NotEnoughCoins", coins);
            Assert.DoesNotContain("SOLD", run.Run("show Item"));
        }

        [Fact]
        public void TheCampfireCanTakeACardOutOfTheDeck()
        {
            using var run = SavedRun(1, 6);
            run.Run("point CampfireNode", "click", "wait 5");
            // The option's name is read from the dump by its text, whichever numbered option it
            // is.
            string option = Regex.Match(run.Run("show Campfire"), "(CampfireOption\\d)\\s+OptionText: Remove a card from your deck").Groups[1].Value;
            run.Run("point " + option, "click", "wait 3");
            // All 22 deck cards are offered for removal.
            Assert.Equal(22, Regex.Matches(run.Run("show DeckCards"), "RemovableDeckCard\\(Clone\\)").Count);

            run.Run("point RemoveCardButton", "click", "wait 4");
            // One removed leaves 21 in the deck view.
            Assert.Equal(21, DeckSize(run));
        }

        [Fact]
        public void TheDeckShowsFromTheMapAndTheMapPreviewReturnsToIt()
        {
            using var run = Island();
            run.Run("key Q", "wait 3");
            // Q opens the deck over the map; its map button shows the map, whose back button
            // returns to the deck.
            Assert.Contains("ViewMapButton", run.Run("show Deck"));
            run.Run("point ViewMapButton", "click", "wait 3");
            Assert.Contains("MapBackButton", run.Run("show Map"));
            run.Run("point MapBackButton", "click", "wait 3");
            run.Run("point DeckBackButton", "click", "wait 3");
            // Both back buttons lead to the map with the first battle still selectable.
            Assert.Matches("FirstBattleNode\\s+Selectable", run.Run("show Nodes"));
        }

        [Fact]
        public void TheRulebookTurnsItsPagesWithTheShouldersAndBackClosesIt()
        {
            using var run = Island();
            Assert.Contains("TipText: During your End Phase", run.Run("show Tip"));
            // S opens the rulebook on page 1 of 3; W turns forward and A back.
            run.Run("key S", "wait 3");
            Assert.Contains("PageCount: 1 / 3", run.Run("show Rulebook"));
            run.Run("key W", "frames 1");
            Assert.Contains("Page2: Attack", run.Run("show Rulebook"));
            run.Run("key A", "frames 1");
            Assert.Contains("PageCount: 1 / 3", run.Run("show Rulebook"));

            // The Back button input closes it and leaves the map shown.
            run.Run("button BackButton", "wait 3");
            Assert.DoesNotContain("Rulebook", run.Run("show"));
            Assert.Contains("Nodes", run.Run("show Map"));
        }

        // A later trip (the tutorial seen), a deck of weak cards: the battle is lost and its button goes back to the shop, whose next day brings Giuseppe
        [Fact]
        public void ABattleLostGoesBackToTheShopWhereTheNextDayBringsGiuseppesVisit()
        {
            // Node 0 with 22 copies of card 6, played to lose.
            using var run = SavedRun(0, 6);
            run.Run("point FirstBattleNode", "click", "wait 5");
            Talk(run);
            string end = PlayToTheEnd(run, false);
            Assert.Contains("ResultTitle: You Lost", end);
            Assert.Contains("Text: Return to Shop", end);

            // The finish button returns to cafeBaba within eight seconds.
            Assert.Contains("ActiveScene:cafeBaba", run.Run("point FinishGameButton", "click", "wait 8"));
            run.Run("wait 3", "point EnterShop", "click", "wait 1");
            // Night returns the talk collected through the day, where Giuseppe's line is searched.
            Assert.Contains("Line: Back from Card Game Island already?", Night(run));
            // The save marks the failure as seen.
            Assert.True(SaveUtility.GetSavedData().saveSlots[0].cgiFailureSeen);
        }

        // The run saved before the final node, a deck of strong cards: the Island Master beaten, a coin claimed, a free decoration and a
        // shiny card for 3 coins chosen, and continuing mails them home with the trophy, completes the victory and flies back to the shop
        [Fact]
        public void WinningTheFinalBattleClaimsACoinThenTheRewardsChosenAreMailedHome()
        {
            // Node 6 with 22 copies of card 127, played to win.
            using var run = SavedRun(6, 127);
            run.Run("point FinalBattleNode", "click", "wait 5");
            Talk(run);
            PlayToTheEnd(run, true);
            // The talk after the battle is read before the results are read.
            Talk(run);
            string end = run.Run("wait 3", "show GameResults");
            Assert.Contains("ResultTitle: You Win!", end);
            Assert.Contains("Text: Claim Reward", end);
            run.Run("point FinishGameButton", "click", "wait 1", "point ClaimCoinButton", "click", "wait 5");
            // Three coins plus the one claimed.
            Assert.Contains("CoinCount: x4", run.Run("show IslandCoins"));
            Assert.Contains("Line: You beat the Island Master!", run.Run("show Dialogue"));
            Talk(run);

            // Reward1 is free; Reward3 costs three coins, leaving 4 − 3 = 1.
            run.Run("point Reward1", "click", "wait 1");
            Assert.Matches("Reward3\\s+Title: Wildcard Shiny\\s+Cost: x3", run.Run("show Rewards"));
            run.Run("point Reward3", "click", "wait 1");
            Assert.Contains("CoinCount: x1", run.Run("show IslandCoins"));
            run.Run("point RewardCard1", "click", "wait 1");
            string home = run.Run("point ContinueButton", "click", "wait 8");
            Assert.Contains("Steam achievement set: TheBigBananas", home);
            Assert.Contains("ActiveScene:cafeBaba", home);
            var mail = SaveUtility.GetSavedData().saveSlots[0].incomingMail;
            // Exactly one mail holds two decorations, one of them the Island Trophy; exactly one
            // holds a single shiny card.
            Assert.Single(mail, m => m.contents.Count == 2 && m.contents.Any(c => c.decoration?.name == "Island Trophy") && m.contents.All(c => c.decoration != null));
            Assert.Single(mail, m => m.contents.Count == 1 && m.contents[0].card != null && m.contents[0].card.shiny);
        }

        // Supports cleared by the legendary (Friendship), creatures of power 10 with Braun attack: a Brain creature (Brain counters Braun)
        // draws, power against counter; another is beaten, its power going to the player's trophies
        [Fact]
        public void ABattleWonGivesTheLosersPowerInTrophiesAndACounterAgainstMorePowerDraws()
        {
            // Node 0 with card 127 and the TalkToPostie legendary.
            using var run = SavedRun(0, 127, Types.LegendaryCardUnlock.TalkToPostie);
            run.Run("point FirstBattleNode", "click", "wait 5");
            Talk(run);
            // Twenty-four seconds to the player's turn, then the legendary used and confirmed;
            // eight seconds for its effect.
            run.Run("wait 24", "point UseLegendaryButton", "click", "point ConfirmLegendaryButton", "click", "wait 8");
            var game = ManagerUtility.GetManager<CardGameManager>();
            Assert.Empty(game.opponentGameState.supports);
            // Defenders on the table, sorted by ability id: OrderBy on a bool puts those with id 0
            // first and keeps the table order within each group.
            var defenders = ManagerUtility.GetManager<CardGameUiManager>().opponentUiElements.creatureCards.Select(s => s.GetComponent<PlayingCardHandler>())
                .Where(h => h.cardInSpot).OrderBy(h => h.card.card.ability.id != 0).Select(h => (h.name, h.card)).ToList();
            var brains = defenders.TakeWhile(d => d.card.card.ability.id == 0).ToList();
            // The id-0 creatures plus the next one. Example: two with id 0 and two others gives
            // three attacked, the third being the one expected beaten.
            var attacked = defenders.Take(brains.Count + 1).ToList();
            foreach (var _ in attacked)
            {
                // One creature is played from the hand for each defender to attack.
                run.Run("point HandCard(Clone)", "down", "frames 2", "point CreatureDropArea", "frames 2", "up", "wait 1");
            }
            run.Run("point NextPhaseButton", "click", "wait 1");
            for (int i = 0; i < attacked.Count; i++)
            {
                // PlayerCreature i+1 attacks defender i; a support battle, if one opens, is
                // passed.
                run.Run("point PlayerCreature" + (i + 1), "click", "wait 1", "point " + attacked[i].name, "click", "wait 4");
                if (ManagerUtility.GetManager<CardGameUiManager>().passBattleButton.activeInHierarchy)
                {
                    run.Run("point PassButton", "click");
                }
                run.Run("wait 6");
            }
            // Only the defenders after the id-0 ones count: their summed power must equal the
            // player's trophies, and every id-0 one is still on the opponent's table.
            int beaten = attacked.Skip(brains.Count).Sum(d => d.card.card.power);
            Assert.Equal(beaten, game.playerGameState.trophies);
            Assert.All(brains, b => Assert.Contains(b.card, game.opponentGameState.creatures));
        }

    }
}
