using System;
using System.Linq;
using Xunit;

namespace KardboardKings.Tests
{
    // Buying stock on the laptop, the parcels and letters that come of it, the phone's requests and calls.
    public class BuyingTests
    {
        // Day 1 as a new player plays it (Giuseppe's tutorial, the day sped up with the game's own DaySpeedOverride, the night),
        // played once: the save the night writes is where each test continues from.
        static readonly string[] FirstDay =
        {
            "wait 2", "point EnterShop", "click", "wait 1", "point Giuseppe", "click", "wait 3", "point Continue", "click", "wait 3",
            "point Giuseppe", "point Continue", "click", "wait 3", "hold S", "wait 1", "point NewsPost(Clone)", "click", "wait 1", "release S", "wait 1",
            "point LaptopDot", "point Laptop", "click", "wait 2", "point ExitToRoom", "click", "wait 3",
            "point Continue", "click", "wait 3", "point Giuseppe", "point Continue", "click", "wait 1",
        };
        static byte[] firstNightSave;

        static byte[] FirstNightSave()
        {
            if (firstNightSave == null)
            {
                SceneCommunicatorUtility.continueGame = false;
                SceneCommunicatorUtility.currentSaveIndex = 0;
                SceneCommunicatorUtility.kingOfGamesEnabled = false;
                using var run = new GameRun("cafeBaba");
                run.Run(FirstDay);
                var days = UnityEngine.Object.FindObjectOfType<DayEventManager>();
                days.daySpeedOverrides.Add(new Types.DaySpeedOverride { turn = 1, daySpeedMultiplier = 6f, description = "" });
                days.CheckDaySpeedOverride(1);
                run.Run("wait 3");
                for (int i = 0; i < 40 && !run.Run("wait 1", "show ClosedDoor").Contains("ClosedDoor"); i++)
                {
                }
                run.Run("point DoorMesh", "point Door", "click", "wait 5", "point NextDay", "click", "wait 10");
                firstNightSave = System.IO.File.ReadAllBytes(System.IO.Path.Combine(run.DataPath, "save.game"));
            }
            return firstNightSave;
        }

        // The shop continued from that save on the given day, as the menu's Continue opens it, the save changed as the days between would have changed it
        static GameRun ContinueShop(int day, Action<SaveUtility.SaveData> change = null)
        {
            string dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dataPath);
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(dataPath, "save.game"), FirstNightSave());
            UnityEngine.EngineHost.Reset(dataPath);
            SaveUtility.SaveData save = SaveUtility.GetSavedData().saveSlots[0];
            save.gameTurn = day + 1;
            change?.Invoke(save);
            SaveUtility.SaveGame(save);
            SceneCommunicatorUtility.continueGame = true;
            SceneCommunicatorUtility.kingOfGamesEnabled = false;
            var run = new GameRun("cafeBaba", dataPath);
            run.Run("wait 1", "point EnterShop", "click", "wait 1");
            return run;
        }

        // Opens the laptop, the first shop of the day, and puts its first listing in the cart
        static string FillCart(GameRun run)
        {
            return run.Run("point Laptop", "click", "wait 1", "point ShopButton", "click", "show ShopPage", "point Listing(Clone)", "click", "show Cart");
        }

        [Fact]
        public void AShopsListingsShowWithPricesAndTheCartTakesThemInAndOut()
        {
            using GameRun run = ContinueShop(5);
            string page = FillCart(run);
            string shop = page.Split("ShopName: ")[1].Split('\n')[0];
            Assert.Contains(shop, new[] { "Cardboard Corner", "Booster Barn", "Vintage Vault" });
            Assert.Matches(@"Amount: @\d+\.\d\d", page);
            Assert.Contains("titleGO: ", page);
            Assert.Contains("CartCount: 1", page);

            string cart = run.Run("point Checkout", "click", "show CheckoutPage");
            Assert.Contains("ShopName: " + shop, cart);
            Assert.Matches(@"CartItem\(Clone\)\s+Name: \w+", cart);
            Assert.Contains("ProcessingFee: @0.50", cart);

            Assert.Contains("NoItemsText", run.Run("point Remove", "click", "show CheckoutPage"));
            Assert.DoesNotContain("CartCount", run.Run("show Cart"));
        }

        [Fact]
        public void CheckoutPaysTheTotalAndPostsAParcelOrIsRefusedWithoutTheMoney()
        {
            using (GameRun poor = ContinueShop(5, save => save.balance = 0.5f))
            {
                FillCart(poor);
                string refused = poor.Run("point Checkout", "click", "point Pay", "click", "show CheckoutFailed", "show BalanceText");
                Assert.Contains("Message: You cannot afford all these items", refused);
                Assert.Contains("BalanceText: @0.50", refused);
                Assert.Empty(ManagerUtility.GetManager<MailManager>().GetIncomingMail());
            }

            using GameRun run = ContinueShop(5, save => save.balance = 30f);
            FillCart(run);
            string total = run.Run("point Checkout", "click", "show TotalCost");
            decimal cost = decimal.Parse(total.Split("TotalCost: @")[1].Split('\n')[0]);
            Assert.Contains($"BalanceText: @{30m - cost:0.00}", run.Run("point Pay", "click", "show CheckoutSucceeded", "show BalanceText"));
            Types.MailItem parcel = Assert.Single(ManagerUtility.GetManager<MailManager>().GetIncomingMail());
            Assert.Single(parcel.contents);
            Assert.Equal(ManagerUtility.GetManager<MarketplaceManager>().shops[parcel.contents[0].shopId].minTimeToDeliver, parcel.turnsToArrive);
        }

        [Fact]
        public void ALetterDueAtTheStartOfTheDayShowsAndClosingItRunsItsEvents()
        {
            using GameRun run = ContinueShop(2);
            string letter = run.Run("wait 2", "show LetterState");
            Assert.Contains("LetterBody: Dear shopkeeper, / The card club has heard of your shop.", letter);
            Assert.Contains("LetterSignature: The card club", letter);
            Assert.DoesNotContain("RequestsAnchor", run.Run("show Canvas"));

            Assert.Contains("RequestsAnchor", run.Run("point CloseLetter", "click", "wait 1", "show Canvas"));
        }
    }
}
