/*
 * Animates a menu card that is held by this object's parent. While focused, the card lifts
 * slightly. Once selected, or as soon as a controller becomes active, it runs Rising, Flipping,
 * Lowering and then Stationary, and finally returns to the main menu. Each state begins before the
 * previous curve has finished, so the movements overlap. Every frame, the parent's position and
 * rotation ease towards targets read from riseCurve and flipCurve.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class MenuCardAnimator : WorldCollider
{
    private enum MenuCardState
    {
        Rising,
        Flipping,
        Lowering,
        Stationary
    }

    MenuCardState currentState;
    Vector3 deltaRotation = new Vector3(0, 0, 180f);
    Vector3 startingPosition;
    public float riseAmount;
    public List<GameObject> textButtons;
    [Space(10f)]
    public AnimationCurve riseCurve;
    float riseTimer;
    float riseTimerMax;
    [Space(10f)]
    
    public AnimationCurve flipCurve;
    float flipTimer;
    float flipTimerMax;
    Vector3 startingRotation;
    float hoverTimerMax = .3f;
    private bool clicked;
    private bool focussed;

    void Awake()
    {
        base.Awake();
        
        // A curve's length is taken from the time of its last key, so each curve needs at least
        // one key.
        riseTimerMax = riseCurve.keys[riseCurve.keys.Length - 1].time;
        flipTimerMax = flipCurve.keys[flipCurve.keys.Length - 1].time;
        
        // The rest pose is taken from the parent, because the parent is the object that actually
        // moves.
        startingPosition = transform.parent.position;
        startingRotation = transform.parent.eulerAngles;
        currentState = MenuCardState.Rising;
    }

    void Start()
    {
        foreach (GameObject g in textButtons)
        {
            // The text buttons' colliders are switched off at start so they cannot be picked;
            // nothing in this class switches them back on.
            g.GetComponent<BoxCollider>().enabled = false;
        }
    }


    void Update()
    {
        base.Update();

        // Any controller activity counts as a click, which starts the flip sequence and turns off
        // world collider selection.
        if (!clicked && ManagerUtility.GetManager<ControllerManager>().controllerActive)
        {
            clicked = true;
            worldColliderSelection = false;
        }

        if (clicked)
        {
            switch (currentState)
            {
                case MenuCardState.Rising:
                    riseTimer += Time.deltaTime;

                    // Flipping begins at 80% of the rise; for example, a 1 s curve switches at 0.8
                    // s, and the rise keeps advancing in the next state.
                    if (riseTimer >= riseTimerMax * .8f)
                    {
                        currentState = MenuCardState.Flipping;
                    }

                    HandleRiseMovement();

                    break;
                case MenuCardState.Flipping:
                    flipTimer += Time.deltaTime;
                    riseTimer += Time.deltaTime;
                    
                    // Clamping holds the card at the top of the rise curve while it flips.
                    riseTimer = Mathf.Clamp(riseTimer, 0, riseTimerMax);

                    // Lowering begins at 60% of the flip, and the flip keeps advancing until it
                    // clamps at its end.
                    if (flipTimer >= flipTimerMax * .6f)
                    {
                        currentState = MenuCardState.Lowering;
                    }

                    HandleRiseMovement();
                    HandleRotation();

                    break;
                case MenuCardState.Lowering:
                    flipTimer += Time.deltaTime;
                    riseTimer -= Time.deltaTime;
                    
                    flipTimer = Mathf.Clamp(flipTimer, 0, flipTimerMax);

                    // Stationary has no case, so BackToMainMenu is called once and the card stops
                    // updating.
                    if (riseTimer <= 0)
                    {
                        riseTimer = 0;
                        currentState = MenuCardState.Stationary;
                        ManagerUtility.GetManager<MainMenuManagers>().BackToMainMenu();
                    }

                    HandleRiseMovement();
                    HandleRotation();

                    break;
            }
        }
        else if (focussed)
        {
            riseTimer += Time.deltaTime;
            // hoverTimerMax is a fraction of the rise, so a hover lifts the card to 30% of the
            // curve; for example, 0.3 s of a 1 s curve.
            riseTimer = Mathf.Clamp(riseTimer, 0, riseTimerMax * hoverTimerMax);
            
            
            HandleRiseMovement();
        }
        else
        {
            // When the card is neither clicked nor focused, the rise is rewound to 0, easing the
            // card back to its rest position.
            if (riseTimer > 0)
            {
                riseTimer -= Time.deltaTime;
                if (riseTimer < 0) riseTimer = 0;
                HandleRiseMovement();
            }
        }
    }

    void HandleRotation()
    {
        // A lerp factor of 0.1 moves the card a tenth of the remaining gap each frame, so it eases
        // towards the target and approaches it rather than landing on it exactly.
        transform.parent.eulerAngles = Vector3.Lerp(transform.parent.eulerAngles, startingRotation + flipCurve.Evaluate(flipTimer) * deltaRotation, .1f);
    }

    void HandleRiseMovement()
    {
        // The target height is the rise curve value multiplied by riseAmount, measured above the
        // starting position.
        transform.parent.position = Vector3.Lerp(transform.parent.position, startingPosition + new Vector3(0, riseCurve.Evaluate(riseTimer) * riseAmount, 0), .1f);
    }

    public override void HandleSelection()
    {
        base.HandleSelection();

        clicked = true;
        // The card's collider is disabled so the card cannot be selected a second time.
        this.GetComponent<BoxCollider>().enabled = false;
    }

    public override void HandleFocusStart()
    {
        base.HandleFocusStart();
        focussed = true;
    }

    public override void HandleFocusEnd()
    {
        base.HandleFocusEnd();
        focussed = false;
    }
}
