/*
 * Drives Guiseppe in the shop: a random crest-flap animation, rush-hour speech bubbles and the
 * day's queue of scripted dialogues. GetGuiseppeDialogueForDay resets the queue and loads the
 * day's scripts. QueueNextDialogue counts one more pending dialogue and turns on the collider and
 * notification. A click then reaches StartNextScriptedDialogue, which plays the next script
 * through StartDialogue and the shared Yarn DialogueRunner. FinishDialogue takes the final node,
 * runs the event's special end action (usually unlocking a feature and returning to RoomState) and
 * re-enables the notification while dialogues remain queued.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;

public class GuiseppeManager : MonoBehaviour
{
    public NpcSpeechBubbleHandler giuseppeSpeechBubble;
    public GameObject guiseppeMesh;
    public BoxCollider giuseppeCollider;

    List<Types.NpcScript> scriptsForToday;
    int nextScriptIndex;
    RoomFocusManager roomFocusManager;
    InventoryManager inventoryManager;
    UIStateManager uiStateManager;
    ScriptedNpcSchedule guiseppeDialogueSchedule;
    public TournamentManager tournamentManager;

    public GameObject nakedGiuseppe;
    public GameObject guiseppeHeart;
    public Transform guiseppeSpeechBubbleParent;
    public Transform counterSpeechBubbleParent;

    private bool birdInStore = true;
    /// <summary>
    /// The timer starts at float.MaxValue and currentFlairTimerMax starts at 0. As a result, the
    /// first Update with the bird in the shop triggers a flap at once.
    /// </summary>
    private float flairTimer = float.MaxValue;
    private float flairTimerMin = 20f;
    private float flairTimerMax = 100f;
    bool guiseppeSquarking;
    float guiseppeSquarkAnimationLength;
    float currentFlairTimerMax;

    bool dialogueReady;
    public bool DialogueReady
    {
        get => dialogueReady;
        // The collider's enabled state follows this flag, so Guiseppe can be clicked only while a
        // dialogue is ready.
        set
        {
            dialogueReady = value;
            giuseppeCollider.enabled = dialogueReady;
        }
    }

    int dialoguesInQueue;
    DialogueRunner dialogueRunner;
    CustomerDialogue.DialogueEvent selectedDialogueEvent;
    DialogueUI dialogueUI;

    public bool BirdInStore { get => birdInStore; set => birdInStore = value; }

    void Awake()
    {
        guiseppeDialogueSchedule = GetComponent<ScriptedNpcSchedule>();
        roomFocusManager = ManagerUtility.GetManager<RoomFocusManager>();
        inventoryManager = ManagerUtility.GetManager<InventoryManager>();
        uiStateManager = ManagerUtility.GetManager<UIStateManager>();
        dialogueRunner = ManagerUtility.GetManager<DialogueRunner>();
        dialogueUI = ManagerUtility.GetManager<DialogueUI>();
    }

    void Update()
    {
        HandleFlairAnimation();
    }

    public void ToggleNakedGiuseppe(bool toggle)
    {
        nakedGiuseppe.SetActive(toggle);
    }

    void HandleFlairAnimation()
    {
        // The timers stop while the bird is out of the shop, and they resume from the same values
        // when it returns.
        if (!birdInStore)
        {
            return;
        }

        if (flairTimer > currentFlairTimerMax)
        {
            flairTimer = 0;
            // The next flap comes after a random 20 to 100 seconds, measured from this reset.
            currentFlairTimerMax = RandomUtility.Range(flairTimerMin, flairTimerMax);
            // trigger anim
            guiseppeMesh.GetComponent<GuiseppeAnimator>().SetAnimation(GuiseppeAnimator.GuiseppeAnimationType.FlapCrestUp, true);
            // The squawk length is compared with flairTimer, which has just restarted at 0. For
            // example, with a 1.5-second clip and a 40-second wait, Idle returns at about 1.5
            // seconds and the next flap comes at about 40 seconds.
            guiseppeSquarkAnimationLength = guiseppeMesh.GetComponent<GuiseppeAnimator>().GetRemainingAnimationLength();
            guiseppeSquarking = true;
        }
        else
        {
            flairTimer += Time.deltaTime;
            if (guiseppeSquarking && flairTimer > guiseppeSquarkAnimationLength)
            {
                guiseppeMesh.GetComponent<GuiseppeAnimator>().SetAnimation(GuiseppeAnimator.GuiseppeAnimationType.Idle, true);
                guiseppeSquarking = false;
            }
        }
    }

    public void RushHourNotification(bool rushHourStarting)
    {
        // Both messages appear after a 1-second delay and are localised when the timer fires.
        float delay = 1.0f;
        if (rushHourStarting)
        {
            // RUSH HOUR - started
            TimerUtility.AddTimer(new TimerUtility.Timer(delay, () =>
            {
                giuseppeSpeechBubble.DisplayText(LocalisationUtility.GetLocalisation("RUSH HOUR!"), false);
            }));
        }
        else
        {
            // no rush hour today
            TimerUtility.AddTimer(new TimerUtility.Timer(delay, () =>
            {
                giuseppeSpeechBubble.DisplayText(LocalisationUtility.GetLocalisation("No rush hour today..."), false);
            }));
        }
    }

    public void QueueNextDialogue()
    {
        dialoguesInQueue += 1;
        EnableDialogueNotification();
    }

    /// <summary>
    /// Registers a RoomState callback that, after a 0.01-second timer, switches to
    /// GuiseppeDialogueState and starts the "Tutorial2SellingCards" script outside the day's
    /// schedule. FinishDialogue calls this from a LaptopState callback, so the tutorial follows the
    /// player's return from the laptop.
    /// </summary>
    public void AddDialogueStartDelegate()
    {
        var giuseppeStartEvent = new UnityEngine.Events.UnityEvent();
        giuseppeStartEvent.AddListener(() => {
            TimerUtility.AddTimer(0.01f, () =>
            {
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.GuiseppeDialogueState);
                StartDialogue(GetComponent<ScriptedNpcSchedule>().GetSpecificScript("Tutorial2SellingCards").dialogueEvent);
            });
        });

        uiStateManager.SetStateChangeCallback(new List<UnityEngine.Events.UnityEvent> { giuseppeStartEvent }, UIStateManager.UIStateType.RoomState);
    }

    public void EnableDialogueNotification()
    {
        DialogueReady = true;
        uiStateManager.ToggleNotificationForState(UIStateManager.UIStateType.GuiseppeDialogueState, true);
    }

    public void StartNextScriptedDialogue()
    {
        // Each ready state allows one dialogue to start. Clearing the flag first also disables the
        // collider, which blocks repeated clicks.
        if (DialogueReady)
        {
            DialogueReady = false;
            // There must be an entry at nextScriptIndex in scriptsForToday, which
            // GetGuiseppeDialogueForDay loads and resets to index 0.
            var selectedEvent = scriptsForToday[nextScriptIndex].dialogueEvent;
            StartDialogue(selectedEvent);
            nextScriptIndex++;
        }
    }

    public void StartDialogue(CustomerDialogue.DialogueEventTemplate selectedEventTemplate)
    {
        // The outcomes are copied into a new list, so later changes to this event's list do not
        // alter the template's list. Dialogue variables start empty.
        selectedDialogueEvent = new CustomerDialogue.DialogueEvent
        {
            dialogueEndSpecialEvent = selectedEventTemplate.dialogueEndSpecialEvent,
            startingNode = selectedEventTemplate.startingNode,
            dialogueVariables = new List<CustomerDialogue.DialogueVariable>(),
            outcomes = new List<CustomerDialogue.DialogueOutcome>(selectedEventTemplate.outcomes)
        };

        // Only the first of the template's potential Yarn scripts is used, both for node analysis
        // and for the runner.
        dialogueUI.AnalyseNodes(selectedEventTemplate.potentialYarnScripts[0]);

        var variableDictionary = YarnUtility.SolidifyEventVariables(selectedEventTemplate, selectedDialogueEvent, inventoryManager);
        dialogueRunner.Add(selectedEventTemplate.potentialYarnScripts[0], selectedEventTemplate.startingNode, variableDictionary);

        // The speaker name "Giuseppe", the dialogue UI state, this manager and the mesh's scale
        // animation are all handed to the runner with the starting node.
        dialogueRunner.StartDialogue(selectedEventTemplate.startingNode, null, "Giuseppe", UIStateManager.UIStateType.GuiseppeDialogueState,
            this, guiseppeMesh.GetComponent<BasicScaleAnimate>());

    }

    public void FinishDialogue(string finalNode)
    {
        CustomerDialogue.DialogueOutcome finalOutcome = null;

        if (selectedDialogueEvent.outcomes.Count > 0)
        {
            // The outcome is matched by node name. When nothing matches, finalOutcome stays null
            // and the variable check is skipped.
            finalOutcome = selectedDialogueEvent.outcomes.Find(o => o.nodeName == finalNode);
        }

        if (finalOutcome != null)
        {
            // setting variable objects should be handled by the CustomerDialogue class
            // on clicking away or leaving early
            if (finalOutcome.playerGainVariables.Count != 0 || finalOutcome.playerLossVariables.Count != 0)
            {
                throw new Exception("Dialogue variables are not yet implemented for guiseppe");
            }
        }

        // Most cases end by returning the UI to RoomState. Any special event not listed here
        // throws an exception.
        switch (selectedDialogueEvent.dialogueEndSpecialEvent)
        {
            case CustomerDialogue.DialogueEndSpecialEvent.None:
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                break;

            case CustomerDialogue.DialogueEndSpecialEvent.GuiseppeTutorialWaitForLaptop:
                {
                    uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                    ManagerUtility.GetManager<NewsManager>().TwitterUnlocked = true;
                    // These are two chained callbacks: the next LaptopState switch registers the
                    // RoomState callback in AddDialogueStartDelegate.
                    var startEvent = new UnityEngine.Events.UnityEvent();
                    startEvent.AddListener(() =>
                    {
                        AddDialogueStartDelegate();
                    });
                    uiStateManager.SetStateChangeCallback(new List<UnityEngine.Events.UnityEvent> { startEvent }, UIStateManager.UIStateType.LaptopState);
                    break;
                }

            case CustomerDialogue.DialogueEndSpecialEvent.GiuseppeSellingCardTutorial:
                ManagerUtility.GetManager<OwnedCardsUIManager>().CollectionUnlocked = true;
                ManagerUtility.GetManager<CalendarManager>().CalendarUnlocked = true;
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                ManagerUtility.GetManager<GameTurnManager>().TogglePauseTimeForTutorial(false);
                ManagerUtility.GetManager<CardsForSaleManager>().ToggleDragTextOnStands(true);
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.EnableNewspaper:
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                ManagerUtility.GetManager<NewsManager>().TwitterUnlocked = true;
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.UnlockMagazine:
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                ManagerUtility.GetManager<MagazineManager>().ShowMagazineStack = true;
                ManagerUtility.GetManager<NewsManager>().TwitterTournamentEventsUnlocked = true;
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.UnlockRequests:
                {
                    ManagerUtility.GetManager<BountyBoard>().RequestsUnlocked = true;

                    // At least one request is added. For example, a count of 0 from the bounty
                    // board becomes 1, so one bounty is added to the day.
                    var numRequests = ManagerUtility.GetManager<BountyBoard>().GetBountiesForTurn();
                    if (numRequests < 1)
                    {
                        numRequests = 1;
                    }
                    for (int i = 0; i < numRequests; i++)
                    {
                        ManagerUtility.GetManager<DayEventManager>().AddBountyToDay();
                    }

                    uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                    break;
                }
            case CustomerDialogue.DialogueEndSpecialEvent.UnlockBoosterDraft:
                ManagerUtility.GetManager<BoosterDraftManager>().BoosterDraftUnlocked = true;
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.UnlockClearanceSale:
                ManagerUtility.GetManager<ClearanceSaleManager>().ClearanceSaleUnlocked = true;
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.UnlockTournaments:
                ManagerUtility.GetManager<TournamentManager>().TournamentsUnlocked = true;
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.UnlockSetReleases:
                ManagerUtility.GetManager<SetReleaseManagers>().SetReleasesUnlocked = true;
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.GiuseppeLeaveStore:
                BirdInStore = false;
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.TagTutorialEnd:
                {
                    // Unlocking tags is done through a RoomState callback that is registered
                    // before the switch, rather than being called directly.
                    var startEvent = new UnityEngine.Events.UnityEvent();
                    startEvent.AddListener(() =>
                    {
                        ManagerUtility.GetManager<TagManager>().UnlockTagsForFirstTime();
                    });
                    uiStateManager.SetStateChangeCallback(new List<UnityEngine.Events.UnityEvent> { startEvent }, UIStateManager.UIStateType.RoomState);
                    uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                }
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.BinderTutorial:
                ManagerUtility.GetManager<CardBinderManager>().BinderUnlocked = true;
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                break;
            case CustomerDialogue.DialogueEndSpecialEvent.TrendingTutorial:
                ManagerUtility.GetManager<TrendManager>().TrendingUnlocked = true;
                uiStateManager.SwitchState(UIStateManager.UIStateType.RoomState);
                break;
            default:
                throw new Exception("Event type not supported for guiseppe");
        }

        // The count is clamped at zero, so a dialogue started without a queued entry leaves it at
        // 0 rather than -1. For example, a queue of 2 drops to 1 and the notification comes back
        // on.
        dialoguesInQueue -= 1;
        if (dialoguesInQueue < 0)
        {
            dialoguesInQueue = 0;
        }

        if (dialoguesInQueue > 0)
        {
            EnableDialogueNotification();
        }
    }

    public List<Types.NpcScript> GetGuiseppeDialogueForDay(int dayNumber)
    {
        // On day 1, when the environment is not Full, the laptop cannot be focused.
        if (dayNumber == 1 && KkUtilities.EnvironmentUtility.environment != KkUtilities.EnvironmentUtility.Environment.Full)
        {
            roomFocusManager.ToggleFocussableObject(false, RoomFocusManager.FocussableObjectType.Laptop);
        }

        dialoguesInQueue = 0;
        nextScriptIndex = 0;
        // Setting DialogueReady to false also disables the collider until something is queued.
        DialogueReady = false;

        scriptsForToday = guiseppeDialogueSchedule.GetScriptsForDay(dayNumber);
        return scriptsForToday;
    }

    public void ToggleBirdForDay()
    {
        guiseppeMesh.SetActive(birdInStore);
        if (birdInStore)
        {
            // The speech bubble goes to the bird's anchor while the bird is in the shop and to the
            // counter anchor otherwise. Zeroing its local position below places it at that
            // anchor's origin.
            giuseppeSpeechBubble.transform.SetParent(guiseppeSpeechBubbleParent);
        }
        else
        {
            giuseppeSpeechBubble.transform.SetParent(counterSpeechBubbleParent);
        }
        giuseppeSpeechBubble.transform.localPosition = Vector3.zero;
    }
}
