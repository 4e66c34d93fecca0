// Stand-in for the Unity player: the dialogue box that every scene that talks holds, and the game's Yarn scripts as assets.
using System.IO;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using Yarn.Unity;
using ZenneTix;

namespace Player
{
    public static partial class SceneBuilders
    {
        // A Yarn script of data/dialogue, as the YarnProgram asset named after its file
        public static YarnProgram Yarn(string file)
        {
            var program = ScriptableObject.CreateInstance<YarnProgram>();
            program.name = file;
            // The .yarn file's bytes go in as they are, where Yarn Spinner's importer stores the
            // compiled program.
            program.compiledProgram = File.ReadAllBytes(Path.Combine(DataFolder(), "dialogue", file + ".yarn"));
            return program;
        }

        // The DialogueRunner, DialogueUI and NodeVisitedTracker under the managers, and the dialogue box on the canvas:
        // the speaker's name, the line, the continue button and the option buttons. Its parent is "DialogueUI".
        public static DialogueUI DialogueBox(GameObject managers, GameObject canvas)
        {
            var runner = Add<DialogueRunner>(Obj("DialogueRunner", managers));
            var ui = Add<DialogueUI>(Obj("DialogueUI", managers));
            var tracker = Add<NodeVisitedTracker>(Obj("NodeVisitedTracker", managers));
            Set(tracker, "dialogueRunner", runner);
            UnityEventTools.AddPersistentListener(runner.onNodeComplete, tracker.NodeComplete);

            ui.dialogueContainer = UiObj("Dialogue", UiObj("DialogueUI", canvas), false);
            ui.nameText = Add<TextMeshProUGUI>(UiObj("Name", ui.dialogueContainer));
            ui.lineText = Add<TextMeshProUGUI>(UiObj("Line", ui.dialogueContainer));
            ui.continueButton = Add<DialogueContinueButton>(UiObj("Continue", ui.dialogueContainer));
            ui.continueButton.canBeSelected = true;
            ui.continueButton.dialogueRunner = ui;
            for (int i = 0; i < 3; i++)
            {
                var option = Add<DialogueOptionButton>(UiObj("Option" + i, ui.dialogueContainer));
                option.canBeSelected = true;
                option.dialogueRunner = ui;
                option.coverObject = UiObj("Cover", option.gameObject, false);
                Add<TextMeshProUGUI>(UiObj("Text", option.gameObject));
                ui.optionButtons.Add(option);
            }
            return ui;
        }
    }
}
