/*
 * Lays out the shop room for each kind of day (normal trading, booster draft, tournament,
 * set-release party and the final tournament) by toggling scene objects and spawning NPC models at
 * spawn points. SpawnNpcForParty does all spawning: it consumes NPCs from a caller's list and
 * records each model and NPC so ClearSpawnedNpcs can later destroy them and free the spawn points.
 * The set-release setup places dialogue groups in party areas and enables their dialogue
 * colliders. In ordered mode FinishSetReleaseDialogue then enables the areas' colliders one index
 * at a time. For the final tournament, a dialogue end event runs a blackout that rebuilds the room
 * for the battle, then FinalBattleStart runs the battle and queues the closing dialogue.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarn.Unity;
using static Types;

public class RoomStateManager : MonoBehaviour
{
    /// <summary>
    /// Written by ResetRoomForDay and the SetUp methods and read through GetCurrentRoomState;
    /// SetUpRoomForTournamentGame leaves it as it was, so the final battle still reports
    /// SetRelease.
    /// </summary>
    public enum RoomState
    {
        Default,
        Tournament,
        SetRelease,
        BoosterDraft
    }

    public GameObject partyObjects;
    public GameObject setReleaseExitDoor;
    public GameObject regularExitDoor;

    public NPCUtility npcUtility;
    public SetReleaseManagers setReleaseManager;
    public CustomerManager customerManager;
    public HarryManager harryManager;

    /// <summary>
    /// SetUpRoomForSetRelease sets each area's empty, dialogue and dialogueIndex flags and each
    /// point's occupied flag while it fills the areas; ClearSpawnedNpcs resets all of them.
    /// </summary>
    public List<SetReleaseManagers.PartySpawnArea> partySpawnAreas;
    public List<SetReleaseManagers.PartySpawnPoint> tournamentStartPoints;
    public List<SetReleaseManagers.PartySpawnPoint> tournamentGamePoints;
    public List<SetReleaseManagers.PartySpawnPoint> finalBattleContestantPoints;
    public List<SetReleaseManagers.PartySpawnPoint> boosterDraftSpawnPoints;

    public List<GameObject> tableDecorativeObjects;
    public GameObject boostersForDraftParent;
    public GameObject boosterDraftCollider;

    public GuiseppeManager guiseppeManager;

    public List<GameObject> objectsToEnableForFinalTournament;
    public List<GameObject> objectsToDisableForFinalTournament;

    /// <summary>
    /// Taken from the same GameObject in Awake; ToggleRoomFocussables needs it.
    /// </summary>
    private RoomFocusManager roomFocusManager;
    private SetReleaseManagers.SetRelease currentSetRelease;
    /// <summary>
    /// Filled together by SpawnNpcForParty and the walking-NPC loop. SpawnNpcForParty appends
    /// without a null check, so each spawning method assigns new lists before its first spawn.
    /// </summary>
    private List<GameObject> spawnedNpcGameobjects;
    /// <summary>
    /// Written by SetUpRoomForFinalBattle and indexed 0 and 1 by FinalBattleStart, so the setup has
    /// to run before the battle starts.
    /// </summary>
    private List<GameObject> spawnedContestantsForFinalBattle;
    private List<NPCUtility.NPC> spawnedNpcs;
    private RoomState currentRoomState;
    /// <summary>
    /// Index of the ordered party dialogue whose collider is currently enabled; reset to 0 for each
    /// set release and advanced by FinishSetReleaseDialogue.
    /// </summary>
    private int lastDialogueIndexForSetRelease = 0;

    private CustomerDialogue.DialogueEndSpecialEvent currentSetReleaseDialogueEvent;

    /// <summary>
    /// Set from outside and read by FinishSetReleaseDialogue to choose what happens when a party
    /// dialogue ends; nothing here resets it.
    /// </summary>
    public CustomerDialogue.DialogueEndSpecialEvent CurrentSetReleaseDialogueEvent { get => currentSetReleaseDialogueEvent; set => currentSetReleaseDialogueEvent = value; }

    void Awake()
    {
        this.roomFocusManager = this.GetComponent<RoomFocusManager>();
        currentRoomState = RoomState.Default;
    }

    /// <summary>
    /// Returns the room to its normal trading layout: party objects hidden, normal exit door shown,
    /// table decor and binder mesh on, booster and final-tournament objects restored, every spawned
    /// NPC destroyed and the spawn flags cleared.
    /// </summary>
    public void ResetRoomForDay()
    {
        this.currentRoomState = RoomState.Default;
        ToggleSetReleaseRoomObjects(false);
        ToggleTableDecorativeObjects(true);
        boostersForDraftParent.SetActive(false);
        boosterDraftCollider.SetActive(false);
        ManagerUtility.GetManager<GuiseppeManager>().ToggleNakedGiuseppe(false);
        ManagerUtility.GetManager<LightingManager>().StartDay();
        guiseppeManager.DialogueReady = false;
        ManagerUtility.GetManager<UIStateManager>().ToggleNotificationForState(UIStateManager.UIStateType.GuiseppeDialogueState, false);

        harryManager.SetHarryForStartOfTurn();
        ToggleFinalTournamentRoomSetup(false);
        ClearSpawnedNpcs();
        setReleaseExitDoor.SetActive(false);
        ManagerUtility.GetManager<GiuseppeHumanManager>().CheckIfGiuseppeServing();
    }

    /// <summary>
    /// Booster draft guests fill boosterDraftSpawnPoints in list order, and each model is also
    /// handed to BoosterDraftManager, whose list is replaced first. Room focus targets are switched
    /// off and the controller moves to the cursor scheme.
    /// </summary>
    public void SetUpRoomForBoosterDraft(List<NPCUtility.NPC> boosterDraftGuests)
    {
        this.currentRoomState = RoomState.BoosterDraft;
        ToggleTableDecorativeObjects(false);
        spawnedNpcGameobjects = new List<GameObject>();
        spawnedNpcs = new List<NPCUtility.NPC>();
        boostersForDraftParent.SetActive(true);
        boosterDraftCollider.SetActive(true);
        ManagerUtility.GetManager<UIStateManager>().foregroundParallax.SetActive(true);
        // A copy, because SpawnNpcForParty removes every NPC it spawns from the list it is given;
        // the caller's list stays whole.
        List<NPCUtility.NPC> toSpawn = new List<NPCUtility.NPC>(boosterDraftGuests);
        ManagerUtility.GetManager<BoosterDraftManager>().spawnedNpcs = new List<GameObject>();
        foreach (SetReleaseManagers.PartySpawnPoint spawnPoint in boosterDraftSpawnPoints)
        {
            GameObject spawnedNpc = SpawnNpcForParty(spawnPoint, toSpawn);
            ManagerUtility.GetManager<BoosterDraftManager>().spawnedNpcs.Add(spawnedNpc);

            CheckIfSpawnedNpcNeedsHeartEffect(toSpawn, spawnedNpc);
        }
        this.ToggleRoomFocussables(false);
        ManagerUtility.GetManager<HarryManager>().SwitchHarryState(HarryManager.HarryState.AtTableForBoosterDraft);
        ControllerManager controllerManager = ManagerUtility.GetManager<ControllerManager>();
        controllerManager.SwitchScheme(ControllerManager.ControllerSchemeType.Cursor);
    }

    /// <summary>
    /// Starts a heart effect three seconds later on the NPC whose spawn emptied the list, which is
    /// the last guest placed. With three guests and five points, only the third spawn leaves the
    /// list empty.
    /// </summary>
    private static void CheckIfSpawnedNpcNeedsHeartEffect(List<NPCUtility.NPC> toSpawn, GameObject spawnedNpc)
    {
        if (toSpawn.Count == 0)
        {
            TimerUtility.AddTimer(3.0f, () =>
            {
                spawnedNpc.GetComponent<CustomerElements>().StartHeartEffect();
            });
        }
    }

    /// <summary>
    /// Unlike the booster draft, contenders is passed straight to SpawnNpcForParty, so the caller's
    /// list is emptied as NPCs are placed.
    /// </summary>
    public void SetUpRoomForTournamentStart(List<NPCUtility.NPC> contenders)
    {
        this.currentRoomState = RoomState.Tournament;
        ToggleTableDecorativeObjects(false);
        spawnedNpcGameobjects = new List<GameObject>();
        spawnedNpcs = new List<NPCUtility.NPC>();

        foreach (SetReleaseManagers.PartySpawnPoint spawnPoint in tournamentStartPoints)
        {
            GameObject spawnedNpc = SpawnNpcForParty(spawnPoint, contenders);
            CheckIfSpawnedNpcNeedsHeartEffect(contenders, spawnedNpc);
        }

        this.ToggleRoomFocussables(false);
        ManagerUtility.GetManager<HarryManager>().SwitchHarryState(HarryManager.HarryState.AtTableForTournament);
    }

    /// <summary>
    /// Destroys whatever is spawned and rebuilds the room for one game. It returns the two
    /// contestant models in spawn order. Spectators go to tournamentGamePoints after the first
    /// nContestants points.
    /// </summary>
    public List<GameObject> SetUpRoomForTournamentGame(List<NPCUtility.NPC> contestants, List<NPCUtility.NPC> spectators, bool finalBattle = false)
    {
        List<GameObject> toReturn = new List<GameObject>();
        ClearSpawnedNpcs();
        spawnedNpcGameobjects = new List<GameObject>();
        spawnedNpcs = new List<NPCUtility.NPC>();
        int nContestants = contestants.Count;
        int nSpectators = spectators.Count;

        // Sets the locations where the contenders should be spawned from
        for (int i = 0; i <= 1; i++)
        {
            // Exactly two contestants are spawned, at points 0 and 1, taken from
            // finalBattleContestantPoints for the final battle and from tournamentGamePoints
            // otherwise.
            SetReleaseManagers.PartySpawnPoint spawnPoint = tournamentGamePoints[i];
            if (finalBattle)
            {
                spawnPoint = finalBattleContestantPoints[i];
            }
            GameObject contestant = SpawnNpcForParty(spawnPoint, contestants);
            contestant.GetComponent<CustomerElements>().shadow.SetActive(false);
            toReturn.Add(contestant);
        }

        for (int i = 0; i < nSpectators; i++)
        {
            // With 2 contestants, 5 spectators and 6 game points, spawnIndex runs 2, 3, 4, 5; at i
            // = 4 it reaches 6, the point count, so an error is logged and only four spectators
            // appear.
            int spawnIndex = i + nContestants;
            if (tournamentGamePoints.Count == spawnIndex)
            {
                Debug.LogError("Not enough spawn points");
                break;
            }

            SpawnNpcForParty(tournamentGamePoints[spawnIndex], spectators);
        }
        return toReturn;
    }

    /// <summary>
    /// Runs the normal set-release setup with the release that SetReleaseManagers marks as the
    /// final tournament; its finalTournament flag switches on the final-tournament layout at the
    /// end.
    /// </summary>
    public void SetUpRoomForBigTournament()
    {
        SetUpRoomForSetRelease(ManagerUtility.GetManager<SetReleaseManagers>().GetFinalTournamentSetRelease());
    }

    public RoomState GetCurrentRoomState()
    {
        return this.currentRoomState;
    }

    /// <summary>
    /// Builds the party. Every NPC left over from earlier is cleared first, and party-goers are
    /// gathered from scheduled and task-based NPCs. Each dialogue group is placed in a chosen area
    /// with its collider set up. Remaining points are then filled with generated NPCs, and on
    /// non-final releases three walkers are added.
    /// </summary>
    public void SetUpRoomForSetRelease(SetReleaseManagers.SetRelease setRelease)
    {
        this.currentSetRelease = setRelease;
        this.currentRoomState = RoomState.SetRelease;
        ToggleSetReleaseRoomObjects(true);
        this.ToggleRoomFocussables(false);
        this.lastDialogueIndexForSetRelease = 0;
        this.ClearSpawnedNpcs(); // We don't want to recreate any currently spawned npcs
        this.spawnedNpcGameobjects = new List<GameObject>();
        this.spawnedNpcs = new List<NPCUtility.NPC>();

        // Stores potential NPCs to spawn. We'll add the set release participants in beforehand
        List<NPCUtility.NPC> toSpawnParty = new List<NPCUtility.NPC>();

        foreach (NPCUtility.NPC potentialNpc in npcUtility.scheduledNpcs)
        {
            if (potentialNpc.partyGoer)
            {
                toSpawnParty.Add(potentialNpc);
            }
        }

        foreach (NPCUtility.NPC potentialNpc in npcUtility.taskBasedNpcs)
        {
            if (potentialNpc.partyGoer)
            {
                toSpawnParty.Add(potentialNpc);
            }
        }

        int nDialogues = 0;

        // We sort this so we always go biggest to smallest
        if (currentSetRelease != null)
        {
            // Dialogues with the most extra speakers go first, so the large areas are still empty
            // when the large groups pick.
            currentSetRelease.dialogues = currentSetRelease.dialogues.OrderByDescending(d => d.otherNpcNames.Count).ToList();

            int dialogueIndex = 0;

            foreach (SetReleaseManagers.SetReleaseDialogue dialogue in currentSetRelease?.dialogues)
            {
                // Make sure Giuseppe appears if he's meant to
                SetReleaseManagers.PartySpawnArea partySpawnArea = null;
                // A dialogue with Giuseppe takes the first area flagged giuseppesFriend, whether
                // or not it is empty. A group with three extra speakers takes the first empty area
                // with more than three points. Any other group takes the last empty area with at
                // least two points. If no match is found, the first empty area is used.
                if (dialogue.giuseppeInDialogue)
                {
                    partySpawnArea = partySpawnAreas.Find(s => s.giuseppesFriend);
                }
                else
                {
                    if (dialogue.otherNpcNames != null && dialogue.otherNpcNames.Count == 3)
                    {
                        partySpawnArea = partySpawnAreas.Find((s) => s.spawnPoints.Count > dialogue.otherNpcNames.Count && s.empty);
                    }
                    else
                    {
                        partySpawnArea = partySpawnAreas.FindLast(s => s.spawnPoints.Count >= 2 && s.empty);
                    }

                    if (partySpawnArea == null)
                    {
                        partySpawnArea = partySpawnAreas.Find(s => s.empty);
                    }
                }
                int currentSpawnPosition = 0;
                // Marks the area taken so later dialogues' searches skip it.
                partySpawnArea.empty = false;

                // Handle spawning the NPCs who'll be in the dialogue
                GameObject firstSpeakerNpc = SpawnNpcForParty(partySpawnArea.spawnPoints[currentSpawnPosition], toSpawnParty, dialogue.primaryNpcName);
                currentSpawnPosition++;
                // The primary speaker sits at point 0 and the others at points 1, 2, …, so the
                // area must have at least one more point than otherNpcNames has entries.
                foreach (string otherNpcsInDialogue in dialogue.otherNpcNames)
                { 
                    GameObject spawnedNpc = SpawnNpcForParty(partySpawnArea.spawnPoints[currentSpawnPosition], toSpawnParty, otherNpcsInDialogue);
                    currentSpawnPosition++;
                }

                // The camera position is copied into the script even when the dialogue has no yarn
                // scripts and gets no collider.
                dialogue.script.cameraPosition = partySpawnArea.cameraPosition;

                // Only dialogues with yarn scripts are counted and tagged. Because dialogueIndex
                // grows only here, tagged areas carry indices 0, 1, 2… with no gaps. That lets
                // EnableNextDialogueCollider find each one by lastDialogueIndexForSetRelease.
                if (dialogue.script.dialogueEvent.potentialYarnScripts != null && dialogue.script.dialogueEvent.potentialYarnScripts.Count > 0)
                {
                    nDialogues++;

                    partySpawnArea.dialogueIndex = dialogueIndex;
                    partySpawnArea.dialogue = true;

                    partySpawnArea.dialogueCollider.GetComponent<PartyDialogueCollider>().SetupCollider(dialogue.script,
                        dialogue.primaryNpcName, firstSpeakerNpc.GetComponent<CustomerElements>().bopAnimation, setReleaseManager);

                    // In ordered mode only the area tagged 0 starts enabled; the rest are enabled
                    // one at a time as each dialogue finishes.
                    if (!currentSetRelease.orderedDialogues || dialogueIndex == 0)
                    {
                        partySpawnArea.dialogueCollider.SetActive(true);
                    }

                    dialogueIndex++;
                }
            }
        }

        // Passes on the count of scripted dialogues, which can be lower than the number of
        // dialogues placed.
        setReleaseManager.SetDialoguesForParty(nDialogues);
        setReleaseManager.setReleaseOcurring = true;

        // Spawn some 'filler' NPCs to prevent the party being incredibly boring
        int availablePartySpawnPositions = 0;
        // Counted after the dialogue groups are placed, so only points still free need filler
        // NPCs.
        foreach (SetReleaseManagers.PartySpawnArea partyArea in partySpawnAreas)
        {
            availablePartySpawnPositions += partyArea.spawnPoints.Count(c => !c.occupied);
        }

        // Keeps generating random NPCs until the generated count is at least the number of free
        // points. With 20 free points and 12 generated NPCs, generation repeats until the count
        // reaches 20.
        int nPartyGoers = npcUtility.GetGeneratedNpcs().Count;
        
        // If we're missing some NPCs, generate more to make up the numbers
        while (nPartyGoers < availablePartySpawnPositions)
        {
            npcUtility.RandomlyGenerateNPC();
            nPartyGoers = npcUtility.GetGeneratedNpcs().Count;
        }

        // Populate the remaining positions
        List<NPCUtility.NPC> availableNpcs = npcUtility.GetGeneratedNpcs();
        // Waypoints flagged suitableForSetRelease, copied so the walker loop can pop them without
        // changing storeWaypoints.
        List<Waypoint> suitableWaypointsForNavigating = new List<Waypoint>(ManagerUtility.GetManager<CustomerManager>().storeWaypoints.FindAll(
            w => w.suitableForSetRelease));

        // Each free point takes the last NPC left in availableNpcs, which SpawnNpcForParty then
        // removes.
        foreach (SetReleaseManagers.PartySpawnArea partyArea in partySpawnAreas)
        {
            foreach (SetReleaseManagers.PartySpawnPoint spawnPoint in partyArea.spawnPoints)
            {
                if (!spawnPoint.occupied)
                {
                    SpawnNpcForParty(spawnPoint, availableNpcs);
                }
            }
        }

        // Walkers are skipped for the final tournament. Otherwise up to three leftover NPCs walk
        // to distinct random waypoints, stopping early if availableNpcs runs out.
        if (!setRelease.finalTournament)
        {
            // Spawn a few other NPCs, walking around for some chaos
            for (int i = 0; i < 3; i++)
            {
                if (availableNpcs.Count == 0)
                {
                    break;
                }

                NPCUtility.NPC walkingNpc = RandomUtility.PopRandomElementFromList(availableNpcs);
                Waypoint waypointDestination = RandomUtility.PopRandomElementFromList(suitableWaypointsForNavigating);
                CustomerInStore customerInStore = ManagerUtility.GetManager<CustomerManager>().CreateWalkingNpcInStoreForParty(walkingNpc, waypointDestination);
                // Recorded here because these models come from CustomerManager rather than
                // SpawnNpcForParty; without this ClearSpawnedNpcs would not destroy them.
                spawnedNpcGameobjects.Add(customerInStore.Model);
                spawnedNpcs.Add(walkingNpc);
            }

            ManagerUtility.GetManager<SetReleaseManagers>().SetupCurrentSetReleaseMessages(ManagerUtility.GetManager<SetReleaseManagers>().GetNextSetToRelease());
        }
        else
        {
            this.ToggleFinalTournamentRoomSetup(true);
        }
    }

    /// <summary>
    /// True shows the enable list and hides the disable list; false reverses both. ResetRoomForDay
    /// passes false to undo the final-tournament layout.
    /// </summary>
    private void ToggleFinalTournamentRoomSetup(bool toggle)
    {
        // Toggle objects on or off
        foreach (GameObject toEnableObject in objectsToEnableForFinalTournament)
        {
            // Unity's object truth test skips entries that are unassigned or already destroyed.
            if (toEnableObject)
            {
                toEnableObject.SetActive(toggle);
            }
        }

        foreach (GameObject toDisableObject in objectsToDisableForFinalTournament)
        {
            if (toDisableObject)
            {
                toDisableObject.SetActive(!toggle);
            }
        }
    }

    /// <summary>
    /// Called when a party dialogue ends. In ordered mode it advances to and enables the next
    /// tagged area. It then acts on CurrentSetReleaseDialogueEvent and returns the UI to the room
    /// state.
    /// </summary>
    public void FinishSetReleaseDialogue()
    {
        if (currentSetRelease.orderedDialogues)
        {
            lastDialogueIndexForSetRelease++;
            EnableNextDialogueCollider();
        }

        switch (currentSetReleaseDialogueEvent)
        {
            // Clears the blackout texts and icon, then starts a blackout. The room is rebuilt for
            // the final battle at the halfway point, while the screen is dark, and the intro
            // dialogue starts when the blackout ends.
            case CustomerDialogue.DialogueEndSpecialEvent.StartFinalTournament:
                ManagerUtility.GetManager<ScreenBlackoutManager>().SetPrimaryText("");
                ManagerUtility.GetManager<ScreenBlackoutManager>().SetSecondaryText("");
                ManagerUtility.GetManager<ScreenBlackoutManager>().trafficIcon.gameObject.SetActive(false);
                ManagerUtility.GetManager<ScreenBlackoutManager>().StartBlackout();
                ManagerUtility.GetManager<ScreenBlackoutManager>().AddHalfwayEvent(SetUpRoomForFinalBattle);
                ManagerUtility.GetManager<ScreenBlackoutManager>().AddEndEvent(StartMarloweFinalBattleIntro);
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.None:
                break;
            default:
                Debug.LogError("Dialogue end event type not handled: " + currentSetReleaseDialogueEvent.ToString());
                break;
        }

        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
    }

    /// <summary>
    /// Finds the model by name, loads the intro script's dialogue event into its CustomerDialogue
    /// and then starts the script on the DialogueRunner with the model's bop animation.
    /// </summary>
    public void StartMarloweFinalBattleIntro()
    {
        GameObject marlowe = ManagerUtility.GetManager<NPCUtility>().GetNpcInStoreFromName("Marlowe");
        CustomerDialogue customerDialogue = marlowe.GetComponent<CustomerDialogue>();
        NpcScript script = marlowe.GetComponent<ScriptedNpcSchedule>().GetSpecificScript("MarloweFinalBattleIntro");
        customerDialogue.LoadEvent(script.dialogueEvent);
        ManagerUtility.GetManager<DialogueRunner>().StartScript(
            script, "Christopher Marlowe", marlowe.GetComponent<CustomerElements>().bopAnimation, customerDialogue);

        ManagerUtility.GetManager<UIStateManager>().foregroundParallax.SetActive(true);
    }

    /// <summary>
    /// Same steps as the intro with the end-of-battle script; FinalBattleStart registers this as
    /// the battle-end callback.
    /// </summary>
    public void StartMarloweEndBattleDialogue()
    {
        GameObject marlowe = ManagerUtility.GetManager<NPCUtility>().GetNpcInStoreFromName("Marlowe");
        NpcScript script = marlowe.GetComponent<ScriptedNpcSchedule>().GetSpecificScript("MarloweEndFinalBattle");
        CustomerDialogue customerDialogue = marlowe.GetComponent<CustomerDialogue>();
        customerDialogue.LoadEvent(script.dialogueEvent);
        ManagerUtility.GetManager<DialogueRunner>().StartScript(
            script, "Christopher Marlowe", marlowe.GetComponent<CustomerElements>().bopAnimation, customerDialogue);

        ManagerUtility.GetManager<UIStateManager>().foregroundParallax.SetActive(true);
    }

    /// <summary>
    /// Starts the final battle animation with the two contestants spawned by
    /// SetUpRoomForFinalBattle, using the final-battle music.
    /// </summary>
    public void FinalBattleStart()
    {
        ManagerUtility.GetManager<TournamentManager>().SetUpRoomForBattleAnimation();
        ManagerUtility.GetManager<CardBattleAnimator>().StartBattleAnimation(
            CardBattleAnimator.CardBattleContext.FinalBattle,
            this.spawnedContestantsForFinalBattle[0],
            this.spawnedContestantsForFinalBattle[1],
            true,
            "FinalBattleMusic");

        // A new UnityEvent replaces any previous callback, so the end-of-battle dialogue is the
        // only listener when the battle finishes.
        ManagerUtility.GetManager<TournamentManager>().BattleEndCallback = new UnityEngine.Events.UnityEvent();
        ManagerUtility.GetManager<TournamentManager>().BattleEndCallback.AddListener(StartMarloweEndBattleDialogue);
    }

    /// <summary>
    /// Runs halfway through the blackout. It puts the bird in the store and moves Harry to the
    /// battle table. The party NPCs, minus the two contestants, become spectators around the
    /// final-battle points.
    /// </summary>
    public void SetUpRoomForFinalBattle()
    {
        ManagerUtility.GetManager<GuiseppeManager>().BirdInStore = true;

        ManagerUtility.GetManager<GuiseppeManager>().ToggleBirdForDay();
        ManagerUtility.GetManager<HarryManager>().SwitchHarryState(HarryManager.HarryState.AtTableToBattle);
        // A copy taken before SetUpRoomForTournamentGame clears the room and assigns new tracking
        // lists.
        List<NPCUtility.NPC> spectators = new List<NPCUtility.NPC>(this.spawnedNpcs);

        List<NPCUtility.NPC> contestants = new List<NPCUtility.NPC>();
        // SpawnNpcForParty takes the last list entry, so if both lookups return NPCs, the one
        // added second is spawned first at point 0. It becomes
        // spawnedContestantsForFinalBattle[0], and the one added first becomes element 1.
        contestants.Add(ManagerUtility.GetManager<NPCUtility>().GetScheduledNPCFromName("Francis Barone"));
        contestants.Add(ManagerUtility.GetManager<NPCUtility>().GetScheduledNPCFromName("Christopher Marlowe"));
        spectators.RemoveAll(p => contestants.Contains(p));

        this.spawnedContestantsForFinalBattle = this.SetUpRoomForTournamentGame(contestants, spectators, true);
    }

    /// <summary>
    /// Cleared areas carry dialogueIndex -1, so once every tagged dialogue has finished, no area
    /// matches and nothing is enabled.
    /// </summary>
    private void EnableNextDialogueCollider()
    {
        SetReleaseManagers.PartySpawnArea nextPartyArea = partySpawnAreas.Find(a => a.dialogueIndex == this.lastDialogueIndexForSetRelease);
        if (nextPartyArea != null)
        {
            nextPartyArea.dialogueCollider.SetActive(true);
        }
    }

    /// <summary>
    /// Enabling respects ordered mode and turns on only the current area's collider; disabling
    /// turns off every area that holds a dialogue. Enabling reads currentSetRelease, so a set
    /// release must have been set up first.
    /// </summary>
    public void ToggleAllPartyDialogueColliders(bool toggle)
    {
        if (toggle)
        {
            if (currentSetRelease.orderedDialogues)
            {
                this.EnableNextDialogueCollider();
            }
            else
            {
                foreach (SetReleaseManagers.PartySpawnArea partyArea in partySpawnAreas)
                {
                    if (partyArea.dialogue)
                    {
                        partyArea.dialogueCollider.SetActive(true);
                    }
                }
            }
        }
        else
        {
            foreach (SetReleaseManagers.PartySpawnArea partyArea in partySpawnAreas)
            {
                if (partyArea.dialogue)
                {
                    partyArea.dialogueCollider.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Also toggles the binder mesh through CardBinderManager.
    /// </summary>
    private void ToggleTableDecorativeObjects(bool toggle)
    {
        foreach (GameObject tableObject in tableDecorativeObjects)
        {
            tableObject.SetActive(toggle);
        }

        ManagerUtility.GetManager<CardBinderManager>().SafelyToggleBinderMesh(toggle);
    }

    /// <summary>
    /// The party objects and set-release exit door are shown together, and the normal exit door is
    /// shown only when they are hidden.
    /// </summary>
    private void ToggleSetReleaseRoomObjects(bool toggle)
    {
        this.partyObjects.SetActive(toggle);
        this.setReleaseExitDoor.SetActive(toggle);
        this.regularExitDoor.SetActive(!toggle);
    }

    /// <summary>
    /// Switches the laptop, clock, binder, calendar and door focus targets together; every setup
    /// except ResetRoomForDay turns them off.
    /// </summary>
    public void ToggleRoomFocussables(bool toggle)
    {
        roomFocusManager.ToggleFocussableObject(toggle, RoomFocusManager.FocussableObjectType.Laptop);
        roomFocusManager.ToggleFocussableObject(toggle, RoomFocusManager.FocussableObjectType.Clock);
        roomFocusManager.ToggleFocussableObject(toggle, RoomFocusManager.FocussableObjectType.Binder);
        roomFocusManager.ToggleFocussableObject(toggle, RoomFocusManager.FocussableObjectType.Calendar);
        roomFocusManager.ToggleFocussableObject(toggle, RoomFocusManager.FocussableObjectType.Door);
    }

    /// <summary>
    /// Destroys every tracked model but leaves the lists themselves in place. Spawning callers
    /// assign fresh lists afterwards.
    /// </summary>
    private void ClearSpawnedNpcs()
    {
        if (this.spawnedNpcGameobjects != null && this.spawnedNpcGameobjects.Count > 0)
        {
            foreach (GameObject npc in this.spawnedNpcGameobjects)
            {
                Destroy(npc);
            }
        }

        // Returns every party area to empty with no dialogue, index -1 and its collider off, so
        // the next party starts from a blank layout.
        foreach (SetReleaseManagers.PartySpawnArea partyArea in partySpawnAreas)
        {
            foreach (SetReleaseManagers.PartySpawnPoint partyPoint in partyArea.spawnPoints)
            {
                partyPoint.occupied = false;
            }

            partyArea.empty = true;
            partyArea.dialogueIndex = -1;
            partyArea.dialogue = false;
            if (partyArea.dialogueCollider != null)
            {
                partyArea.dialogueCollider.SetActive(false);
            }
        }

        // Game and final-battle points are freed too, since tournament games and the final battle
        // reuse them.
        foreach (SetReleaseManagers.PartySpawnPoint spawnPoint in this.tournamentGamePoints)
        {
            spawnPoint.occupied = false;
        }

        foreach (SetReleaseManagers.PartySpawnPoint spawnPoint in this.finalBattleContestantPoints)
        {
            spawnPoint.occupied = false;
        }
    }

    /// <summary>
    /// Spawns one NPC at a point and removes it from npcsToChooseFrom. It returns null, spawning
    /// nothing, if the list is null or empty. The NPC is parented to the point, turned to face the
    /// right way, has its colliders disabled, is recorded for clearing, and its point is marked
    /// occupied.
    /// </summary>
    private GameObject SpawnNpcForParty(SetReleaseManagers.PartySpawnPoint spawnPoint, List<NPCUtility.NPC> npcsToChooseFrom, string npcName = "")
    {
        if (npcsToChooseFrom == null || npcsToChooseFrom.Count == 0)
        {
            return null;
        }

        // By default the last entry is used. When npcName is given, or the last entry is null, the
        // NPC is looked up by name instead. With [A, B, C] and no name, C is spawned and the list
        // becomes [A, B].
        NPCUtility.NPC npcToSpawn = npcsToChooseFrom[npcsToChooseFrom.Count - 1];
        if (npcToSpawn == null || npcName != "")
        {
            npcToSpawn = ManagerUtility.GetManager<NPCUtility>().GetNpcFromName(npcName);
        }
        GameObject spawnedNpc = customerManager.CreateNewNPC(npcToSpawn, spawnPoint.point.transform.position, 
            spawnPoint.facingForward ? CustomerAnimation.AnimationType.IdleForward : CustomerAnimation.AnimationType.IdleBackward);
        // World position is kept during reparenting, then the local position is zeroed so the
        // model sits exactly on the point.
        spawnedNpc.transform.SetParent(spawnPoint.point.transform, true);
        spawnedNpc.transform.localPosition = Vector3.zero;
        // Facing left adds 180° to the y rotation of the model's first grandchild rather than the
        // root.
        if (spawnPoint.facingLeft)
        {
            Vector3 turnedEuler = spawnedNpc.transform.GetChild(0).GetChild(0).eulerAngles;
            turnedEuler.y += 180;
            spawnedNpc.transform.GetChild(0).GetChild(0).eulerAngles = turnedEuler;
        }
        spawnedNpc.GetComponent<CustomerElements>().colliders.ForEach(collider => collider.SetActive(false));
        spawnedNpcGameobjects.Add(spawnedNpc);
        spawnedNpcs.Add(npcToSpawn);

        // Removes every entry sharing the spawned NPC's name. Named spawns are taken out of the
        // list this way, and duplicates by name are never spawned twice.
        npcsToChooseFrom.RemoveAll(n => n.name == npcToSpawn.name);
        spawnPoint.occupied = true;
        return spawnedNpc;
    }

    /// <summary>
    /// Only completes the NewDoor achievement; no door object is changed here.
    /// </summary>
    public void ReEnableDoorAfterMarloweKick()
    {
        AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.NewDoor);
    }
}
