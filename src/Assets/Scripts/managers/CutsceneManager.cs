/*
 * Runs one cutscene per scene load. It picks the cutscene named in SceneCommunicatorUtility,
 * enables only the objects for its location and for that cutscene, and plays its events one after
 * another with per-event delays. The delays count only while no dialogue is running and the game
 * is not paused. The beach scene gets its NPC, variant props and dialogue events built at runtime.
 * FinishCutscene blacks out the screen and switches back to the cafe scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Yarn.Unity;

public class CutsceneManager : MonoBehaviour
{
    public enum Cutscene
    {
        IntroWarlockCompany,
        ClearanceNight,
        MarlowePhantomMaskMeeting,
        MarloweCeoMeeting,
        BeachScene,
        EndCredits,
    }


    public enum CutsceneLocation
    {
        WarlockOffice,
        Beach,
        ClearanceNight,
    }


    /// <summary>
    /// Inspector-set description of one cutscene: its location, the intro texts shown over the
    /// blackout, the objects it needs and its timed event sequence.
    /// </summary>
    [Serializable]
    public class CutsceneData
    {
        public Cutscene cutscene;
        public CutsceneLocation location;
        public List<CutsceneEvent> cutsceneEvents;
        public string cutsceneIntroPrimaryText;
        public string cutsceneIntroSecondaryText;
        public List<GameObject> objectsToEnable;
    }


    [Serializable]
    public class CutsceneEvent
    {
        /// <summary>
        /// Delay measured from the previous event (timer is reset after each one). A value of zero
        /// runs the event in the same call as the one before it.
        /// </summary>
        public float timeBeforeEvent;
        public BetterEventEntry cutsceneEvent;
    }


    [Serializable]
    public class CutsceneLocationData
    {
        public CutsceneLocation location;
        public List<GameObject> locationObjectsToEnable;
    }


    public GameObject loadingScreenParent;
    public TextAccessor textAccessor;
    public List<CutsceneData> cutscenes;
    public List<CutsceneLocationData> cutsceneLocations;
    public GameObject humanGiuseppeBeach;
    public GameObject birdGiuseppeBeach;
    public GameObject pizzaParentBeach;
    public GameObject chippyParentBeach;
    public Transform beachNpcGuestParent;
    public YarnProgram beachLegendaryScript;
    public YarnProgram beachReputationScript;
    public YarnProgram beachCardsScript;
    public string beachLegendaryScriptNode;
    public string beachReputationScriptNode;
    public string beachCardsScriptNode;

    public GameObject dialogueUi;

    private DialogueRunner dialogueRunner;
    private InputManager inputManager;
    private CutsceneData runningCutscene;
    private int indexOfNextEvent;
    private float timer;
    private float timeUntilNextEvent;
    /// <summary>
    /// Public so the flag can be read from outside, but it should be set through TogglePause so the
    /// pause menu stays in step with it.
    /// </summary>
    public bool paused;


    private void Awake()
    {
        LocalisationUtility.Initialize(textAccessor.localisation);
        inputManager = ManagerUtility.GetManager<InputManager>();
        dialogueRunner = ManagerUtility.GetManager<DialogueRunner>();
        SceneUtility.SetCurrentScene();
    }


    private void Start()
    {
        // SetUpCutscene has to run first: it picks runningCutscene and, for the beach scene,
        // appends the dialogue events that StartCutscene then begins playing.
        SetUpCutscene();
        StartCutscene();
        HandleCutsceneStartEvents();
    }


    private void HandleCutsceneStartEvents()
    {
        switch (runningCutscene.cutscene)
        {
            case Cutscene.ClearanceNight:
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("ClearanceCrowdAmbience");
                break;
            case Cutscene.EndCredits:
                // Reaching the end credits records that King of Games is unlocked, for later
                // scenes to read.
                SceneCommunicatorUtility.kingOfGamesUnlocked = true;
                break;
        }
    }


    private void StartCutscene()
    {
        ManagerUtility.GetManager<ScreenBlackoutManager>().StartBlackoutHalfway();
        ManagerUtility.GetManager<ScreenBlackoutManager>().SetPrimaryText(runningCutscene.cutsceneIntroPrimaryText.GetLocalisation());
        ManagerUtility.GetManager<ScreenBlackoutManager>().SetSecondaryText(runningCutscene.cutsceneIntroSecondaryText.GetLocalisation());
        // Index -1 means no event has been scheduled yet. The first HandleNextEvent call only
        // schedules event 0 and invokes nothing.
        indexOfNextEvent = -1;
        timeUntilNextEvent = float.MaxValue;
        // A cutscene with a null or empty event list never schedules anything, because
        // timeUntilNextEvent stays at float.MaxValue.
        if (runningCutscene.cutsceneEvents?.Count > 0) HandleNextEvent();
    }


    private void Update()
    {
        if(inputManager.GetPauseButtonDown())
        {
            if (paused) TogglePause(false);
            else TogglePause(true);
        }

        // The timer freezes while a dialogue is running or the game is paused, so event delays
        // count only time in which the cutscene is playing.
        if (ProgressTimer())
        {
            timer += Time.deltaTime;
            if(timer > timeUntilNextEvent)
            {
                HandleNextEvent();
            }
        }
    }


    public void TogglePause(bool toggle)
    {
        paused = toggle;
        if (toggle) ManagerUtility.GetManager<PauseManager>().StartPauseMenu();
        else ManagerUtility.GetManager<PauseManager>().ClosePauseMenu();
    }


    public void FinishCutscene()
    {
        ManagerUtility.GetManager<ScreenBlackoutManager>().StartBlackout();
        // Both actions are registered to run when the blackout reaches its halfway point, so the
        // scene switch and the loading screen happen behind a black screen.
        ManagerUtility.GetManager<ScreenBlackoutManager>().AddHalfwayEvent(delegate { BackToGame(); });
        ManagerUtility.GetManager<ScreenBlackoutManager>().AddHalfwayEvent(delegate { loadingScreenParent.SetActive(true); });
    }


    public void BackToGameKog()
    {
        SceneCommunicatorUtility.kingOfGamesEnabled = true;
        SceneUtility.SwitchScene(SceneUtility.Scene.CafeBaba);
    }


    public void BackToGame()
    {
        SceneUtility.SwitchScene(SceneUtility.Scene.CafeBaba);
    }


    public void BackToMenu()
    {
        SceneUtility.SwitchScene(SceneUtility.Scene.MainMenu);
    }


    private bool ProgressTimer()
    {
        return !dialogueRunner.isDialogueRunning && !paused;
    }


    /// <summary>
    /// Invokes the scheduled event, resets the timer and schedules the following one. Zero-delay
    /// events chain by recursion in the same call. For example, with delays [0, 2] the first call
    /// (index -1) schedules event 0, which has delay 0, so event 0 runs at once. Event 1 is then
    /// scheduled and runs once more than 2 seconds of unpaused, dialogue-free time have passed, and
    /// after that the delay becomes MaxValue.
    /// </summary>
    private void HandleNextEvent()
    {
        if(indexOfNextEvent != -1) runningCutscene.cutsceneEvents[indexOfNextEvent].cutsceneEvent.Invoke();
        timer = 0;

        indexOfNextEvent++;
        if (runningCutscene.cutsceneEvents.Count > indexOfNextEvent)
        {
            timeUntilNextEvent = runningCutscene.cutsceneEvents[indexOfNextEvent].timeBeforeEvent;
            if(timeUntilNextEvent == 0)
            {
                HandleNextEvent();
            }
        } else timeUntilNextEvent = float.MaxValue;           
    }


    private void SetUpCutscene()
    {
        // Throws if no cutscene entry matches cutsceneToLoad, so every Cutscene value that can be
        // requested needs an entry in the list.
        runningCutscene = cutscenes.First(c => c.cutscene == SceneCommunicatorUtility.cutsceneToLoad);
        ToggleObjectsForRunningCutscene();

        if (runningCutscene.cutscene == Cutscene.BeachScene) SetUpBeachScene();
    }
    
    
    private void SetUpBeachScene()
    {
        NPCUtility.NPC npcToInstantiate = SceneCommunicatorUtility.npcForBeachScene;
        // With no NPC passed from the game scene, the first talking NPC is used.
        if(npcToInstantiate == null) npcToInstantiate = ManagerUtility.GetManager<NPCUtility>().talkingNpcs.First();
        
        GameObject npcObject = Instantiate(npcToInstantiate.prefab);
        npcObject.transform.SetParent(beachNpcGuestParent);
        npcObject.transform.localPosition = Vector3.zero;
        npcObject.GetComponent<CustomerAnimation>().StartAnimation(CustomerAnimation.AnimationType.IdleForward);
        npcObject.GetComponent<CustomerAnimation>().SetSpriteDirectionAndAnimation(new Types.CustomerInStore()
        {
            currentWaypoint = new Types.Waypoint()
            {
                idleForward = true,
                idleLeft = true
            }
        }, true);
        // The NPC's heart effect is started by a timer of 5 after setup.
        TimerUtility.AddTimer(5, delegate { npcObject.GetComponent<CustomerElements>().StartHeartEffect(); });
        
        humanGiuseppeBeach.SetActive(!SceneCommunicatorUtility.birdForBeachScene);
        birdGiuseppeBeach.SetActive(SceneCommunicatorUtility.birdForBeachScene);

        // The beach variant alternates with the beach scene count: 0 and 2 give the chippy props,
        // 1 and 3 give the pizza props.
        bool beachSceneIsChippy = SceneCommunicatorUtility.beachSceneCount % 2 == 0;
        
        chippyParentBeach.SetActive(beachSceneIsChippy);
        pizzaParentBeach.SetActive(!beachSceneIsChippy);

        // The first three events have zero delay, so they run in the same call when the cutscene
        // starts. They load the node data, add the script and start the dialogue. Because the
        // timer is frozen during dialogue, the next two events only count down after the
        // conversation ends: the dialogue UI is hidden almost at once, and half a second later the
        // cutscene finishes.
        List<CutsceneEvent> beachEvents = new List<CutsceneEvent>();
        beachEvents.Add(new CutsceneEvent() {
            timeBeforeEvent = 0,
            cutsceneEvent = new BetterEventEntry((Action)delegate {                
                    ManagerUtility.GetManager<DialogueUI>().AnalyseNodes(GetProgramForCurrentBeachScene());
            })
        });
        beachEvents.Add(new CutsceneEvent() {
            timeBeforeEvent = 0.0f,
            cutsceneEvent = new BetterEventEntry((Action)delegate {
                ManagerUtility.GetManager<DialogueRunner>().AddScript(GetProgramForCurrentBeachScene(), GetNodeNameForCurrentBeachScene(), new Dictionary<string, CustomerDialogue.DialogueVariable>());
            })
        });
        beachEvents.Add(new CutsceneEvent() {
            timeBeforeEvent = 0.0f,
            cutsceneEvent = new BetterEventEntry((Action)delegate {
                ManagerUtility.GetManager<DialogueRunner>().StartDialogue(GetNodeNameForCurrentBeachScene(),
                    "Giuseppe", UIStateManager.UIStateType.RoomState);
            })
        });
        beachEvents.Add(new CutsceneEvent() {
            timeBeforeEvent = 0.0001f,
            cutsceneEvent = new BetterEventEntry((Action)delegate {
                dialogueUi.SetActive(false);
            })
        });

        beachEvents.Add(new CutsceneEvent() {
            timeBeforeEvent = 0.5f,
            cutsceneEvent = new BetterEventEntry((Action)delegate {
                ManagerUtility.GetManager<CutsceneManager>().FinishCutscene();
            })
        });

        // The first BeachScene entry is the same object as runningCutscene, so these events are
        // appended after any inspector-set events of the running cutscene.
        cutscenes.FirstOrDefault(c => c.cutscene == Cutscene.BeachScene).cutsceneEvents.AddRange(beachEvents);
    }


    /// <summary>
    /// Picks the Yarn program that matches the beach scene type passed from the game. Every type
    /// other than sold cards and legendary falls back to the reputation script.
    /// </summary>
    private YarnProgram GetProgramForCurrentBeachScene()
    {
        switch (SceneCommunicatorUtility.beachSceneType)
        {
            case BeachSceneManager.BeachSceneType.SoldCards:
                return beachCardsScript;
            case BeachSceneManager.BeachSceneType.GainLegendary:
                return beachLegendaryScript;
            default: // Conditional as there are more reputation-based nodes
                return beachReputationScript;
        }
    }


    /// <summary>
    /// Must return the node that belongs to the program chosen by GetProgramForCurrentBeachScene,
    /// since both are used together to add and start the script.
    /// </summary>
    public string GetNodeNameForCurrentBeachScene()
    {
        switch (SceneCommunicatorUtility.beachSceneType)
        {
            case BeachSceneManager.BeachSceneType.SoldCards:
                return beachCardsScriptNode;
            case BeachSceneManager.BeachSceneType.GainLegendary:
                return beachLegendaryScriptNode;
            default: // Conditional as there are more reputation-based nodes
                return beachReputationScriptNode;
        }
    }


    /// <summary>
    /// Every location object and every cutscene object is disabled first, and only then are the
    /// running cutscene's ones enabled. An object shared between entries therefore ends up active
    /// whenever the current location or cutscene lists it. A matching location entry and a matching
    /// cutscene entry are both expected.
    /// </summary>
    private void ToggleObjectsForRunningCutscene()
    {
        cutsceneLocations.ForEach(delegate(CutsceneLocationData cutsceneLocation) { cutsceneLocation.locationObjectsToEnable.ForEach(delegate(GameObject locationObject) { locationObject.SetActive(false); }); });
        cutsceneLocations.FirstOrDefault(c => c.location == runningCutscene.location).locationObjectsToEnable.ForEach(delegate(GameObject locationObject) { locationObject.SetActive(true); });
        cutscenes.ForEach(delegate(CutsceneData cutscene) { cutscene.objectsToEnable.ForEach(delegate(GameObject toEnable) { toEnable.SetActive(false); }); });
        cutscenes.FirstOrDefault(c => c.cutscene == runningCutscene.cutscene).objectsToEnable.ForEach(delegate (GameObject toEnable) { toEnable.SetActive(true); });
    }
}
