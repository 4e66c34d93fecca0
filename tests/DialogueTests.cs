using System;
using System.Collections.Generic;
using System.IO;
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
        const string Script =
            "title: Start\n---\n" +
            "Welcome to the shop!\n" +
            "-> Show me your cards\n" +
            "    Here is my best card.\n" +
            "-> Goodbye\n" +
            "    See you soon.\n" +
            "===\n";

        DialogueUI ui;
        DialogueContinueButton continueButton;
        DialogueOptionButton[] optionButtons;

        static TextMeshProUGUI Text(string name, GameObject parent)
        {
            return SceneBuilders.Add<TextMeshProUGUI>(SceneBuilders.UiObj(name, parent));
        }

        static T Button<T>(string name, GameObject parent) where T : GenericUIButton
        {
            var button = SceneBuilders.Add<T>(SceneBuilders.UiObj(name, parent));
            button.canBeSelected = true;
            return button;
        }

        // The dialogue scene: the managers, the cursor on the canvas, and the dialogue box with its buttons
        void Build(string scene)
        {
            GameObject managers = SceneBuilders.Managers(typeof(AudioManager), typeof(InputManager), typeof(ControllerManager), typeof(CursorManager),
                typeof(ScreenSizeUtility), typeof(DialogueRunner), typeof(DialogueUI));
            SceneBuilders.SetUpAudio(SceneBuilders.Manager<AudioManager>(managers), managers);

            GameObject canvas = SceneBuilders.Canvas(managers);
            var cursorManager = SceneBuilders.Manager<CursorManager>(managers);
            cursorManager.focusCurve = cursorManager.unfocusCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f));

            ui = SceneBuilders.Manager<DialogueUI>(managers);
            ui.dialogueContainer = SceneBuilders.UiObj("Dialogue", canvas, false);
            ui.nameText = Text("Name", ui.dialogueContainer);
            ui.lineText = Text("Line", ui.dialogueContainer);
            continueButton = Button<DialogueContinueButton>("Continue", ui.dialogueContainer);
            continueButton.dialogueRunner = ui;
            ui.continueButton = continueButton;
            optionButtons = new DialogueOptionButton[3];
            for (int i = 0; i < optionButtons.Length; i++)
            {
                optionButtons[i] = Button<DialogueOptionButton>("Option" + i, ui.dialogueContainer);
                optionButtons[i].dialogueRunner = ui;
                optionButtons[i].coverObject = SceneBuilders.UiObj("Cover", optionButtons[i].gameObject, false);
                Text("Text", optionButtons[i].gameObject);
                ui.optionButtons.Add(optionButtons[i]);
            }
        }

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
            Directory.CreateDirectory(dataPath);
            EngineHost.Reset(dataPath);
            LocalisationUtility.Initialize(SceneBuilders.DataAsset("localisation.csv"));
            SceneUtility.currentScene = SceneUtility.Scene.DialogueTest;
            EngineHost.SceneBuilder = Build;
            EngineHost.LoadScene("dialogueTest");
            Frames(1);

            var program = ScriptableObject.CreateInstance<YarnProgram>();
            program.compiledProgram = Encoding.UTF8.GetBytes(Script);
            var runner = ManagerUtility.GetManager<DialogueRunner>();
            bool completed = false;
            runner.onDialogueComplete.AddListener(() => completed = true);

            // As the dialogue test scene starts each dialogue
            ui.AnalyseNodes(program);
            runner.AddScript(program, "Start", new Dictionary<string, CustomerDialogue.DialogueVariable>());
            runner.StartDialogue("Start", "Ava", UIStateManager.UIStateType.RoomState);
            Frames(60);

            // The line before the options stays up with them
            Assert.Equal("Ava", ui.nameText.text);
            Assert.Equal("Welcome to the shop!", ui.lineText.text);
            Assert.False(continueButton.gameObject.activeSelf);
            Assert.Equal(new[] { true, true, false }, Array.ConvertAll(optionButtons, b => b.gameObject.activeSelf));
            Assert.Equal("Show me your cards", optionButtons[0].GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal("Goodbye", optionButtons[1].GetComponentInChildren<TextMeshProUGUI>().text);

            Click(optionButtons[1]);
            Frames(60);

            Assert.False(optionButtons[1].gameObject.activeSelf);
            Assert.Equal("See you soon.", ui.lineText.text);
            Assert.True(continueButton.gameObject.activeSelf);
            Assert.True(runner.isDialogueRunning);
            Assert.False(completed);

            Click(continueButton);

            Assert.False(runner.isDialogueRunning);
            Assert.True(completed);
            Assert.False(ui.DialogueActive());
        }
    }
}
