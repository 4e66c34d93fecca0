using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace KardboardKings.Tests
{
    // The store's events: booked in the calendar, run on their night.
    public class StoreEventTests : IDisposable
    {
        // A release night's set stays released for the next game, unless the menu locks the sets again as it does before a game
        public void Dispose()
        {
            CardLibraryManager.LockAllSets();
        }

        // A game saved on the given day with the store's events unlocked (written by the game itself, then changed as a later day would have it)
        static GameRun Shop(int turn, Action<SaveUtility.SaveData> set = null)
        {
            string dataPath = GameRun.SavedFirstDay(save =>
            {
                save.gameTurn = turn;
                save.reputation = 80;
                save.balance = 100f;
                save.calendarUnlocked = save.tournamentsUnlocked = save.boosterDraftUnlocked = save.clearanceSaleUnlocked = save.setReleasesUnlocked = true;
                set?.Invoke(save);
            });
            SceneCommunicatorUtility.continueGame = true;
            PlayerPrefs.SetInt(PlayerOptionsManager.PlayerOption.TextSpeed.ToString(), 2);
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
                run.Run("point TournamentButton", "click", "point DayCollider", "click", "point SetSelector(Clone)", "click", "point ConfirmTournament", "click");
                Assert.Contains("SetsSelected: 1/2 Sets selected", run.Run("show TournamentSets"));
                Assert.Contains("SetsMissing", run.Run("show TournamentSets"));

                run.Run("point SetSelector(Clone)#2", "click", "point ConfirmTournament", "click", "wait 1");
                Assert.Contains("LockedMessage: Tournament already booked in", run.Run("show TournamentButton"));
                Assert.Contains("BalanceText: @90.00", run.Run("show BalanceText"));
            }

            using (var poor = Shop(10, save => save.balance = 5f))
            {
                OpenCalendar(poor);
                poor.Run("point TournamentButton", "click", "point DayCollider", "click", "point SetSelector(Clone)", "click", "point SetSelector(Clone)#2", "click",
                    "point ConfirmTournament", "click", "wait 1");
                string calendar = poor.Run("show CalendarState");
                Assert.Contains("SetsSelected: 2/2 Sets selected", calendar);
                Assert.DoesNotContain("already booked", calendar);
                Assert.Contains("BalanceText: @5.00", poor.Run("show BalanceText"));
            }
        }

        // The day run fast (the game's own DaySpeedOverride for today; a shop of no reputation draws few customers) to its evening, then the door and the night summary's next button
        static string Night(GameRun run, bool enter = true)
        {
            if (enter)
            {
                run.Run("wait 3", "point EnterShop", "click", "wait 1");
            }
            var days = UnityEngine.Object.FindObjectOfType<DayEventManager>();
            int turn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
            days.daySpeedOverrides.Add(new Types.DaySpeedOverride { turn = turn, daySpeedMultiplier = 10f, description = "" });
            days.CheckDaySpeedOverride(turn);
            for (int second = 0; second < 40 && ManagerUtility.GetManager<GameTurnManager>().turnState != GameTurnManager.TurnState.Evening; second++)
            {
                run.Run("wait 1");
            }
            return run.Run("point DoorMesh", "point Door", "click", "wait 12", "point NextDay", "click", "wait 1");
        }

        static void TournamentTonight(SaveUtility.SaveData save)
        {
            save.reputation = 0;
            save.upcomingTournament = new Types.Tournament { turnNumber = save.gameTurn - 1, legalSets = CardLibraryManager.GlobalSetList.GetRange(0, 2) };
        }

        // Clicks through the dialogue box until it closes
        static void TalkThrough(GameRun run)
        {
            for (int line = 0; line < 8 && run.Run("show Dialogue").Contains("Line:"); line++)
            {
                run.Run("point Continue", "click", "wait 0.5");
            }
        }

        [Fact]
        public void TheTournamentNightRunsThreeRoundsAndOnlyARightPickGainsReputation()
        {
            using var run = Shop(9, TournamentTonight);
            Night(run);
            run.Run("wait 3");
            Assert.Contains("Kei(Clone)", run.Run("show TournamentSeat3"));
            var reputation = ManagerUtility.GetManager<ReputationManager>();
            for (int round = 1; round <= 3; round++)
            {
                run.Run("point GiuseppeHost", "click", "wait 0.5");
                TalkThrough(run);
                if (run.Run("show ViewDecks") != "")
                {
                    run.Run("point ViewDecks", "click", "wait 0.5");
                }
                Assert.Contains("PickDeck1", run.Run("show DeckComparisonState"));
                int before = reputation.GetReputation();
                run.Run("point PickDeck1", "click", "wait 7");
                string table = run.Run("show TournamentTable");
                bool pickWon = table.Contains("Contestant1Name: Winner!");
                Assert.True(pickWon || table.Contains("Contestant2Name: Winner!"));
                Assert.Equal(pickWon, table.Contains("RepGained: +5"));
                Assert.Equal(before + (pickWon ? 5 : 0), reputation.GetReputation());
            }

            run.Run("point GiuseppeHost", "click", "wait 1");
            Assert.Contains("Line: We have a champion!", run.Run("show Dialogue"));
            TalkThrough(run);
            run.Run("wait 8");
            Assert.Equal(9, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn);
            Assert.Equal(10, SaveUtility.GetSavedData().saveSlots[0].gameTurn);
            Assert.DoesNotContain("Clone", run.Run("show TournamentTable"));
        }

        // A clearance night sells the cheapest cards, as many as the day booked, then the crowd's cutscene plays and the shop goes on the next day
        [Fact]
        public void AClearanceNightSellsTheCheapestCardsThenPlaysItsCutscene()
        {
            using (var booking = Shop(10))
            {
                OpenCalendar(booking);
                booking.Run("point ClearanceNightButton", "click");
                Assert.Contains("CardsSold: x5", booking.Run("show DayCollider"));
                booking.Run("point DayCollider", "click", "wait 1");
                Assert.Contains("LockedMessage: Clearance night already booked in", booking.Run("show ClearanceNightButton"));
            }

            using var run = Shop(9, save => { save.reputation = 0; save.upcomingClearanceSaleTurn = 8; save.upcomingClearanceSaleNCards = 5; });
            run.Run("wait 1");
            List<Types.PhysicalCard> cards = ManagerUtility.GetManager<InventoryManager>().GetPlayerCards();
            Night(run);
            string crowd = run.Run("wait 3", "show ClearanceNightPanel");
            Assert.Contains("SwitchScene CALLED scene:Cutscene", run.Output);
            Assert.Contains("RepCount: +2 Rep!", crowd);
            Assert.Contains("SwitchScene CALLED scene:CafeBaba", run.Run("wait 15"));
            SaveUtility.SaveData saved = SaveUtility.GetSavedData().saveSlots[0];
            Assert.Equal(10, saved.gameTurn);
            Assert.Equal(102.5f, saved.balance);
            Assert.Equal(2, saved.reputation);
            // At the night's prices, the cards kept are the dearest
            string Key(SaveUtility.SavedPhysicalCard card) => $"{card.cardId} {card.mintCondition} {card.shiny}";
            var price = cards.GroupBy(card => Key(new SaveUtility.SavedPhysicalCard(card))).ToDictionary(group => group.Key, group => CardPriceManager.GetCardPrice(group.First()));
            Assert.Equal(cards.Select(card => price[Key(new SaveUtility.SavedPhysicalCard(card))]).OrderBy(p => p).Skip(5), saved.ownedCards.Select(card => price[Key(card)]).OrderBy(p => p));
        }

        // A clearance night with no cards to sell is called off, and the next day gets its own events: Giuseppe's tip for that day, not the last one's
        [Fact]
        public void AClearanceNightWithNoCardsIsCancelledAndTheNextDayHasItsOwnEvents()
        {
            using var run = Shop(5, save => { save.reputation = 0; save.upcomingClearanceSaleTurn = 4; save.upcomingClearanceSaleNCards = 5; save.ownedCards = new SaveUtility.SavedPhysicalCard[0]; });
            run.Run("wait 3", "point EnterShop", "click", "wait 1");
            Assert.Contains("Line: Squawk! You can host tournaments now.", GiuseppeTalk(run));
            Night(run, false);
            Assert.Contains("BlackoutPrimaryText: Clearance Night cancelled because you have no cards to sell", run.Run("show Blackout"));
            Assert.Contains("Line: Squawk! Watch the news: trending cards sell for much more than usual.", GiuseppeTalk(run));
        }

        // Giuseppe's talk, as soon as he has one, read to its end
        static string GiuseppeTalk(GameRun run)
        {
            string talk = "";
            for (int second = 0; second < 60 && !talk.Contains("Line:"); second++)
            {
                talk = run.Run("wait 1", "point Giuseppe", "click", "wait 0.5", "click", "show Dialogue");
            }
            run.Run("point Continue", "click", "wait 0.5");
            return talk;
        }

        // On a release day the night is the party: the guests come, the set is released, talking to Kei and Kevin runs their dialogue
        [Fact]
        public void AReleaseDayNightIsThePartyThatReleasesTheNextSet()
        {
            using var run = Shop(16, save => save.reputation = 0);
            Night(run);
            run.Run("wait 3");
            string party = run.Run("show PartyGroup1");
            Assert.Contains("Kei(Clone)", party);
            Assert.Contains("Kevin(Clone)", party);
            Assert.Contains("MiniNotification: Shadow Circus has been released!", run.Run("show MiniNotification"));
            Assert.Contains(CardLibraryManager.GetReleasedSets(), set => set.name == "Shadow Circus");

            run.Run("point PartyTalk", "click", "wait 1");
            Assert.Contains("Line: Kevin and I queued all afternoon for the new set!", run.Run("show Dialogue"));
            run.Run("point Option0", "click", "wait 1");
            Assert.Contains("Line: We will. I'm opening my first booster right now!", run.Run("show Dialogue"));
            Assert.DoesNotContain("PartyTalk", run.Run("show PartyGroup1"));
            TalkThrough(run);
            run.Run("wait 8");
            Assert.Equal(16, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn);
            Assert.DoesNotContain("Clone", run.Run("show PartyFloor"));
        }

        // A story day's night saves and plays its cutscene, which goes back to the shop on the next day
        [Fact]
        public void AScheduledDayPlaysItsCutsceneAfterSaving()
        {
            using var run = Shop(23, save => save.reputation = 0);
            Night(run);
            run.Run("wait 1");
            Assert.Contains("SwitchScene CALLED scene:Cutscene", run.Output);
            Assert.Equal(CutsceneManager.Cutscene.MarlowePhantomMaskMeeting, SceneCommunicatorUtility.cutsceneToLoad);
            Assert.Equal(24, SaveUtility.GetSavedData().saveSlots[0].gameTurn);
            Assert.Contains("Line: The Phantom Mask has been selling cards", run.Run("wait 2", "show Dialogue"));
            run.Run("point Option0", "click", "wait 1", "point Continue", "click", "wait 4");
            Assert.Contains("SwitchScene CALLED scene:CafeBaba", run.Output);
        }

        // A day that gained enough reputation, long enough after the last beach day, ends on the beach with its matching node
        [Fact]
        public void ADayOfGreatReputationEndsOnTheBeach()
        {
            using var run = Shop(9, save => { save.reputation = 0; save.daysSinceBeachScene = 4; });
            run.Run("wait 3", "point EnterShop", "click", "wait 1");
            ManagerUtility.GetManager<ReputationManager>().AddReputation(10);
            Night(run);
            run.Run("wait 1");
            Assert.Equal(CutsceneManager.Cutscene.BeachScene, SceneCommunicatorUtility.cutsceneToLoad);
            Assert.Equal(BeachSceneManager.BeachSceneType.GainRep, SceneCommunicatorUtility.beachSceneType);
            Assert.Contains("Line: Everyone in town", run.Run("wait 2", "show Dialogue"));
        }

        // Two nights on one day: the set release comes before a tournament, a tournament before a clearance night, a clearance night before a story cutscene
        [Fact]
        public void TheNightsOfOneDayComeInTheirOrder()
        {
            using (var run = Shop(16, TournamentTonight))
            {
                Night(run);
                run.Run("wait 3");
                Assert.Contains("Kei(Clone)", run.Run("show PartyGroup1"));
                Assert.DoesNotContain("Clone", run.Run("show TournamentSeat0"));
            }
            using (var run = Shop(9, save => { TournamentTonight(save); save.upcomingClearanceSaleTurn = 8; save.upcomingClearanceSaleNCards = 5; }))
            {
                Night(run);
                run.Run("wait 3");
                Assert.Contains("Clone", run.Run("show TournamentSeat0"));
                Assert.DoesNotContain("SwitchScene CALLED scene:Cutscene", run.Output);
            }
            using (var run = Shop(23, save => { save.reputation = 0; save.upcomingClearanceSaleTurn = 22; save.upcomingClearanceSaleNCards = 5; }))
            {
                Night(run);
                run.Run("wait 1");
                Assert.Equal(CutsceneManager.Cutscene.ClearanceNight, SceneCommunicatorUtility.cutsceneToLoad);
            }
        }

        // A draft is booked (at the discount, for the set to be released) and paid; its night deals twelve boosters of the draft's set
        // between the player and three guests, whose talk starts it; the picked booster goes to be opened, each guest takes one
        [Fact]
        public void ABoosterDraftIsBookedAndPaidAndItsNightDealsTheBoosters()
        {
            using (var booking = Shop(10))
            {
                OpenCalendar(booking);
                booking.Run("point BoosterDraftButton", "click", "point DayCollider", "click", "wait 0.5");
                Assert.Contains("DraftSet: Set: Shadow Circus", booking.Run("show BoosterDraftBooking"));
                booking.Run("point ConfirmBoosterDraft", "click", "wait 1");
                Assert.Contains("LockedMessage: Booster draft already booked in", booking.Run("show BoosterDraftButton"));
                Assert.Contains("BalanceText: @60.00", booking.Run("show BalanceText"));
            }

            using var run = Shop(9, save => { save.reputation = 0; save.upcomingBoosterDraftTurn = 8; save.upcomingBoosterDraftSet = CardLibraryManager.GlobalSetList[2]; });
            Night(run);
            run.Run("wait 3");
            string table = run.Run("show DraftTable");
            Assert.Equal(12, table.Split("BoosterName: Sun Spirits").Length - 1);
            Assert.Equal(3, table.Split("(Clone)").Length - 1);

            run.Run("point StartDraft", "click", "wait 1");
            Assert.Contains("Line: ", run.Run("show Dialogue"));
            for (int guest = 0; guest < 3; guest++)
            {
                TalkThrough(run);
                run.Run("wait 1");
            }
            Assert.Contains("BoosterDraftSelectionState", run.Run("show Canvas"));
            run.Run("point DraftBooster", "click", "wait 3");
            Assert.Equal(8, run.Run("show DraftBoosters").Split("DraftBooster\n").Length - 1);
            int owned = ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count;
            string cards = run.Run("point MailBooster(Clone)", "move 600 600", "down", "wait 0.5", "move 600 100", "wait 1", "up", "wait 3", "show MailState");
            Assert.Equal(4, cards.Split("CardTitle: ").Length - 1);
            run.Run("point MailCard(Clone)", "wait 1", "click", "wait 2");
            Assert.Equal(owned + 1, ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count);
        }
    }
}
