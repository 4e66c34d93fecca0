/*
 * Tracks which room object has focus, tilts its mesh while it stays focused, and turns a select
 * press into that object's action. Callers pass an object type to FocusNewObject, which records it
 * and sets the tooltip and cursor; LateUpdate then applies the same request again at the end of
 * the frame. Each Update animates the tilt. On select, Update plays the object's sound and then
 * either calls the door, clock or phone manager or asks UIStateManager to switch state.
 * UIStateManager sets canFocusRoom, which gates both focusing and Update.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class RoomFocusManager : MonoBehaviour
{
    public enum FocussableObjectType
    {
        Laptop,
        Phone,
        CardList,
        Door,
        Radio,
        Binder,
        Calendar,
        Clock,
    }

    /// <summary>
    /// Links one room object to the UI state it opens. SetDefaultMeshRotation must capture the rest
    /// rotation before any tilt is applied, because both tilting and resetting build from that
    /// value.
    /// </summary>
    [Serializable]
    public class FocussableObject
    {
        public FocussableObjectType type;
        public UIStateManager.UIStateType uiStateType;

        public GameObject objectMesh;
        public GameObject colliderObject;
        public Vector3 meshRotation;
        public string tooltipText;
        public string stateSwitchSound;

        [NonSerialized]
        public bool canBeFocussed = true;
        private Vector3 defaultMeshRotation;

        public void SetDefaultMeshRotation()
        {
            defaultMeshRotation = objectMesh.transform.localEulerAngles;
        }

        public Vector3 GetDefaultMeshRotation()
        {
            return defaultMeshRotation;
        }

        /// <summary>
        /// Clearing canBeFocussed makes Update skip the tilt and select handling, and the linked
        /// state's dot, its shadow and the hover collider are switched along with it. The linked UI
        /// state must exist, because GetUIStateObjectFromState throws otherwise, and that state
        /// must have a notification object.
        /// </summary>
        public void ToggleObjectFocussable(UIStateManager stateManager, bool toggle)
        {
            canBeFocussed = toggle;
            stateManager.GetUIStateObjectFromState(uiStateType).notificationObject.dotMesh.SetActive(toggle);
            stateManager.GetUIStateObjectFromState(uiStateType).notificationObject.shadowMesh.enabled = toggle;
            colliderObject.GetComponent<FocusOnMouseHover>().SetInactive(!toggle);
        }
    }

    [SerializeField]
    private GameObject        camera;
    public GameObject         cursorObject;

    // lerp for balancing focus object 
    [SerializeField]
    private AnimationCurve tiltCurve;
    [SerializeField]
    private float          tiltAmount;
    private float          tiltTimer;

    public MarketplaceManager marketplaceManager;
    public NotificationManager notificationManager;

    public GameObject sceneSettingsObject;

    [NonSerialized]
    public bool                  canFocusRoom = true;
    public  float                mouseDeadzone;
    private GameObject           defaultFocusPosition;
    public  FocussableObject[]   focussableObjects;
    private CursorManager        cursorManager;
    private InputManager         inputManager;
    private UIStateManager       stateManager;
    private FocussableObjectType lastFocussed;
    private bool                 focussedThisFrame;

    private AudioManager audioManager;
    private FocussableObject currentlyFocussedObject = null;

    /// <summary>
    /// Awake has already run on this component, so cursorManager is set here. Each enable clears
    /// any focus and restores the mesh rotation.
    /// </summary>
    private void OnEnable()
    {
        UnfocusAll(true);
    }

    private void Awake()
    {
        audioManager = ManagerUtility.GetManager<AudioManager>();
        
        // Meshes must be at rest at this point, because these captured rotations are what tilting
        // and resets return to.
        foreach (FocussableObject f in focussableObjects)
        {
            f.SetDefaultMeshRotation();
        }

        cursorManager = transform.parent.GetComponent<CursorManager>();
        inputManager = transform.parent.GetComponent<InputManager>();
        stateManager = transform.parent.GetComponent<UIStateManager>();
    }

    private void Update()
    {
        if (canFocusRoom && currentlyFocussedObject != null)
        {
            if (currentlyFocussedObject.canBeFocussed)
            {
                HandleLookAtObject();
            }
        }
    }

    private void LateUpdate()
    {
        // This runs after every Update, so a focus requested this frame survives anything that
        // cleared it in between, such as UnfocusAll. It is still dropped if canFocusRoom was
        // cleared. Passing true keeps the replay from setting the flag again.
        if (focussedThisFrame)
        {
            FocusNewObject(lastFocussed, true);
        }

        focussedThisFrame = false;
    }

    private void HandleLookAtObject()
    {
        HandleFocusEffects();

        if (inputManager.IsSelecting())
        {
            // handle play sound
            if (currentlyFocussedObject.stateSwitchSound != "")
            {
                var source = currentlyFocussedObject.objectMesh.GetComponent<AudioSource>();
                if (source == null)
                {
                    source = currentlyFocussedObject.objectMesh.AddComponent<AudioSource>();
                }
                audioManager.PlaySound(currentlyFocussedObject.stateSwitchSound, source);
            }

            if (cursorManager?.controllerCursorHighlight != null)
            {
                cursorManager.controllerCursorHighlight.SetActive(true);
            }

            var state = currentlyFocussedObject.uiStateType;
            var type = currentlyFocussedObject.type;

            // Door, clock and phone go to their own managers instead of SwitchState, and the door
            // still receives its uiStateType. Every other type opens its configured UI state.
            switch (type)
            {
                // Bespoke handling for door and clock
                case FocussableObjectType.Door:
                    ManagerUtility.GetManager<DoorClockManager>().DoorSelected(state);
                    break;
                case FocussableObjectType.Clock:
                    ManagerUtility.GetManager<DoorClockManager>().ClockSelected();
                    break;
                case FocussableObjectType.Phone:
                    ManagerUtility.GetManager<PhoneManager>().HandlePhoneClicked();
                    break;
                default:
                    stateManager.SwitchState(state);
                    break;
            }
        }
    }

    /// <summary>
    /// Only the first entry of the type is changed. The new text is run through LocalisationUtility
    /// only when the object is next focused.
    /// </summary>
    public void SetTooltipTextForObject(FocussableObjectType objectType, string tooltipText)
    {
        FocussableObject focussableObject = focussableObjects.FirstOrDefault(o => o.type == objectType);
        if (focussableObject == null)
        {
            throw new Exception("Focussable object not found for " + objectType);
        }

        focussableObject.tooltipText = tooltipText;
    }

    public void ToggleFocussableObject(bool toggle, FocussableObjectType type)
    {
        FocussableObject focussableObject = focussableObjects.FirstOrDefault(o => o.type == type);
        if (focussableObject == null)
        {
            throw new Exception("Focussable object not found for " + type);
        }

        focussableObject.ToggleObjectFocussable(stateManager, toggle);
    }

    public void UnfocusAll(bool resettingOnEnable = false)
    {
        ResetFocusEffects(resettingOnEnable);
        currentlyFocussedObject = null;
        cursorManager.HideTooltip();
        cursorManager.UnfocusCursor();
    }

    private void ResetFocusEffects(bool resettingOnEnable)
    {
        if (currentlyFocussedObject != null)
        {
            currentlyFocussedObject.objectMesh.transform.localEulerAngles = currentlyFocussedObject.GetDefaultMeshRotation();
        }

        cursorManager.UnfocusCursor();
    }

    /// <summary>
    /// Each call restarts the tilt curve from zero, including the LateUpdate replay. First throws
    /// InvalidOperationException when focussableObjects has no entry of this type, unlike the
    /// explicit exceptions in the two methods above.
    /// </summary>
    public void FocusNewObject(FocussableObjectType toFocus, bool lateUpdate = false)
    {
        if (!canFocusRoom)
        {
            return;
        }

        if (!lateUpdate)
        {
            focussedThisFrame = true;
        }

        lastFocussed = toFocus;

        tiltTimer = 0;
        var newObject = focussableObjects.Where(o => o.type == toFocus).First();
        currentlyFocussedObject = newObject;

        cursorManager.SetTooltipBody(LocalisationUtility.GetLocalisation(newObject.tooltipText, false, false));
        cursorManager.FocusCursor();
    }

    /// <summary>
    /// The rotation is rebuilt from the rest rotation every frame rather than accumulated, so it
    /// cannot drift. Example: rest (0,90,0), meshRotation (0,0,5), curve value 0.4 and tiltAmount 2
    /// give (0,90,4).
    /// </summary>
    private void HandleFocusEffects()
    {
        tiltTimer += Time.deltaTime;

        var meshRotation = currentlyFocussedObject.GetDefaultMeshRotation();
        meshRotation += currentlyFocussedObject.meshRotation * tiltCurve.Evaluate(tiltTimer) * tiltAmount;

        currentlyFocussedObject.objectMesh.transform.localEulerAngles = meshRotation;
    }
}
