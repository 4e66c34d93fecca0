using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace KardboardKings.Tests
{
    // The shop's NPCs: the talking customers' deals and deck bets, Giuseppe, Declan's weekly goal and the legendaries.
    public class NpcDialogueTests : IDisposable
    {
        /// <summary>
        /// The three customers who come to the counter with a deal or a deck bet. WaitForNpc checks
        /// them in this order.
        /// </summary>
        static readonly string[] talkingCustomers = { "Kei", "Kevin", "Piccolo" };

        // The next test starts as from the menu's New Game
        public void Dispose()
        {
            // ShopOnDay leaves this static flag set to true. Without this reset, the next test's
            // GameRun would load a save instead of starting a new game.
            SceneCommunicatorUtility.continueGame = false;
        }

        // The shop continued on a later day: a new game's state, saved by the game on that day, as the menu's Continue loads it
        static GameRun ShopOnDay(int turn, Action<SaveUtility.SaveData> change = null)
        {
            // Each run gets a fresh data folder, so no save from another test can be read back
            // here.
            string dataPath = Path.Combine(Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            EngineHost.Reset(dataPath);
            // The text speed is set before the game starts, so every run shows its dialogue at the
            // same setting.
            PlayerPrefs.SetInt(PlayerOptionsManager.PlayerOption.TextSpeed.ToString(), 2);
            SceneCommunicatorUtility.continueGame = false;
            // The new game writes to slot 0, and slot 0 is the one read back below.
            SceneCommunicatorUtility.currentSaveIndex = 0;
            using (var newGame = new GameRun("cafeBaba", dataPath))
            {
                // The day's news comes first: the save holds it
                newGame.Run("point EnterShop", "wait 0.2", "click");
                // Waits at most 10 × 0.5 s for the day's phone events and stops as soon as any
                // have come. The save written next only holds the news that has arrived by then.
                for (int i = 0; i < 10 && ManagerUtility.GetManager<ChangeCardPriceManager>().GetPhoneEvents().Count == 0; i++)
                {
                    newGame.Run("wait 0.5");
                }
                // Saved while the new game still runs. Disposing the run afterwards ends that
                // game.
                ManagerUtility.GetManager<GameTurnManager>().SaveGameState();
            }
            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            // The saved turn is one past the requested one. ShopOnDay(6), for example, writes
            // gameTurn 7.
            save.gameTurn = turn + 1;
            // The change runs after the turn is set, so it can still override any field, gameTurn
            // included.
            change?.Invoke(save);
            SaveUtility.SaveGame(save);
            // The next GameRun loads slot 0 the way Continue does. Dispose turns the flag off
            // again.
            SceneCommunicatorUtility.continueGame = true;
            return new GameRun("cafeBaba", dataPath);
        }

        // Into the shop, the morning sped up, until one of the NPCs waits at the counter (null if none came)
        static string WaitForNpc(GameRun run, params string[] names)
        {
            // EnterShop only shows before the player walks in, so a run already in the shop skips
            // the walk-in and the clock click.
            if (run.Run("show EnterShop").Contains("EnterShop"))
            {
                run.Run("point EnterShop", "wait 0.2", "click", "wait 1", "point Clock", "wait 0.2", "click", "wait 1");
            }
            // Up to 90 one-second waits. If two of the names show at once, the one listed first is
            // returned.
            for (int i = 0; i < 90; i++)
            {
                run.Run("wait 1");
                string found = names.FirstOrDefault(name => run.Run("show " + name).Contains(name));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // Selects the NPC waiting at the counter and talks them through (a click the NPC missed, as when a letter came up
        // first, is given again after going back to the room)
        static string Talk(GameRun run, string npc)
        {
            // Up to 5 tries until the dialogue shows a speaker. The first try only waits; later
            // ones right-click back to the room before clicking the NPC again.
            for (int i = 0; i < 5 && !run.Run("show Dialogue").Contains("Name:"); i++)
            {
                CloseLetter(run);
                run.Run(i == 0 ? "wait 0.1" : "rclick", "point " + npc, "wait 0.5", "click", "wait 1");
            }
            return TalkThrough(run);
        }

        // Closes the day's letter if one came up (the mail's, read before anything else in the room)
        static void CloseLetter(GameRun run)
        {
            if (run.Run("show CloseLetter").Contains("CloseLetter"))
            {
                run.Run("point CloseLetter", "wait 0.2", "click", "wait 0.5");
            }
        }

        // Clicks through the running dialogue, taking the first option each time, and returns what it showed
        static string TalkThrough(GameRun run)
        {
            string shown = "";
            // Capped at 20 screens so that a dialogue whose first option leads back into itself
            // cannot hang the test.
            for (int i = 0; i < 20; i++)
            {
                string dialogue = run.Run("show Dialogue");
                // Every screen is appended, so callers can assert on a line from any step of the
                // dialogue.
                shown += dialogue;
                if (dialogue.Contains("Option0"))
                {
                    run.Run("point Option0", "wait 0.5", "click", "wait 0.5");
                }
                else if (dialogue.Contains("Continue"))
                {
                    run.Run("point Continue", "wait 0.5", "click", "wait 0.5");
                }
                else
                {
                    break;
                }
            }
            return shown;
        }

        // Talks a talking customer through to the end (a deck bet on the first deck), so that the next one comes to the counter
        static void Serve(GameRun run, string npc)
        {
            Talk(run, npc);
            // PickDeck1 still showing after the talk means a deck bet is waiting. The first click
            // picks the deck and the second dismisses the outcome.
            if (run.Run("show DeckComparisonState").Contains("PickDeck1"))
            {
                run.Run("point PickDeck1", "wait 0.5", "click", "wait 0.5", "click", "wait 1");
                TalkThrough(run);
            }
        }

        // Declan comes on his day (the talking customers before him in the queue are served first)
        static void WaitForDeclan(GameRun run)
        {
            // Declan is checked last. At most four talking customers ahead of him are served
            // before the assert.
            string[] npcs = talkingCustomers.Append("Declan O'Regan").ToArray();
            string npc = WaitForNpc(run, npcs);
            for (int served = 0; served < 4 && npc != "Declan O'Regan"; served++, npc = WaitForNpc(run, npcs))
            {
                Assert.NotNull(npc);
                Serve(run, npc);
            }
            Assert.Equal("Declan O'Regan", npc);
        }

        static decimal Balance(GameRun run)
        {
            string text = run.Run("show BalanceText");
            // The amount follows the '@'. It is parsed with the invariant culture so '.' is the
            // decimal point on any machine.
            return decimal.Parse(text.Substring(text.IndexOf('@') + 1).Trim(), System.Globalization.CultureInfo.InvariantCulture);
        }

        static decimal Price(string line)
        {
            // Takes the digits and dots after '@' and trims a dot that ends the sentence, e.g.
            // "@12.50." gives 12.50.
            string price = new string(line.Substring(line.IndexOf('@') + 1).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()).TrimEnd('.');
            return decimal.Parse(price, System.Globalization.CultureInfo.InvariantCulture);
        }

        // A talking customer's deal: the card and price are filled in, accepting it moves the money (money earned completes the
        // week's goal), and the customer leaves.
        // Which customer comes and which event they bring is random: the days go on until a deal with a price comes.
        [Fact]
        public void ATalkingCustomersDealFillsItsCardAndPriceAndAcceptingItMovesTheMoney()
        {
            // Customers and their events are random, so up to eight fresh days are tried.
            for (int attempt = 0; attempt < 8; attempt++)
            {
                // This week's goal: any money earned
                using var run = ShopOnDay(6, save => save.currentWeeklyGoal = new GoalManager.WeeklyGoalDto { type = GoalManager.GoalType.Balance, goalAmount = 0.05m,
                    turnLimit = 20, decorationId = -1, title = "", description = "" });
                string npc;
                for (int served = 0; served < 4 && (npc = WaitForNpc(run, talkingCustomers)) != null; served++)
                {
                    decimal before = Balance(run);
                    string shown = Talk(run, npc);
                    Assert.Contains("Name: " + npc, shown);
                    Assert.DoesNotContain("{$", shown);
                    string offer = shown.Split('\n').FirstOrDefault(l => l.Contains("Line:") && l.Contains("@"));
                    // A deck bet is played out and skipped, so the next customer can come to the
                    // counter.
                    if (run.Run("show DeckComparisonState").Contains("PickDeck1"))
                    {
                        run.Run("point PickDeck1", "wait 0.5", "click", "wait 0.5", "click", "wait 1");
                        TalkThrough(run);
                        continue;
                    }
                    if (offer == null)
                    {
                        continue;
                    }
                    // Gives the deal time to reach the balance before it is read.
                    run.Run("wait 3");
                    decimal price = Price(offer);
                    decimal change = Balance(run) - before;
                    // The sign depends on whether the player bought or sold; either way the amount
                    // equals the offer.
                    Assert.True(change == price || change == -price, $"balance moved by {change}, the deal was {price}: {offer}");
                    Assert.DoesNotContain(npc, run.Run("show " + npc));
                    // Only money earned counts toward a Balance goal, so a purchase (negative
                    // change) is exempt.
                    Assert.True(change < 0 || run.Run("show WeeklyGoalComplete").Contains("WeeklyGoalComplete"), "money earned in a deal did not complete the money goal");
                    return;
                }
            }
            Assert.Fail("No deal came in eight days");
        }

        // A deck bet: two random decks named from deckNames.json; the pick shows the winner, its margin and reasons, then the
        // customer pays the prize for the right deck or takes the stake for the wrong one (Kei only remembers it)
        [Fact]
        public void ADeckBetShowsTheBattlesOutcomeAndTheCustomerPaysOrTakesByThePick()
        {
            string deckNames = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "deckNames.json"));
            for (int attempt = 0; attempt < 8; attempt++)
            {
                using var run = ShopOnDay(6);
                string npc;
                for (int served = 0; served < 4 && (npc = WaitForNpc(run, talkingCustomers)) != null; served++)
                {
                    Talk(run, npc);
                    string decks = run.Run("show DeckComparisonState");
                    if (!decks.Contains("PickDeck1"))
                    {
                        continue;
                    }
                    foreach (string deck in new[] { "Deck1Name: ", "Deck2Name: " })
                    {
                        // The deck's name is the text after its label on that line.
                        string name = decks.Split('\n').First(l => l.Contains(deck)).Split(deck)[1].Trim();
                        Assert.Contains("\"" + name + "\"", deckNames);
                    }
                    decimal before = Balance(run);
                    run.Run("point PickDeck1", "wait 0.5", "click", "wait 0.5");
                    string outcome = run.Run("show DeckComparisonState");
                    Assert.Contains("WinningText: ", outcome);
                    Assert.Contains("Explanation: By:", outcome);
                    // The winning banner on deck 1 means the pick was right.
                    bool right = outcome.Contains("Deck1WinningBanner");

                    run.Run("click", "wait 1");
                    string ending = TalkThrough(run);
                    run.Run("wait 3");
                    decimal change = Balance(run) - before;
                    var (rightLine, wrongLine) = npc == "Kei" ? ("You called it! You really", "Ha, wrong deck!")
                        : npc == "Kevin" ? ("You called it! Here's the prize", "Wrong deck! You owe") : ("Bah! Lucky guess.", "Ha! Piccolo wins!");
                    Assert.Contains(right ? rightLine : wrongLine, ending);
                    // Kei's bet moves no money. Kevin pays 5 for a right pick and takes 2 for a
                    // wrong one, and so does Piccolo.
                    Assert.Equal(npc == "Kei" ? 0m : right ? 5m : -2m, change);
                    return;
                }
            }
            Assert.Fail("No deck bet came in eight days");
        }

        // Giuseppe's script for the day waits for him to be selected; its end event unlocks what it speaks of (day 2: the binder)
        [Fact]
        public void GiuseppesScriptRunsWhenHeIsSelectedOnItsDayAndItsEndUnlocksTheBinder()
        {
            using var run = ShopOnDay(2);
            // The clock click starts the day; Giuseppe's script is not up until then.
            run.Run("point EnterShop", "wait 0.2", "click", "wait 1", "point Clock", "wait 0.2", "click");
            Assert.DoesNotContain("BinderMesh", run.Run("show Room"));
            string dialogue = "";
            // Clicks on Giuseppe before his script is ready, or while a letter covers the room,
            // show no line, so they are repeated up to 60 times.
            for (int i = 0; i < 60 && !dialogue.Contains("Line:"); i++)
            {
                CloseLetter(run);
                run.Run("point Giuseppe", "wait 1", "click", "wait 0.5");
                dialogue = run.Run("show Dialogue");
            }
            Assert.Contains("Name: Giuseppe", dialogue);
            Assert.Contains("Cards you love shouldn't sit on the counter", TalkThrough(run));
            Assert.Contains("BinderMesh", run.Run("show Room"));
        }

        // On weekends the human Giuseppe, once he serves, stands at the counter in Harry's place; on weekdays Harry does
        [Fact]
        public void TheHumanGiuseppeServesAtTheCounterOnWeekendsOnly()
        {
            // Each pair is a turn and whether it falls on a weekend. ShopOnDay saves each turn one
            // higher.
            foreach ((int turn, bool weekend) in new[] { (7, true), (3, false) })
            {
                using var run = ShopOnDay(turn, save => save.giuseppeServingOnWeekends = true);
                run.Run("point EnterShop", "wait 0.2", "click", "wait 1");
                string room = run.Run("show Room");
                Assert.Equal(weekend, room.Contains("GiuseppeAtCounter"));
                Assert.Equal(!weekend, room.Contains("HarryAtCounter"));
            }
        }

        // On his day Declan offers two goals for the week; the one chosen is set and shown in the room; then
        // the tags he offers, one chosen, and his paintbrush
        [Fact]
        public void DeclanOffersTheWeeksGoalsAndTheChosenOneIsSet()
        {
            using var run = ShopOnDay(2);
            WaitForDeclan(run);
            Assert.Contains("Pick a goal for the week.", Talk(run, "Declan O'Regan"));
            string goals = run.Run("show SelectSeasonGoalState");
            string goal = goals.Split('\n').First(l => l.Contains("GoalDescription: ")).Split("GoalDescription: ")[1].Trim();
            Assert.EndsWith("within 7 Days", goal);
            Assert.Contains("RewardTitle: ", goals);

            run.Run("point SeasonGoal0", "wait 0.5", "click", "wait 1");
            Assert.Contains("Line: Good choice. Take some price tags", run.Run("show Dialogue"));
            // The room shows the goal's description without its "within 7 Days" ending.
            Assert.Contains("WeeklyGoalDescription: " + goal.Substring(0, goal.IndexOf("within")).Trim(), run.Run("show WeeklyGoal"));

            TalkThrough(run);
            Assert.Contains("Name: ", run.Run("show SelectTagsState"));
            run.Run("point SelectTag", "wait 0.5", "click", "wait 1");
            Assert.Contains("Line: One more thing: here's a paintbrush.", run.Run("show Dialogue"));
        }

        // After five trades, with a valuable card in hand, Kei offers his legendary for it: accepted, the unlock screen shows it,
        // and claiming it completes its achievement and puts it up in the shop
        [Fact]
        public void KeisLegendaryTradeShowsTheUnlockScreenAndClaimingItPutsTheLegendaryInTheShop()
        {
            for (int attempt = 0; attempt < 6; attempt++)
            {
                using var run = ShopOnDay(6, save =>
                {
                    // Five trades done and every card priced at 60, so whatever card is in hand
                    // counts as valuable.
                    save.nTradesCompleted = 5;
                    foreach (string card in save.cardPrices.Keys.ToList())
                    {
                        save.cardPrices[card] = 60m;
                    }
                });
                string npc = null;
                // Other customers are served until Kei comes. The loop stops on Kei, on an empty
                // wait, or after four customers.
                for (int served = 0; served < 4 && (npc = WaitForNpc(run, talkingCustomers)) != null && npc != "Kei"; served++)
                {
                    Serve(run, npc);
                }
                if (npc != "Kei")
                {
                    continue;
                }
                Assert.DoesNotContain("The Fair Trader", run.Run("show RoomLegendaries"));
                Assert.Contains("I'd trade my The Fair Trader for it", Talk(run, "Kei"));
                run.Run("wait 1");
                Assert.Contains("LegendaryName: Legendary Card:The Fair Trader", run.Run("show ClaimLegendaryState"));

                // Clicking the card on the unlock screen claims it. The run's output records the
                // achievement that was set.
                Assert.Contains("Steam achievement set: TheBigThumbsUp", run.Run("point LegendaryCard(Clone)", "wait 0.5", "click", "wait 2"));
                Assert.Contains("The Fair Trader(Clone)", run.Run("show RoomLegendaries"));
                return;
            }
            Assert.Fail("Kei did not come in six days");
        }

        // A goal completed by his day: Declan congratulates and offers its reward (here the trophy, a small decoration); claiming it makes it the
        // player's and he goes on to the next goal. (A booster reward opens in the mail's booster screen.)
        [Fact]
        public void DeclanGivesTheCompletedGoalsReward()
        {
            using var run = ShopOnDay(2, save =>
            {
                save.decorationsUnlocked = true;
                // The goal is already complete (progress 5 of 5). Its reward is decoration 9,
                // which the last assert finds as "Trophy".
                save.currentWeeklyGoal = new GoalManager.WeeklyGoalDto { type = GoalManager.GoalType.Reputation, goalAmount = 5, goalProgress = 5, turnLimit = 2, complete = true,
                    currentStreak = 1, decorationId = 9, title = "", description = "" };
            });
            WaitForDeclan(run);
            Assert.Contains("Goal complete!", Talk(run, "Declan O'Regan"));
            Assert.Contains("RewardTitle: Small Decoration", run.Run("show SelectDecorationState"));

            run.Run("point ClaimReward", "wait 0.5", "click", "wait 1");
            Assert.Contains("Enjoy your reward! Now, let's pick this week's goal.", run.Run("show Dialogue"));
            Assert.True(ManagerUtility.GetManager<DecorationManager>().decorations.Single(d => d.name == "Trophy").GetOwned());
        }
    }
}
