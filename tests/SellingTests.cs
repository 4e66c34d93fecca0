using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace KardboardKings.Tests
{
    // Selling in the shop: the collection, the sale stands, the price tags, the customers, the counter, the bargain bin, rush hour.
    // The runs continue a save of a first day (written by the game's own save) moved on to the second Sunday (no chatty customer
    // comes the day before the quiet Monday), with the mechanics that later days unlock.
    public class SellingTests
    {
        static string SavedShop(Action<SaveUtility.SaveData> change)
        {
            return GameRun.SavedFirstDay(data =>
            {
                // Turn 9, with the collection and tags already unlocked as on later days.
                data.gameTurn = 9;
                data.collectionUnlocked = true;
                data.tagsUnlocked = true;
                // Pushes rush hour past these runs. RushHourToday sets it to 8 for the tests that
                // need it.
                data.nextDayForRushHour = 20;
                // The AlwaysBuy tag is added to the owned tags; the MustGo listings rely on it.
                data.ownedTags = data.ownedTags.Append(ManagerUtility.GetManager<TagManager>().tags.First(t => t.effect == Types.TagEffect.AlwaysBuy)).ToArray();
                change(data);
            });
        }

        // Continues the save into the shop, as the main menu's Continue does, and walks in
        static GameRun Continue(Action<SaveUtility.SaveData> change = null)
        {
            string dataPath = SavedShop(change ?? (data => { }));
            // The flag is only on while the run is built and turned off right after. This class
            // has no Dispose to reset it.
            SceneCommunicatorUtility.continueGame = true;
            var run = new GameRun("cafeBaba", dataPath);
            SceneCommunicatorUtility.continueGame = false;
            run.Run("point EnterShop", "click", "wait 1");
            return run;
        }

        static string[] TileNames(string shown)
        {
            // A tile's name is the text after the first ':' on its titleGO line.
            return shown.Split('\n').Where(l => l.Contains("titleGO:")).Select(l => l.Split(':')[1].Trim()).ToArray();
        }

        [Fact]
        public void TheCollectionOpensWithATilePerCardSortsMarksFavouritesAndCloses()
        {
            using var run = Continue(data => data.favouriteCards = new[] { data.ownedCards[0] });
            run.Run("point CollectionAnchor", "click");
            Assert.DoesNotContain("CollectionAnchor", run.Run("show CollectionAnchor"));
            string shown = run.Run("show Collection");
            string[] tiles = TileNames(shown);
            Assert.Equal(ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count, tiles.Length);
            Assert.Contains("SortText: Sorted by Power/Rarity", shown);
            Assert.Contains("favouriteIndicator", shown);

            run.Run("key Y", "frames 1");
            shown = run.Run("show Collection");
            Assert.Contains("SortText: Sorted by Colour", shown);
            Assert.NotEqual(tiles, TileNames(shown));
            // Sorting by colour reorders the tiles but keeps the same set.
            Assert.Equal(tiles.OrderBy(t => t), TileNames(shown).OrderBy(t => t));

            run.Run("point CloseCollection", "click");
            Assert.Contains("CollectionAnchor", run.Run("show CollectionAnchor"));
        }

        static Types.PhysicalCard OnStand(int stand)
        {
            var forSale = ManagerUtility.GetManager<CardsForSaleManager>();
            // Stands are numbered from 1. An empty stand's listing is null, and so is the card
            // returned.
            return forSale.GetListingDictionary()[forSale.cardDisplays[stand - 1]]?.card;
        }

        static string MarketPrice(Types.PhysicalCard card, float modifier = 1f)
        {
            decimal price = CardPriceManager.GetCardPrice(card.card.id, card.condition, card.shiny);
            // Rounds to 5 cents; Math.Round on a decimal rounds halves to even. With the 1.25
            // modifier, 2.00 becomes 2.50 and 50 / 20 gives 2.50. 1.01 becomes 1.2625, then 25.25,
            // rounded to 25, giving 1.25.
            return ToTextUtilities.GetMoneyToString(Math.Round(price * (decimal)modifier * 20) / 20);
        }

        [Fact]
        public void ACardDraggedOrRightClickedOntoAStandIsListedAtItsMarketPriceAndItsRemoveButtonTakesItBack()
        {
            using var run = Continue();
            run.Run("point CollectionAnchor", "click");
            string[] tiles = TileNames(run.Run("show CollectionCards"));
            // A drag is a press on the tile and a release over the stand. The extra frame lets the
            // drop be handled.
            run.Run("point CardTile(Clone)#1", "down", "point Stand1", "up", "frames 1");
            Types.PhysicalCard first = OnStand(1);
            string stand = run.Run("show Stand1");
            Assert.Contains("CardTitle: " + tiles[0], stand);
            Assert.Contains("Price: " + MarketPrice(first), stand);
            // The listed card leaves the collection, and the rest keep their order.
            Assert.Equal(tiles.Skip(1), TileNames(run.Run("show CollectionCards")));

            // A right click lists on the next empty stand, here Stand 2.
            run.Run("point CardTile(Clone)#1", "rclick");
            Types.PhysicalCard second = OnStand(2);
            Assert.Contains("Price: " + MarketPrice(second), run.Run("show Stand2"));
            string[] left = TileNames(run.Run("show CollectionCards"));
            Assert.Equal(tiles.Length - 2, left.Length);

            // A card dropped on a taken stand sends the one there back to the collection
            run.Run("point CardTile(Clone)#1", "down", "point Stand1", "up", "frames 1");
            Assert.NotSame(first, OnStand(1));
            Assert.False(ManagerUtility.GetManager<CardsForSaleManager>().CardInListings(first));

            run.Run("point Stand2Remove", "click");
            Assert.Null(OnStand(2));
            Assert.DoesNotContain("CardTitle", run.Run("show Stand2"));
            run.Run("point CollectionAnchor", "click");
            Assert.Equal(tiles.Length - 1, TileNames(run.Run("show CollectionCards")).Length);
        }

        [Fact]
        public void ATagDroppedOnAListedStandPricesItsCardByTheTagRoundedToFiveCentsAndShowsOnItsHover()
        {
            using var run = Continue();
            run.Run("point CollectionAnchor", "click", "point CardTile(Clone)#1", "rclick");
            Types.PhysicalCard card = OnStand(1);
            run.Run("hold A", "frames 1");
            Assert.Contains("HotTag", run.Run("show TagMenu"));
            run.Run("point HotTag", "down", "point Stand1", "up", "release A", "frames 1");
            Assert.Contains("Price: " + MarketPrice(card, 1.25f), run.Run("show Stand1"));
            Assert.Equal("Hot", ManagerUtility.GetManager<CardsForSaleManager>().GetCardListing(card).GetTag().name);

            // Hovered, the tagged stand shows its card with its tag's name and effect
            string hovered = run.Run("point Stand2", "point Stand1", "frames 1");
            Assert.DoesNotContain("Exception", hovered);
            Assert.Contains("CardTitle: " + card.card.name, hovered = run.Run("show CardHoverClone"));
            Assert.Contains("TagName: Hot", hovered);
            Assert.Contains("TagDescription: Draws customers first", hovered);
        }

        // Rush hour falls today: its customers come in as the shop opens, before the day's others
        static void RushHourToday(SaveUtility.SaveData data)
        {
            data.nextDayForRushHour = 8;
        }

        static List<Types.CustomerInStore> Customers()
        {
            return ManagerUtility.GetManager<CustomerManager>().GetCustomersInStore();
        }

        static void RunUntil(GameRun run, Func<bool> done, string step = "wait 1")
        {
            // Up to 60 steps, then asserts that the condition was met.
            for (int i = 0; i < 60 && !done(); i++)
            {
                run.Run(step);
            }
            Assert.True(done());
        }

        // The card's price against the median card of its rarity, as a customer weighs it
        static decimal PriceIndex(Types.PhysicalCard card)
        {
            // A ratio: a card priced 20 against a median of 5 gives 4.
            return CardPriceManager.GetCardPrice(card.card.id, card.condition, card.shiny)
                / CardPriceManager.GetCardPrice(CardLibraryManager.GetMedianCardByPrice(card.card.rarity).id, card.condition, card.shiny);
        }

        // Puts the collection's first card that fits on the next empty stand (right click), with a tag if given; returns it
        static Types.PhysicalCard List(GameRun run, int stand, Func<Types.PhysicalCard, bool> fits, string tag = null)
        {
            // Q is held while a tile is picked and released afterwards.
            run.Run("hold Q", "frames 1");
            List<GameObject> tiles = EngineHost.SceneObjects().Where(o => o.activeInHierarchy && o.name == "CardTile(Clone)").ToList();
            // FindIndex gives -1 when no card fits, so 0 means none. Tile numbers start at 1.
            int tile = tiles.FindIndex(t => fits(t.GetComponentInChildren<CardImageHandler>().GetPhysicalCard())) + 1;
            if (tile == 0)
            {
                run.Run("release Q");
                return null;
            }
            run.Run("point CardTile(Clone)#" + tile, "rclick", "release Q");
            if (tag != null)
            {
                // Holding A brings up the tag menu; the tag is dragged from it onto the stand.
                run.Run("hold A", "frames 1", "point " + tag + "Tag", "down", "point Stand" + stand, "up", "release A", "frames 1");
            }
            return OnStand(stand);
        }

        static Types.CustomerInStore AtCounter()
        {
            // At the counter means carrying a card, waiting to be served, at a checkout waypoint.
            return Customers().FirstOrDefault(c => c.carryingCard != null && c.Routine == Types.CustomerRoutine.WaitingToBeServed && c.currentWaypoint.category == Types.WaypointCategory.Checkout);
        }

        [Fact]
        public void ACustomerTakesTheCardFromItsStandToTheCounter()
        {
            using var run = Continue(RushHourToday);
            Types.PhysicalCard card = List(run, 1, c => true);
            run.Run("point Clock", "click");
            RunUntil(run, () => Customers().Any(c => c.carryingCard != null));
            Assert.DoesNotContain("CardTitle", run.Run("show Stand1"));
            Assert.DoesNotContain(card, ManagerUtility.GetManager<InventoryManager>().GetPlayerCards());
            RunUntil(run, () => AtCounter() != null);
            Assert.Contains("cardTitle: " + card.card.LocalisedName, run.Run("show Customer(Clone)"));
        }

        [Fact]
        public void ACustomerLeavesACardPricedFarAboveTheMedianAndTakesOneTaggedAlwaysBuy()
        {
            using var run = Continue(data =>
            {
                RushHourToday(data);
                data.cardPrices[data.ownedCards[0].cardId.ToString()] *= 20; // a card whose price soared
            });
            // The first card of the day always sells: the customer creator tag sends the first customer to it
            List(run, 1, c => PriceIndex(c) < 4, "Crowd");
            // Still far above the median at half price: only the AlwaysBuy tag sells it
            Types.PhysicalCard mustGo = List(run, 2, c => PriceIndex(c) / 2 >= 2, "MustGo");
            // Stand 3's card must stay unsold through the refusals.
            Types.PhysicalCard dear = List(run, 3, c => PriceIndex(c) * 3 >= 2, "Collector");
            Assert.NotNull(mustGo);
            Assert.NotNull(dear);
            run.Run("point Clock", "click");
            bool refused = false;
            // `refused` keeps any refusal seen on an earlier step. The loop ends once one was seen
            // and Stand 2 is empty.
            RunUntil(run, () => (refused |= run.Run("show TooExpensive").Contains("Text: On second thought...")) && OnStand(2) == null);
            Assert.Same(dear, OnStand(3));
            Assert.Contains(Customers(), c => c.carryingCard?.card == mustGo);
        }

        [Fact]
        public void TheCustomerAtTheCounterPaysWithTaxOnAUsedCardNoneOnAMintOneAndTheTagsReputation()
        {
            // The mode flag is static, so finally turns it off even when an assert fails.
            try
            {
                using var run = Continue(data =>
                {
                    // King of Games mode taxes sales: on in the save as the main menu's toggle turns it on, the tax due next week
                    SceneCommunicatorUtility.kingOfGamesEnabled = true;
                    data.currentTaxPeriod = new TaxManager.TaxPeriod { amount = 0m, turnDue = 15 };
                    RushHourToday(data);
                    // Every card is mint except the first, which is used and was bought at 0.05.
                    Array.ForEach(data.ownedCards, c => c.mintCondition = true);
                    data.ownedCards[0].mintCondition = false;
                    data.ownedCards[0].purchasedAt = 0.05f;
                });
                Types.PhysicalCard used = List(run, 1, c => c.condition == Types.CardCondition.Used, "Crowd");
                List(run, 2, c => c.condition == Types.CardCondition.Mint, "MustGo");
                run.Run("point Clock", "click");
                RunUntil(run, () => AtCounter() != null);
                Types.CardStoreListing sold = AtCounter().carryingCard;
                Assert.Same(used, sold.card);
                decimal balance = ManagerUtility.GetManager<InventoryManager>().GetBalance();
                decimal tax = ManagerUtility.GetManager<TaxManager>().CurrentTaxPeriod.amount;
                int reputation = ManagerUtility.GetManager<ReputationManager>().GetReputation();

                string paid = run.Run("point Customer", "click", "wait 1", "show BalanceText");
                Assert.Contains("BalanceText: " + ToTextUtilities.GetMoneyToString(balance + sold.price), paid);
                // The tax is 10% of the price, rounded to 5 cents. A price of 1.30 gives 0.13,
                // then 2.6, rounded to 3, giving 0.15.
                Assert.Equal(tax + Math.Round(sold.price * 0.1m * 20) / 20, ManagerUtility.GetManager<TaxManager>().CurrentTaxPeriod.amount);
                Assert.True(ManagerUtility.GetManager<ReputationManager>().GetReputation() > reputation);
                // Sold for over three times what it cost
                Assert.Contains("Steam achievement set: ", paid);

                // The next customer carries the mint card: no tax and no achievement.
                RunUntil(run, () => AtCounter() != null);
                tax = ManagerUtility.GetManager<TaxManager>().CurrentTaxPeriod.amount;
                Assert.DoesNotContain("Steam achievement set: ", run.Run("point Customer", "click", "wait 1"));
                Assert.Equal(tax, ManagerUtility.GetManager<TaxManager>().CurrentTaxPeriod.amount);
            }
            finally
            {
                SceneCommunicatorUtility.kingOfGamesEnabled = false;
            }
        }

        [Fact]
        public void ACardDroppedInTheUnlockedBargainBinIsGoneForTenCents()
        {
            using var run = Continue(data => data.bargainBinUnlocked = true);
            // Only the bin is unlocked here; the bird stand stays out of the room.
            Assert.DoesNotContain("BirdStand", run.Run("show Room"));
            decimal balance = ManagerUtility.GetManager<InventoryManager>().GetBalance();
            int cards = ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count;
            run.Run("point CollectionAnchor", "click");
            Types.PhysicalCard card = EngineHost.SceneObjects().First(o => o.activeInHierarchy && o.name == "CardTile(Clone)").GetComponentInChildren<CardImageHandler>().GetPhysicalCard();
            string binned = run.Run("point CardTile(Clone)#1", "down", "point BargainBin", "up", "wait 1", "show BalanceText");
            Assert.Contains("BalanceText: " + ToTextUtilities.GetMoneyToString(balance + 0.10m), binned);
            Assert.Equal(cards - 1, ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count);
            Assert.DoesNotContain(card, ManagerUtility.GetManager<InventoryManager>().GetPlayerCards());
        }

        static bool Playing(string sound)
        {
            return ManagerUtility.GetManager<AudioManager>().globalSoundsSource.GetComponents<AudioSource>().Any(a => a.clip != null && a.clip.name == sound && a.isPlaying);
        }

        [Fact]
        public void RushHourBringsCustomersInAtOpeningWalkingFasterUntilItEnds()
        {
            using var run = Continue(RushHourToday);
            List(run, 1, c => true);
            run.Run("point Clock", "click");
            RunUntil(run, () => ManagerUtility.GetManager<RushHourManager>().RushHourEffectsActive);
            Assert.True(Playing("RushHourStart") && Playing("Stampede"));
            // The day's own customers come from half past nine
            RunUntil(run, () => Customers().Any(c => c.Routine == Types.CustomerRoutine.Walking && c.currentWaypoint.category == Types.WaypointCategory.None), "frames 10");
            // Still before 9.5, so this walker came in with rush hour.
            Assert.True(ManagerUtility.GetManager<GameTurnManager>().GetCurrentTime() < 9.5f);
            Types.CustomerInStore walker = Customers().First(c => c.Routine == Types.CustomerRoutine.Walking);
            Vector3 from = walker.Model.transform.position;
            run.Run("frames 1");
            // Distance covered in one 1/60 s frame at 1.4 times the walker's speed. A speed of 2
            // gives about 0.0467, checked to 3 decimals.
            Assert.Equal(walker.npc.GetCurrentSpeed() * 1.4f / 60f, Vector3.Distance(from, walker.Model.transform.position), 3);
            Assert.Contains("Text: RUSH HOUR!", run.Run("wait 1", "show GiuseppeSpeechBubble"));

            // Fifteen seconds later the rush is over: its effects are off and the stampede sound
            // has stopped.
            run.Run("wait 15");
            Assert.False(ManagerUtility.GetManager<RushHourManager>().RushHourEffectsActive);
            Assert.False(Playing("Stampede"));
        }
    }
}
