/*
 * Plays every dialogue in turn for testing. It goes through each customer's event lists one entry
 * per call, then the standalone test instances, then switches to the flag select scene. Each
 * dialogue finishing calls DialogueFinished, which hides the UI and starts the next one after a
 * short timer. The index fields remember the position across these calls.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Yarn.Unity;

public class DialogueTestManager : MonoBehaviour
{
    public List<CustomerDialogue> customerDialogues;
    /// <summary>
    /// Index of the customer being shown. The six event indices below are positions inside that
    /// customer's lists and are reset to 0 whenever it advances.
    /// </summary>
    private int lastCustomerDialogueIndex = 0;
    private int lastPotentialEventIndex = 0;
    private int lastFlavourEventIndex = 0;
    private int lastBoosterDraftStartIndex = 0;
    private int lastBoosterDraftEndIndex = 0;
    private int lastSpecificEventIndex = 0;
    private int lastScriptedEventIndex = 0;

    public GameObject dialogueUiParent;
    
    public List<DialogueTestInstance> allDialogues;
    private int lastTestDialogueIndex = 0;

    public TextAccessor textAccessor;
    public TextMeshProUGUI currentFilename;

    private bool showingDialogue = false;

    private void Awake()
    {
        SceneUtility.SetCurrentScene();
        LocalisationUtility.Initialize(textAccessor.localisation);
        ManagerUtility.GetManager<DialogueUI>().TextSpeedRegular = -1;
    }


    private void Start()
    {
        StartNextDialogue();
    }

    
    public void DialogueFinished()
    {
        // The showingDialogue guard makes repeated finish calls for one dialogue start only a
        // single next dialogue.
        if (!showingDialogue) return;
        showingDialogue = false;
        dialogueUiParent.SetActive(false);
        TimerUtility.AddTimer(0.3f, StartNextDialogue, false);
    }


    public void StartNextDialogue()
    {
        if(lastCustomerDialogueIndex < customerDialogues.Count)
        {
            StartNextCustomerDialogue();
            return;
        }
        else
        {
            StartNextTestInstance();
            return;
        }
    }


    /// <summary>
    /// Shows one event per call, working through the lists in a fixed order: potential, flavour,
    /// booster draft start, booster draft end, specific, then the scripted NPC schedule. Null lists
    /// are skipped, and only the first Yarn script of each template is used. For example, a
    /// customer with two potential events and nothing else shows potential[0], then potential[1],
    /// and on the third call falls through to the next customer.
    /// </summary>
    private void StartNextCustomerDialogue()
    {
        CustomerDialogue customerDialogue = customerDialogues[lastCustomerDialogueIndex];

        if (customerDialogue.potentialEvents != null && lastPotentialEventIndex < customerDialogue.potentialEvents.Count)
        {
            CustomerDialogue.DialogueEventTemplate toShow = customerDialogue.potentialEvents[lastPotentialEventIndex];
            StartDialogue(toShow.potentialYarnScripts[0], toShow.startingNode, customerDialogue.GetComponent<CustomerElements>().npcName);
            lastPotentialEventIndex++;
        }
        else if (customerDialogue.flavourEvents != null && lastFlavourEventIndex < customerDialogue.flavourEvents.Count)
        {
            CustomerDialogue.DialogueEventTemplate toShow = customerDialogue.flavourEvents[lastFlavourEventIndex];
            StartDialogue(toShow.potentialYarnScripts[0], toShow.startingNode, customerDialogue.GetComponent<CustomerElements>().npcName);
            lastFlavourEventIndex++;
        }
        else if (customerDialogue.boosterDraftStartEvents != null && lastBoosterDraftStartIndex < customerDialogue.boosterDraftStartEvents.Count)
        {
            CustomerDialogue.DialogueEventTemplate toShow = customerDialogue.boosterDraftStartEvents[lastBoosterDraftStartIndex];
            StartDialogue(toShow.potentialYarnScripts[0], toShow.startingNode, customerDialogue.GetComponent<CustomerElements>().npcName);
            lastBoosterDraftStartIndex++;
        }
        else if (customerDialogue.boosterDraftEndEvents != null && lastBoosterDraftEndIndex < customerDialogue.boosterDraftEndEvents.Count)
        {
            CustomerDialogue.DialogueEventTemplate toShow = customerDialogue.boosterDraftEndEvents[lastBoosterDraftEndIndex];
            StartDialogue(toShow.potentialYarnScripts[0], toShow.startingNode, customerDialogue.GetComponent<CustomerElements>().npcName);
            lastBoosterDraftEndIndex++;
        }
        else if (customerDialogue.specificEvents != null && lastSpecificEventIndex < customerDialogue.specificEvents.Count)
        {
            CustomerDialogue.DialogueEventTemplate toShow = customerDialogue.specificEvents[lastSpecificEventIndex];
            StartDialogue(toShow.potentialYarnScripts[0], toShow.startingNode, customerDialogue.GetComponent<CustomerElements>().npcName);
            lastSpecificEventIndex++;
        }
        else if (customerDialogue.GetComponent<ScriptedNpcSchedule>() != null &&
                lastScriptedEventIndex < customerDialogue.GetComponent<ScriptedNpcSchedule>().scripts.Count)
        {
            Types.NpcScript toShow = customerDialogue.GetComponent<ScriptedNpcSchedule>().scripts[lastScriptedEventIndex];
            StartDialogue(toShow.dialogueEvent.potentialYarnScripts[0], toShow.dialogueEvent.startingNode, customerDialogue.GetComponent<CustomerElements>().npcName);
            lastScriptedEventIndex++;
        }
        else
        {
            // This customer is exhausted, so move to the next one, reset the per-list positions
            // and re-enter StartNextDialogue. That call either shows the next customer's first
            // event or moves on to the test instances.
            lastCustomerDialogueIndex++;

            lastPotentialEventIndex = 0;
            lastFlavourEventIndex = 0;
            lastBoosterDraftStartIndex = 0;
            lastBoosterDraftEndIndex = 0;
            lastSpecificEventIndex = 0;
            lastScriptedEventIndex = 0;

            StartNextDialogue();
        }
    }


    private void StartNextTestInstance()
    {
        if(allDialogues != null && lastTestDialogueIndex < allDialogues.Count)
        {
            DialogueTestInstance toStart = allDialogues[lastTestDialogueIndex];
            StartDialogue(toStart.program, toStart.startingNode, "");
            lastTestDialogueIndex++;
        }
        else
        {
            // Once everything has been shown, the completion message stays up briefly before the
            // scene switches.
            currentFilename.text = "All dialogues complete!";
            TimerUtility.AddTimer(1f, delegate { SceneUtility.SwitchScene(SceneUtility.Scene.FlagSelect); }, false);
            return;
        }
    }


    /// <summary>
    /// Nodes are analysed and the script is added before the dialogue is started from startingNode.
    /// The UI and the flag are set last so that DialogueFinished accepts the end of this dialogue.
    /// </summary>
    private void StartDialogue(YarnProgram program, string startingNode, string dialogueTitle)
    {
        currentFilename.text = "Current file:\n" + program.name;
        ManagerUtility.GetManager<DialogueUI>().AnalyseNodes(program);
        ManagerUtility.GetManager<DialogueRunner>().AddScript(program, startingNode, new Dictionary<string, CustomerDialogue.DialogueVariable>());
        ManagerUtility.GetManager<DialogueRunner>().StartDialogue(startingNode, dialogueTitle, UIStateManager.UIStateType.RoomState);
        dialogueUiParent.SetActive(true);
        showingDialogue = true;
    }


    [System.Serializable]
    public class DialogueTestInstance
    {
        public YarnProgram program;
        public string startingNode;
    }
}
