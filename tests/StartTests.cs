/*
 * Two start-up checks drive the game through scripted GameRun commands ("wait", "point", "click",
 * "show") and assert on the text those commands return or collect in Output. The first test runs
 * the game twice over one data path so that the second launch sees what the first one saved.
 */
using Xunit;

namespace KardboardKings.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstLaunchChoosesALanguageThenTheNextLaunchGoesStraightToTheMenuInIt()
        {
            // Declared outside the first using block so that the second run can be handed the data
            // path that the first run wrote its language choice into.
            string dataPath;
            using (var first = new GameRun())
            {
                dataPath = first.DataPath;
                first.Run("wait 3");
                Assert.Contains("SwitchScene CALLED scene:FlagSelect", first.Output);
                Assert.Contains("French", first.Run("show Canvas"));

                // Clicking the French flag settles the language, and the menu that follows is then
                // expected in French.
                first.Run("point French", "click", "wait 2");
                string menu = first.Run("show");
                Assert.Contains("VersionText: Version", menu);
                Assert.Contains("NewGame: Nouvelle partie", menu);
                Assert.DoesNotContain("Continue", menu);
            }

            // Reusing dataPath is what lets this launch skip FlagSelect; a GameRun created without
            // it is not shown to keep the earlier choice.
            using (var second = new GameRun(dataPath: dataPath))
            {
                second.Run("wait 3");
                Assert.DoesNotContain("FlagSelect", second.Output);
                Assert.Contains("Settings: Paramètres", second.Run("show Menu"));
            }
        }

        // The bootstrap's GOG manager lives on into the menu: the music turned off there (the secret playlist) reaches Steam and GOG
        [Fact]
        public void AnAchievementReachesSteamAndGog()
        {
            using var run = new GameRun();
            // The chain walks from the language pick through the menu and settings to audio
            // options, and then clicks MusicVolumeDecrease five times.
            string off = run.Run("wait 3", "point English", "click", "wait 2", "point MenuCard", "click", "wait 1", "point Settings", "click", "frames 3",
                "point Options", "click", "frames 3", "point AudioOptions", "click", "frames 3", "point MusicVolumeDecrease", "click", "click", "click", "click", "click");
            Assert.Contains("Steam achievement set: TheBigHeadphones", off);
            Assert.Contains("GOG achievement set: TheBigHeadphones", off);
        }
    }
}
