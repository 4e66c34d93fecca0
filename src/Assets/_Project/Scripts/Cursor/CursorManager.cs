/*
 * Drives one on-screen cursor for mouse and controller. Each frame it moves a UI RectTransform,
 * clamps it to the screen, and uses its position to ray-cast into the 3D scene, drift a camera
 * dolly and place a tooltip panel. Awake caches managers and components, and Start, which runs
 * after Awake, reads the input type and builds camera bounds around the dolly's starting position.
 * Update moves the cursor first and hands the resulting position to the camera and raycast steps,
 * then ends mouse drags. LateUpdate then places the tooltip. Other components steer it through
 * public methods for switching cameras, tracking billboards and hovered selectables, filling
 * tooltip text, and starting or stopping drag visuals.
 */
using System.Collections.Generic;
using System.Linq;
using ZenneTix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Expects a UIStateManager on the same GameObject, fetched in Start, and in the CafeBaba scene a
/// RoomFocusManager on roomManagers.
/// </summary>
public class CursorManager : MonoBehaviour
{
    public GameObject cursorObject;
    public GameObject mouseImage;
    public GameObject handImage;
    public Image mouseCursorImage;
    public GameObject mouseCursorObject;
    public GameObject controllerCursorObject;
    public GameObject controllerCursorHighlight;
    public ZenneTix.HoverOpenAnchor requestHoverArea;
    public CardHoverCloneHandler cardHoverClone;

    public List<TextMeshProUGUI> leftShoulderIcons;
    public List<TextMeshProUGUI> leftTriggerIcons;

    public List<TextMeshProUGUI> rightShoulderIcons;
    public List<TextMeshProUGUI> rightTriggerIcons;

    public AnimationCurve leftStickCurve;
    public AnimationCurve leftStickAcceleration;
    public AnimationCurve leftStickDeceleration;

    public AnimationCurve leftStickSlowdown;
    /// <summary>
    /// Grows while the cursor is slowed and is used as the time input to leftStickSlowdown. It is
    /// reset to zero whenever slowing is off.
    /// </summary>
    private float leftStickSlowdownTimer;
    private bool cursorBeingSlowed;
    /// <summary>
    /// Counts how long the stick has been past the 0.03 dead zone, which feeds
    /// leftStickAcceleration.
    /// </summary>
    private float leftStickAccelerationTimer;
    /// <summary>
    /// Counts time since the stick went neutral, which feeds leftStickDeceleration.
    /// </summary>
    private float leftStickDecelerationTimer;

    /// <summary>
    /// Stored in pixels per second before the deltaTime scaling. Only the stick branch of
    /// HandleCursorMovement writes it.
    /// </summary>
    private Vector2 movementLastFrame = Vector2.zero; // used for deceleration

    /// <summary>
    /// These values are swapped onto the stats-values text by SetTooltipBodyAsStats, depending on
    /// whether the first value contains "&lt;".
    /// </summary>
    private float defaultValuesFontSize = 18;
    private float defaultValuesPosY = -123f;
    private float arrowValuesFontSize = 40f;
    private float arrowValuesPosY = -90.4f;
    private float arrowValuesLineSpacing = -65.5f;

    /// <summary>
    /// Base sensitivities chosen by SlowLeftStickSensitivity. HandleCursorMovement scales the
    /// chosen value further.
    /// </summary>
    private float defaultLeftStickSensitivity = 180f;
    private float slowedLeftStickSensitivity = 120f;

    /// <summary>
    /// Records which cursor visuals are showing, so ToggleControllerCursor only runs when the input
    /// type actually changes.
    /// </summary>
    private bool controller = false;

    public GameObject dragCardTile;

    public GameObject dragGrapeGo;

    public GameObject cameraDolly;
    public GameObject binderCamera;
    /// <summary>
    /// Bounds filled in Start. The main and sub pairs clamp where
    /// HandleCameraTranslationAndRotation may move the dolly.
    /// </summary>
    private Vector3 mainCameraPosMin;
    private Vector3 maincameraPosMax;
    private Vector3 subCameraPosMin;
    private Vector3 subcameraPosMax;
    private Vector3 binderCameraPosMin;
    private Vector3 binderCameraPosMax;

    /// <summary>
    /// Both timers are advanced every frame by HandleCursorFocusEffects. UnfocusCursor resets
    /// unfocusCursorTimer to zero.
    /// </summary>
    private float focusCursorTimer = 99f;
    private float unfocusCursorTimer = 99f;

    /// <summary>
    /// Set by SwitchCamera. It picks the wide main-camera bounds or the narrow sub-camera bounds
    /// for the dolly.
    /// </summary>
    private bool onMainCamera = true;

    private RectTransform cursorRT;
    private InputManager inputManager;
    private AudioManager audioManager;
    private UIStateManager uiStateManager;

    public GameObject tooltipContainer;

    public GameObject tooltipBodyContainerObject;
    public GameObject tooltipTitleContainerObject;
    public GameObject tooltipStatsNamesObject;
    public GameObject tooltipStatsValuesObject;
    private RectTransform toolTipRect;

    public GameObject tooltipBodyTextObject;
    private TextMeshProUGUI tooltipBodyText;
    public GameObject tooltipTitleTextObject;
    private TextMeshProUGUI tooltipTitleText;
    public float tooltipOffsetX;
    public float tooltipOffsetY;
    private float currentTooltipOffsetX;
    private float currentTooltipOffsetY;
    public float tooltipLerpAmount;

    public float bottomPaddingText = 16f;

    private TextMeshProUGUI tooltipStatsNames;
    private TextMeshProUGUI tooltipStatsValues;
    public float bottomPaddingStats = 16f;

