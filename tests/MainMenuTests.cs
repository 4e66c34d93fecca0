using Xunit;

namespace KardboardKings.Tests
{
    public class MainMenuTests
    {
        static string[] Open(params string[] buttons)
        {
            var commands = new System.Collections.Generic.List<string>();
            foreach (string button in buttons)
            {
                commands.Add("point " + button);
                commands.Add("click");
            }
            commands.Add("frames 3");
            return commands.ToArray();
        }

        [Fact]
        public void SettingsKeepTheChangedOptionsForTheNextLaunchAndALanguageChangeRelocalisesTheMenu()
        {
            string dataPath;
            using (var run = new GameRun("mainMenu"))
            {
                dataPath = run.DataPath;
                run.Run(Open("Settings", "Options", "AudioOptions", "MusicVolumeDecrease", "Back", "VideoOptions", "ScreenResolutionIncrease", "Apply", "Back",
                    "GameplayOptions", "TextSpeedDecrease", "LanguageIncrease"));
                Assert.Contains("LanguageValue: Français", run.Run("show LanguageValue"));

                run.Run(Open("Back"));
                Assert.Contains("SwitchScene CALLED scene:MainMenu", run.Output);
                Assert.Contains("Settings: Paramètres", run.Run("show Menu"));
            }

            using (var next = new GameRun("mainMenu", dataPath))
            {
                next.Run(Open("Settings", "Options", "AudioOptions"));
                Assert.Contains("MusicVolumeValue: 4", next.Run("show MusicVolumeValue"));
                next.Run(Open("Back", "VideoOptions"));
                Assert.Contains("ScreenResolutionValue: 1600 x 900", next.Run("show ScreenResolutionValue"));
                next.Run(Open("Back", "GameplayOptions"));
                Assert.Contains("TextSpeedValue: Lente", next.Run("show TextSpeedValue"));

                next.Run(Open("Back", "Back", "Back"));
                Assert.DoesNotContain("PauseMenu", next.Run("show"));
            }
        }
    }
}
