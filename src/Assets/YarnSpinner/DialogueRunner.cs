/*
 * Drives the Yarn Dialogue for the game. Awake wires the Dialogue's handlers to this class, Add
 * loads a program and its variables, and StartDialogue or StartScript stores who started the
 * dialogue in fields before Begin sets the start node and continues. Lines and options go to
 * DialogueUI, which calls back into dialogue.Continue and SetSelectedOption as the player
 * advances. When Yarn finishes, HandleDialogueComplete routes the end to one receiver in a fixed
 * order: GuiseppeManager, customer, tournament script, other scripts, then the room state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace Yarn.Unity
{
    /// <summary>
    /// Runs the game's Yarn programs: hands lines and options to the DialogueUI, and the end of each dialogue
    /// back to whoever started it (a customer, Giuseppe, Harry, the phone, a party, or the scene's listeners).
    /// </summary>
    public class DialogueRunner : MonoBehaviour
    {
        /// <summary>
        /// A portrait is shown when its characterName matches the current speaker's name.
        /// </summary>
        [Serializable]
        public class CharacterPortrait
        {
            public string characterName;
            public GameObject portrait;
        }

        /// <summary>
        /// Find picks the first camera whose cameraPosition matches a script's position.
        /// </summary>
        [Serializable]
        public class DialogueCamera
        {
            public DialogueCameraPositionState cameraPosition;
            public GameObject camera;
        }

        public List<CharacterPortrait> characterPortraits = new List<CharacterPortrait>();
        public List<DialogueCamera> dialogueCameras = new List<DialogueCamera>();

        /// <summary>
        /// Called when a dialogue ends (used by the scenes that have no UI states)
        /// </summary>
        public UnityEvent onDialogueComplete = new UnityEvent();

        [Serializable]
        public class StringUnityEvent : UnityEvent<string> { }

        /// <summary>
        /// Called with a node's name when the dialogue leaves it (the scene's NodeVisitedTracker listens)
        /// </summary>
        public StringUnityEvent onNodeComplete = new StringUnityEvent();

        /// <summary>
        /// Built in Awake, not by the inspector.
        /// </summary>
        [NonSerialized]
        public Dialogue dialogue;

        /// <summary>
        /// Guards HandleDialogueComplete so that each dialogue's end is handled once.
        /// </summary>
        public bool isDialogueRunning { get; private set; }
        public string currentNodeName { get; private set; }

        /// <summary>
        /// A customer's second event, played once the first ends without a special event
        /// </summary>
        public CustomerDialogue.DialogueEventTemplate SecondaryEvent { get; set; }

        private DialogueUI dialogueUI;
        private CustomerDialogue currentCustomerDialogue;
        private GuiseppeManager currentGuiseppeManager;
        private BasicScaleAnimate currentBop;
        private Types.NpcScript currentScript;
        private bool startedFromScript;
        private string currentCharacterName;
        /// <summary>
        /// Index into characterPortraits used only by NextCharacterPortrait; it starts at 0 and is
        /// not kept in step with currentCharacterName.
        /// </summary>
        private int portraitIndex;
        /// <summary>
        /// The current line and options are kept so SetLanguage can render them again.
        /// </summary>
        private string currentLineID;
        private List<string> currentOptionIDs = new List<string>();

        void Awake()
        {
            // The handlers are wired before any program is added, so every line, option and end
            // that Yarn produces arrives here.
            dialogue = new Dialogue();
            dialogue.lineHandler = HandleLine;
            dialogue.optionsHandler = HandleOptions;
            dialogue.nodeStartHandler = HandleNodeStart;
            dialogue.nodeCompleteHandler = nodeName => onNodeComplete.Invoke(nodeName);
            dialogue.dialogueCompleteHandler = HandleDialogueComplete;
            dialogueUI = ManagerUtility.GetManager<DialogueUI>();
        }

        public void Add(YarnProgram program, string startNode, Dictionary<string, CustomerDialogue.DialogueVariable> variables, Types.NpcScript script = null)
        {
            dialogue.AddProgram(program.GetProgram());
            foreach (KeyValuePair<string, CustomerDialogue.DialogueVariable> variable in variables)
            {
                // Each key gets a "$" prefix, the form that Yarn variables and GetLineText's
                // pattern use: key "item" becomes "$item". A key seen before overwrites the
                // earlier value.
                dialogue.variables["$" + variable.Key] = new Value(variable.Value.variableText);
            }
            // Also sets currentScript, which is null unless a script is passed; StartScript sets
            // it again afterwards.
            currentScript = script;
        }

        public void AddScript(YarnProgram program, string startNode, Dictionary<string, CustomerDialogue.DialogueVariable> variables)
        {
            // No script is passed, so currentScript becomes null.
            Add(program, startNode, variables);
        }

        public void Clear()
        {
            dialogue.UnloadAll();
        }

        public void ClearOldEvents()
        {
            SecondaryEvent = null;
        }

        public void RegisterFunction(string name, int parameterCount, Func<Value[], object> implementation)
        {
            dialogue.RegisterFunction(name, parameterCount, implementation);
        }

        public void StartDialogue(string startNode, string characterName, UIStateManager.UIStateType state)
        {
            // Without a customer, the end falls through to the later branches of
            // HandleDialogueComplete.
            StartDialogue(startNode, null, characterName, state);
        }

        public void StartDialogue(string startNode, CustomerDialogue customerDialogue, string characterName, UIStateManager.UIStateType state,
            GuiseppeManager guiseppeManager = null, BasicScaleAnimate bop = null)
        {
            currentCustomerDialogue = customerDialogue;
            currentGuiseppeManager = guiseppeManager;
            currentBop = bop;
            currentCharacterName = characterName;
            // With startedFromScript false, the dialogue camera and the set-release branch at the
            // end are skipped.
            startedFromScript = false;
            Begin(startNode, state);
        }

        /// <summary>
        /// Plays a scripted NPC's dialogue. Without a CustomerDialogue (party dialogues) the script is loaded here,
        /// and its end goes to the room state manager.
        /// </summary>
        public void StartScript(Types.NpcScript script, string characterName, BasicScaleAnimate bop, CustomerDialogue customerDialogue)
        {
            CustomerDialogue.DialogueEventTemplate template = script.dialogueEvent;
            // With no customer, the script's own program is loaded: a DialogueEvent is built from
            // the template with a copy of its outcomes, only the first of potentialYarnScripts is
            // used, and its variables are solidified against the inventory. With a customer, the
            // program is expected to be loaded already.
            if (customerDialogue == null)
            {
                var dialogueEvent = new CustomerDialogue.DialogueEvent
                {
                    dialogueEndSpecialEvent = template.dialogueEndSpecialEvent,
                    startingNode = template.startingNode,
                    dialogueVariables = new List<CustomerDialogue.DialogueVariable>(),
                    outcomes = new List<CustomerDialogue.DialogueOutcome>(template.outcomes)
                };
                // AnalyseNodes runs before the dialogue starts, so DialogueUI knows which lines
                // lead into options.
                dialogueUI.AnalyseNodes(template.potentialYarnScripts[0]);
                Add(template.potentialYarnScripts[0], template.startingNode,
                    YarnUtility.SolidifyEventVariables(template, dialogueEvent, ManagerUtility.GetManager<InventoryManager>()));
            }

            currentScript = script;
            currentCustomerDialogue = customerDialogue;
            // Cleared so the end is not routed to a GuiseppeManager from an earlier dialogue.
            currentGuiseppeManager = null;
            currentBop = bop;
            currentCharacterName = characterName;
            startedFromScript = true;
            Begin(template.startingNode, UIStateManager.UIStateType.DialogueState);
        }

        private void Begin(string startNode, UIStateManager.UIStateType state)
        {
            isDialogueRunning = true;
            // Line and option tracking is reset so SetLanguage cannot render a previous dialogue's
            // text.
            currentLineID = null;
            currentOptionIDs = new List<string>();

            // Only CafeBaba switches UI state and dialogue camera; other scenes rely on
            // onDialogueComplete.
            if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
            {
                ManagerUtility.GetManager<UIStateManager>().SwitchState(state);

                if (startedFromScript)
                {
                    // When no camera matches the script's position, the current camera stays.
                    DialogueCamera dialogueCamera = dialogueCameras.Find(c => c.cameraPosition == currentScript.cameraPosition);
                    if (dialogueCamera != null)
                    {
                        ManagerUtility.GetManager<CursorManager>().SwitchCamera(dialogueCamera.camera);
                    }
                }
            }

            // The portrait and UI are prepared before Continue, as Continue hands the first line
            // or options straight to the handlers.
            RefreshCharacterPortrait();
            dialogueUI.DialogueStarted(currentCharacterName);
            dialogue.SetNode(startNode);
            dialogue.Continue();
        }

        void HandleNodeStart(string nodeName)
        {
            currentNodeName = nodeName;
        }

        void HandleLine(string lineID)
        {
            currentLineID = lineID;
            // A new line replaces any options, so their IDs are dropped.
            currentOptionIDs = new List<string>();
            if (currentBop != null)
            {
                currentBop.StartAnimation();
            }
            dialogueUI.ShowLine(lineID, GetLineText(lineID));
        }

        void HandleOptions(List<string> optionIDs)
        {
            currentOptionIDs = optionIDs;
            // Options are flagged impossible only in customer dialogues; every other dialogue
            // shows all of them as possible.
            dialogueUI.ShowOptions(optionIDs.Select(GetLineText).ToList(),
                optionIDs.Select(id => currentCustomerDialogue != null && currentCustomerDialogue.CheckIfOptionImpossible(id)).ToList());
        }

        /// <summary>
        /// The line in the current language, with {$variable} replaced by the dialogue's variables
        /// </summary>
        string GetLineText(string lineID)
        {
            // Example: "Buy {$item}?" with $item set to "Sword" becomes "Buy Sword?"; a variable
            // the dialogue lacks is left as written, such as "{$x}".
            return Regex.Replace(LocalisationUtility.GetLocalisation(lineID), @"\{(\$\w+)\}",
                match => dialogue.variables.TryGetValue(match.Groups[1].Value, out Value value) ? value.AsString : match.Value);
        }

        public void HandleDialogueComplete()
        {
            // The method is public and can be called outside Yarn too; the flag makes any second
            // call do nothing.
            if (!isDialogueRunning)
            {
                return;
            }

            isDialogueRunning = false;
            // The dialogue is stopped and the UI closed before routing, so a receiver can start a
            // new dialogue.
            dialogue.Stop();
            dialogueUI.DialogueComplete();
            if (currentBop != null)
            {
                currentBop.StopAnimation();
                currentBop.ResetToDefaultSize();
            }

            string finalNode = currentNodeName;
            CustomerDialogue customerDialogue = currentCustomerDialogue;
            Types.NpcScript script = currentScript;

            // Only the first matching branch runs; a GuiseppeManager takes precedence even over a
            // customer.
            if (currentGuiseppeManager != null)
            {
                currentGuiseppeManager.FinishDialogue(finalNode);
            }
            else if (customerDialogue != null)
            {
                customerDialogue.CheckForHeartChange();
                customerDialogue.ResolveDialogueOutcomes(finalNode);
                // A flavour event told moves the customer on to their next one
                if (customerDialogue.Customer != null && customerDialogue.flavourEvents != null && customerDialogue.flavourEvents.Any(f => f.startingNode == customerDialogue.SelectedDialogueEvent.startingNode))
                {
                    customerDialogue.Customer.npc.LastFlavourTextIndex++;
                }

                CustomerDialogue.DialogueEndSpecialEvent endEvent = customerDialogue.SelectedDialogueEvent.dialogueEndSpecialEvent;
                // A secondary event plays only when the first ended with no special event. It is
                // cleared before loading so it plays once, and the early return skips the state
                // switch and onDialogueComplete because a new dialogue is now running.
                if (SecondaryEvent != null && endEvent == CustomerDialogue.DialogueEndSpecialEvent.None)
                {
                    CustomerDialogue.DialogueEventTemplate secondaryEvent = SecondaryEvent;
                    SecondaryEvent = null;
                    customerDialogue.LoadEvent(secondaryEvent);
                    customerDialogue.StartDialogue();
                    return;
                }

                // A special end event drops any pending secondary event.
                SecondaryEvent = null;
                customerDialogue.FinishDialogue(finalNode);
                ManagerUtility.GetManager<UIStateManager>().SwitchState(YarnUtility.GetPostDialogueState(endEvent));
            }
            else if (script != null && script.dialogueEvent.dialogueEndSpecialEvent == CustomerDialogue.DialogueEndSpecialEvent.TournamentScript)
            {
                ManagerUtility.GetManager<TournamentManager>().TournamentScriptFinished();
            }
            else if (startedFromScript)
            {
                RoomStateManager roomStateManager = ManagerUtility.GetManager<RoomStateManager>();
                // The end event is stored before FinishSetReleaseDialogue so that the party's
                // FinishPartyDialogue, reached from the state change, sees it: anything but None
                // keeps the party going.
                roomStateManager.CurrentSetReleaseDialogueEvent = script.dialogueEvent.dialogueEndSpecialEvent;
                roomStateManager.FinishSetReleaseDialogue();
            }
            else if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
            {
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
            }

            // Reached by every branch except the secondary-event chaining.
            onDialogueComplete.Invoke();
        }

        public void ModifyHeartsForCurrentNpc(int hearts)
        {
            // The hearts go to the NPC named by currentCharacterName, which NextCharacterPortrait
            // may have changed.
            ManagerUtility.GetManager<NPCUtility>().GetNpcFromName(currentCharacterName).nHearts += hearts;
        }

        public void SetLanguage(LocalisationUtility.Language language)
        {
            LocalisationUtility.SetLanguage(language);
            if (isDialogueRunning)
            {
                // Only a running dialogue is rendered again; the UI keeps its reveal progress.
                dialogueUI.RefreshTexts(GetLineText(currentLineID), currentOptionIDs.Select(GetLineText).ToList());
            }
        }

        /// <summary>
        /// Shows the portrait of the character speaking
        /// </summary>
        public void RefreshCharacterPortrait()
        {
            foreach (CharacterPortrait characterPortrait in characterPortraits)
            {
                // Portraits whose name matches the speaker are shown and all others hidden.
                characterPortrait.portrait.SetActive(characterPortrait.characterName == currentCharacterName);
            }
        }

        /// <summary>
        /// Switches to the next character's portrait and gives that character's name
        /// </summary>
        public string NextCharacterPortrait()
        {
            // Wraps around: with three portraits, index 2 moves on to 0.
            portraitIndex = (portraitIndex + 1) % characterPortraits.Count;
            currentCharacterName = characterPortraits[portraitIndex].characterName;
            RefreshCharacterPortrait();
            return currentCharacterName;
        }
    }
}
