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
    }
}
