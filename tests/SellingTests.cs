using System;
using System.Linq;
using Xunit;

namespace KardboardKings.Tests
{
    // Selling in the shop: the collection, the sale stands, the price tags, the customers, the counter, the bargain bin, rush hour.
    // The runs continue a save of a first day (written by the game's own save) with the mechanics that later days unlock.
    public class SellingTests
    {
        static string SavedShop(Action<SaveUtility.SaveData> change)
        {
            using var first = new GameRun("cafeBaba");
            first.Run("wait 1");
            ManagerUtility.GetManager<GameTurnManager>().SaveGameState();
            SaveUtility.SaveData data = SaveUtility.GetSavedData().saveSlots[0];
            data.gameTurn = 2;
            data.collectionUnlocked = true;
            data.tagsUnlocked = true;
            data.nextDayForRushHour = 10;
            change(data);
            SaveUtility.SaveGame(data);
            return first.DataPath;
        }

        // Continues the save into the shop, as the main menu's Continue does, and walks in
        static GameRun Continue(Action<SaveUtility.SaveData> change = null)
        {
            string dataPath = SavedShop(change ?? (data => { }));
            SceneCommunicatorUtility.continueGame = true;
            var run = new GameRun("cafeBaba", dataPath);
            SceneCommunicatorUtility.continueGame = false;
            run.Run("point EnterShop", "click", "wait 1");
            return run;
        }

        static string[] TileNames(string shown)
        {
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
            Assert.Equal(tiles.OrderBy(t => t), TileNames(shown).OrderBy(t => t));

            run.Run("point CloseCollection", "click");
            Assert.Contains("CollectionAnchor", run.Run("show CollectionAnchor"));
        }

        static Types.PhysicalCard OnStand(int stand)
        {
            var forSale = ManagerUtility.GetManager<CardsForSaleManager>();
            return forSale.GetListingDictionary()[forSale.cardDisplays[stand - 1]]?.card;
        }

        static string MarketPrice(Types.PhysicalCard card, float modifier = 1f)
        {
            decimal price = CardPriceManager.GetCardPrice(card.card.id, card.condition, card.shiny);
            return ToTextUtilities.GetMoneyToString(Math.Round(price * (decimal)modifier * 20) / 20);
        }

        [Fact]
        public void ACardDraggedOrRightClickedOntoAStandIsListedAtItsMarketPriceAndItsRemoveButtonTakesItBack()
        {
            using var run = Continue();
            run.Run("point CollectionAnchor", "click");
            string[] tiles = TileNames(run.Run("show CollectionCards"));
            run.Run("point CardTile(Clone)#1", "down", "point Stand1", "up", "frames 1");
            Types.PhysicalCard first = OnStand(1);
            string stand = run.Run("show Stand1");
            Assert.Contains("CardTitle: " + tiles[0], stand);
            Assert.Contains("Price: " + MarketPrice(first), stand);

            run.Run("point CollectionAnchor", "click", "point CardTile(Clone)#1", "rclick");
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
        public void ATagDroppedOnAListedStandPricesItsCardByTheTagRoundedToFiveCents()
        {
            using var run = Continue();
            run.Run("point CollectionAnchor", "click", "point CardTile(Clone)#1", "rclick");
            Types.PhysicalCard card = OnStand(1);
            run.Run("hold A", "frames 1");
            Assert.Contains("HotTag", run.Run("show TagMenu"));
            run.Run("point HotTag", "down", "point Stand1", "up", "release A", "frames 1");
            Assert.Contains("Price: " + MarketPrice(card, 1.25f), run.Run("show Stand1"));
            Assert.Equal("Hot", ManagerUtility.GetManager<CardsForSaleManager>().GetCardListing(card).GetTag().name);
        }
    }
}
