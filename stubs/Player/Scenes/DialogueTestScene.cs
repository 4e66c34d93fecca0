// Stand-in for the Unity player: the dialogueTest scene, in which the DialogueTestManager plays every NPC's dialogue events and every listed script.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using Yarn.Unity;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void BuildDialogueTest()
        {
            GameObject managers = Managers(typeof(DialogueTestManager), typeof(AudioManager), typeof(InputManager), typeof(ControllerManager),
                typeof(CursorManager), typeof(TimerUtility), typeof(ScreenSizeUtility));
            SetUpAudio(Manager<AudioManager>(managers), managers);
            GameObject canvas = Canvas(managers);
            DialogueUI dialogueUi = DialogueBox(managers, canvas);
            NPCUtility npcs = Npcs(managers);

            var test = Manager<DialogueTestManager>(managers);
            test.textAccessor = TextAccessor();
            test.dialogueUiParent = dialogueUi.dialogueContainer.transform.parent.gameObject;
            test.currentFilename = Add<TextMeshProUGUI>(UiObj("CurrentFile", canvas));
            test.customerDialogues = npcs.talkingNpcs.Concat(npcs.scheduledNpcs).Concat(npcs.taskBasedNpcs)
                .Select(npc => npc.prefab.GetComponent<CustomerDialogue>()).ToList();
            test.allDialogues = new List<DialogueTestManager.DialogueTestInstance>();
            foreach (string script in new[] { "IntroWarlockCompany", "BeachCards", "BeachLegendary", "BeachReputation" })
            {
                test.allDialogues.Add(new DialogueTestManager.DialogueTestInstance { program = Yarn(script), startingNode = script });
            }
            test.allDialogues.Add(new DialogueTestManager.DialogueTestInstance { program = Yarn("Marlowe"), startingNode = "MarlowePhantomMaskMeeting" });
            test.allDialogues.Add(new DialogueTestManager.DialogueTestInstance { program = Yarn("Marlowe"), startingNode = "MarloweCeoMeeting" });
            UnityEventTools.AddPersistentListener(Manager<DialogueRunner>(managers).onDialogueComplete, test.DialogueFinished);
        }
    }
}
