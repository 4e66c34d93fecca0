/*
 * Drives the cutscene scene through GameRun for each kind of cutscene and checks the texts,
 * dialogue lines and SwitchScene call that the game prints. The static SceneCommunicatorUtility
 * fields are set before each GameRun is built, because the scene reads them when it loads. Play
 * gives every run a fresh temporary save folder and resets the engine host into it, so runs share
 * no saved data. Static fields still carry over from one run to the next, which is why the loops
 * reset them on each pass.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace KardboardKings.Tests
{
    // The cutscene scene plays SceneCommunicatorUtility.cutsceneToLoad, as the scene before it set it.
    public class CutsceneTests
    {
        /// <summary>
        /// The text speed and the cutscene are set after EngineHost.Reset and before GameRun builds
        /// its session, so the scene loaded by that session sees both.
        /// </summary>
        static GameRun Play(CutsceneManager.Cutscene cutscene)
        {
            // A GUID in N format (32 hex digits, no dashes) makes each folder name unique, so each
            // run's save data stays apart.
            string dataPath = Path.Combine(Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            EngineHost.Reset(dataPath);
            // Fixes the text speed option to a known value, so the waits used by the tests are
            // timed against the same speed every run.
            PlayerPrefs.SetInt(PlayerOptionsManager.PlayerOption.TextSpeed.ToString(), 2);
            SceneCommunicatorUtility.cutsceneToLoad = cutscene;
            return new GameRun("cutscene", dataPath);
        }

        [Fact]
        public void TheIntroShowsItsTextsAndDialogueThenGoesToTheShop()
        {
            using var run = Play(CutsceneManager.Cutscene.IntroWarlockCompany);
            // The blackout panel shows both of its texts straight away, before any wait.
            string blackout = run.Run("show Blackout");
            Assert.Contains("BlackoutPrimaryText: Warlock Company Headquarters", blackout);
            Assert.Contains("BlackoutSecondaryText: Ten years ago", blackout);

            // Two seconds let the blackout pass before the dialogue box is read.
            run.Run("wait 2");
            string dialogue = run.Run("show Dialogue");
            Assert.Contains("Name: Christopher Marlowe", dialogue);
            Assert.Contains("Line: Welcome to the Warlock Company.", dialogue);

            // Asked again, the node knows it has been visited
            run.Run("point Option0", "click");
            // Option0 loops back into the same node, and its second visit gives a different
            // opening line.
            Assert.Contains("Line: As I said", run.Run("show Dialogue"));
            // Continue closes that line, and Option1 then asks the other question.
            run.Run("point Continue", "click", "point Option1", "click");
            Assert.Contains("Line: Little shops?", run.Run("show Dialogue"));
            // After the last line, four seconds cover the fade before the switch to the shop is
            // printed.
            run.Run("point Continue", "click", "wait 4");
            Assert.Contains("SwitchScene CALLED scene:CafeBaba", run.Output);
        }

        [Fact]
        public void TheEndCreditsUnlockKingOfGamesThenGoToTheShopInItOrToTheMenu()
        {
            // Each tuple is the end button, the scene that button loads and whether King of Games
            // mode should be on afterwards; the body runs once per tuple.
            foreach ((string button, string scene, bool kingOfGames) in new[] { ("ContinueKingOfGames", "CafeBaba", true), ("BackToMenu", "MainMenu", false) })
            {
                // Both flags are cleared on every pass, so the unlock checked below comes from the
                // credits themselves and not from the previous pass.
                SceneCommunicatorUtility.kingOfGamesUnlocked = SceneCommunicatorUtility.kingOfGamesEnabled = false;
                using var run = Play(CutsceneManager.Cutscene.EndCredits);
                // The unlock happens as the cutscene starts, before any wait.
                Assert.True(SceneCommunicatorUtility.kingOfGamesUnlocked);
                string credits = run.Run("show CreditsPanel");
                Assert.Contains("CreditsText: <color=#FF0054><size=22>Made by</size></color><br>Mile Ra", credits);
                // The end buttons stay hidden until the credits have rolled.
                Assert.DoesNotContain(button, credits);

                // 10.5 seconds take the credits past their roll so the button appears; one more
                // second covers the scene switch.
                run.Run("wait 10.5", "point " + button, "click", "wait 1");
                Assert.Contains("SwitchScene CALLED scene:" + scene, run.Output);
                Assert.Equal(kingOfGames, SceneCommunicatorUtility.kingOfGamesEnabled);
            }
        }

        // The guest is the NPC the shop chose; each kind of beach day has its own script
        [Fact]
        public void EachBeachSceneRunsItsOwnNodeThenGoesBackToTheShop()
        {
            // Each beach day kind is paired with the start of the line its node opens with.
            foreach ((BeachSceneManager.BeachSceneType type, string line) in new[] { (BeachSceneManager.BeachSceneType.SoldCards, "We sold so many cards"),
                (BeachSceneManager.BeachSceneType.GainLegendary, "A legendary card"), (BeachSceneManager.BeachSceneType.GainRep, "Everyone in town") })
            {
                SceneCommunicatorUtility.beachSceneType = type;
                // Left null, the guest comes from the scene's own choice, which these runs expect
                // to be the Kei prefab.
                SceneCommunicatorUtility.npcForBeachScene = null;
                using var run = Play(CutsceneManager.Cutscene.BeachScene);
                run.Run("wait 0.5");
                string dialogue = run.Run("show Dialogue");
                Assert.Contains("Name: Giuseppe", dialogue);
                Assert.Contains("Line: " + line, dialogue);
                Assert.Contains("Kei(Clone)", run.Run("show BeachGuest"));

                run.Run("point Continue", "click", "wait 4");
                Assert.Contains("SwitchScene CALLED scene:CafeBaba", run.Output);
            }
        }

        // Paused before the dialogue is due, the cutscene waits; resumed, it goes on
        [Fact]
        public void PauseStopsTheCutsceneUntilResumed()
        {
            using var run = Play(CutsceneManager.Cutscene.IntroWarlockCompany);
            // Escape half a second in opens the pause menu; the run then waits 3.5 seconds in all,
            // past the 2 seconds the intro test needs before its dialogue shows.
            run.Run("wait 0.5", "key Escape", "wait 3");
            string paused = run.Run("show PauseMenu");
            Assert.Contains("Resume: Resume", paused);
            // The Reorder Sets entry is absent from the pause menu during a cutscene.
            Assert.DoesNotContain("Reorder Sets", paused);
            Assert.DoesNotContain("Line:", run.Run("show Dialogue"));

            run.Run("point Resume", "click");
            // Once closed, the pause menu prints nothing at all.
            Assert.Equal("", run.Run("show PauseMenu"));
            run.Run("wait 2");
            Assert.Contains("Line: Welcome to the Warlock Company.", run.Run("show Dialogue"));
        }
    }
}
