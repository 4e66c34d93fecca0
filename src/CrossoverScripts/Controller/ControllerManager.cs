/*
 * Tracks whether the player is on a controller or a mouse, and drives controller-only UI: which
 * scheme's objects are shown, which selectable holds focus, and which per-UI-state button events
 * fire. Each Update reads the input type, switches modes when it changes, moves focus with
 * directional input and, unless paused or blocked, dispatches at most one state-specific action.
 * Other code calls UiStateChanged on UI state changes and uses StoreCurrentSelectable and
 * RefocusStoredSelectable as a focus stack around state switches. It also registers button prompts
 * and action blockers. GetRoomContinueState ranks what a single continue press does in the room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneTix;
using UnityEngine;
using UnityEngine.Serialization;

public class ControllerManager : MonoBehaviour
{
    public enum ControllerSchemeType
    {
        Cursor,
        RoomRadial,
        FullyActionDriven
    }
    [Serializable]
    public enum RoomContinueState
    {
        AnswerPhone,
        StartGiuseppeDialogue,
        StartCustomerDialogue,
        TurnInForNight,
        SpeedUpMorningTime
    }
    
    /// <summary>
    /// Each mapping ties a scheme to the UI states that use it and to the objects shown only while
    /// that scheme is current. UiStateChanged uses the first mapping that lists a state.
    /// </summary>
    public List<ControllerSchemeMapping> schemeMappings = new List<ControllerSchemeMapping>();
    /// <summary>
    /// One event set per UI state. The first entry whose uiState matches becomes the current set.
    /// </summary>
    public List<StateSpecificActions> stateSpecificActions = new List<StateSpecificActions>();
    public List<ControllerButtonUiElement.ControllerButtonSetMapping> controllerSets = new List<ControllerButtonUiElement.ControllerButtonSetMapping>();
    /// <summary>
    /// Used as a stack: StoreCurrentSelectable pushes on the end and RefocusStoredSelectable pops
    /// from the end.
    /// </summary>
    public List<DirectionalSelectableForController> previouslyHighlightedSelectables = new List<DirectionalSelectableForController>();
    public List<RoomContinueButtonMapping> continueButtonMapping = new List<RoomContinueButtonMapping>();

    /// <summary>
    /// Null when no entry matches the current UI state, in which case no state action is
    /// dispatched.
    /// </summary>
    private StateSpecificActions currentStateSpecficActions;
    public GameObject cursorCanvas;
    
    public float unfocussedLerpAmount;
    public float focussedLerpAmount;
    /// <summary>
    /// UiStateChanged resets this to true. While it is true, any registered blocker suppresses
    /// state actions.
    /// </summary>
    public bool checkForStateSpecificActions = true;
    
    private float currentLerpAmount = 0.2f;
    public bool controllerActive;
    /// <summary>
    /// Cleared at the start of each CheckForInputSwitch call, and set only when that call switches
    /// into controller mode.
    /// </summary>
    public bool controllerEnablingThisFrame = false;
    
    private DirectionalSelectableForController currentlyFocussedSelectable;
    /// <summary>
    /// Fallback focus target when controller input resumes and the last focussed selectable is no
    /// longer active.
    /// </summary>
    private DirectionalSelectableForController currentDefaultSelectable;
    private DirectionalSelectableForController lastFocussedSelectable;
    
    private List<ControllerButtonUiElement> controllerButtonElements = new List<ControllerButtonUiElement>();
    
    private CursorManager cursorManager;
    private InputManager inputManager;
    private PauseManager pauseManager;
    
    public DirectionalSelectableForController LastFocussedSelectable
    {
        get => lastFocussedSelectable;
        set => lastFocussedSelectable = value;
    }

    public DirectionalSelectableForController CurrentlyFocussedSelectable
    {
        get => currentlyFocussedSelectable;
        private set => currentlyFocussedSelectable = value;
    }

    private ControllerSchemeType currentScheme;
    private ControllerSchemeType defaultScheme = ControllerSchemeType.FullyActionDriven;
    public static readonly ControllerSchemeType roomScheme;
    private bool radialActive;
    
    public ControllerSchemeType CurrentScheme => currentScheme;

    /// <summary>
    /// All three listed scenes use FullyActionDriven. Any other scene keeps the initializer value
    /// and leaves pauseManager null, which the null-conditional check in Update tolerates. The
    /// cutscene starts with the dialogue-state action set already chosen.
    /// </summary>
    private void Awake()
    {
        cursorManager = ManagerUtility.GetManager<CursorManager>();
        inputManager = ManagerUtility.GetManager<InputManager>();

        switch (SceneUtility.currentScene)
        {
            case SceneUtility.Scene.CafeBaba:
                defaultScheme = ControllerSchemeType.FullyActionDriven;
                pauseManager = ManagerUtility.GetManager<PauseManager>();
                break;
            case SceneUtility.Scene.Cutscene:
                defaultScheme = ControllerSchemeType.FullyActionDriven;
                pauseManager = ManagerUtility.GetManager<PauseManager>();
                currentStateSpecficActions =
                    stateSpecificActions.FirstOrDefault(s => s.uiState == UIStateManager.UIStateType.DialogueState);
                break;
            case SceneUtility.Scene.MainMenu:
                defaultScheme = ControllerSchemeType.FullyActionDriven;
                pauseManager = ManagerUtility.GetManager<PauseManager>();
                break;
        }

    }

    private void Update()
    {
        var inputType = inputManager.GetInputType();

        // Mode switches are checked only when a controller is detected. controllerActive is
        // recomputed from the input type afterwards in every case.
        if (ControlUtility.CheckForController())
        {
            CheckForInputSwitch(inputType);
        }

        // This must come after CheckForInputSwitch, because that method detects transitions by
        // comparing against the previous frame's value.
        controllerActive = inputType == ControlUtility.InputDto.InputType.Controller;

        if (controllerActive)
        {
            // Directional focus still moves while paused; only state actions stop.
            CheckForControllerDirectionalEvents();

            if (pauseManager?.paused == true)
            {
                return;
            }
            
            CheckForStateSpecificActions();
        }
    }

    public void StoreCurrentSelectable()
    {
        // Only selectables that could be refocused later are pushed.
        if (SelectableValidForFocussing(CurrentlyFocussedSelectable))
        {
            previouslyHighlightedSelectables.Add(CurrentlyFocussedSelectable);
        }
    }

    public void RefocusStoredSelectable(bool forceRefocus = false)
    {
        // In the cafe scene's laptop state, refocusing is skipped unless forced.
        if (!forceRefocus && 
            SceneUtility.currentScene == SceneUtility.Scene.CafeBaba &&
            ManagerUtility.GetManager<UIStateManager>().CurrentState.type == UIStateManager.UIStateType.LaptopState)
            return;
        
        // Walks from the most recent entry. Entries that are no longer valid are discarded, and
        // the first valid one is focused, removed, and ends the loop. For example, [A, B, C] with
        // C inactive drops C, focuses B and leaves A stored. An empty list does nothing.
        while (previouslyHighlightedSelectables.Count > 0)
        {
            var element = previouslyHighlightedSelectables.Last(); 

            if (SelectableValidForFocussing(element))
            {
                SetDefaultFocusForState(element);
                previouslyHighlightedSelectables.Remove(element);
                break;
            }
            
            previouslyHighlightedSelectables.Remove(element);
        }
    }

    private bool SelectableValidForFocussing(DirectionalSelectableForController selectable)
    {
        // Needs a live selectable that is active in the hierarchy and flagged for refocus.
        return selectable != null && selectable.gameObject.activeInHierarchy && selectable.refocusAfterSwitchingStates;
    }

    public void SetDefaultFocusForState(DirectionalSelectableForController toFocus)
    {
        // The default is stored even when focusing below is refused, so CheckForInputSwitch can
        // apply it once controller input resumes.
        currentDefaultSelectable = toFocus;
        SetFocusForDirectionalEvents(toFocus);
    }
    
    public void SetFocusForDirectionalEvents(DirectionalSelectableForController toFocus)
    {
        // This checks activeSelf, not activeInHierarchy, so an object under an inactive parent is
        // not rejected here.
        if (!controllerActive || toFocus == null || !toFocus.gameObject.activeSelf)
            return;
        
        // The old selectable is unfocused before the new one is focused, so at most one holds
        // controller focus through this path.
        if (CurrentlyFocussedSelectable != null)
        {
            CurrentlyFocussedSelectable.ControllerUnfocussed();
        }

        CurrentlyFocussedSelectable = toFocus;
        CurrentlyFocussedSelectable.ControllerFocussed();

        // Tooltip placement applies only to GenericUIButton targets.
        if (!toFocus.TryGetComponent<GenericUIButton>(out var uiBounds)) return;
        
        // Returns when the button reports no tooltip.
        if (!uiBounds?.HasTooltip() == true)
            return;

        // Anchors the tooltip at the collider's bottom edge. A button at y 3 with collider height
        // 2 gives a tooltip y of 2.
        var bounds = uiBounds.transform.position;
        bounds.y -= uiBounds.GetComponent<BoxCollider2D>().size.y / 2;
        cursorManager.SetTooltipPosition(bounds);
    }
    
    public void DirectionSelectableUnfocussed(DirectionalSelectableForController unfocussed, bool forceUnfocusEvent = false)
    {
        // Only clears focus if the caller is still the focussed one, so a stale element cannot
        // clear focus that has moved elsewhere.
        if (CurrentlyFocussedSelectable == unfocussed)
        {
            ClearCurrentlyFocussedSelectable(forceUnfocusEvent);
        }
    }

    public void ClearCurrentlyFocussedSelectable(bool forceUnfocusEvent)
    {
        // The unfocus callback runs only when forced; otherwise the reference is simply dropped.
        if (forceUnfocusEvent && CurrentlyFocussedSelectable != null)
        {
            CurrentlyFocussedSelectable.ControllerUnfocussed();
        }
        
        CurrentlyFocussedSelectable = null;
    }

    private void CheckForControllerDirectionalEvents()
    {
        if (CurrentlyFocussedSelectable == null)
            return;

        // Every direction is checked each frame, and each move starts from the newly focussed
        // selectable, so moves in one frame chain. A null neighbour is rejected by
        // SetFocusForDirectionalEvents, and focus stays put.
        foreach (DirectionalSelectableForController.Direction value in Enum.GetValues(typeof(DirectionalSelectableForController.Direction)))
        {
            if (!inputManager.GetDirectionalButtonAutoScroll(value))
                continue;

            SetFocusForDirectionalEvents(CurrentlyFocussedSelectable.GetDirectionSelectable(value));
            // Vertical moves also let the new selectable update its scroll manager.
            if (value == DirectionalSelectableForController.Direction.Up || value == DirectionalSelectableForController.Direction.Down)
            {
                CurrentlyFocussedSelectable.CheckForScrollManagerChange();
            }
        }
    }

    private void CheckForStateSpecificActions()
    {
        // With the check flag off, blockers are ignored.
        if (checkForStateSpecificActions && elementsBlockingStateSpecificActions.Count != 0)
            return;
        
        if (currentStateSpecficActions == null)
            return;
        
        // The else-if order allows at most one action per frame, and earlier entries win. If
        // select and back are both pressed in one frame, only select fires. An event is considered
        // only when it has listeners available.
        if (currentStateSpecficActions.selectEvent.EventsAvailable() && inputManager.IsSelecting())
        {
            currentStateSpecficActions.selectEvent.Invoke();
        }
        else if (currentStateSpecficActions.altSelectEvent.EventsAvailable() && inputManager.IsAltSelecting())
        {
            currentStateSpecficActions.altSelectEvent.Invoke();
        }
        else if (currentStateSpecficActions.triangleEvent.EventsAvailable() && inputManager.GetPressingTriangle())
        {
            currentStateSpecficActions.triangleEvent.Invoke();
        }
        else if (currentStateSpecficActions.backEvent.EventsAvailable() && inputManager.IsGoingBack())
        {
            currentStateSpecficActions.backEvent.Invoke();
        }
        else if (currentStateSpecficActions.dPadUpEvent.EventsAvailable() && inputManager.IsSelectingDpadUp())
        {
            currentStateSpecficActions.dPadUpEvent.Invoke();
        }
        else if (currentStateSpecficActions.dPadDownEvent.EventsAvailable() && inputManager.IsSelectingDpadDown())
        {
            currentStateSpecficActions.dPadDownEvent.Invoke();
        }
        else if (currentStateSpecficActions.dPadLeftEvent.EventsAvailable() && inputManager.IsSelectingDpadLeft())
        {
            currentStateSpecficActions.dPadLeftEvent.Invoke();
        }
        else if (currentStateSpecficActions.dPadRightEvent.EventsAvailable() && inputManager.IsSelectingDpadRight())
        {
            currentStateSpecficActions.dPadRightEvent.Invoke();
        }
        else if (currentStateSpecficActions.directionalUpEvent.EventsAvailable() && inputManager.GetDirectionalSelecting(DirectionalSelectableForController.Direction.Up))
        {
            currentStateSpecficActions.directionalUpEvent.Invoke();
        }
        else if (currentStateSpecficActions.directionalDownEvent.EventsAvailable() && inputManager.GetDirectionalSelecting(DirectionalSelectableForController.Direction.Down))
        {
            currentStateSpecficActions.directionalDownEvent.Invoke();
        }
        else if (currentStateSpecficActions.directionalLeftEvent.EventsAvailable() && inputManager.GetDirectionalSelecting(DirectionalSelectableForController.Direction.Left))
        {
            currentStateSpecficActions.directionalLeftEvent.Invoke();
        }
        else if (currentStateSpecficActions.directionalRightEvent.EventsAvailable() && inputManager.GetDirectionalSelecting(DirectionalSelectableForController.Direction.Right))
        {
            currentStateSpecficActions.directionalRightEvent.Invoke();
        }
    }

    public void TryGoToPhoneOrDialogue()
    {
        // Acts on the single highest-priority situation chosen by GetRoomContinueState.
        var continueState = GetRoomContinueState();

        switch (continueState)
        {
            case RoomContinueState.AnswerPhone:
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.PhoneState);
                break;
            case RoomContinueState.StartGiuseppeDialogue:
                ManagerUtility.GetManager<GuiseppeManager>().giuseppeCollider.GetComponent<GuiseppeCollider>().HandleSelection();
                break;
            case RoomContinueState.StartCustomerDialogue:
                ManagerUtility.GetManager<CustomerManager>().ServeCustomerAtCounter();
                break;
            case RoomContinueState.TurnInForNight:
                ManagerUtility.GetManager<DoorClockManager>().DoorSelected(UIStateManager.UIStateType.ShopExteriorState);
                break;
            case RoomContinueState.SpeedUpMorningTime:
                ManagerUtility.GetManager<DoorClockManager>().ClockSelected();
                break;
        }
    }

    /// <summary>
    /// The checks run in priority order, and the first match wins. Speeding up morning time is the
    /// fallback when nothing else applies.
    /// </summary>
    public static RoomContinueState GetRoomContinueState()
    {
        if (ManagerUtility.GetManager<PhoneManager>().PhoneHasNotifications())
        {
            return RoomContinueState.AnswerPhone;
        }

        if (ManagerUtility.GetManager<GuiseppeManager>().DialogueReady)
        {
            return RoomContinueState.StartGiuseppeDialogue;
        }
        
        if (ManagerUtility.GetManager<CustomerManager>().CustomerAtCounter())
        {
            return RoomContinueState.StartCustomerDialogue;
        }
        
        // Turning in requires the evening turn with the door not open.
        if (ManagerUtility.GetManager<GameTurnManager>().turnState == GameTurnManager.TurnState.Evening && !ManagerUtility.GetManager<DoorClockManager>().doorOpen)
        {
            return RoomContinueState.TurnInForNight;
        }
        
        return RoomContinueState.SpeedUpMorningTime;
    }
    
    private void CheckForInputSwitch(ControlUtility.InputDto.InputType inputType)
    {
        controllerEnablingThisFrame = false;
        
        if (ControllerEnabling(inputType))
        {
            controllerEnablingThisFrame = true;
            // This must be set before the scene switch, because SwitchScheme returns early while
            // controllerActive is false.
            controllerActive = true;
            switch (SceneUtility.currentScene)
            {
                case SceneUtility.Scene.CafeBaba:
                    // In the cafe, the scheme comes from the current UI state. The skip flag
                    // bypasses the inactive-controller guard.
                    UiStateChanged(ManagerUtility.GetManager<UIStateManager>().CurrentState.type, true);
                    break;
                case SceneUtility.Scene.MainMenu:
                case SceneUtility.Scene.Cutscene:
                    currentScheme = defaultScheme;
                    break;
                // The island scene updates its own controller state, and currentScheme is left
                // unchanged here.
                case SceneUtility.Scene.CardGameIsland:
                    ManagerUtility.GetManager<CardGameIsland.IslandManager>().UpdateControllerState();
                    break;
            }

            // Any scheme other than Cursor hides the cursor canvas and, further down, recentres
            // the cursor.
            if (currentScheme != ControllerSchemeType.Cursor)
            {
                cursorCanvas.SetActive(false);
            }

            // Focus is restored to the last focussed selectable if it is active in the hierarchy,
            // otherwise to the stored default if that is active.
            if (currentScheme == ControllerSchemeType.FullyActionDriven)
            {
                if (LastFocussedSelectable != null && LastFocussedSelectable.gameObject.activeInHierarchy)
                {
                    // Timer needed to override the clearing of the selectable on screen change.
                    TimerUtility.AddTimer(0.01f, () => { SetDefaultFocusForState(LastFocussedSelectable); });
                }
                else if (currentDefaultSelectable != null && currentDefaultSelectable.gameObject.activeInHierarchy)
                {
                    TimerUtility.AddTimer(0.01f, () => { SetDefaultFocusForState(currentDefaultSelectable); });
                }
            }

            if (currentScheme != ControllerSchemeType.Cursor)
            {
                cursorManager.RecenterCursor();
            }
            // Button prompts reappear after each element's 0.1 second timer.
            ToggleControllerButtonUiElements(true);
        }
        
        // Enabling needs Controller input and disabling needs Mouse input, so at most one branch
        // runs per call. controllerActive itself is cleared by the assignment in Update.
        if (ControllerDisabling(inputType))
        {
            switch (SceneUtility.currentScene)
            {
                case SceneUtility.Scene.CafeBaba:
                    UiStateChanged(ManagerUtility.GetManager<UIStateManager>().CurrentState.type, false);
                    break;
            }
            
            // The cursor returns, prompts hide, and the focussed selectable drops its highlight.
            // The reference is kept so controller focus can resume on it.
            cursorCanvas.SetActive(true);
            ToggleControllerButtonUiElements(false);

            if (CurrentlyFocussedSelectable != null)
            {
                CurrentlyFocussedSelectable.HandleDirectionalUnfocus();
            }
        }
    }

    private void ToggleControllerButtonUiElements(bool toggle)
    {
        foreach (var element in controllerButtonElements)
        {
            // Each element gets its own 0.1 second timer. The foreach variable is per-iteration,
            // so each closure captures its own element and the toggle value.
            TimerUtility.AddTimer(0.1f, () => {
                element.gameObject.SetActive(toggle);
            });
        }
    }

    private bool ControllerDisabling(ControlUtility.InputDto.InputType inputType)
    {
        return controllerActive && inputType == ControlUtility.InputDto.InputType.Mouse;
    }

    private bool ControllerEnabling(ControlUtility.InputDto.InputType inputType)
    {
        return !controllerActive && inputType == ControlUtility.InputDto.InputType.Controller;
    }

    public void UiStateChanged(UIStateManager.UIStateType currentState, bool skipControllerActiveCheck = false)
    {
        // UI state changes that happen while the mouse is in use are ignored. CheckForInputSwitch
        // reapplies the current state when the controller returns.
        if (!skipControllerActiveCheck && !controllerActive)
        {
            return;
        }
        
        var schemeMapping = schemeMappings.FirstOrDefault(s => s.uiStates.Contains(currentState));
        // A state listed in no mapping falls back to defaultScheme.
        var schemeType = schemeMapping?.controllerScheme ?? defaultScheme;

        currentStateSpecficActions = stateSpecificActions.FirstOrDefault(a => a.uiState == currentState);
        // A state change re-enables the blocker check.
        checkForStateSpecificActions = true;

        SwitchScheme(schemeType);
    }

    public void SwitchScheme(ControllerSchemeType newScheme)
    {
        if (!controllerActive)
        {
            return;
        }

        // Scheme objects are toggled only on an actual change of scheme.
        if (newScheme != CurrentScheme)
        {
            EnableObjectsForScheme(newScheme);
        }

        currentScheme = newScheme;
    }

    private void EnableObjectsForScheme(ControllerSchemeType scheme)
    {
        foreach(var mapping in schemeMappings)
        {
            foreach(var obj in mapping.schemeObjects)
            {
                // An object listed in several mappings ends up with the active state set by the
                // last of them.
                obj.SetActive(mapping.controllerScheme == scheme);
            }
        }
    }
    
    public void ToggleControllerButtonUiRegistration(ControllerButtonUiElement element, bool register)
    {
        if (register)
        {
            // Add does not check for duplicates, and Remove deletes one occurrence.
            controllerButtonElements.Add(element);
        }
        else
        {
            controllerButtonElements.Remove(element);
        }
    }
    
    /// <summary>
    /// While checkForStateSpecificActions is true, any entry here stops all state actions.
    /// </summary>
    public List<MonoBehaviour> elementsBlockingStateSpecificActions = new List<MonoBehaviour>();
    
    public void ToggleBlockerForStateActions(MonoBehaviour blocker, bool toggle)
    {
        if (toggle && !elementsBlockingStateSpecificActions.Contains(blocker))
        {
            elementsBlockingStateSpecificActions.Add(blocker);
        }
        else
        {
            elementsBlockingStateSpecificActions.Remove(blocker);
        }

        // When the last blocker goes, the current UI state is reapplied. This re-selects the
        // action set and resets the check flag.
        if (elementsBlockingStateSpecificActions.Count == 0)
        {
            UiStateChanged(ManagerUtility.GetManager<UIStateManager>().GetCurrentState());
        }
    }

    #region NestedClasses
    
    [Serializable]
    public class RoomContinueButtonMapping
    {
        public RoomContinueState state;
        public ControllerButtonUiElement buttonElement;
    }
    
    [Serializable]
    public class ControllerSchemeMapping
    {
        public ControllerSchemeType controllerScheme;
        public List<UIStateManager.UIStateType> uiStates;
        public List<GameObject> schemeObjects;
    }
    
    /// <summary>
    /// The events dispatched by CheckForStateSpecificActions while uiState is the current UI state.
    /// </summary>
    [Serializable]
    public class StateSpecificActions
    {
        public UIStateManager.UIStateType uiState;
        public BetterEvent selectEvent;
        public BetterEvent backEvent;
        public BetterEvent altSelectEvent;
        public BetterEvent triangleEvent;
        public BetterEvent dPadUpEvent;
        public BetterEvent dPadDownEvent;
        public BetterEvent dPadLeftEvent;
        public BetterEvent dPadRightEvent;
        public BetterEvent directionalUpEvent;
        public BetterEvent directionalDownEvent;
        public BetterEvent directionalLeftEvent;
        public BetterEvent directionalRightEvent;
    }
    
    #endregion
}