    private float defaultValuesLineSpacing;

    public AnimationCurve focusCurve;
    public AnimationCurve unfocusCurve;

    private bool inputEnabled = true;
    public Color unfocussedCursorColour;
    public Color focussedCursorColour;
    /// <summary>
    /// Deltas between the focused and unfocused colour and size, computed once in Awake.
    /// </summary>
    private Color focusColourDelta;
    public float unfocussedCursorSize;
    public float focussedCursorSize;
    private float focusSizeDelta;

    private float currentLeftStickSensitivity;
    /// <summary>
    /// This is an int that stays 0 until SetCurrentLeftStickMultiplier is called. While it is 0,
    /// the stick adds nothing to movement, leaving only deceleration and gravity.
    /// </summary>
    private int currentLeftStickMultiplier;

    public GameObject roomManagers;
    public Image unfocussedControllerImage;
    public Image secUnfocussedControllerImage;
    public GameObject focussedControllerImage;

    /// <summary>
    /// The time of each focus curve's last key, read in Awake.
    /// </summary>
    private float focusCursorTimerMax;
    private float unfocusCursorTimerMax;

    private bool cameraMovement = true;

    private RoomFocusManager roomFocusManager;
    private ControllerManager controllerManager;
    private OwnedCardsUIManager ownedCardsUIManager;
    private TagManager tagManager;

    /// <summary>
    /// The dropped flags are true only during the frame in which CheckDragFinish ended a mouse
    /// drag, and are cleared at the start of each call.
    /// </summary>
    public bool draggingPhysicalCard = false;
    public bool droppedCardLastFrame = false;

    public bool draggingTag = false;
    public bool droppedTagLastFrame = false;
    public GameObject dragTag;
    /// <summary>
    /// Extra margins that loosen the screen clamp in HandleCursorMovement. Min values reduce the
    /// lower bound and Max values raise the upper bound.
    /// </summary>
    public Vector2 cursorBoundsFixMin;
    public Vector2 cursorBoundsFixMax;
    private Vector2 cursorMovementThisFrame = Vector2.zero;
    /// <summary>
    /// Added to stick movement only in CafeBaba, scaled by sensitivity. Its z component is ignored.
    /// </summary>
    public Vector3 cursorGravity = Vector3.zero;

    /// <summary>
    /// The same element may be added more than once. Removing it in ToggleHoveredElement removes
    /// every copy.
    /// </summary>
    public List<MonoBehaviour> hoveredSelectables = new(); // used to track whether the controller is hovering over a selectable or not, so that the interface changes

    private UIStateManager.UIStateType currentState;

    private Camera currentCamera;
    private Camera mainCamera;
    private Vector3 cameraDollyDefaultPosition;
    private float defaultControllerColliderSize;
    private Vector3 cursorDefaultPosition;
    /// <summary>
    /// Each registered billboard is told to re-face on the frame after a camera switch.
    /// </summary>
    private List<Billboard> billboards = new();
    /// <summary>
    /// Set to the dolly's local position before the move minus after it, so it points opposite to
    /// the dolly's motion. It is also publicly writable.
    /// </summary>
    public Vector3 CameraMovementThisFrame
    {
        get { return cameraMovementThisFrame; }
        set { cameraMovementThisFrame = value; }
    }

    private Vector3 cameraMovementThisFrame;

    public float tooltipHeightFactorText;
    public float tooltipHeightFactorStats;

    private static readonly AGLog<CursorManager> Log = new AGLog<CursorManager>();

    public Types.PhysicalCard currentlyDraggingCard;
    public Types.Tag currentlyDraggingTag;

    public Camera CurrentCamera
    {
        get { return currentCamera; }
        set { currentCamera = value; }
    }

    /**
    * Set up the cursor manager with data that won't change during the game
    */
    void Start()
    {
        ControlUtility.InputDto.InputType currentInput = inputManager.GetInputType();
        ToggleControllerCursor(currentInput == ControlUtility.InputDto.InputType.Controller);

        SlowLeftStickSensitivity(false);

        // Set up constraints and boundaries for the two cameras
        float x = 0.5f;
        float z = 0.5f;
        mainCameraPosMin = cameraDolly.transform.position;
        mainCameraPosMin.x -= x;
        mainCameraPosMin.z -= z;

        maincameraPosMax = cameraDolly.transform.position;
        maincameraPosMax.x += x;
        maincameraPosMax.z += z;

        float subX = 0.1f;
        float subZ = 0.1f;
        subCameraPosMin = cameraDolly.transform.position;
        subCameraPosMin.x -= subX;
        subCameraPosMin.z -= subZ;

        subcameraPosMax = cameraDolly.transform.position;
        subcameraPosMax.x += subX;
        subcameraPosMax.z += subZ;

        if (binderCamera != null)
        {
            float binderX = 0.02f;
            float binderZ = 0.02f;
            binderCameraPosMin = binderCamera.transform.localPosition;
            binderCameraPosMin.x -= binderX;
            binderCameraPosMin.z -= binderZ;

            binderCameraPosMax = binderCamera.transform.localPosition;
            binderCameraPosMax.x += binderX;
            binderCameraPosMax.z += binderZ;
        }

        uiStateManager = GetComponent<UIStateManager>();

        // In CafeBaba, CurrentCamera is not set here and is left for SwitchCamera or the
        // CurrentCamera setter. Every other scene uses Camera.main.
        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba)
        {
            // Set up room focus manager
            roomFocusManager = roomManagers.GetComponent<RoomFocusManager>();
        }

