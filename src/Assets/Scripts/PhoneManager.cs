/*
 * Manages the in-room phone, where queued calls take priority over bounties.
 * SetPhoneCallNotification adds to a call counter, and SetPhoneScriptsForDay supplies scripts
 * sorted by timeToVisit. On each click with pending calls, the earliest script is consumed and run
 * as a Yarn dialogue in PhoneCallState. ResolvePhonecallEndEvent is registered to run when the
 * state returns to RoomState. With no calls pending, a click collects every phone bounty and flies
 * one physical bounty object per bounty.
 */
using System.Collections.Generic;
using System.Linq;
using KkUtilities;
using static CustomerDialogue;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using Yarn.Unity;

public class PhoneManager : MonoBehaviour
{
    #region monobehaviour

    private void OnEnable()
    {
    }

    #endregion

    /// <summary>
    /// After a call starts, the notification turns off even if more calls or bounties remain.
    /// Without a call, it turns off only when nothing is left; otherwise it stays on, the collider
    /// is refreshed and the phone is refocused.
    /// </summary>
    public void HandlePhoneClicked()
    {
        Transform letterTransform = phone.transform;

        bool hasCalls = false;
        if (phoneCallNotifications > 0)
        {
            StartPhoneCall();
            hasCalls = true;
        }
        else GetBountyFromPhone(letterTransform);

        // Turn off notification
        if (hasCalls || !PhoneHasNotifications())
        {
            bountyBoard.TogglePhoneNotification(false);
            ManagerUtility.GetManager<AudioManager>().PlaySound("PhonePickup", this.phoneHandset.GetComponent<AudioSource>());

        }
        else
        // Not getting calls, has more bounties
        {
            bountyBoard.TogglePhoneNotification(true);
            phoneCollider.MouseOverHit(); //RefreshHeight
            roomFocusManager.FocusNewObject(RoomFocusManager.FocussableObjectType.Phone, true);
        }
    }

    public GameObject roomManager;
    public InventoryManager inventoryManager;
    public BountyBoard bountyBoard;

    public GameObject phoneReputationNotifier;
    public GameObject physicalBountyObject;
    public WorldCollider phoneCollider;
    public RoomFocusManager roomFocusManager;
    public GameObject phone;
    public GameObject phoneHandset;
    public GameObject bountyToFlyPosition;
    public bool makeNextBountyPingReputation;

    List<NpcScript> scriptsForDay;

    int phoneCallNotifications = 0;

    DialogueEvent currentPhoneCall;

    public DialogueRunner dialogueRunner;

    NpcScript currentPhonecallScript;

    public DialogueUI dialogueUI;

    public bool PhoneHasNotifications()
    {
        // True when either bounties are waiting to be accepted or phone calls are queued.
        return bountyBoard.GetBountiesToAccept() != 0 || phoneCallNotifications != 0;
    }

    public void ResolvePhonecallEndEvent()
    {
        // Currently this is the only event, if others added, add more checks here
        if(this.currentPhonecallScript.dialogueEvent.dialogueEndSpecialEvent == DialogueEndSpecialEvent.RecieveFailStateCarePackage)
        {
            ManagerUtility.GetManager<FailStateManager>().RecieveFailStateCarePackage();
        }
    }

    /// <summary>
    /// Requires scriptsForDay to hold at least one script; the counter and the list are decremented
    /// together but are not otherwise tied. Only the first entry of potentialYarnScripts is used.
    /// The outcomes are copied into a new list, so changes to the call's outcomes leave the
    /// script's list untouched.
    /// </summary>
    void StartPhoneCall()
    {
        phoneCallNotifications--;
        currentPhonecallScript = scriptsForDay[0];
        scriptsForDay.RemoveAt(0);

        currentPhoneCall = new DialogueEvent()
        {
            dialogueEndSpecialEvent = this.currentPhonecallScript.dialogueEvent.dialogueEndSpecialEvent,
            startingNode = currentPhonecallScript.dialogueEvent.startingNode,
            dialogueVariables = new List<DialogueVariable>(),
            outcomes = new List<DialogueOutcome>(currentPhonecallScript.dialogueEvent.outcomes)
        };
        dialogueUI.AnalyseNodes(currentPhonecallScript.dialogueEvent.potentialYarnScripts[0]);

        var variables = YarnUtility.SolidifyEventVariables(currentPhonecallScript.dialogueEvent, currentPhoneCall, inventoryManager);
        dialogueRunner.Add(currentPhonecallScript.dialogueEvent.potentialYarnScripts[0], currentPhonecallScript.dialogueEvent.startingNode, variables, null);
        dialogueRunner.StartDialogue(currentPhonecallScript.dialogueEvent.startingNode, null, "Need to set name in tags", UIStateManager.UIStateType.PhoneCallState, null);

        UnityEvent listenForEndCallEvent = new UnityEvent();
        listenForEndCallEvent.AddListener(ResolvePhonecallEndEvent);
        // ResolvePhonecallEndEvent fires when the UI state changes back to RoomState, which is
        // when the call ends.
        ManagerUtility.GetManager<UIStateManager>().SetStateChangeCallback(new List<UnityEvent> { listenForEndCallEvent }, UIStateManager.UIStateType.RoomState);

    }

    public void GetBountyFromPhone(Transform letterTransform)
    {
        // The count is read once, so the loop runs that many times whatever AcceptNextBounty does
        // to the count.
        int phoneBountyCount = bountyBoard.GetPhoneBountiesCount();

        float delay = 0.0f;
        for (int i = 0; i < phoneBountyCount; i++)
        {

            GameObject bountyObj = Instantiate(physicalBountyObject);
            bountyObj.transform.position = letterTransform.position;
            bountyObj.GetComponent<BasicTranslation>().SetFinalPosition(bountyToFlyPosition.transform.position);
            bountyObj.GetComponent<BasicTranslation>().StartForwardAnimation(delay);
            // The delay drops by 0.2 for each bounty, so three bounties receive delays of 0, -0.2
            // and -0.4.
            delay -= 0.2f;
            bountyBoard.AcceptNextBounty();
        }

        // This reputation ping fires once per flag and clears the flag, even when no bounties were
        // collected.
        if (makeNextBountyPingReputation)
        {
            phoneReputationNotifier.SetActive(true);
            ManagerUtility.GetManager<ReputationManager>().PlayReputationIndicatorSfx();
            makeNextBountyPingReputation = false;
        }
    }

    public void SetPhoneScriptsForDay(List<NpcScript> scripts)
    {
        scriptsForDay = scripts;
        // The sort produces a new list, so the later RemoveAt calls do not change the caller's
        // list. OrderBy is stable, so scripts with equal times keep their given order.
        scriptsForDay = scriptsForDay.OrderBy(s => s.timeToVisit).ToList();
    }

    public void SetBountyNotification()
    {
        // Only generates a bounty; this does not switch the phone notification on.
        bountyBoard.GenerateNewStandardPhoneBounty();
    }

    public void SetPhoneCallNotification()
    {
        phoneCallNotifications++;
        bountyBoard.TogglePhoneNotification(true);
    }
}
