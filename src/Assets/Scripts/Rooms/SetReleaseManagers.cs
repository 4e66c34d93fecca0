/*
 * Keeps the schedule of set releases and runs the party held for each one. setReleases holds the
 * release nights, nextSetReleaseIndex the next night to come, and setOrder the set ids in release
 * order, looked up in CardLibraryManager.GlobalSetList. StartSetReleaseInRoom releases the next
 * unreleased set, prices its cards and advances the index. Party dialogues are counted down by
 * FinishPartyDialogue, which ends the party once the last one closes. SetSetOrder must come before
 * any set lookup, SetupCurrentSetReleaseMessages before random messages, and SetDialoguesForParty
 * before the party dialogues start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Yarn.Unity;
using static Types;

public class SetReleaseManagers : MonoBehaviour
{
    [Serializable]
    public class SetRelease
    {
        public int day;
        public List<SetReleaseDialogue> dialogues;
        public bool orderedDialogues;
        public bool finalTournament;
    }

    [Serializable]
    public class SetReleaseDialogue
    {
        public NpcScript script;
        public string primaryNpcName;
        public List<string> otherNpcNames;
        public bool giuseppeInDialogue;
    }

    [Serializable]
    public class PartySpawnArea
    {
        public List<PartySpawnPoint> spawnPoints;
        public bool empty;
        public bool dialogue;
        public int dialogueIndex;
        public GameObject dialogueCollider;
        public DialogueCameraPositionState cameraPosition;
        public bool giuseppesFriend;
    }

    [Serializable]
    public class PartySpawnPoint
    {
        public GameObject point;
        public bool facingForward;
        public bool facingLeft;
        public bool occupied;
    }

    // The release nights in order; NextSetReleaseIndex points at the next one
    public List<SetRelease> setReleases;
    public SetRelease finalTournamentSetRelease;

    // Localisation keys for what party-goers say, {setName} is replaced by the set being released
    public List<string> setReleaseMessages;

    public bool setReleaseOcurring;

    /// <summary>
    /// Set ids, not indexes, in the order the sets come out.
    /// </summary>
    private List<int> setOrder = new List<int>();
    private int nextSetReleaseIndex;
    private bool setReleasesUnlocked;
    /// <summary>
    /// Set by SetDialoguesForParty and counted down as each party dialogue ends.
    /// </summary>
    private int partyDialoguesLeft;
    private List<string> currentSetReleaseMessages = new List<string>();

    public int NextSetReleaseIndex { get => nextSetReleaseIndex; set => nextSetReleaseIndex = value; }

    public bool SetReleasesUnlocked { get => setReleasesUnlocked; set => setReleasesUnlocked = value; }

    public void SetSetOrder(List<int> order)
    {
        setOrder = order;
    }

    public Set GetNextSetToRelease()
    {
        if (nextSetReleaseIndex >= setReleases.Count)
        {
            return null;
        }

        // The set comes from setOrder, not from setReleases: it is the first set in that order not
        // yet released. The result is null past the last scheduled night, or when every set is
        // already out.
        return GetSetsInReleaseOrder().FirstOrDefault(s => !s.released);
    }

    public SetRelease GetNextSetRelease()
    {
        // Not bounds-checked, so callers must make sure a release remains.
        return setReleases[nextSetReleaseIndex];
    }

    public SetRelease GetFinalTournamentSetRelease()
    {
        return finalTournamentSetRelease;
    }

    public int GetNextSetReleaseDay()
    {
        if (nextSetReleaseIndex >= setReleases.Count)
        {
            // int.MinValue marks that no release is left.
            return int.MinValue;
        }

        return setReleases[nextSetReleaseIndex].day;
    }

    public int GetPreviousSetReleaseDay()
    {
        if (nextSetReleaseIndex == 0)
        {
            // Before the first release, the previous release day counts as 0.
            return 0;
        }

        return setReleases[nextSetReleaseIndex - 1].day;
    }

    // Latest release first
    public List<Set> GetNLatestReleasedSets(int n)
    {
        // Example: setOrder [3, 1, 2] with sets 3 and 1 released gives [1, 3]; n = 1 gives [1],
        // and an n beyond the count returns all of them.
        List<Set> releasedSets = GetSetsInReleaseOrder().Where(s => s.released).ToList();
        releasedSets.Reverse();
        return releasedSets.Take(n).ToList();
    }

    private List<Set> GetSetsInReleaseOrder()
    {
        // Each id must exist in GlobalSetList, since First throws when none matches.
        return setOrder.Select(id => CardLibraryManager.GlobalSetList.First(s => s.id == id)).ToList();
    }

    public void SetupCurrentSetReleaseMessages(Set set)
    {
        // The set name goes in after localising, so each translation keeps its own {setName}
        // placeholder.
        currentSetReleaseMessages = setReleaseMessages
            .Select(m => LocalisationUtility.GetLocalisation(m).Replace("{setName}", set.LocalisedName)).ToList();
    }

    public string GetLocalisedMessageForCurrentSetRelease()
    {
        return RandomUtility.SelectRandomElementFromList(currentSetReleaseMessages);
    }

    public void SetDialoguesForParty(int nDialogues)
    {
        partyDialoguesLeft = nDialogues;
    }

    // Called once the room is set up for the party and the blackout has finished
    public void StartSetReleaseInRoom()
    {
        Set setToRelease = GetNextSetToRelease();
        CardLibraryManager.ReleaseSet(setToRelease.id);
        foreach (Card card in CardLibraryManager.GetCardsFromSet(setToRelease.id))
        {
            CardPriceManager.SetStartingCardPrice(card.id, false, false);
        }
        // The index advances only after the set was chosen, so GetNextSetReleaseDay and
        // GetPreviousSetReleaseDay now refer to the following night.
        nextSetReleaseIndex++;

        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        ManagerUtility.GetManager<NotificationManager>().ShowMiniNotification(
            LocalisationUtility.GetLocalisation("{setName} has been released!").Replace("{setName}", setToRelease.LocalisedName));
    }

    public void StartPartyDialogue(NpcScript script, string npcName, BasicScaleAnimate npcBop, DialogueCameraPositionState cameraPosition)
    {
        // The dialogue runner hands the end of a party dialogue to RoomStateManager.FinishSetReleaseDialogue, which returns to the room
        UnityEvent dialogueFinished = new UnityEvent();
        // The listener fires when the UI switches to RoomState, and FinishPartyDialogue then runs
        // from a timer rather than inside that switch.
        dialogueFinished.AddListener(() => TimerUtility.AddTimer(0.000001f, FinishPartyDialogue));
        ManagerUtility.GetManager<UIStateManager>().SetStateChangeCallback(new List<UnityEvent> { dialogueFinished }, UIStateManager.UIStateType.RoomState);

        // Set before StartScript because the runner picks its dialogue camera from the script's
        // cameraPosition.
        script.cameraPosition = cameraPosition;
        ManagerUtility.GetManager<DialogueRunner>().StartScript(script, npcName, npcBop, null);
    }

    private void FinishPartyDialogue()
    {
        // Example: after SetDialoguesForParty(2), the first end leaves 1 and changes nothing; the
        // second leaves 0 and ends the party if the end event is None.
        partyDialoguesLeft--;

        // The final tournament's last dialogue carries on into the final battle instead
        if (partyDialoguesLeft <= 0 &&
            ManagerUtility.GetManager<RoomStateManager>().CurrentSetReleaseDialogueEvent == CustomerDialogue.DialogueEndSpecialEvent.None)
        {
            setReleaseOcurring = false;
            ManagerUtility.GetManager<TurnSummaryManager>().NextSummaryState(true);
        }
    }
}