        else
        {
            CurrentCamera = Camera.main;
        }
        mainCamera = Camera.main;
        // The world position that the dolly snaps back to when camera movement is turned off.
        cameraDollyDefaultPosition = mainCamera.transform.position;
    }

    /**
     * Get references to runtime scene objects, and managers that change after the scene has
     * initially loaded
     */
    void Awake()
    {
        audioManager = ManagerUtility.GetManager<AudioManager>();
        controllerManager = ManagerUtility.GetManager<ControllerManager>();

        if (controllerCursorObject != null && controllerCursorObject.GetComponent<BoxCollider2D>() != null)
        {
            // Caches the full edge radius so TogglePreciseControllerCollider can shrink it and
            // later restore it.
            defaultControllerColliderSize = controllerCursorObject.GetComponent<BoxCollider2D>().edgeRadius;
        }

        if (tooltipBodyTextObject != null)
        {
            tooltipBodyText = tooltipBodyTextObject.GetComponent<TextMeshProUGUI>();
        }

        if (tooltipTitleTextObject != null)
        {
            tooltipTitleText = tooltipTitleTextObject.GetComponent<TextMeshProUGUI>();
        }
        if (tooltipStatsNamesObject != null)
        {
            tooltipStatsNames = tooltipStatsNamesObject.GetComponent<TextMeshProUGUI>();
        }
        if (tooltipStatsValuesObject != null)
        {
            tooltipStatsValues = tooltipStatsValuesObject.GetComponent<TextMeshProUGUI>();
        }
        if (tooltipBodyContainerObject != null)
        {
            toolTipRect = tooltipBodyContainerObject.GetComponent<RectTransform>();
        }


        inputManager = ManagerUtility.GetManager<InputManager>();
        cursorRT = cursorObject.GetComponent<RectTransform>();
        cursorDefaultPosition = cursorRT.localPosition;

        focusColourDelta = focussedCursorColour - unfocussedCursorColour;
        focusSizeDelta = focussedCursorSize - unfocussedCursorSize;

        // Each curve needs at least one key. With no keys, indexing keys[Length - 1] throws.
        focusCursorTimerMax = focusCurve.keys[focusCurve.keys.Length - 1].time;
        unfocusCursorTimerMax = unfocusCurve.keys[unfocusCurve.keys.Length - 1].time;

        // The cursor starts in its unfocused colour and size.
        mouseCursorImage.color = unfocussedCursorColour;
        cursorRT.localScale = new Vector3(unfocussedCursorSize, unfocussedCursorSize, unfocussedCursorSize);

        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba)
        {
            ownedCardsUIManager = ManagerUtility.GetManager<OwnedCardsUIManager>();
            tagManager = ManagerUtility.GetManager<TagManager>();
        }
    }

    /// <summary>
    /// True shrinks the controller cursor's collider edge radius to a tenth, for example 0.5 to
    /// 0.05. False restores the cached value. Without a BoxCollider2D it does nothing.
    /// </summary>
    public void TogglePreciseControllerCollider(bool toggle)
    {
        if (controllerCursorObject != null && controllerCursorObject.GetComponent<BoxCollider2D>() != null)
        {
            if (toggle)
            {
                controllerCursorObject.GetComponent<BoxCollider2D>().edgeRadius = defaultControllerColliderSize * 0.1f;
            }
            else
            {
                controllerCursorObject.GetComponent<BoxCollider2D>().edgeRadius = defaultControllerColliderSize;
            }
        }
    }

    /// <summary>
    /// Fetches ControllerManager on every call. It toggles the controller cursor object when a
    /// controller is active, and the mouse image otherwise.
    /// </summary>
    public void ToggleMouseImage(bool toggle)
    {
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
        {
            controllerCursorObject.SetActive(toggle);
        }
        else
        {
            mouseImage.SetActive(toggle);
        }
    }

    /// <summary>
    /// With a controller active, the hand image replaces the controller cursor rather than
    /// appearing alongside it.
    /// </summary>
    public void ToggleHandImage(bool toggle)
    {
        handImage.SetActive(toggle);
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
        {
            controllerCursorObject.SetActive(!toggle);
        }
    }

    public void SetCurrentState(UIStateManager.UIStateType state, GameObject camera)
    {
        currentState = state;
        SwitchCamera(camera);
    }


    /// <summary>
    /// Expects a GameObject whose first child carries the Camera. It deactivates the previous
    /// camera's parent, activates the new one's, and returns early if that camera is already
    /// current. After a switch, billboards re-face and the dolly bounds follow onMainCamera.
    /// </summary>
    public void SwitchCamera(GameObject camera)
    {
        if (CurrentCamera != null)
        {
            // Nothing to do if this camera is already the current one
            if (CurrentCamera == camera.transform.GetChild(0).GetComponent<Camera>())
            {
                return;
            }

            CurrentCamera.transform.parent.gameObject.SetActive(false);
        }

        CurrentCamera = camera.transform.GetChild(0).GetComponent<Camera>();
        CurrentCamera.transform.parent.gameObject.SetActive(true);

        onMainCamera = CurrentCamera == Camera.main;
        billboards.ForEach(b => b.BillboardNextFrame());
    }

    public void AddBillboard(Billboard toAdd)
    {
        billboards.Add(toAdd);
    }

    public void RemoveBillboard(Billboard toRemove)
    {
        billboards.Remove(toRemove);
    }

    /// <summary>
    /// The value is doubled in the movement formula, so 1 gives twice the base stick speed.
    /// </summary>
    public void SetCurrentLeftStickMultiplier(int toSet)
    {
        currentLeftStickMultiplier = toSet;
    }

    /// <summary>
    /// Runs in order: move the cursor, then use that position for the camera and raycast, then
    /// advance focus timers, then check whether a mouse drag ended. When input is disabled, none of
    /// this runs, including the drag check.
    /// </summary>
    void Update()
    {
        if (!inputEnabled)
        {
            return;
        }

        // Screen size comes from ScreenSizeUtility each frame and is used for both the cursor
        // clamp and the camera mapping.
        Vector2 screenSize = ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize();

        Vector3 cursorPosition = HandleCursorMovement(screenSize);

        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
        {
            if (GameStateManager.gameState == GameStateManager.GameState.Gameplay)
            {
                HandleCameraTranslationAndRotation(cursorPosition, screenSize);

                // True only when a controller is active and the owned-cards or tags panel is open.
                // In that case room objects cannot be focused, but 3DMouseHover objects still
                // respond.
                bool roomInFocus = controllerManager.controllerActive && (ownedCardsUIManager.GetOwnedCardsOpen() || tagManager.TagsOpen());
                if (cursorObject.activeInHierarchy)
                {
                    // Skipped while the cursor object is inactive in the hierarchy, so a hidden
                    // cursor hovers nothing.
                    HandleCursorRaycast(!roomInFocus && roomFocusManager.canFocusRoom, cursorRT.position);
                }

                HandleCursorFocusEffects();
            }
        }

        else if (SceneUtility.currentScene == SceneUtility.Scene.MainMenu)
        {
            HandleCursorRaycast(true, cursorRT.position);
            HandleCursorFocusEffects();
        }
        else if (SceneUtility.currentScene == SceneUtility.Scene.DevTools)
        {
            HandleCursorRaycast(true, cursorRT.position);
            HandleCursorFocusEffects();
        }
        else if (SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland)
        {
            HandleCursorRaycast(true, cursorRT.position);
            HandleCursorFocusEffects();
        }

        // Runs in every scene and game state once input is enabled.
        CheckDragFinish();
    }

    /// <summary>
    /// LateUpdate runs after every Update this frame, so the tooltip follows the cursor's final
    /// position. MainMenu gets no tooltip placement.
    /// </summary>
    private void LateUpdate()
    {
        if (!inputEnabled)
        {
            return;
        }

        if (SceneUtility.currentScene is SceneUtility.Scene.MainMenu)
        {
            // Disabling tooltips because it is really unflexible for arrow based tooltips.
        }

        else if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba && GameStateManager.gameState is GameStateManager.GameState.Gameplay)
        {
            HandleTooltipRelativeToCursor();
        }

        else if (SceneUtility.currentScene is SceneUtility.Scene.DevTools)
        {
            HandleTooltipRelativeToCursor();
        }

        else if (SceneUtility.currentScene is SceneUtility.Scene.CardGameIsland)
        {
            HandleTooltipRelativeToCursor();
        }
    }

    public void SetCameraMovement(bool toSet)
    {
        cameraMovement = toSet;
    }

    public void ToggleInputEnabled(bool toggle)
    {
        inputEnabled = toggle;
    }

    /// <summary>
    /// Only ends drags made with the mouse, on the frame the selection button is released. With a
    /// controller active, drags end only through the public StopDragging methods.
    /// </summary>
    private void CheckDragFinish()
    {
        droppedCardLastFrame = false;
        droppedTagLastFrame = false;

        if (draggingPhysicalCard && !controllerManager.controllerActive && inputManager.GetSelectionUnpressed())
        {
            droppedCardLastFrame = true;
            StopDraggingPhysicalCard();
        }

        if (draggingTag && !controllerManager.controllerActive && inputManager.GetSelectionUnpressed())
        {
            droppedTagLastFrame = true;
            StopDraggingTag();
        }
    }

    private void HandleCursorFocusEffects()
    {
        focusCursorTimer += Time.deltaTime;
        unfocusCursorTimer += Time.deltaTime;
    }

    /// <summary>
    /// Restores the local position captured in Awake.
    /// </summary>
    public void RecenterCursor()
    {
        cursorRT.localPosition = cursorDefaultPosition;
    }

    public void SetCursorPos(Vector3 pos)
    {
        cursorRT.transform.position = pos;
    }

    /// <summary>
    /// Casts one ray from CurrentCamera through the screen point and acts on the nearest hit only.
    /// Tagged objects must carry a WorldCollider, whose MouseOverHit is called. The return value is
    /// that collider's canBeSelectedByRoomRadial, or false when nothing qualifies. RoomObject hits
    /// count only when focusRoom is true, while 3DMouseHover hits always count.
    /// </summary>
    public bool HandleCursorRaycast(bool focusRoom, Vector3 screenPoint)
    {
        Ray ray = CurrentCamera.ScreenPointToRay(screenPoint);

        RaycastHit hit;
        bool triggered = false;
        if (Physics.Raycast(ray, out hit))
        {
            if (focusRoom && hit.collider.gameObject.CompareTag("RoomObject"))
            {
                hit.collider.gameObject.GetComponent<WorldCollider>().MouseOverHit();
                triggered = hit.collider.gameObject.GetComponent<WorldCollider>().canBeSelectedByRoomRadial;
            }

            if (hit.collider.gameObject.CompareTag("3DMouseHover"))
            {
                hit.collider.gameObject.GetComponent<WorldCollider>().MouseOverHit();
                triggered = hit.collider.gameObject.GetComponent<WorldCollider>().canBeSelectedByRoomRadial;
            }
        }
        return triggered;
    }

    /// <summary>
    /// Sets the base sensitivity and the slowed flag together. The flag also makes
    /// HandleCursorMovement run the slowdown curve.
    /// </summary>
    public void SlowLeftStickSensitivity(bool toggle)
    {
        if (toggle)
        {
            currentLeftStickSensitivity = slowedLeftStickSensitivity;
        }
        else
        {
            currentLeftStickSensitivity = defaultLeftStickSensitivity;
        }

        cursorBeingSlowed = toggle;
    }

    /// <summary>
    /// Compares the hover state before and after the change, so images swap only on a transition
    /// between zero and at least one hovered element. For example, adding A and B and then removing
    /// A keeps the focused image. Adding A twice and removing it once clears both copies and
    /// restores the unfocused images.
    /// </summary>
    public void ToggleHoveredElement(bool toggle, MonoBehaviour element)
    {
        bool wasHovering = HoveringOnSelectable();

        if (toggle)
        {
            hoveredSelectables.Add(element);
        }
        else
        {
            foreach (MonoBehaviour h in hoveredSelectables.FindAll(h => h == element))
            {
                hoveredSelectables.Remove(h);
            }
        }

        bool isHovering = HoveringOnSelectable();

        if (!wasHovering && isHovering)
        {
            // Only unfocussedControllerImage is null-checked, so the other two images must be
            // assigned whenever it is.
            if (unfocussedControllerImage != null)
            {
                unfocussedControllerImage.enabled = false;
                secUnfocussedControllerImage.enabled = false;
                focussedControllerImage.gameObject.SetActive(true);

                focussedControllerImage.GetComponent<UIElementAnimate>().ResetState();
                focussedControllerImage.GetComponent<UIElementAnimate>().StartAnimation();
            }
        }
        else if (wasHovering && !isHovering)
        {
            if (unfocussedControllerImage != null)
            {
                unfocussedControllerImage.enabled = true;
                secUnfocussedControllerImage.enabled = true;
                focussedControllerImage.gameObject.SetActive(false);
            }
        }
    }

    private bool HoveringOnSelectable()
    {
        return hoveredSelectables.Count > 0;
    }

    /// <summary>
    /// Shoulder and trigger icon parents are shown only in mouse mode and hidden while the
    /// controller cursor is active.
    /// </summary>
    private void ToggleControllerCursor(bool toggle)
    {
        mouseCursorObject.SetActive(!toggle);
        controllerCursorObject.SetActive(toggle);

        foreach (TextMeshProUGUI tmp in leftShoulderIcons)
        {
            tmp.transform.parent.gameObject.SetActive(!toggle);
        }

        foreach (TextMeshProUGUI tmp in rightShoulderIcons)
        {
            tmp.transform.parent.gameObject.SetActive(!toggle);
        }

        foreach (TextMeshProUGUI tmp in rightTriggerIcons)
        {
            tmp.transform.parent.gameObject.SetActive(!toggle);
        }

        foreach (TextMeshProUGUI tmp in leftTriggerIcons)
        {
            tmp.transform.parent.gameObject.SetActive(!toggle);
        }
    }

    /// <summary>
    /// There are three paths. Controller input with a non-default scheme returns the current
    /// position untouched, without clamping and without updating cursorMovementThisFrame. Mouse
    /// input copies Input.mousePosition. Any other input moves the cursor with the left stick. The
    /// mouse and stick paths are clamped to the screen and written back to the RectTransform.
    /// </summary>
    private Vector3 HandleCursorMovement(Vector2 screenSize)
    {
        Vector2 cursorPosition = cursorRT.position;
        ControlUtility.InputDto.InputType inputType = inputManager.GetInputType();
        if (inputType == ControlUtility.InputDto.InputType.Controller && controllerManager.CurrentScheme != default)
        {
            if (!controller)
            {
                ToggleControllerCursor(true);
            }

            controller = true;
            return cursorPosition;
        }
        else if (inputType == ControlUtility.InputDto.InputType.Mouse)
        {
            if (controller)
            {
                ToggleControllerCursor(false);
            }

            controller = false;
            cursorPosition = Input.mousePosition;
        }
        else
        {
            if (!controller)
            {
                ToggleControllerCursor(true);
            }

            controller = true;
            Vector2 leftStick = inputManager.GetLeftStick();

            // acceleration & deceleration
            Vector2 deceleration = Vector2.zero;

            // Acceleration
            if (leftStick.magnitude > 0.03f)
            {
                leftStickAccelerationTimer += Time.deltaTime;
                leftStickDecelerationTimer = 0f;
            }
            // Deceleration while the stick is neutral, based on last frame's movement
            else
            {
                leftStickAccelerationTimer = 0f;
                leftStickDecelerationTimer += Time.deltaTime;
                // Each neutral frame rescales the previous frame's movement, which already
                // included the last deceleration. While the curve stays below 1, the glide shrinks
                // geometrically: at 0.5, speeds of 100 then 50 then 25 px/s.
                deceleration = movementLastFrame * leftStickDeceleration.Evaluate(leftStickDecelerationTimer);
            }

            // Cache the length of this input vector before it gets modified
            float originalMagnitude = leftStick.magnitude;

            // Apply the response curve to each axis of the stick input
            leftStick = leftStick.magnitude * leftStick.normalized;
            // The curve is applied to each axis's absolute value and the sign is restored
            // afterwards. For example, x = -0.5 with a curve value of 0.25 at 0.5 becomes -0.25.
            // Mathf.Sign(0) is 1, so a zero axis yields the curve's value at 0.
            Vector2 exponentialInput = new Vector2(leftStickCurve.Evaluate(Mathf.Abs(leftStick.x)) * Mathf.Sign(leftStick.x), leftStickCurve.Evaluate(Mathf.Abs(leftStick.y)) * Mathf.Sign(leftStick.y));
            exponentialInput *= leftStickAcceleration.Evaluate(leftStickAccelerationTimer);

            // For example, 1080 / 1800 = 0.6 and 2160 / 1800 = 1.2, so speed scales with vertical
            // resolution.
            float normalizingMultiplier = ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize().y / 1800f;// resolution Y divided by 1800 gives us the normalising multiplier.
            // Add slow down if necessary
            float sensitivity = currentLeftStickSensitivity;
            // While slowed, sensitivity is multiplied by leftStickSlowdown evaluated at the time
            // spent slowed.
            if (cursorBeingSlowed)
            {
                leftStickSlowdownTimer += Time.deltaTime;
                sensitivity *= leftStickSlowdown.Evaluate(leftStickSlowdownTimer);
            }
            else
            {
                leftStickSlowdownTimer = 0f;
            }

            // State based alterations
            Vector2 gravityForce = Vector2.zero;
            if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba)
            {
                gravityForce = cursorGravity;

                // If the direction of the joystick differs from the gravity direction by more than 90 degrees, cancel the gravity effect
                if (Mathf.Abs(leftStick.normalized.x - new Vector2(cursorGravity.x, cursorGravity.y).normalized.x) > 1f)
                {
                    gravityForce.x = 0f;
                }

                if (Mathf.Abs(leftStick.normalized.y - new Vector2(cursorGravity.x, cursorGravity.y).normalized.y) > 1f)
                {
                    gravityForce.y = 0f;
                }

                // Apply this here so that it doesn't get altered by environmental effects later
                gravityForce *= sensitivity;
            }

            float environmentalEffect = 1f;
            if (SceneUtility.currentScene is SceneUtility.Scene.CardGameIsland)
            {
                environmentalEffect = 0.6f;
            }

            // For example, a curved input x of 1, an acceleration curve of 1, sensitivity 180,
            // multiplier 1 and a screen height of 1080 give 1 × 180 × 2 × 0.6 = 216 px/s. At 60
            // fps that is about 3.6 px per frame, and 60% of that on CardGameIsland.
            Vector2 movement = exponentialInput * sensitivity * (currentLeftStickMultiplier * 2) * normalizingMultiplier + deceleration + gravityForce;
            movement *= environmentalEffect;

            cursorPosition += movement * Time.deltaTime;
            // Stored before deltaTime scaling so the next frame's deceleration works in the same
            // units per second.
            movementLastFrame = movement;
        }

        // Inset by half the scaled cursor size, then widened by the fix margins. For example, a
        // 64-px-wide rect at scale 0.5 gives a minimum x of 16 and, on a 1920 screen, a maximum x
        // of 1904 when the margins are zero.
        Vector2 boundaryMin = new Vector2(cursorRT.rect.width * cursorRT.localScale.x / 2 - cursorBoundsFixMin.x, cursorRT.rect.height * cursorRT.localScale.y / 2 - cursorBoundsFixMin.y);
        Vector2 boundaryMax = new Vector2(screenSize.x - cursorRT.rect.width * cursorRT.localScale.x / 2 + cursorBoundsFixMax.x, screenSize.y - cursorRT.rect.height * cursorRT.localScale.y / 2 + cursorBoundsFixMax.y);

        if (cursorPosition.x < boundaryMin.x)
        {
            cursorPosition.x = boundaryMin.x;
        }
        if (cursorPosition.y < boundaryMin.y)
        {
            cursorPosition.y = boundaryMin.y;
        }
        if (cursorPosition.x > boundaryMax.x)
        {
            cursorPosition.x = boundaryMax.x;
        }
        if (cursorPosition.y > boundaryMax.y)
        {
            cursorPosition.y = boundaryMax.y;
        }

        // Measured against the position before this frame's write, so it is the clamped pixel
        // delta.
        cursorMovementThisFrame = cursorPosition - new Vector2(cursorRT.position.x, cursorRT.position.y);
        cursorRT.position = cursorPosition;

        return cursorPosition;
    }

    /// <summary>
    /// Units differ by input type: the mouse returns the pixel delta of this frame, while anything
    /// else returns raw stick values from -1 to 1.
    /// </summary>
    public Vector2 GetCursorMovement()
    {
        if (inputManager.GetInputType() == ControlUtility.InputDto.InputType.Mouse)
        {
            return cursorMovementThisFrame;
        }

        else
        {
            return inputManager.GetLeftStick();
        }
    }

    /// <summary>
    /// Maps the cursor's 0–1 screen fraction linearly into the active bounds, with screen x driving
    /// world x and screen y driving world z. Each frame the dolly moves 20% of the remaining
    /// distance. For example, a cursor a quarter across the screen with main bounds of 1.5 to 2.5
    /// targets x 1.75. In the card binder state the dolly stays where it is.
    /// </summary>
    private void HandleCameraTranslationAndRotation(Vector3 cursorPosition, Vector2 screenSize)
    {
        Vector3 initPosition = cameraDolly.transform.localPosition;

        // Just return the camera to normal position
        if (!cameraMovement)
        {
            // Returns before updating cameraMovementThisFrame, so that field keeps its previous
            // value.
            cameraDolly.transform.position = cameraDollyDefaultPosition;
            return;
        }

        float x = cursorPosition.x / screenSize.x;
        float y = cursorPosition.y / screenSize.y;

        if (currentState != UIStateManager.UIStateType.CardBinderState)
        {
            // The target's y comes from the lower bound, which is the dolly's starting y, so only
            // x and z drift.
            Vector3 newPos = mainCameraPosMin;
            if (onMainCamera)
            {
                newPos.x += (maincameraPosMax.x - mainCameraPosMin.x) * x;
                newPos.z += (maincameraPosMax.z - mainCameraPosMin.z) * y;
            }
            else
            {
                newPos = subCameraPosMin;
                newPos.x += (subcameraPosMax.x - subCameraPosMin.x) * x;
                newPos.z += (subcameraPosMax.z - subCameraPosMin.z) * y;
            }
            cameraDolly.transform.position = Vector3.Lerp(cameraDolly.transform.position, newPos, 0.2f);
        }

        cameraMovementThisFrame = initPosition - cameraDolly.transform.localPosition;
    }

    public void FocusCursor()
    {
    }

    /// <summary>
    /// Restarts the unfocus timer, except while a physical card is being dragged.
    /// </summary>
    public void UnfocusCursor()
    {
        if (!draggingPhysicalCard)
        {
            unfocusCursorTimer = 0f;
        }
    }

    /// <summary>
    /// Does nothing in MainMenu. Elsewhere it hides the body and title containers and logs a
    /// warning for each one that is unassigned.
    /// </summary>
    public void HideTooltip()
    {
        if (SceneUtility.currentScene != SceneUtility.Scene.MainMenu)
        {
            if (tooltipBodyContainerObject != null)
            {
                tooltipBodyContainerObject?.SetActive(false);
            }
            else Log.Warning($"tooltipBodyContainerObject is null at scene:{SceneUtility.currentScene}");

            if (tooltipTitleContainerObject != null)
            {
                tooltipTitleContainerObject?.SetActive(false);
            }
            else Log.Warning($"tooltipTitleContainerObject is null at scene:{SceneUtility.currentScene}");
        }
    }

    /// <summary>
    /// Null or empty titles are ignored, as is every call while a physical card is dragged.
    /// </summary>
    public void SetTooltipTitle(string titleText, Color titleColor)
    {
        if (!draggingPhysicalCard && titleText != null && titleText != "")
        {
            tooltipTitleContainerObject.SetActive(true);
            tooltipTitleText.text = titleText;
            tooltipTitleText.color = titleColor;
        }
    }

    /// <summary>
    /// Switches the body container to plain-text mode by hiding both stats columns, then resizes
    /// the container to fit the new text.
    /// </summary>
    public void SetTooltipBody(string bodyText)
    {
        if (!draggingPhysicalCard)
        {
            tooltipBodyContainerObject.SetActive(true);
            tooltipStatsNamesObject.SetActive(false);
            tooltipStatsValuesObject.SetActive(false);

            tooltipBodyTextObject.SetActive(true);
            tooltipBodyText.text = bodyText;

            SetBodyHeight(tooltipBodyText, tooltipHeightFactorText, bottomPaddingText);
        }
    }

    /// <summary>
    /// Names and values are joined into two newline-separated columns without a trailing newline,
    /// so the lines pair up by index. For example, ["Cost", "Rarity"] becomes "Cost\nRarity". The
    /// layout is chosen from the first value alone, and the container height follows the names
    /// column.
    /// </summary>
    public void SetTooltipBodyAsStats(List<string> names, List<string> values)
    {
        if (!draggingPhysicalCard)
        {
            tooltipBodyContainerObject.SetActive(true);
            tooltipStatsNamesObject.SetActive(true);
            tooltipStatsValuesObject.SetActive(true);
            tooltipBodyTextObject.SetActive(false);
            tooltipStatsNames.text = "";
            tooltipStatsValues.text = "";

            for (int i = 0; i < names.Count; i++)
            {
                tooltipStatsNames.text += names[i];
                if (i != names.Count - 1) tooltipStatsNames.text += "\n";
            }

            for (int i = 0; i < values.Count; i++)
            {
                tooltipStatsValues.text += values[i];
                if (i != values.Count - 1) tooltipStatsValues.text += "\n";
            }

            if (values.FirstOrDefault().Contains("<") || values.FirstOrDefault().Contains("<"))
            {
                tooltipStatsValues.fontSize = arrowValuesFontSize;
                tooltipStatsValues.lineSpacing = arrowValuesLineSpacing;
                Vector3 tempTransform = tooltipStatsValues.GetComponent<RectTransform>().anchoredPosition;
                tempTransform.y = arrowValuesPosY;
                tooltipStatsValues.GetComponent<RectTransform>().anchoredPosition = tempTransform;
            }
            else
            {
                tooltipStatsValues.fontSize = defaultValuesFontSize;
                tooltipStatsValues.lineSpacing = defaultValuesLineSpacing;
                Vector3 tempTransform = tooltipStatsValues.GetComponent<RectTransform>().anchoredPosition;
                tempTransform.y = defaultValuesPosY;
                tooltipStatsValues.GetComponent<RectTransform>().anchoredPosition = tempTransform;
            }

            SetBodyHeight(tooltipStatsNames, tooltipHeightFactorStats, bottomPaddingStats);
        }
    }

    /// <summary>
    /// ForceMeshUpdate makes preferredHeight reflect text set this frame. For example, a preferred
    /// height of 40, a factor of 1.2 and padding of 16 give a container height of 64.
    /// </summary>
    private void SetBodyHeight(TextMeshProUGUI relativeContainer, float heightFactor, float padding)
    {
        relativeContainer.ForceMeshUpdate();
        float textPreferredHeight = relativeContainer.preferredHeight * heightFactor;

        Vector2 tempSizeDelta = tooltipBodyContainerObject.GetComponent<RectTransform>().sizeDelta;
        tempSizeDelta.y = textPreferredHeight + padding;
        tooltipBodyContainerObject.GetComponent<RectTransform>().sizeDelta = tempSizeDelta;
    }

    /// <summary>
    /// Refuses to start while a tag is being dragged. It shows the drag tile with the card's image,
    /// and in CafeBaba asks CardsForSaleManager to refresh the stand selectables.
    /// </summary>
    public void StartDraggingPhysicalCard(Types.PhysicalCard physicalCard)
    {

        if (draggingTag)
        {
            return;
        }

        dragCardTile.SetActive(true);

        dragCardTile.GetComponent<CardImageHandler>().SetPhysicalCard(physicalCard);

        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba)
        {
            ManagerUtility.GetManager<CardsForSaleManager>().UpdateCardStandSelectables(true);
        }
    }

    /// <summary>
    /// Shows the tag drag element built from the tag and refreshes the card stand selectables, in
    /// any scene.
    /// </summary>
    public void StartDraggingTag(Types.Tag tag)
    {
        dragTag.SetActive(true);
        dragTag.GetComponent<TagUIElement>().SetUpElement(tag, 0);

        ManagerUtility.GetManager<CardsForSaleManager>().UpdateCardStandSelectables(false);
    }

    /// <summary>
    /// Besides hiding the tag, in CafeBaba with a controller it returns to the room scheme and
    /// re-enables state-specific actions.
    /// </summary>
    public void StopDraggingTag()
    {
        draggingTag = false;
        dragTag.SetActive(false);
        ManagerUtility.GetManager<CardsForSaleManager>().UpdateCardStandSelectables(false);
        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba && controllerManager.controllerActive)
        {
            controllerManager.SwitchScheme(ControllerManager.roomScheme);
            controllerManager.checkForStateSpecificActions = true;
        }
    }

    /// <summary>
    /// In CafeBaba it clears stand focus, stand indicators and bargain-bin focus. With a
    /// controller, the room scheme is restored only in RoomState, while state-specific actions are
    /// always re-enabled.
    /// </summary>
    public void StopDraggingPhysicalCard()
    {
        draggingPhysicalCard = false;
        dragCardTile.SetActive(false);

        if (SceneUtility.currentScene is SceneUtility.Scene.CafeBaba)
        {
            ManagerUtility.GetManager<CardsForSaleManager>().controllerFocussingStands = false;
            ManagerUtility.GetManager<CardsForSaleManager>().ToggleCardStandFocusableIndicators(false);
            ManagerUtility.GetManager<CardsForSaleManager>().UpdateCardStandSelectables(false);
            ManagerUtility.GetManager<BargainBinManager>().ToggleCanBeFocussed(false);

            if (controllerManager.controllerActive)
            {
                if (uiStateManager.GetCurrentState() == UIStateManager.UIStateType.RoomState)
                {
                    controllerManager.SwitchScheme(ControllerManager.roomScheme);
                }
                controllerManager.checkForStateSpecificActions = true;
            }
        }
    }

    /**
     * Handle updating the game tooltip to position itself based on its own height (with a preferred offset put in place)
     */
    private void HandleTooltipRelativeToCursor()
    {
        // Starts at the cursor. With a controller scheme active, it uses the focused selectable's
        // position plus its tooltipOffset when one is focused.
        Vector3 originPosition = cursorRT.transform.position;

        if (inputManager.GetInputType() == ControlUtility.InputDto.InputType.Controller && controllerManager.CurrentScheme != default)
        {
            DirectionalSelectableForController currentSelectable = controllerManager.CurrentlyFocussedSelectable;

            if (currentSelectable != null)
            {
                originPosition = currentSelectable.transform.position + currentSelectable.tooltipOffset;
            }
        }

        // The offsets are fractions of the screen size. This test reduces to the rect's height
        // minus tooltipOffsetY × Screen.height exceeding the origin's y. For example, at a screen
        // height of 1080, an offset of -0.05 (about -54 px), a 200-px rect and an origin y of 150,
        // 254 exceeds 150, so the offset flips to +0.05.
        if (Screen.height - originPosition.y + toolTipRect.rect.height + (-tooltipOffsetY * Screen.height) > Screen.height)
        {
            currentTooltipOffsetY = -tooltipOffsetY;
        }
        else
        {
            currentTooltipOffsetY = tooltipOffsetY;
        }

        // Flips to the left when the panel would pass the right edge. For example, a screen width
        // of 1920, an offset of 0.02 (38.4 px), a 300-px width and an origin x of 1700 total
        // 2038.4, which exceeds 1920.
        if (originPosition.x + toolTipRect.rect.width + (tooltipOffsetX * Screen.width) > Screen.width)
        {
            currentTooltipOffsetX = -tooltipOffsetX;
        }
        else
        {
            currentTooltipOffsetX = tooltipOffsetX;
        }

        Vector3 finalPosition = originPosition + new Vector3(currentTooltipOffsetX * Screen.width, currentTooltipOffsetY * Screen.height);

        float lerpAmount = tooltipLerpAmount;
        if (controllerManager.controllerActive)
        {
            // Controllers snap the tooltip into place. The mouse eases it by tooltipLerpAmount of
            // the remaining distance each frame.
            lerpAmount = 1f;
        }

        tooltipContainer.transform.position = Vector3.Lerp(tooltipContainer.transform.position, finalPosition, lerpAmount);
    }

    public void SetTooltipPosition(Vector3 position)
    {
        tooltipContainer.transform.position = position;
    }

    /// <summary>
    /// Returns the local position, unlike the screen-space position used by the movement and
    /// raycast code.
    /// </summary>
    public Vector2 GetCursorPosition()
    {
        return new Vector2(cursorObject.transform.localPosition.x, cursorObject.transform.localPosition.y);
    }
}
