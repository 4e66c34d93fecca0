using Xunit;

namespace KardboardKings.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstLaunchChoosesALanguageThenTheNextLaunchGoesStraightToTheMenuInIt()
        {
            string dataPath;
            using (var first = new GameRun())
            {
                dataPath = first.DataPath;
                first.Run("wait 3");
                Assert.Contains("SwitchScene CALLED scene:FlagSelect", first.Output);
                Assert.Contains("French", first.Run("show Canvas"));

                first.Run("point French", "click", "wait 2");
                string menu = first.Run("show");
                Assert.Contains("VersionText: Version", menu);
                Assert.Contains("NewGame: Nouvelle partie", menu);
                Assert.DoesNotContain("Continue", menu);
            }

            using (var second = new GameRun(dataPath: dataPath))
            {
                second.Run("wait 3");
                Assert.DoesNotContain("FlagSelect", second.Output);
                Assert.Contains("Settings: Paramètres", second.Run("show Menu"));
            }
        }
    }
}
