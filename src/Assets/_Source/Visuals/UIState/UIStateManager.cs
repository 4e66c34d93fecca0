/*
 * Runs the screen-level state machine: each UIStateType maps to a configured UIState that holds
 * its UI root, camera anchor, manager object and display flags. SwitchState sets the side-exit
 * areas, room focus and highlight dots, then deactivates every non-room state and activates the
 * target. It next pushes the target's flags to the cursor, game time, post-processing, radio,
 * phone sound and side UI, fires any one-shot callbacks for that state and restarts a cooldown.
 * LateUpdate reads the back input once that cooldown has passed. Room highlight dots follow
 * per-state notification flags and a list of blockers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class UIStateManager : MonoBehaviour
{
    /// <summary>
    /// Unity stores this enum in the states array by its integer value, so inserting or reordering
    /// members changes which state existing entries point to. The trailing numbers record some of
    /// those values.
    /// </summary>
    [Serializable]
    public enum UIStateType
    {
        RoomState, // 0
        LaptopState, // 1
        MailState,
        CardBinderState, // 3
        ShopExteriorState, // 4
        MapState,
        OpenBoosterState,  // 6
        CardPreviewState, // 7
        CardsSoldState, // 8
        DeckComparisonState,
        PhoneState,
        SelectSeasonGoalState,
        NewWeekState,
        SelectDecorationState,
        RadioState,
        DialogueState,
        GuiseppeDialogueState,
        EditDecorationsState,
        CalendarState,
        SetPreviewState,
        PhoneCallState,
        TournamentState,
        NotificationState,
        MorningShopExteriorState,
        MagazineState,
        LetterState,
        SelectTagsState,
        TournamentBattleState,
        BoosterDraftSelectionState,
        ClaimLegendaryState,
        LegendaryCardForCgiState,
        KoGTooltip
    }

    /// <summary>
    /// Every entry, RoomState included, needs a cameraPosition, because DisableAllStates and
    /// EnableState call SetActive on it. UIObject and ManagerObject may be left empty.
    /// </summary>
    [Serializable]
    public class UIState
    {
        public UIStateType type;
        public GameObject  UIObject;
        public GameObject  cameraPosition;
        public GameObject  ManagerObject;

        /// <summary>
        /// Highlight dot indicating something can be viewed or clicked for this state
        /// </summary>
        public HighlightDotHandler notificationObject;
        public bool                canExitWithButton;
        
        /// <summary>
        /// Automatically exit state when the side colliders are clicked.  
        /// </summary>
        public bool                canExitWithSideClick;
        
        /// <summary>
        /// Set to true to block entering the card preview state while this state is active
        /// </summary>
        public bool                preventAnchorCardPreview;
        /// <summary>
        /// When this is set, it replaces the scene volume's profile while the state is active.
        /// Moving on to a state without one puts roomPostProcessing back.
        /// </summary>
        public VolumeProfile       alternatePostProcessing;
        public bool                pauseTime;
        /// <summary>
        /// This is runtime only. ToggleNotificationForState sets it, and ToggleRoomHighlightDots
        /// reads it to decide whether a dot flagged disableNotificationDot may be shown.
        /// </summary>
        [NonSerialized]
        public bool                notifying;
        /// <summary>
        /// sets the visibility of notification dot disabled by default - highlight dot handler to execute
        /// </summary>
        public bool                disableNotificationDot;
        public bool                duckRadioMusic;
        public bool                pausePhoneRingingSound;
        public bool                disableStatusUi;
        public bool                showTags;
        public bool                hideCardCollection;
        public bool                hideRequests;
        public bool                hideWeeklyGoal;
        [FormerlySerializedAs("showRightButtons")]
        public bool                showDecorationAndMagazineButtons;
        public bool                viewBlocker;
        /// <summary>
        /// Set to true to disable the twitter tab button on specific states which need it, such as battle
        /// </summary>
        public bool hideTwitterTab;
        public bool showForegroundParallax;
        public bool showTax;
        /// <summary>
        /// When this is true, a back press in LateUpdate invokes backButtonEvent instead of
        /// returning to RoomState, so the event decides whether and where to switch.
        /// </summary>
        public bool customBackButtonEvent;
        public UnityEvent backButtonEvent;
    }

    /// <summary>
    /// The setter only swaps the reference and has none of SwitchState's side effects. Inside
    /// SwitchState this still holds the state being left until it is reassigned partway through.
    /// </summary>
    public UIState                            CurrentState
    {
        get
        {
            return currentState;
        }

        set
        {
            currentState = value;
        }
    }

    public List<GameObject>                              sideExitAreas;
    public List<GameObject>                              statusUiElements;
    public GameObject                                    tags;
    public GameObject                                    anchorsParent;
    public GameObject                                    decorationButton;
    public GameObject                                    magazineButton;
    public GameObject                                    viewBlocker;
    public GameObject                                    cardCollection;
    public GameObject                                    taxParent;
    public GameObject                                    sideClickCloseColliders;
    public GameObject                                    requests;
    public UIState[]                                     states;
    public GameObject                                    roomManagers;
    public Material                                      notificationMaterial;
    public Material                                      noNotificationMaterial;
    public GameObject                                    scenePostProcessingVolume;
    public VolumeProfile                                 roomPostProcessing;
    public TagManager                                    tagManager;
    public GameObject                                    foregroundParallax;
    /// <summary>
    /// This holds the inverse of preventAnchorCardPreview from the last state entered. While it is
    /// false, SwitchState refuses CardPreviewState.
    /// </summary>
    private  bool                                        canEnterSideMenus = true;
    private  bool                                        alternatePostProcessingBeingUsed;
    public   List<MonoBehaviour>                         elementsBlockingHighlightDots = new List<MonoBehaviour>();
    private  InputManager                                inputManager;
    private  BountyBoard                                 bountyBoard;
    private  RadioMusicManager                           radioMusicManager;
    private  CursorManager                               cursorManager;
    private  PauseManager                                pauseManager;
    private  BoosterDraftManager                         boosterDraftManager;
    private  SetReleaseManagers                          setReleaseManagers;
    public   Color                                       highlightDotNotiColour;
    public   Color                                       highlightDotNoNotiColour;
    private  UIState                                     currentState;
    /// <summary>
    /// Holds one-shot callbacks keyed by target state. SwitchState invokes a list when its state is
    /// entered and then empties it.
    /// </summary>
    private  Dictionary<UIStateType, List<UnityEvent>>   stateChangeCallbacks;
    private  float                                       timeSinceStateChanged;
    private  const float                                 stateChangedCooldownTime = 0.3f;

    /// <summary>
    /// The game starts in the RoomState entry without going through SwitchState, so only the cursor
    /// manager learns the state here. First throws if no RoomState entry is configured.
    /// </summary>
    private void Awake()
    {
        stateChangeCallbacks = new Dictionary<UIStateType, List<UnityEvent>>();
        bountyBoard           = ManagerUtility.GetManager<BountyBoard>();
        radioMusicManager     = ManagerUtility.GetManager<RadioMusicManager>();
        setReleaseManagers    = ManagerUtility.GetManager<SetReleaseManagers>();
        boosterDraftManager   = ManagerUtility.GetManager<BoosterDraftManager>();
        inputManager          = ManagerUtility.GetManager<InputManager>();
        cursorManager         = ManagerUtility.GetManager<CursorManager>();
        pauseManager          = ManagerUtility.GetManager<PauseManager>();
        CurrentState          = states.Where(s => s.type == UIStateType.RoomState).First();
        cursorManager.SetCurrentState(CurrentState.type, CurrentState.cameraPosition);
    }

    public void TryToExitStateWithSideClick()
    {
        if (CurrentState.canExitWithSideClick)
        {
            SwitchState(UIStateType.RoomState);
        }
    }

    /// <summary>
    /// While paused, this returns before the timer advances, so paused time does not count toward
    /// the cooldown. A back press is acted on only when more than 0.3 seconds of unpaused time have
    /// passed since the last switch, outside RoomState, for states with canExitWithButton, and
    /// while the owned cards panel is closed.
    /// </summary>
    void LateUpdate()
    {
        if (pauseManager.paused) return;

        if (timeSinceStateChanged > stateChangedCooldownTime)
        {
            if (CurrentState.type != UIStateType.RoomState)
            {
                if (CurrentState.canExitWithButton)
                {
                    if (inputManager.IsGoingBack() && !ManagerUtility.GetManager<OwnedCardsUIManager>().GetOwnedCardsOpen())
                    {
                        if (CurrentState.customBackButtonEvent)
                        {
                            CurrentState.backButtonEvent.Invoke();
                        }
                        else
                        {
                            SwitchState(UIStateType.RoomState);
                        }
                    }
                }
            }
        }

        timeSinceStateChanged += Time.deltaTime;
    }

    public UIStateType GetCurrentState()
    {
        return CurrentState.type;
    }

    /// <summary>
    /// Throws with the state name when no entry matches. If there are duplicate entries, the first
    /// one is returned.
    /// </summary>
    public UIState GetUIStateObjectFromState(UIStateType state)
    {
        var specificState = states.FirstOrDefault(s => s.type == state);
        if (specificState == null)
        {
            throw new Exception("No UI state found for " + state);
        }
        
        return specificState;
    }

    public void ToggleUiAnchors(bool toggle)
    {
        anchorsParent.SetActive(toggle);
    }

    /// <summary>
    /// The lookup uses First, so a type with no entry throws InvalidOperationException. A blocked
    /// CardPreviewState request returns before anything changes.
    /// </summary>
    public void SwitchState(UIStateType state)
    {
        UIState uiState = states.Where(s => s.type == state).First();

        if (!canEnterSideMenus && uiState.type == UIStateType.CardPreviewState)
        {
            return;
        }

        if (uiState.canExitWithSideClick)
        {
            foreach (var exitArea in sideExitAreas)
            {
                exitArea.SetActive(true);
            }
        }
        else
        {
            foreach (var exitArea in sideExitAreas)
            {
                exitArea.SetActive(false);
            }
        }

        // SwitchToRoomState runs before CurrentState is reassigned, so it still sees the state
        // being left.
        if (state == UIStateType.RoomState)
        {
            SwitchToRoomState();
        } 
        else
        {
            ToggleRoomHighlightDots(false);
            // Room focus stays enabled only for TournamentState. Any other non-room state stops
            // RoomFocusManager from accepting focus.
            ManagerUtility.GetManager<RoomFocusManager>().canFocusRoom = state == UIStateType.TournamentState;
        }

        // This takes effect on the next switch: the state entered now decides whether the one
        // after it may be CardPreviewState.
        canEnterSideMenus = !uiState.preventAnchorCardPreview;

        foreach (var ui in statusUiElements)
        {
            ui.SetActive(!uiState.disableStatusUi);
        }
        
        CurrentState = uiState;
        
        sideClickCloseColliders.SetActive(uiState.canExitWithSideClick);

        viewBlocker.SetActive(uiState.viewBlocker);

        foregroundParallax.SetActive(uiState.showForegroundParallax);

        // DisableAllStates also turns the target off, and EnableState turns it back on. Switching
        // to the current state therefore runs its components' OnDisable and then OnEnable again.
        DisableAllStates();
        EnableState(uiState);

        cursorManager.HideTooltip();
        cursorManager.SetCurrentState(uiState.type, uiState.cameraPosition);
        ManagerUtility.GetManager<GameTurnManager>().TogglePauseTimeForStates(uiState.pauseTime);
        ManagerUtility.GetManager<RushHourManager>().ToggleRushHourEffectsForState(!uiState.pauseTime);
        ManagerUtility.GetManager<ControllerManager>().UiStateChanged(uiState.type, false);

        // A state with its own profile installs it. Otherwise the room profile is restored only if
        // an alternate profile was installed earlier.
        if (uiState.alternatePostProcessing != null)
        {
            scenePostProcessingVolume.GetComponent<Volume>().profile = uiState.alternatePostProcessing;
            alternatePostProcessingBeingUsed                         = true;
        } 
        else if (alternatePostProcessingBeingUsed)
        {
            scenePostProcessingVolume.GetComponent<Volume>().profile = roomPostProcessing;
        }
        radioMusicManager.ToggleRadioDip(uiState.duckRadioMusic);

        bountyBoard.TogglePhoneSound(!uiState.pausePhoneRingingSound);

        // Callbacks fire after the new state's objects are active. Their list is then replaced
        // with an empty one, so each registration fires once.
        List<UnityEvent> callbacks;
        if (stateChangeCallbacks.TryGetValue(state, out callbacks))
        {
            foreach (UnityEvent call in callbacks)
            {
                call.Invoke();
            }
            stateChangeCallbacks[state] = new List<UnityEvent>();
        }

        ToggleRightButtonsForCurrentState();

        // This is true whenever RoomStateManager reports a room state other than Default. In that
        // case tags, card collection, requests and the Twitter button stay hidden regardless of
        // the state's own flags.
        bool isGameInRoomState = ManagerUtility.GetManager<RoomStateManager>().GetCurrentRoomState() != RoomStateManager.RoomState.Default;

        tags.SetActive(ManagerUtility.GetManager<TagManager>().TagsUnlocked && !isGameInRoomState && uiState.showTags);
        taxParent.SetActive(uiState.showTax);
        
        cardCollection.SetActive(!isGameInRoomState && ManagerUtility.GetManager<OwnedCardsUIManager>().CollectionUnlocked && !CurrentState.hideCardCollection);

        requests.SetActive(!isGameInRoomState && !CurrentState.hideRequests && ManagerUtility.GetManager<BountyBoard>().RequestsUnlocked);

        ManagerUtility.GetManager<NewsManager>().ToggleTwitterButton(!isGameInRoomState && !CurrentState.hideTwitterTab);

        ManagerUtility.GetManager<GoalManager>().ToggleWeeklyGoalUi(!CurrentState.hideWeeklyGoal);

        timeSinceStateChanged = 0;
    }

    public bool CanOpenSideMenus()
    {
        // Returns false while a booster draft or set release is running, or while the controller
        // is focusing the sale stands.
        return !boosterDraftManager.boosterDraftOccurring && !setReleaseManagers.setReleaseOcurring && !ManagerUtility.GetManager<CardsForSaleManager>().controllerFocussingStands;
    }

    void ToggleRightButtonsForCurrentState()
    {
        ToggleRightButtons(CurrentState.showDecorationAndMagazineButtons);
    }

    void ToggleRightButtons(bool toggle)
    {
        ManagerUtility.GetManager<DecorationManager>().ToggleDecorationButton(toggle);
        ManagerUtility.GetManager<MagazineManager>().ToggleMagazineButton(toggle);
    }

    public void GoToTurnSummary()
    {
        SwitchState(UIStateType.ShopExteriorState);
    }

    public void GoToRoom()
    {
        SwitchState(UIStateType.RoomState);
    }

    /// <summary>
    /// CurrentState is still the state being left, so it is that state's notification that is
    /// switched off, and the calendar check also refers to it. The room dots come back only if no
    /// blocker is registered.
    /// </summary>
    private void SwitchToRoomState()
    {
        ManagerUtility.GetManager<RoomFocusManager>().UnfocusAll(false);

        if (elementsBlockingHighlightDots.Count == 0)
        {
            ToggleRoomHighlightDots(true);
        }

        if (CurrentState.notificationObject != null)
        {
            ToggleNotificationForState(CurrentState.type, false);
        }

        if (ManagerUtility.GetManager<ControllerManager>().controllerActive && CurrentState.type != UIStateType.CalendarState)
        {
            cursorManager.RecenterCursor();
        }

        tagManager.StartOpenCooldownTimer();
        ManagerUtility.GetManager<RoomFocusManager>().canFocusRoom = true;

        cursorManager.TogglePreciseControllerCollider(false);
    }

    /// <summary>
    /// When no list exists for the state yet, the caller's list object itself is stored, so later
    /// registrations for that state are appended into it. This lasts until SwitchState swaps in a
    /// new empty list.
    /// </summary>
    public void SetStateChangeCallback(List<UnityEvent> call, UIStateType _stateToCallback)
    {
        if (stateChangeCallbacks.ContainsKey(_stateToCallback))
        {
            stateChangeCallbacks[_stateToCallback].AddRange(call);
        }
        else
        {
            stateChangeCallbacks.Add(_stateToCallback, call);
        }
    }

    /// <summary>
    /// Returns silently when there is no entry or no notification object. For states flagged
    /// disableNotificationDot, the dot's visibility follows toggle. Otherwise turning a
    /// notification off only stops and resizes the animation and leaves the dot object active.
    /// </summary>
    public void ToggleNotificationForState(UIStateType state, bool toggle)
    {
        var specificStates = states.Where(s => s.type == state);
        var specificState = specificStates.Count() == 0 ? null : specificStates.First();

        if(specificState == null || specificState.notificationObject == null)
        {
            return;
        }
        
        if (specificState.disableNotificationDot)
        {
            specificState.notificationObject.gameObject.SetActive(toggle);
        }

        specificState.notifying = toggle;
        if (toggle)
        {
            specificState.notificationObject.gameObject.SetActive(true);

            specificState.notificationObject.dotAnimate.StartAnimation();
        }
        else
        {
            specificState.notificationObject.dotAnimate.StopAnimation();
            specificState.notificationObject.dotAnimate.ResetToDefaultSize();
        }
    }

    /// <summary>
    /// When RoomState is current, the dots update at once: they are hidden while any blocker is
    /// registered and shown again once the list empties. In other states only the list changes, and
    /// SwitchToRoomState applies it on the next return.
    /// </summary>
    public void ToggleBlockerForHighlightDots(MonoBehaviour blocker, bool toggle)
    {
        if (toggle && !elementsBlockingHighlightDots.Contains(blocker))
        {
            elementsBlockingHighlightDots.Add(blocker);
        }
        else
        {
            elementsBlockingHighlightDots.Remove(blocker);
        }

        if (currentState.type == UIStateType.RoomState)
        {
            ToggleRoomHighlightDots(elementsBlockingHighlightDots.Count == 0);
        }
    }

    /// <summary>
    /// Turning on leaves a dot untouched if its state is flagged disableNotificationDot and is not
    /// notifying, while turning off hides every dot. Example: with states A and B both holding
    /// dots, where A is flagged and not notifying, toggle true shows only B's dot.
    /// </summary>
    public void ToggleRoomHighlightDots(bool toggle)
    {
        foreach (UIState state in this.states)
        {
            if (state.notificationObject != null)
            {
                if (!(toggle && state.disableNotificationDot && !state.notifying))
                {
                    state.notificationObject.gameObject.SetActive(toggle);
                }
            }
        }
    }

    /// <summary>
    /// RoomState is skipped, so its objects and camera stay active under every other state.
    /// Components are disabled before their object is deactivated. Because CurrentState already
    /// holds the target, camera anchors are left untouched when the state being entered is
    /// DeckComparisonState.
    /// </summary>
    private void DisableAllStates()
    {
        foreach (UIState state in this.states)
        {
            if (state.type == UIStateType.RoomState)
            {
                continue;
            }

            if (state.ManagerObject != null)
            {
                foreach (var monoBehaviour in state.ManagerObject.GetComponents<MonoBehaviour>())
                {
                    monoBehaviour.enabled = false;
                }

                state.ManagerObject.SetActive(false);
            }

            if (state.UIObject != null)
            {
                state.UIObject.SetActive(false);
            }

            // CardPreviewState re-uses Deck Comparison
            // So we want to keep deck comaprison's camera the same while we're enabling card preview's things.
            if (CurrentState.type != UIStateType.DeckComparisonState)
            {
                state.cameraPosition.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The object is activated first, and then its components are enabled one by one. Reactivating
    /// the object alone would leave them switched off from DisableAllStates.
    /// </summary>
    private void EnableState(UIState state)
    {
        if (state.ManagerObject != null)
        {
            state.ManagerObject.SetActive(true);
            foreach (var monoBehaviour in state.ManagerObject.GetComponents<MonoBehaviour>())
            {
                monoBehaviour.enabled = true;
            }
        }

        if (state.UIObject != null)
        {
            state.UIObject.SetActive(true);
        }

        state.cameraPosition.SetActive(true);
    }

    public void SwitchToCardBinder()
    {
        SwitchState(UIStateType.CardBinderState);
    }

    public void SwitchToMagazine()
    {
        SwitchState(UIStateType.MagazineState);
    }
}
