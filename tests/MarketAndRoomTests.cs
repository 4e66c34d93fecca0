/*
 * Builds shop runs at three tutorial stages, each helper extending the one before: the first
 * morning, after the welcome, and after the second lesson. Tests then mix the Player's commands
 * with direct calls to managers fetched through ManagerUtility, to set up state that would take
 * many in-game days. They check both the scene dumps and the managers' own state. BanlistUtility
 * and SceneCommunicatorUtility hold static state shared across runs, so it is reset when a shop
 * opens and restored after a ban. Nth turns a found GameObject into the name#k form the Player
 * points by.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Types;

namespace KardboardKings.Tests
{
    // The shop's market information and its room: the news, price events, a card's preview and chart, the magazine, the calendar,
    // the binder, decoration mode and the radio, each driven through the cafeBaba builder with the Player's commands.
    public class MarketAndRoomTests
    {
        // A new game's first morning, as the main menu's New Game starts it: into the shop from its front
        static GameRun Shop()
        {
            // Clearing continueGame makes the scene take the new-game path instead of loading a
            // save.
            SceneCommunicatorUtility.continueGame = false;
            SceneCommunicatorUtility.kingOfGamesEnabled = false;
            BanlistUtility.LoadBanlist(new int[0]); // as a fresh launch: no card banned by an earlier run's nights
            var run = new GameRun("cafeBaba");
            // The waits let the arrival and the entrance finish before and after the click.
            run.Run("wait 2", "point EnterShop", "click", "wait 1");
            return run;
        }

        // Giuseppe's welcome, clicked through: the news opens up
        static GameRun ShopAfterWelcome()
        {
            GameRun run = Shop();
            // The waits let the character walk up and the dialogue open before the lines are
            // clicked through.
            run.Run("wait 6", "point Giuseppe", "click", "wait 3");
            Continue(run, 2);
            return run;
        }

        // The news read, the laptop visited and Giuseppe's second lesson clicked through: the collection and the calendar open up
        static GameRun ShopAfterTutorial()
        {
            GameRun run = ShopAfterWelcome();
            // The steps run in order: the news post is clicked while S is held, then the laptop is
            // opened and left back to the room, then the second lesson is opened. Each wait lets
            // the previous transition finish.
            run.Run("hold S", "frames 2", "point NewsPost(Clone)", "click", "release S", "wait 1", "point Laptop", "click", "wait 2",
                "point ExitToRoom", "click", "wait 2", "point Giuseppe", "click", "wait 3");
            Continue(run, 2);
            return run;
        }

        static void Continue(GameRun run, int lines)
        {
            for (int i = 0; i < lines; i++)
            {
                // The cursor moves to BalanceText first so that each pass points at Continue
                // afresh.
                run.Run("point BalanceText", "point Continue", "click", "wait 2");
            }
        }

        // The name the Player points at this object by: its name and its place among the active objects of that name
        static string Nth(GameObject target)
        {
            // The position is counted among active objects of the same name, in SceneObjects
            // order, plus one. The third active CalendarIcon becomes "CalendarIcon#3". An object
            // not found gives IndexOf -1 and so "#0".
            return target.name + "#" + (EngineHost.SceneObjects().Where(g => g.activeInHierarchy && g.name == target.name).ToList().IndexOf(target) + 1);
        }

        [Fact]
        public void TheNewsOpenedFromItsAnchorShowsTheDaysPriceEventRevealsItWhenSelectedAndClosesAsTheCursorLeaves()
        {
            using GameRun run = ShopAfterWelcome();
            var prices = ManagerUtility.GetManager<ChangeCardPriceManager>();
            // On the first morning exactly one phone event exists, and Single fails the test
            // otherwise.
            GlobalEvent news = prices.GetPhoneEvents().Single();
            Assert.False(news.seen);

            string feed = run.Run("point NewsAnchor", "click", "show News");
            Assert.Contains("EventText: " + news.eventText, feed);
            run.Run("point NewsPost(Clone)", "click", "wait 1");
            Assert.True(news.seen);
            // Selecting the post is what marks the event seen and raises the manager's seen count.
            Assert.Equal(1, prices.NSeenEvents);

            // Opened from its anchor, the feed closes as the cursor leaves it, and the tutorial goes on to the laptop
            Assert.DoesNotContain("NewsFeed", run.Run("point NewsHoverClose", "point BalanceText", "wait 1", "show News"));
            Assert.Contains("HomePage", run.Run("point Laptop", "click", "wait 1", "show LaptopState"));
        }

        [Fact]
        public void AnEventMovesThePricesOfTheCardsItNamesAndTheOthersOnlyDrift()
        {
            using GameRun run = Shop();
            var prices = ManagerUtility.GetManager<ChangeCardPriceManager>();
            int turn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
            // The first price-change template that picks colours is used, so the event names cards
            // by colour.
            GlobalEventTemplate template = prices.globalEventTemplates.First(t => t.category == GlobalEventCategory.PriceChanges && t.nColoursToSelect > 0);
            GlobalEvent colourEvent = GlobalEventManager.GenerateGlobalEventFromTemplate(template, turn, 0, prices.OngoingEvents);
            colourEvent.turnNumber = turn;
            // Replacing the ongoing list leaves this event as the only one that can move prices
            // this turn.
            prices.OngoingEvents = new System.Collections.Generic.List<GlobalEvent> { colourEvent };
            var released = CardLibraryManager.GetReleasedCards();
            // Prices are snapshotted per card id before the change so each card can be compared
            // with its own starting price.
            var before = released.ToDictionary(c => c.id, c => CardPriceManager.GetCardPrice(c.id));

            prices.GlobalEventPriceChanges();

            Assert.NotEmpty(colourEvent.priceChanges);
            foreach (Card card in released)
            {
                EventPriceChange change = colourEvent.priceChanges.FirstOrDefault(p => p.card.id == card.id);
                decimal after = CardPriceManager.GetCardPrice(card.id);
                if (change != null)
                {
                    // a price event moves a card by its proportion of its rarity's base price
                    decimal basePrice = (decimal)BalanceUtility.GetFloatValue("base" + card.rarity + "Price");
                    // The expected price is before + (amount - 1) × base price. With an amount of
                    // 1.2 on a base price of 2.00, the card should rise by 0.40, and 0.05 is
                    // allowed for drift.
                    Assert.True(System.Math.Abs(before[card.id] + ((decimal)change.amount - 1m) * basePrice - after) <= 0.05m, card.name + " did not move by its event");
                    // This template's events only raise prices, so each named card must end above
                    // where it started.
                    Assert.True(after > before[card.id]);
                }
                else
                {
                    Assert.True(System.Math.Abs(after - before[card.id]) <= 0.05m, card.name + " moved by more than the drift");
                }
            }
            // Once applied, the event is listed among the past phone events.
            Assert.Contains(colourEvent, prices.GetPastPhoneEventsEvents());
        }

        [Fact]
        public void ABanEventBansItsCardAtNightAndTheMagazineListsIt()
        {
            using GameRun run = Shop();
            var prices = ManagerUtility.GetManager<ChangeCardPriceManager>();
            int turn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
            GlobalEventTemplate template = prices.globalEventTemplates.First(t => t.CardsBeingAddedToBanList());
            // The template's own index in the list is passed here, unlike the colour event, which
            // passes 0.
            GlobalEvent ban = GlobalEventManager.GenerateGlobalEventFromTemplate(template, turn, prices.globalEventTemplates.IndexOf(template), prices.OngoingEvents);
            ban.turnNumber = turn;
            prices.OngoingEvents = new System.Collections.Generic.List<GlobalEvent> { ban };
            Card banned = ban.specificCardsAffected.Single();
            Assert.Contains(banned.name, ban.eventText);
            // The banlist is static and outlives the run, so the finally block empties it even if
            // an assertion fails.
            try
            {
                prices.GlobalEventPriceChanges();
                // Applying the night's events puts exactly the named card on the banlist.
                Assert.Equal(new[] { banned.id }, BanlistUtility.Banlist);

                string magazine = run.Run("point CardList", "click", "wait 1", "show Tabs");
                Assert.Contains("Tab(Clone): Banlist", magazine);
                // With a ban the magazine gains a Banlist tab, reached here as the third active
                // tab.
                Assert.Contains("titleGO: " + banned.name, run.Run("point Tab(Clone)#3", "click", "show Page"));
            }
            finally
            {
                BanlistUtility.LoadBanlist(new int[0]);
            }
        }

        [Fact]
        public void HoveringACardShowsItsPreviewAndSelectingItItsPriceChart()
        {
            using GameRun run = ShopAfterTutorial();
            // Holding Q brings up the owned-card tiles that the next lookup searches for.
            run.Run("hold Q", "frames 2");
            GameObject tile = EngineHost.SceneObjects().First(g => g.activeInHierarchy && g.GetComponent<CardOwnedButton>() != null);
            PhysicalCard card = tile.GetComponent<CardOwnedButton>().cardUiElement.GetComponent<CardImageHandler>().GetPhysicalCard();

            string preview = run.Run("point " + Nth(tile), "show CardPreview");
            Assert.Contains("CardTitle: " + card.card.name, preview);
            Assert.Contains("MarketPrice: " + ToTextUtilities.GetMoneyToString(CardPriceManager.GetCardPrice(card), false, true), preview);

            string chart = run.Run("click", "show PriceChart");
            // The show dump lists one object per line, so counting the PricePoint lines counts
            // points. There is one per rendered past turn plus today, which is turnsToRender + 1.
            Assert.Equal(CardDisplayManager.turnsToRender + 1, chart.Split('\n').Count(l => l.Trim() == "PricePoint(Clone)"));
            Assert.Contains("TickLabel: Today", chart);
        }

        [Fact]
        public void TheMagazineShowsItsCoverThenTurnsToItsSectionsPagesAndThePadsBackClosesIt()
        {
            using GameRun run = Shop();
            string cover = run.Run("point CardList", "click", "wait 1", "show MagazineState");
            Assert.Contains("CoverTitle: Kard Monthly", cover);
            Assert.Contains("Tab(Clone): Sets", cover);
            // Without a ban the cover has no Banlist tab, which the ban test relies on gaining.
            Assert.DoesNotContain("Tab(Clone): Banlist", cover);

            Assert.Contains("EditorialText", run.Run("point NextPage", "click", "show Page"));
            // The second tab opens the sets section, whose first page names the first released
            // set.
            string sets = run.Run("point Tab(Clone)#2", "click", "show Page");
            Assert.Contains("SetName: " + CardLibraryManager.GetReleasedSets()[0].name, sets);
            Assert.Contains("EditorialText", run.Run("point PreviousPage", "click", "show Page"));

            // The pad's Back closes it, and the pad's input throws nothing in the room
            Assert.DoesNotContain("Exception", run.Run("button BackButton", "wait 1"));
            Assert.Equal(UIStateManager.UIStateType.RoomState, ManagerUtility.GetManager<UIStateManager>().GetCurrentState());
        }

        [Fact]
        public void TheCalendarMarksTheMonthsEventsAndMovesBetweenMonths()
        {
            using GameRun run = ShopAfterTutorial();
            string january = run.Run("point Calendar", "click", "wait 1", "show CalendarState");
            Assert.Contains("MonthName: January", january);
            // January shows 28 day cells, counted the same way as the chart's price points.
            Assert.Equal(28, january.Split('\n').Count(l => l.Trim() == "CalendarDay(Clone)"));
            Assert.Contains("NextMonth", january);
            // On the first month only NextMonth is offered.
            Assert.DoesNotContain("PreviousMonth", january);

            // The news read on day 1 is marked two days after it, its tooltip its calendar text
            GlobalEvent news = ManagerUtility.GetManager<ChangeCardPriceManager>().GetPhoneEvents().Single();
            // The icon is picked by its tooltip text, which ties it to this event rather than to
            // any other mark.
            GameObject icon = EngineHost.SceneObjects().First(g => g.activeInHierarchy && g.name == "CalendarIcon"
                && g.GetComponent<ZenneTix.CalendarIcon>().tooltipText == news.calendarText);
            // The half-second wait gives the tooltip time to appear while the cursor rests on the
            // icon.
            Assert.Contains("TooltipBodyText: " + news.calendarText, run.Run("point " + Nth(icon), "wait 0.5", "show Tooltip"));

            string february = run.Run("point NextMonth", "click", "show CalendarState");
            Assert.Contains("MonthName: February", february);
            Assert.Contains("PreviousMonth", february);
            Assert.Contains("MonthName: January", run.Run("point PreviousMonth", "click", "show CalendarState"));
        }

        [Fact]
        public void DroppingAMintCardOfTheOpenSetInTheBinderPlacesIt()
        {
            using GameRun run = ShopAfterTutorial();
            // Unlocking directly skips the in-game lesson that would otherwise unlock the binder.
            ManagerUtility.GetManager<CardBinderManager>().BinderUnlocked = true; // as Giuseppe's binder lesson does
            var inventory = ManagerUtility.GetManager<InventoryManager>();
            // A mint card is taken because the other binder test shows a used card is refused.
            PhysicalCard card = inventory.GetPlayerCards().First(c => c.condition == CardCondition.Mint);
            string opened = run.Run("point Binder", "click", "wait 1", "show BinderBook");
            Assert.DoesNotContain("Exception", opened);
            Assert.DoesNotContain("NextSet", opened); // on its cover, the last page
            var binder = ManagerUtility.GetManager<CardBinderManager>();
            var sets = CardLibraryManager.GetReleasedSets();
            int target = sets.FindIndex(s => s.id == CardLibraryManager.GetSetForCard(card.card).id);
            // Each step moves one set toward the card's set. From the cover, where CurrentSetPage
            // is null and page is -1, the step goes back. With three sets and a target of 0, the
            // cover goes back to set 2, then 1, then 0. The bound of 2 × count + 4 stops the loop
            // if navigation never reaches the target.
            for (int i = 0; i < 2 * sets.Count + 4 && binder.CurrentSetPage?.id != sets[target].id; i++)
            {
                int page = binder.CurrentSetPage == null ? -1 : sets.FindIndex(s => s.id == binder.CurrentSetPage.id);
                run.Run("point BalanceText", page >= 0 && page < target ? "point NextSet" : "point PreviousSet", "click", "frames 2");
            }
            Assert.Equal(CardLibraryManager.GetSetForCard(card.card).id, binder.CurrentSetPage.id);

            run.Run("hold Q", "frames 2");
            // The tile is matched by reference to the chosen PhysicalCard, not by card id, so a
            // second copy is never dragged.
            GameObject tile = EngineHost.SceneObjects().First(g => g.activeInHierarchy && g.GetComponent<CardOwnedButton>()?.cardUiElement.GetComponent<CardImageHandler>().GetPhysicalCard() == card);
            // A slot matches either as an empty slot showing the card or as one already holding a
            // copy of it.
            GameObject slot = binder.renderedCards.First(c => c.GetComponent<WorldCardHandler>().GetCard()?.id == card.card.id || c.GetComponent<WorldCardHandler>().GetPhysicalCard()?.card.id == card.card.id).gameObject;
            // The drag is down on the tile, a wait, a move to the slot, then up. Q is released
            // only after the drop.
            string page1 = run.Run("point " + Nth(tile), "down", "wait 0.5", "point " + Nth(slot), "up", "release Q", "wait 1", "show BinderPages");

            Assert.Contains(card, inventory.GetBinderCards());
            Assert.DoesNotContain(card, inventory.GetPlayerCards());
            // The set counter on the page now counts this one card.
            Assert.Contains("1/26 Cards Collected", page1);
        }

        [Fact]
        public void TheBinderRefusesAUsedCardAndTakesAShinyCopyForAPlainOne()
        {
            using GameRun run = ShopAfterTutorial();
            ManagerUtility.GetManager<CardBinderManager>().BinderUnlocked = true;
            run.Run("point Binder", "click", "wait 1");
            var inventory = ManagerUtility.GetManager<InventoryManager>();
            // The first rendered slot with a card is one the binder expects but does not yet hold.
            CardInBinderHandler slot = ManagerUtility.GetManager<CardBinderManager>().renderedCards.First(c => c.GetComponent<WorldCardHandler>().GetCard() != null);
            Card card = slot.GetComponent<WorldCardHandler>().GetCard();
            // The three copies are alike except for condition and the last flag, the shiny one.
            PhysicalCard used = CardLibraryManager.GeneratePhysicalCard(card, CardCondition.Used, 1m, false, false);
            PhysicalCard plain = CardLibraryManager.GeneratePhysicalCard(card, CardCondition.Mint, 1m, false, false);
            PhysicalCard shiny = CardLibraryManager.GeneratePhysicalCard(card, CardCondition.Mint, 1m, false, true);

            slot.TryAddCardToBinder(used);
            Assert.DoesNotContain(used, inventory.GetBinderCards());
            slot.TryAddCardToBinder(plain);
            Assert.Contains(plain, inventory.GetBinderCards());
            slot.TryAddCardToBinder(shiny);
            Assert.Contains(shiny, inventory.GetBinderCards());
            // The shiny copy takes the place of the plain one, which goes back to the player's
            // cards instead of being lost.
            Assert.DoesNotContain(plain, inventory.GetBinderCards());
            Assert.Contains(plain, inventory.GetPlayerCards());
        }

        // The decorations the open selector offers
        static string[] Offered(DecorationManager decorations)
        {
            // Reads the names of the selector entries that are currently children of the scrolling
            // section.
            return decorations.decorationSelectorScrollingSection.GetComponentsInChildren<ZenneTix.DecorationSelector>().Select(s => s.GetDecoration().name).ToArray();
        }

        [Fact]
        public void DecorationModePlacesSwitchesAndRemovesDecorationsOfEachSpotsCategory()
        {
            using GameRun run = Shop();
            var decorations = ManagerUtility.GetManager<DecorationManager>();
            // Unlocking directly stands in for the reward that would otherwise unlock decoration
            // mode.
            decorations.SetDecorationsUnlocked(true); // as Declan's first reward does
            run.Run("point DecorationMode", "click", "wait 1");
            Assert.Equal(UIStateManager.UIStateType.EditDecorationsState, ManagerUtility.GetManager<UIStateManager>().GetCurrentState());

            // A small spot's selector holds only the owned small decorations: the poster and the arcade machine are not offered there
            string selector = run.Run("point SmallSpot", "click", "show DecorationSelector");
            Assert.Equal(new[] { "Cactus" }, Offered(decorations));
            Assert.Contains("RemoveFromSpot", selector);

            Assert.Contains("Cactus(Clone)", run.Run("point DecorationChoice(Clone)", "click", "show SmallSpot"));
            // FloorSwitch opens the floor's selector, and its second choice replaces the wooden
            // floor with the tiled one.
            string floor = run.Run("point FloorSwitch", "click", "point DecorationChoice(Clone)#2", "click", "show Floor");
            Assert.Contains("TiledFloor", floor);
            Assert.DoesNotContain("WoodenFloor", floor);
            Assert.DoesNotContain("Cactus(Clone)", run.Run("point RemoveDecoration", "click", "show SmallSpot"));
            // Removing the cactus also clears its in-room flag, not just the object in the spot.
            Assert.False(decorations.decorations.First(d => d.name == "Cactus").GetInRoom());
        }

        [Fact]
        public void AClaimedDecorationIsOwnedAndOfferedOnItsSpot()
        {
            using GameRun run = Shop();
            var decorations = ManagerUtility.GetManager<DecorationManager>();
            decorations.SetDecorationsUnlocked(true);
            Types.Decoration arcade = decorations.decorations.First(d => d.name == "Arcade Machine");
            Assert.Contains(decorations.MarketplaceDecorations, l => l.decoration.id == arcade.Id); // on sale in the decoration shop
            // Before it is claimed, the arcade machine lights no highlight on the big spot.
            Assert.DoesNotContain("Highlight", run.Run("point DecorationMode", "click", "wait 1", "show BigSpot"));

            // claimed as a parcel from the decoration shop, Declan's reward or the Queen's letter claim it
            decorations.ClaimDecoration(arcade, true);
            // This click toggles decoration mode back off, since the earlier click turned it on.
            // The claim only shows when the mode is entered again.
            run.Run("point DecorationMode", "click", "wait 1");
            Assert.Equal(UIStateManager.UIStateType.RoomState, ManagerUtility.GetManager<UIStateManager>().GetCurrentState());
            Assert.Contains("Highlight", run.Run("point DecorationMode", "click", "wait 1", "show BigSpot"));
            run.Run("point BigSpot", "click");
            Assert.True(arcade.GetOwned());
            // The big spot's selector offers only the claimed machine.
            Assert.Equal(new[] { "Arcade Machine" }, Offered(decorations));
        }

        [Fact]
        public void ASelectedRadioSwitchesToAnotherStation()
        {
            using GameRun run = Shop();
            string before = run.Run("show RadioSpeaker");
            string after = run.Run("point RadioDial", "click", "wait 2", "show RadioSpeaker");
            Assert.Contains("(playing Track", before);
            Assert.Contains("(playing Track", after);
            // Both dumps report a playing track, and their difference shows the dial changed
            // station.
            Assert.NotEqual(before, after);
        }
    }
}
