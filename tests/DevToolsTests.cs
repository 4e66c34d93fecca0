/*
 * Drives the game's developer tools through GameRun, asserting on the text each Run returns. The
 * first test covers the card editor and the set editor in the devTools scene. The second checks
 * the shop's number-key shortcuts, first without and then with a debug.txt in the run's data
 * folder. Cards saved by the editor change the shared CardLibraryManager, so Dispose reloads the
 * library from the data file's list after each test.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace KardboardKings.Tests
{
    public class DevToolsTests : System.IDisposable
    {
        // A card the editor saved stays in the library: the next test starts from the data file's list again
        public void Dispose()
        {
            CardLibraryManager.LoadCardsFromFile(Player.SceneBuilders.DataAsset("cardList.json"));
        }

        [Fact]
        public void CardEditorLoadsSavesAndPhotographsACardAndSetEditorSavesAFullNamedSet()
        {
            using var run = new GameRun("devTools");
            // Opens the card editor, loads the card list and picks its first tile; the editor's
            // name field then shows that card's name.
            run.Run("wait 1", "point CardCreationButton", "click", "point LoadCardButton", "click", "point CardTile(Clone)#1", "click");
            Assert.Contains("CardNameField [Shadow Otter]", run.Run("show CardCreationUI"));

            // The first tile is renamed and saved, then clicked again: the canvas dump shows the
            // new name and no saving notification left over.
            run.Run("point CardNameField", "type Shadow Otter Prime", "point SaveCardButton", "click", "point CardTile(Clone)#1", "click");
            string saved = run.Run("show Canvas");
            Assert.Contains("CardName: Shadow Otter Prime", saved);
            Assert.DoesNotContain("SavingNotification", saved);
            // Saving writes the card list and reloads the library from it
            Assert.Contains("\"name\": \"Shadow Otter Prime\"", File.ReadAllText(Path.Combine(run.DataPath, "cardList.json")));
            run.Run("point LoadCardButton", "click", "point CardTile(Clone)#1", "click");
            Assert.Contains("CardNameField [Shadow Otter Prime]", run.Run("show CardCreationUI"));

            // LeftAlt photographs the card in the editor; its image is written under CardImages in
            // the run's data folder, named after the card's new name.
            Assert.Contains("Picture taken", run.Run("key LeftAlt"));
            Assert.True(File.Exists(Path.Combine(run.DataPath, "CardImages", "Midnight Kings_Shadow Otter Prime.png")));

            // An empty set is refused before its name is checked: the first notification asks for
            // cards.
            run.Run("point BackButton", "click", "point SetCreationButton", "click", "wait 1", "point SaveSetButton", "click");
            Assert.Contains("NotificationText: Set is missing cards", run.Run("show Notification"));
            // The slots take a rare, four uncommons and seven commons, in the order they were made; each card comes from the list.
            var rarities = new[] { Types.CardRarity.Rare }.Concat(Enumerable.Repeat(Types.CardRarity.Uncommon, 4)).Concat(Enumerable.Repeat(Types.CardRarity.Common, 7)).ToArray();
            for (int slot = 0; slot < rarities.Length; slot++)
            {
                // The grid is read again for each slot; every line holding "CardName: " gives one
                // tile's name, in the grid's order.
                string[] names = run.Run("show CardCollectionGrid").Split('\n').Where(l => l.Contains("CardName: ")).Select(l => l.Split("CardName: ")[1].Trim()).ToArray();
                // FindIndex finds the first grid card of the slot's rarity by looking its name up
                // in the library, and +1 makes the 1-based #n suffix: names [common, rare, ...]
                // for slot 0 (rare) give index 1 and tile #2.
                int tile = System.Array.FindIndex(names, n => CardLibraryManager.GetAllCards().First(c => c.LocalisedName == n).rarity == rarities[slot]) + 1;
                // The tile is pressed, moved over the slot and released, then two frames pass
                // before the grid is read again.
                run.Run($"point CardTile(Clone)#{tile}", "down", $"point SetEditorCard(Clone)#{slot + 1}", "up", "frames 2");
            }
            // One SlotCard line per entry of rarities: 1 + 4 + 7 = 12.
            Assert.Equal(12, run.Run("show SetCreationUI").Split('\n').Count(l => l.Contains("SlotCard")));
            run.Run("point SaveSetButton", "click");
            Assert.Contains("NotificationText: Enter a Set name to save", run.Run("show Notification"));
            run.Run("point SetNameField", "type Dev Set", "point SaveSetButton", "click");
            Assert.Contains("NotificationText: SAVED!", run.Run("show Notification"));
            // a seventh set, the six icons taken: its icon button finds none free and throws nothing
            run.Run(Enumerable.Repeat(new[] { "point NewSetButton", "click" }, 6).SelectMany(c => c).ToArray());
            Assert.DoesNotContain("Exception", run.Run("point SetSymbolButton", "click"));
        }

        [Fact]
        public void DebugKeysWorkInTheShopOnlyWithTheDebugFileInTheSaveFolder()
        {
            // A new game's first day, as the menu's New Game starts it
            SceneCommunicatorUtility.continueGame = false;
            SceneCommunicatorUtility.currentSaveIndex = 0;
            SceneCommunicatorUtility.kingOfGamesEnabled = false;
            string dataPath;
            // The first run has no debug.txt: Alpha0 shows no turn in the debug menu, and Alpha5
            // and Alpha6 leave the balance at @20.00 and bring no customer.
            using (var plain = new GameRun("cafeBaba"))
            {
                dataPath = plain.DataPath;
                plain.Run("wait 1", "hold Alpha0");
                Assert.DoesNotContain("TurnNumber", plain.Run("show DebugMenu"));
                plain.Run("release Alpha0", "key Alpha5", "key Alpha6", "wait 1");
                Assert.Contains("BalanceText: @20.00", plain.Run("show Balance"));
                Assert.DoesNotContain("Customer(Clone)", plain.Run("show"));
            }

            // The second run reuses the first one's data folder with an empty debug.txt in it;
            // only the file being there matters.
            File.WriteAllText(Path.Combine(dataPath, "debug.txt"), "");
            using var run = new GameRun("cafeBaba", dataPath);
            run.Run("wait 1", "hold Alpha0");
            Assert.Contains("TurnNumber: Day 1", run.Run("show DebugMenu"));
            run.Run("release Alpha0");
            Assert.DoesNotContain("TurnNumber", run.Run("show DebugMenu"));
            run.Run("key Alpha5", "wait 1");
            // Alpha5 raises the new game's @20.00 to @28.70.
            Assert.Contains("BalanceText: @28.70", run.Run("show Balance"));
            run.Run("key Alpha6", "wait 1");
            Assert.Contains("Customer(Clone)", run.Run("show"));
            run.Run("hold LeftShift", "key Alpha8");
            Assert.True(ManagerUtility.GetManager<RushHourManager>().RushHourEffectsActive);
            // Rain is compared before and after Alpha4, so the test holds whether or not the day
            // started with rain.
            bool raining = run.Run("show Rain").Split('\n').Contains("Rain");
            run.Run("key Alpha4");
            Assert.NotEqual(raining, run.Run("show Rain").Split('\n').Contains("Rain"));
            run.Run("key Alpha7", "release LeftShift");
            Assert.Contains("DebugText: Now rendering: Kevin", run.Run("show DebugText"));
            run.Run("hold LeftAlt", "key Alpha4", "release LeftAlt");
            Assert.DoesNotContain("BalanceText", run.Run("show Balance"));
            run.Run("key Alpha3", "wait 1");
            Assert.Contains("Letter(Clone)", run.Run("show MailState"));
            run.Run("hold LeftShift", "key Alpha2", "release LeftShift", "wait 1");
            Assert.Contains("Kei(Clone)", run.Run("show TournamentTable"));
        }
    }
}
