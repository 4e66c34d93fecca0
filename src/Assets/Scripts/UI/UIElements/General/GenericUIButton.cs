/*
 * Base behaviour for UI elements that gain focus when a Cursor-tagged collider overlaps their
 * trigger collider or when directional controller navigation lands on them. Initialize caches the
 * managers, makes sure a kinematic Rigidbody2D and a trigger BoxCollider2D exist, and precomputes
 * the focus colour, size and scale. FocusSelf and UnfocusSelf apply and undo those visuals,
 * sounds, events and cursor state. While focussed, Update polls the InputManager to select,
 * alt-select, fire per-button input events or drive hold-to-select. Subclasses customise behaviour
 * through the empty Handle hooks called from these steps.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using KkUtilities;
using Object = UnityEngine.Object;

namespace ZenneTix {
    public class GenericUIButton : DirectionalSelectableForController {

        /// <summary>
        /// Applied in OnEnable through TryOverride, whose callback sets this GameObject's active
        /// state.
        /// </summary>
        [SerializeField]
        private PlatformPropertyOverrides<bool> platformButtonStateOverride;
        /// <summary>
        /// Applied in OnEnable through TryOverride, whose callback sets the inherited skipOver
        /// flag.
        /// </summary>
        [SerializeField]
        private PlatformPropertyOverrides<bool> platformSkipOverOverride;

        /// <summary>
        /// Filled by Initialize, not by serialization, so these manager references are null until
        /// Awake or the first focus call.
        /// </summary>
        [NonSerialized]
        public InputManager inputManager;
        [NonSerialized] 
        public ControllerManager controllerManager;

        /// <summary>
        /// Body text pushed to the cursor tooltip in LateUpdate on a frame when focus starts; an
        /// empty string means no text tooltip.
        /// </summary>
        public string tooltipText;
        [NonSerialized]
        public CursorManager cursorManager;
        private AudioManager audioManager;
        /// <summary>
        /// HasTooltip checks only the names list, while LateUpdate and UnfocusSelf need both lists
        /// non-empty.
        /// </summary>
        public List<string> tooltipStatNames;
        public List<string> tooltipStatValues;
        /// <summary>
        /// True between FocusSelf and UnfocusSelf; Update does its input handling only while it is
        /// set.
        /// </summary>
        public bool focussed;
        private Rigidbody2D rb;
        internal BoxCollider2D collider;
        /// <summary>
        /// Gates Select itself, the input polling in Update and the hovered-element registration in
        /// FocusSelf.
        /// </summary>
        public bool canBeSelected;
        public bool canBeFocussedOnPause;
        public bool slowCursor;

        /// <summary>
        /// When set, Initialize captures the image colour, and focus changes swap between it and a
        /// brighter copy; with no imageToRecolour, this GameObject's Image is used.
        /// </summary>
        public bool recolourOnFocus;
        public Image imageToRecolour;
        private Color focusColour;
        private Color defaultColour;
        /// <summary>
        /// Multiplier on sizeDelta while focussed; magnitudes at or below 0.01, including the
        /// default 0, disable it. For example, a sizeDelta of (200, 50) with 1.1 gives a focus size
        /// of (220, 55).
        /// </summary>
        public float resizeOnFocus;
        private Vector2 focusSize;
        private Vector2 unfocusSize;
        /// <summary>
        /// Multiplier on localScale while focussed, with the same 0.01 threshold; 1.2 turns a scale
        /// of (1, 1, 1) into (1.2, 1.2, 1.2).
        /// </summary>
        public float rescaleOnFocus;
        private Vector3 focusScale;
        private Vector3 unfocusScale;
        
        /// <summary>
        /// Sound name passed to the AudioManager by Select; an empty string plays nothing.
        /// </summary>
        public string selectNoise = "CleanUISelect";
        /// <summary>
        /// Only checked when a cursor trigger enters; directional focus and direct FocusSelf calls
        /// ignore it.
        /// </summary>
        public bool canBeFocussed = true;
        public bool makeCursorPop = true;
        
        public UnityEvent selectEvent;
        public UnityEvent hoverStartEvent;
        public UnityEvent hoverEndEvent;
        public UnityAction selectionTrigger;

        /// <summary>
        /// Each entry fires its event on every frame its mapped input is detected while the button
        /// is focussed.
        /// </summary>
        public List<ControllerInputEvent> focussedInputEvents = new List<ControllerInputEvent>();
        [Serializable]
        public class ControllerInputEvent {
            
            public InputType inputType;
            public BetterEvent inputEvent;
        }

        [Serializable]
        public enum  InputType {
            DpadLeft,
            DpadRight,
            TopFaceButton,
            LeftFaceButton,
        }
        
        /// <summary>
        /// When set, selection needs the select input held for longer than holdToSelectTimerMax
        /// seconds instead of a single press.
        /// </summary>
        public bool holdToConfirmSelection;
        public float holdToSelectTimerMax = 0.5f;
        public List<FillHoldIndicator> holdIndicators = new List<FillHoldIndicator>();
        /// <summary>
        /// Latches after a hold selection so one continuous hold selects only once; ResetHoldIcon
        /// clears it.
        /// </summary>
        private bool hasBeenHoldSelected;
        private float holdToSelectTimer;
        
        /// <summary>
        /// FocusSelf and UnfocusSelf check this flag because those public methods may be called
        /// before Awake.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Lets OnEnable skip UnfocusSelf on the first enable, which directly follows Awake.
        /// </summary>
        private bool firstEnable = true;
        /// <summary>
        /// Set by FocusSelf, then read and cleared by LateUpdate, so the tooltip is written once
        /// per focus start rather than on every focussed frame.
        /// </summary>
        private bool focussedThisFrame;

        void Awake() {
            // The guard avoids rerunning setup if a focus call already ran it before Awake.
            if (!initialized) {
                Initialize();
            }
            
            HandleAwake();
        }

        void Initialize() {
            audioManager = ManagerUtility.GetManager<AudioManager>();
            inputManager = ManagerUtility.GetManager<InputManager>();
            cursorManager = ManagerUtility.GetManager<CursorManager>();
            controllerManager = ManagerUtility.GetManager<ControllerManager>();
            
            // A kinematic body is added when none exists, so the button takes part in trigger
            // contacts without being moved by gravity or forces.
            TryGetComponent(out rb);
            if (rb == null) {
                //Cursor GOs are children of gameobjects with rigidbodies.
                rb = gameObject.AddComponent<Rigidbody2D>();
                rb.bodyType = RigidbodyType2D.Kinematic;
            }

            // A missing collider is created as a trigger matching the RectTransform's rect, so
            // cursor overlap raises OnTriggerEnter2D and OnTriggerExit2D.
            TryGetComponent(out collider);
            if (collider == null) {
                collider = gameObject.AddComponent<BoxCollider2D>();
                collider.isTrigger = true;
                collider.size = GetComponent<RectTransform>().rect.size;
            }
                
            {
                if (recolourOnFocus) {
                    if (imageToRecolour != null) {
                        defaultColour = imageToRecolour.color;
                    }
                    else {
                        defaultColour = GetComponent<Image>().color;
                    }

                    // Each RGB channel is scaled by 1.2 and alpha is kept: (0.5, 0.4, 0.3, 1)
                    // becomes (0.6, 0.48, 0.36, 1).
                    float multiIncrease = 1.2f;
                    focusColour = defaultColour;
                    focusColour.b *= multiIncrease;
                    focusColour.r *= multiIncrease;
                    focusColour.g *= multiIncrease;
                }

                if (Mathf.Abs(resizeOnFocus) > 0.01f) {
                    // Sizes are captured only once here, so a later change to sizeDelta is
                    // replaced by this stored value on the next unfocus.
                    Vector2 newSize = GetComponent<RectTransform>().sizeDelta;
                    newSize.x *= resizeOnFocus;
                    newSize.y *= resizeOnFocus;

                    focusSize = newSize;
                    unfocusSize = GetComponent<RectTransform>().sizeDelta;
                }

                if (Mathf.Abs(rescaleOnFocus) > 0.01f) {
                    Vector3 newScale = GetComponent<RectTransform>().localScale;
                    newScale *= rescaleOnFocus;

                    focusScale = newScale;
                    unfocusScale = GetComponent<RectTransform>().localScale;
                }
            }

            initialized = true;
        }

        /// <summary>
        /// Runs after every Update of the frame, so the tooltip reflects a focus that started this
        /// frame; the flag is cleared either way.
        /// </summary>
        void LateUpdate() {
            if (focussedThisFrame) {
                if (tooltipText != "") {
                    ManagerUtility.GetManager<CursorManager>().SetTooltipBody(tooltipText);
                }

                if (tooltipStatNames.Count > 0 && tooltipStatValues.Count > 0) {
                    ManagerUtility.GetManager<CursorManager>().SetTooltipBodyAsStats(tooltipStatNames, tooltipStatValues);
                }
            }

            focussedThisFrame = false;
        }

        /// <summary>
        /// The cursor is recognised by its Cursor tag; canBeFocussed only blocks entry, and exit
        /// always unfocuses.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other) {
            if (canBeFocussed && other.gameObject.CompareTag("Cursor")) {
                FocusSelf();
            }
        }

        void OnTriggerExit2D(Collider2D other) {
            if (other.gameObject.CompareTag("Cursor")) {
                UnfocusSelf();
            }
        }

        /// <summary>
        /// Overridable sound name played when focus starts; the base returns an empty string, which
        /// means silence.
        /// </summary>
        public virtual string GetFocusNoise() {
            return "";
        }

        public virtual string GetUnfocusNoise() {
            return "";
        }

        /// <summary>
        /// HandleUpdate runs every frame; everything after it runs only while focussed. Pausing
        /// without canBeFocussedOnPause drops focus here.
        /// </summary>
        public virtual void Update() {
            HandleUpdate();
            
            if (focussed) {
                if (GameStateManager.gameState == GameStateManager.GameState.Paused && !canBeFocussedOnPause) {
                    UnfocusSelf();
                }
                
                CheckForFocussedInputEvents();

                HandleFocusUpdate();
                
                if (canBeSelected) {
                    // GetSelectionUnpressed returning false means the select input is still down,
                    // so the timer advances; after release, a non-zero timer is reset so the next
                    // hold starts from zero.
                    if (holdToConfirmSelection) {
                        if (!inputManager.GetSelectionUnpressed()) {
                            ProgressHoldToSelectIndicator();
                        }
                        else if (holdToSelectTimer != 0) {
                            ResetHoldIcon();
                        }
                    }
                    else {

                        // Without hold-to-confirm, a select press selects at once and an
                        // alt-select press reaches HandleAltSelection.
                        if (inputManager.IsSelecting()) {
                            Select();
                        }

                        if (inputManager.IsAltSelecting()) {
                            HandleAltSelection();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the frame time and sends each indicator the fraction held. With the default 0.5 s
        /// and 60 fps frames of about 0.0167 s, the fraction reaches 1 after about 30 frames, and
        /// Select fires on the first frame the timer exceeds 0.5.
        /// </summary>
        public void ProgressHoldToSelectIndicator() {
            holdToSelectTimer += Time.deltaTime;

            foreach (FillHoldIndicator holdIndicator in holdIndicators) {
                holdIndicator.FillHoldIcon(holdToSelectTimer/holdToSelectTimerMax);
            }

            if (holdToSelectTimer > holdToSelectTimerMax && !hasBeenHoldSelected) {
                hasBeenHoldSelected = true;
                Select();
            }
        }

        /// <summary>
        /// Clears the latch and the timer together so the next hold can select again.
        /// </summary>
        public void ResetHoldIcon() {
            hasBeenHoldSelected = false;
            holdToSelectTimer = 0;
            
            foreach (FillHoldIndicator holdIndicator in holdIndicators) {
                holdIndicator.ResetHoldIcon();
            }
        }

        /// <summary>
        /// Each entry is tested on its own, so several entries on one input all fire.
        /// LeftFaceButton uses the same alt-select check as Update, so one press reaches both. An
        /// inputType outside the four values throws.
        /// </summary>
        private void CheckForFocussedInputEvents() {
            foreach (ControllerInputEvent inputEvent in focussedInputEvents) {
                bool doEvent = false;
                switch (inputEvent.inputType) {
                    case InputType.DpadLeft:
                        if (inputManager.IsSelectingDpadLeft()) {
                            doEvent = true;
                        }
                        break;
                    case InputType.DpadRight:
                        if (inputManager.IsSelectingDpadRight()) {
                            doEvent = true;
                        }
                        break;
                    case InputType.TopFaceButton:
                        if (inputManager.IsTriangleSelecting()) {
                            doEvent = true;
                        }
                        break;
                    case InputType.LeftFaceButton:
                        if (inputManager.IsAltSelecting()) {
                            doEvent = true;
                        }
                        break;
                    default:
                        throw new Exception($"InputEvent not handled: {inputEvent.inputType}");
                }

                if (doEvent) {
                    inputEvent.inputEvent.Invoke();
                }
            }
        }

        /// <summary>
        /// Press, hold and outside callers all enter here; the sound plays first, then selectEvent
        /// listeners, then the subclass hook, and nothing runs when canBeSelected is false.
        /// </summary>
        public void Select() {
            if (!canBeSelected) {
                return;
            }

            if (selectNoise != "") {
                audioManager.PlayGlobalSound(selectNoise);
            }

            if (selectEvent != null) {
                selectEvent.Invoke();
            }

            HandleSelection();
        }

        /// <summary>
        /// The platform overrides are applied on every enable, before the focus reset.
        /// </summary>
        void OnEnable() {
            platformSkipOverOverride?.TryOverride(d => this.skipOver = d);
            platformButtonStateOverride?.TryOverride(d => gameObject.SetActive(d));

            // Later enables clear any focus state left from before the disable; the first enable,
            // right after Awake, has nothing to clear.
            if (firstEnable) {
                firstEnable = false; 
            }
            else {
                UnfocusSelf();
            }

            // Registration as the default controller focus is deferred by 0.01 seconds through
            // TimerUtility instead of happening inside OnEnable.
            if (isDirectionalSelectable && defaultFocusForUi) {
                TimerUtility.AddTimer(0.01f, () => { ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(this); }, true);
            }

            // Null entries are skipped here, unlike in ResetHoldIcon.
            foreach (FillHoldIndicator holdIndicator in holdIndicators) {
                if (holdIndicator != null) {
                    holdIndicator.ResetHoldIcon();
                }
            }

            HandleEnable();
        }

        void OnDisable() {
            UnfocusSelf();
        }

        public override void HandleDirectionalFocus() {
            FocusSelf();
        }

        public override void HandleDirectionalUnfocus() {
            UnfocusSelf();
        }

        /// <summary>
        /// State and visuals are applied first, then hoverStartEvent, hovered-element registration
        /// and LastFocussedSelectable; HandleFocusStart comes last, so subclasses see focussed
        /// already true.
        /// </summary>
        public void FocusSelf() {
            if (!initialized) {
                Initialize();
            }

            if (slowCursor) {
                cursorManager.SlowLeftStickSensitivity(true);
            }

            //Don't focus when paused unless you are allowed to.
            if (!canBeFocussedOnPause) {
                // Which pause flag applies depends on the scene: the island and cutscene managers
                // keep their own, and other scenes use the global game state.
                switch (SceneUtility.currentScene) {
                    case SceneUtility.Scene.CardGameIsland:
                        if (ManagerUtility.GetManager<CardGameIsland.IslandManager>().paused) {
                            return;
                        }
                        break;
                    case SceneUtility.Scene.Cutscene:
                        if (ManagerUtility.GetManager<CutsceneManager>().paused) {
                            return;
                        }
                        break;
                    default:
                        if (GameStateManager.gameState == GameStateManager.GameState.Paused) {
                            return;
                        }
                        break;
                }
            }

            if (holdToConfirmSelection) {
                ResetHoldIcon();
            }

            if (GetFocusNoise() != "") {
                audioManager.PlayGlobalSound(GetFocusNoise());
            }

            focussed = true;
            focussedThisFrame = true;
            if (makeCursorPop) {
                ManagerUtility.GetManager<CursorManager>().FocusCursor();
            }

            if (recolourOnFocus) {
                if (imageToRecolour != null) {
                    imageToRecolour.color = focusColour;
                }
                else {
                    GetComponent<Image>().color = focusColour;
                }
            }

            if (Mathf.Abs(resizeOnFocus) > 0.01f) {
                GetComponent<RectTransform>().sizeDelta = focusSize;
            }
            
            if (Mathf.Abs(rescaleOnFocus) > 0.01f) {
                GetComponent<RectTransform>().localScale = focusScale;
            }

            hoverStartEvent?.Invoke();

            // Only selectable buttons register with the cursor manager as hovered.
            if (canBeSelected) {
                cursorManager.ToggleHoveredElement(true, this);
            }

            if (isDirectionalSelectable) {
                ManagerUtility.GetManager<ControllerManager>().LastFocussedSelectable = this;
            }
            
            HandleFocusStart();
        }

        /// <summary>
        /// Reports a tooltip when there is body text or any stat name; stat values are not checked.
        /// </summary>
        public bool HasTooltip() {
            return tooltipText != "" || tooltipStatNames.Count > 0;
        }

        /// <summary>
        /// Has no early exit, so it also runs when the button was never focussed, as from OnDisable
        /// or a cursor exit. It restores the values captured in Initialize and calls HandleFocusEnd
        /// last.
        /// </summary>
        public void UnfocusSelf() {
            if (!initialized) {
                Initialize();
            }

            if (GetUnfocusNoise() != "") {
                audioManager.PlayGlobalSound(GetUnfocusNoise());
            }

            if (slowCursor) {
                cursorManager.SlowLeftStickSensitivity(false);
            }

            if (holdToConfirmSelection) {
                ResetHoldIcon();
            }

            focussed = false;

            // Uses the same conditions as LateUpdate, so the tooltip is hidden only when this
            // button could have shown one.
            if (tooltipText != "" || (tooltipStatValues.Count > 0 && tooltipStatNames.Count > 0)) {
                ManagerUtility.GetManager<CursorManager>().HideTooltip();
            }

            if (makeCursorPop) {
                ManagerUtility.GetManager<CursorManager>().UnfocusCursor();
            }

            if (recolourOnFocus) {
                if (imageToRecolour != null) {
                    imageToRecolour.color = defaultColour;
                }
                else {
                    GetComponent<Image>().color = defaultColour;
                }
            }

            if (Mathf.Abs(resizeOnFocus) > 0.01f) {
                GetComponent<RectTransform>().sizeDelta = unfocusSize;
            }
            
            if (Mathf.Abs(rescaleOnFocus) > 0.01f) {
                GetComponent<RectTransform>().localScale = unfocusScale;
            }

            hoverEndEvent?.Invoke();

            if (isDirectionalSelectable) {
                ManagerUtility.GetManager<ControllerManager>().DirectionSelectableUnfocussed(this, false);
            }

            // Unregisters unconditionally, whereas FocusSelf registers only when canBeSelected is
            // true.
            cursorManager.ToggleHoveredElement(false, this);

            HandleFocusEnd();
        }

        /// <summary>
        /// Empty extension points, called from Awake, OnEnable, focussed Update, FocusSelf, Update,
        /// UnfocusSelf, Select and alt-select; overrides need not call these bases.
        /// </summary>
        public virtual void HandleAwake() { }

        public virtual void HandleEnable() { }

        public virtual void HandleFocusUpdate() { }
        public virtual void HandleFocusStart() { }
        public virtual void HandleUpdate() { }
        public virtual void HandleFocusEnd() { }

        public virtual void HandleSelection() { }

        public virtual void HandleAltSelection() { }
    }
}
