/*
 * Lets the player open a booster pack by holding select and dragging. A dashed circle shows at
 * rest, an arrow replaces it during a drag, and the pack stretches as the arrow moves. Past a set
 * distance the pack pops open and reverses its on-screen translation. After that translation
 * curve's length it calls MailManager.OpenBooster and destroys itself and the sibling boosters.
 * SetUpElement must run first, because it supplies the input and audio managers. offScreenTimer
 * starts at float.MaxValue and offScreenTimerMax at zero, so no opening counts as playing until
 * StartOpeningAnimation resets both.
 */
using System.Collections.Generic;
using static Types;
using UnityEngine;
using UnityEngine.Events;

public class MailBooster : WorldCollider
{
    /// <summary>
    /// Multiplied by the negative drag step, so each unit of drag widens x by 0.1 and shrinks y by
    /// 0.2.
    /// </summary>
    private Vector3 boosterResizeDelta = new Vector3(-0.1f, 0.2f, 0f);
    private Vector3 startingSize = new Vector3(0.22f, 0.22f, 0.22f);
    private Vector3 startingRotation = new Vector3(-8.72f, 329.72f, -48.875f);
    
    public BasicTranslation toggleOnScreenTranslation;
    private List<GameObject> otherBoosters = new List<GameObject>();
    public GameObject dashedCircle;
    public GameObject arrow;
    public GameObject openBoosterTop;
    
    private bool dragging;
    private Vector3 arrowStartingPosition;
    /// <summary>
    /// Local distance the arrow must move from its start before the pack opens.
    /// </summary>
    private const float distanceUntilOpening = 0.18f;
    private float offScreenTimer = float.MaxValue;
    private const float controllerDragFactor = 5f;
    private Booster booster;
    private MailManager mailManager;
    private bool focussed;
    private float offScreenTimerMax;
    private Types.MarketplaceListing listing;
    private AudioManager audioManager;

    private void Awake()
    {
        base.Awake();
        dashedCircle.SetActive(true);
        arrow.SetActive(false);
        
        arrowStartingPosition = arrow.transform.localPosition;
    }
    

    public override void HandleFocusStart()
    {
        focussed = true;
    }

    public override void HandleFocusEnd()
    {
        focussed = false;
    }

    void Update()
    {
        base.Update();
        
        if (OpeningAnimationPlaying())
        {
            // Counts up to the translation curve's last key time, which StartOpeningAnimation
            // sets.
            offScreenTimer += Time.deltaTime;
            if (offScreenTimer >= offScreenTimerMax)
            {
                OpenBooster();
            }
        }
        else if (dragging)
        {
            // Releasing cancels the drag and resets arrow and scale, so a partial drag does not
            // persist.
            if (!inputManager.GetSelectionHold())
            {
                ToggleDragging(false);
                return;
            }

            Vector2 cursorDelta = ManagerUtility.GetManager<CursorManager>().GetCursorMovement();
            if (ManagerUtility.GetManager<InputManager>().GetInputType() == ControlUtility.InputDto.InputType.Controller)
            {
                cursorDelta *= controllerDragFactor;
            }

            // Vertical cursor movement is scaled by 50 and deltaTime and divided by screen height;
            // a controller delta has already been multiplied by 5.
            float newDelta = cursorDelta.y * 50f * Time.deltaTime / ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize().y;
            
            
            // Only a zero or negative step advances the drag; any upward motion leaves this frame
            // unchanged.
            if (!(newDelta <= 0f))
            {
                return;
            }

            Vector3 currentPos = arrow.transform.localPosition;
            currentPos.x += newDelta;

            arrow.transform.localPosition = currentPos;

            Vector3 currentSize = transform.localScale;
            
            // Example: a step of -0.01 moves the arrow 0.01 toward lower x and changes scale by
            // (+0.001, -0.002, 0).
            currentSize += boosterResizeDelta * newDelta;

            transform.localScale = currentSize;
            
            
            if (Vector3.Distance(arrow.transform.localPosition, arrowStartingPosition) > distanceUntilOpening)
            {
                StartOpeningAnimation();
            }
        }
        else if (inputManager.GetSelectionHold())
        {
            // Any hold while idle starts a drag and plays the touch sound.
            ToggleDragging(true);
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("BoosterTouch");
        }
    }

    private bool OpeningAnimationPlaying()
    {
        return offScreenTimer < offScreenTimerMax;
    }

    /// <summary>
    /// Turning dragging off puts the arrow back and restores the starting scale.
    /// </summary>
    private void ToggleDragging(bool toggle)
    {
        dragging = toggle;
        dashedCircle.SetActive(!toggle);
        arrow.SetActive(toggle);
        if (!toggle)
        {
            arrow.transform.localPosition = arrowStartingPosition;
            transform.localScale = startingSize;
        }

    }

    private void StartOpeningAnimation()
    {
        arrow.SetActive(false);
        dashedCircle.SetActive(false);
        dragging = false;
        offScreenTimer = 0f;
        // The opening lasts as long as the on-screen translation curve's last key time, so that
        // curve needs at least one key.
        offScreenTimerMax = toggleOnScreenTranslation.curve.keys[toggleOnScreenTranslation.curve.keys.Length -1].time;


        // The reverse translation starts 0.2 s after the pop, while the collider is disabled
        // immediately.
        TimerUtility.AddTimer(0.2f, () =>
        {
            toggleOnScreenTranslation.StartReverseAnimation();
        });
        
        GetComponent<BoxCollider>().enabled = false;
        audioManager.PlayGlobalSound("BoosterPopOpen");
        openBoosterTop.SetActive(true);
        
        transform.localScale = startingSize;
    }

    private void OpenBooster()
    {
        mailManager.OpenBooster(listing);
        foreach (GameObject mailItem in otherBoosters)
        {
            Destroy(mailItem);
        }
        
        Destroy(gameObject);
    }

    public void AddOtherBooster(List<GameObject> _otherMailItems)
    {
        otherBoosters = _otherMailItems;
    }

    public void SetUpElement(Types.Booster boosterToSet, GameObject manager, MailManager _mailManager, Types.MarketplaceListing _listing, AudioManager _audioManager)
    {
        audioManager = _audioManager;
        listing = _listing;
        mailManager = _mailManager;
        inputManager = manager.GetComponent<InputManager>();
        booster = boosterToSet;
        transform.localScale = startingSize;
        transform.localEulerAngles = startingRotation;
    }
}
