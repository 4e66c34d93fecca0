/*
 * Checks dialogue in two ways. The first test builds a minimal scene by hand through EngineHost's
 * SceneBuilder hook and gives the Yarn runner a script as raw text. It steps frames directly to
 * click the second option and then Continue, checking buttons, text and the completion event at
 * each stage. The second test drives the full dialogue test scene in French through GameRun. It
 * clicks through every dialogue, records the file name the scene shows each time that name
 * changes, and ends at the language screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Player;
using TMPro;
using UnityEngine;
using Xunit;
using Yarn.Unity;
using ZenneTix;

namespace KardboardKings.Tests
{
    // A dialogue runs from its start node through the option the player clicks to its end.
    public class DialogueTests
    {
        /// <summary>
        /// A start line followed by two options, each with one reply; the box has three option
        /// buttons, so the third stays hidden.
        /// </summary>
        const string Script =
            "title: Start\n---\n" +
            "Welcome to the shop!\n" +
            "-> Show me your cards\n" +
            "    Here is my best card.\n" +
            "-> Goodbye\n" +
            "    See you soon.\n" +
            "===\n";

        /// <summary>
        /// Set by Build when the scene loads, and read by the test only after LoadScene.
        /// </summary>
        DialogueUI ui;
        DialogueContinueButton continueButton;
        DialogueOptionButton[] optionButtons;

        // The dialogue scene: the managers, the cursor on the canvas, and the Player's dialogue box
        void Build(string scene)
        {
            GameObject managers = SceneBuilders.Managers(typeof(AudioManager), typeof(InputManager), typeof(ControllerManager), typeof(CursorManager),
                typeof(ScreenSizeUtility));
            // Audio is set up on the managers object before the dialogue box is built from it and
            // a new canvas.
            SceneBuilders.SetUpAudio(SceneBuilders.Manager<AudioManager>(managers), managers);
            ui = SceneBuilders.DialogueBox(managers, SceneBuilders.Canvas(managers));
            continueButton = ui.continueButton;
            // Copied into an array so the buttons can be indexed and mapped with Array.ConvertAll.
            optionButtons = ui.optionButtons.ToArray();
        }

        /// <summary>
        /// Each EngineHost.Frame advances the engine one frame; a count of zero or less does
        /// nothing.
        /// </summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineHost.Frame();
            }
        }

        // The player points at the button and clicks it, as the Player's "point" and "click" do
        static void Click(GenericUIButton button)
        {
            // One frame after pointing lets the hover register. The press is held for two frames
            // and two more frames follow the release, so the click is seen as a down and then an
            // up.
            EngineHost.Point(button.gameObject);
            Frames(1);
            EngineHost.SetMouseButton(0, true);
            Frames(2);
            EngineHost.SetMouseButton(0, false);
            Frames(2);
        }

        [Fact]
        public void RunsThroughTheChosenOptionToTheEnd()
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            // The folder is created before EngineHost.Reset points the engine at it.
            Directory.CreateDirectory(dataPath);
            EngineHost.Reset(dataPath);
            // Localisation is loaded and the current scene is set before LoadScene, so the scene
            // starts with both.
            LocalisationUtility.Initialize(SceneBuilders.DataAsset("localisation.csv"));
            SceneUtility.currentScene = SceneUtility.Scene.DialogueTest;
            // With SceneBuilder set to Build, loading the scene builds the hand-made objects
            // above.
            EngineHost.SceneBuilder = Build;
            EngineHost.LoadScene("dialogueTest");
            // One frame lets the built objects start before the runner is fetched.
            Frames(1);

            var program = ScriptableObject.CreateInstance<YarnProgram>();
            // The script text goes into compiledProgram as UTF-8 bytes.
            program.compiledProgram = Encoding.UTF8.GetBytes(Script);
            var runner = ManagerUtility.GetManager<DialogueRunner>();
            bool completed = false;
            // The flag records onDialogueComplete, so the end can be checked after the last click.
            runner.onDialogueComplete.AddListener(() => completed = true);

            // As the dialogue test scene starts each dialogue
            ui.AnalyseNodes(program);
            // An empty variable dictionary, since the script uses no variables.
            runner.AddScript(program, "Start", new Dictionary<string, CustomerDialogue.DialogueVariable>());
            runner.StartDialogue("Start", "Ava", UIStateManager.UIStateType.RoomState);
            // Sixty frames let the line type out and the options appear.
            Frames(60);

            // The line before the options stays up with them
            Assert.Equal("Ava", ui.nameText.text);
            Assert.Equal("Welcome to the shop!", ui.lineText.text);
            // While options are up, Continue is hidden and two of the three option buttons show.
            Assert.False(continueButton.gameObject.activeSelf);
            Assert.Equal(new[] { true, true, false }, Array.ConvertAll(optionButtons, b => b.gameObject.activeSelf));
            Assert.Equal("Show me your cards", optionButtons[0].GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal("Goodbye", optionButtons[1].GetComponentInChildren<TextMeshProUGUI>().text);

            // Choosing Goodbye replaces the line with its reply, removes the options and shows
            // Continue while the runner is still running.
            Click(optionButtons[1]);
            Frames(60);

            Assert.False(optionButtons[1].gameObject.activeSelf);
            Assert.Equal("See you soon.", ui.lineText.text);
            Assert.True(continueButton.gameObject.activeSelf);
            Assert.True(runner.isDialogueRunning);
            Assert.False(completed);

            // Continue after the last line ends the run: the completion event fires and the box
            // closes.
            Click(continueButton);

            Assert.False(runner.isDialogueRunning);
            Assert.True(completed);
            Assert.False(ui.DialogueActive());
        }

        // Every NPC's dialogue events, then every listed script, each under its file's name and each line found in French, then the language screen
        [Fact]
        public void TheDialogueTestScenePlaysEveryDialogueInFrenchThenGoesToTheLanguageScreen()
        {
            // The language is set before GameRun, so the scene loads French text.
            LocalisationUtility.SetLanguage(LocalisationUtility.Language.French);
            using var run = new GameRun("dialogueTest");
            var files = new List<string>();
            // At most 60 rounds, stopping early once the switch to the flag select screen is
            // printed.
            for (int i = 0; i < 60 && !run.Output.Contains("SwitchScene CALLED scene:FlagSelect"); i++)
            {
                string file = run.Run("show CurrentFile").Trim();
                // A name is added only when it differs from the last one recorded. Several rounds
                // in one file therefore count once, while a file met again later, like the second
                // Marlowe entry, is recorded again.
                if (files.Count == 0 || files[files.Count - 1] != file)
                {
                    files.Add(file);
                }
                // Each round tries Option1, then Option0, then Continue, so it moves past option
                // choices and plain lines alike.
                run.Run("point Option1", "click", "point Option0", "click", "point Continue", "click", "wait 0.4");
            }

            Assert.Contains("SwitchScene CALLED scene:FlagSelect", run.Output);
            // The expected order is seven NPC event files, four listed scripts, a return to one
            // file, then the completion text.
            Assert.Equal(new[] { "Kei", "Kevin", "Piccolo", "Giuseppe", "Marlowe", "Postie", "Declan",
                "IntroWarlockCompany", "BeachCards", "BeachLegendary", "BeachReputation", "Marlowe" }.Select(f => "CurrentFile: Current file: / " + f)
                .Append("CurrentFile: All dialogues complete!"), files);

            // The language screen answers as on a first launch
            run.Run("wait 1", "point English", "click", "wait 1");
            Assert.Contains("SwitchScene CALLED scene:MainMenu", run.Output);
            Assert.DoesNotContain("Exception", run.Output);
            Assert.DoesNotContain("Could not find localisation", run.Output);
        }
    }
}
