/*
 * Base behaviour for scene objects that can be hovered and selected with the mouse cursor or a
 * controller. Focus is tracked per frame: MouseOverHit marks a hover, LateUpdate ends focus one
 * frame after hits stop, and CheckSelection, run in Update or LateUpdate, fires selection while
 * focused. StartFocus and EndFocus update the cursor manager's tooltip and hovered element and the
 * controller manager; subclasses hook in through the empty virtual Handle methods. In the CafeBaba
 * scene, colliders with controllerGravity register with the gravity manager while enabled.
 */
using UnityEngine;
using UnityEngine.Events;
using CardGameIsland;
using ZenneTix;

public class WorldCollider : DirectionalSelectableForController
{
    [System.NonSerialized]
    public CursorManager cursorManager;
    [System.NonSerialized]
    public InputManager inputManager;
	public bool canBeSelectedByRoomRadial;
	public ControllerManager controllerManager;

	public UnityEvent selectEvent;
	public UnityEvent startFocusEvent;
	public UnityEvent endFocusEvent;

	public bool worldColliderSelection;
	public bool canBeFocussedOnPause = false;
    public bool slowCursor;
    public bool checkSelectionInLateUpdate;

	public bool localiseTooltipText;
	public string tooltipText;
	/// <summary>
	/// Two-frame hover flags used to detect when hits start and stop.
	/// </summary>
	private bool mouseOverThisFrame;
	private bool mouseOverLastFrame;
	private bool canBeFocussed = true;

	public bool worldFocussed;
	public bool WorldFocussed { get { return worldFocussed; } }
	public bool CanBeFocussed { get { return canBeFocussed; } set { canBeFocussed = value; } }
	public bool controllerGravity;
	public Vector3 gravityCenterOffset = Vector3.zero;
	public float gravityWellScale = 1.0f;

	public virtual void Awake()
    {
		cursorManager = ManagerUtility.GetManager<CursorManager>();
		inputManager = ManagerUtility.GetManager<InputManager>();
		controllerManager = ManagerUtility.GetManager<ControllerManager>();
		if(SceneUtility.currentScene == SceneUtility.Scene.CafeBaba && controllerGravity)
		{
			ManagerUtility.GetManager<ControllerGravityManager>().ToggleColliderRegistration(this, true);
		}

		HandleAwake();
    }

	void OnEnable()
	{
		if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba && controllerGravity)
		{
			ManagerUtility.GetManager<ControllerGravityManager>().ToggleColliderRegistration(this, true);
		}
	}

	void OnDisable()
	{
		EndFocus();
		// Clearing the flags means the next hit after re-enabling starts focus again.
		mouseOverThisFrame = false;
		mouseOverLastFrame = false;
		worldFocussed = false;
		if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba && controllerGravity)
		{
			ManagerUtility.GetManager<ControllerGravityManager>().ToggleColliderRegistration(this, false);
		}
	}

	public virtual void Update()
    {
		HandleUpdate();

		// checkSelectionInLateUpdate moves the check to LateUpdate, which Unity runs after every
		// Update of the frame.
		if(!checkSelectionInLateUpdate)
		{
			CheckSelection();
		}
	}

	void CheckSelection()
    {
        //Don't run if game is paused
        if (GameStateManager.gameState == GameStateManager.GameState.Paused && !canBeFocussedOnPause)
		{
            if (worldFocussed)
			{
                EndFocus();
			}
            return;
		}

        //Check input every frame as long as the mouse is over
        if (worldFocussed)
        {
            // Selection needs both focus and worldColliderSelection; the focus update hook still
            // runs every focused frame either way.
            if (worldColliderSelection && inputManager.IsSelecting())
            {
                //Perform the things we want to do when this collider is selected
                selectEvent?.Invoke();

                if (cursorManager?.controllerCursorHighlight != null)
                {
                    cursorManager.controllerCursorHighlight.SetActive(true);
                }
                
                HandleSelection();
            }
            HandleFocusUpdate();
        }
    }

	void LateUpdate()
	{	
		if(checkSelectionInLateUpdate)
		{
			CheckSelection();
		}

		// Example: a hit in frame N starts focus and LateUpdate moves the flag into
		// mouseOverLastFrame; with no hit in frame N+1, this check ends focus.
		if (!mouseOverThisFrame && mouseOverLastFrame)
		{
			EndFocus();
		}

		mouseOverLastFrame = mouseOverThisFrame;
		mouseOverThisFrame = false;
	}

    public void EndFocus()
	{
        if (slowCursor)
        {
            cursorManager.SlowLeftStickSensitivity(false);
        }

        // Focus state, tooltip and events are cleared only when a cursor manager exists.
        if (cursorManager != null)
        {
            cursorManager.HideTooltip();
            worldFocussed = false;

            if(isDirectionalSelectable)
			{
				ManagerUtility.GetManager<ControllerManager>().DirectionSelectableUnfocussed(this);
			}

            cursorManager.ToggleHoveredElement(false, this);

            HandleFocusEnd();
            endFocusEvent.Invoke();
        }        
    }

    public virtual void HandleSelection()
	{

	}

    public void MouseOverHit()
	{
		// StartFocus is attempted only on the first frame of a hover; the flag is set even if
		// StartFocus returns early.
		if (!mouseOverLastFrame)
		{
			StartFocus();
		}
		mouseOverThisFrame = true;
	}

	public void StartFocus()
    {
		if(!CanBeFocussed) { return; }

        // Cancel focus while island is paused
        if (canBeFocussedOnPause == false)
        {
            if (SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland)
            {
                if (ManagerUtility.GetManager<IslandManager>().paused)
                    return;
            }
            else if (SceneUtility.currentScene == SceneUtility.Scene.Cutscene)
            {
                if (ManagerUtility.GetManager<CutsceneManager>().paused)
                    return;
            }
            else if (GameStateManager.gameState == GameStateManager.GameState.Paused)
            {
                return;
            }
        }

        if (slowCursor)
        {
            cursorManager.SlowLeftStickSensitivity(true);
        }

        // The tooltip is skipped for empty text and localised only when localiseTooltipText is
        // set.
        if (tooltipText != "")
        {
            cursorManager.SetTooltipBody(localiseTooltipText ? LocalisationUtility.GetLocalisation(tooltipText) : tooltipText);
        }

		if (isDirectionalSelectable)
		{
			ManagerUtility.GetManager<ControllerManager>().LastFocussedSelectable = this;
		}
		if (worldColliderSelection)
		{
			cursorManager.ToggleHoveredElement(true, this);
		}
		worldFocussed = true;
		startFocusEvent.Invoke();
		HandleFocusStart();
    }

	/// <summary>
	/// Controller navigation reuses the same focus paths as the mouse.
	/// </summary>
	public override void HandleDirectionalFocus()
	{
		StartFocus();
	}

	public override void HandleDirectionalUnfocus()
	{
		EndFocus();
	}

	public virtual void HandleAwake()
	{

	}

	public virtual void HandleFocusUpdate()
	{

	}

	public virtual void HandleFocusStart()
	{

	}

	public virtual void HandleFocusEnd()
	{

	}

	public virtual void HandleUpdate()
	{

	}
}
