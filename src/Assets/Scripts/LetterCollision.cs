/*
 * Drives one piece of mail through a fixed sequence. It hovers toward the camera, flies to a focus
 * point, and waits for the player to drag a letter open or press to open a box. It then slides
 * offscreen, passes its mail item to MailManager.OpenLetter and destroys itself. SetUpElement and
 * AddOtherMail must run before the first update, because HandleUpdate reads the input manager, the
 * mail item and the sibling list. HandleUpdate dispatches on letterAnimationState, and each
 * transition sets the next state plus the startingPoint that the following movement interpolates
 * from. Once this letter is focussed, its siblings are disabled, and they are destroyed when it
 * starts moving toward the camera.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class LetterCollision : WorldCollider
{
    public GameObject openingParticlesParent;
    public GameObject dragRing;
    public GameObject dragArrow;
    public GameObject fountainParticles;
    public GameObject letterMesh;
    public GameObject boxMesh;
    public GameObject boxFront;
    public GameObject boxParticles;
    /// <summary>
    /// Sampled with the raw hover timer, so its last key time is the length of the hover phase.
    /// </summary>
    public AnimationCurve hoverAnimationCurve;
    /// <summary>
    /// The focus-point and offscreen phases both sample this at timer divided by its last key time,
    /// so the sample point runs from 0 to 1 over a phase.
    /// </summary>
    public AnimationCurve movementAnimationCurve;
    /// <summary>
    /// Shown only when SetUpElement is called with fromCgi true, and hidden otherwise.
    /// </summary>
    public List<GameObject> fromCgiElements;
    
    /// <summary>
    /// States advance in declaration order; the opening step hands over to MovingOffscreen when a
    /// letter is dragged far enough or a box is pressed.
    /// </summary>
    private enum LetterAnimationState
    {
        MovingLaterally,
        MovingTowardCamera,
        OpeningParticles,
        MovingOffscreen
    }

    /// <summary>
    /// Largest local x travel of the opening particles from their resting spot before the letter
    /// counts as opened; it also scales drag speed.
    /// </summary>
    public float maxParticleMovement;
    private bool waitingForDrag;
    private bool openSoundPlaying;
    /// <summary>
    /// Negative, so the non-negative drag amount moves the particles toward lower local x.
    /// </summary>
    private float dragFactor = -110f;
    private Vector3 particleStartingPosition;
    public bool focussed = false;

    private MailManager mailManager;
    private Vector3 letterFocusPoint;
    private bool movingToFocusPoint =false;

    private bool openingParticles = false;
    private bool particlesFinished = false;

    private Vector3 startingPoint;
    private Vector3 offscreenStartSpot;

    private float moveToFocusPointTimer = 0f;
    private float moveOffScreenTimer = 0f;
    private float movementTimerMax;
    private float hoverTowardsCameraTimer;
    private float hoverTowardsCameraTimerMax;

    /// <summary>
    /// Filled on the first lateral step; Vector3.zero doubles as the not-yet-set marker.
    /// </summary>
    private Vector3 cameraPosition;

    private const string letterOpenSound = "LetterOpen";
    
    private bool isBox = false;
    
    private LetterAnimationState letterAnimationState;
    private List<GameObject> otherMailItems;
    private Types.MailItem mailItem;
    private PauseManager pauseManager;

    /// <summary>
    /// Caches the particles' resting position and the end time of both curves; each curve needs at
    /// least one key or the index lookup throws.
    /// </summary>
    public override void HandleAwake()
    {
        pauseManager = ManagerUtility.GetManager<PauseManager>();
        particleStartingPosition = openingParticlesParent.transform.localPosition;
        hoverTowardsCameraTimerMax = hoverAnimationCurve.keys[hoverAnimationCurve.keys.Length - 1].time;
        movementTimerMax = movementAnimationCurve.keys[movementAnimationCurve.keys.Length - 1].time;
    }

    /// <summary>
    /// Stores this object's world position in the local space of the focus and offscreen
    /// transforms. It counts as a box only when the first content entry reports IsDecorationAd; a
    /// null or empty contents list means a letter.
    /// </summary>
    public void SetUpElement(GameObject managerObject, MailManager _mm, Types.MailItem _mailItem, Transform _letterFocusPoint, Transform _offscreenStartSpot, bool fromCgi = false)
    {
        inputManager = managerObject.GetComponent<InputManager>();

        mailManager = _mm;
        mailItem = _mailItem;
        
        letterFocusPoint = _letterFocusPoint.InverseTransformPoint(transform.position);
        offscreenStartSpot = _offscreenStartSpot.InverseTransformPoint(transform.position);
        letterAnimationState = LetterAnimationState.MovingLaterally;
        isBox = (mailItem.contents != null && mailItem.contents.Count > 0 && mailItem.contents[0].IsDecorationAd());
        
        boxMesh.SetActive(isBox);
        letterMesh.SetActive(!isBox);
        foreach (GameObject element in fromCgiElements)
        {
            element.SetActive(fromCgi);
        }
    }

    /// <summary>
    /// Keeps the given list itself; HandleUpdate checks entries for null before disabling them.
    /// </summary>
    public void AddOtherMail(List<GameObject> _otherMailItems)
    {
        otherMailItems = _otherMailItems;
    }

    public override void HandleUpdate()
    {
        // While paused no timer advances, so every phase resumes where it stopped.
        if (pauseManager.paused)
        {
            return;
        }
        
        // With a controller, the first enabled letter to update claims focus and turns off the
        // other letters' components and drag rings, so only it continues.
        if (!focussed && controllerManager.controllerActive)
        {
            focussed = true;
            foreach (GameObject gameObject in otherMailItems)
            {
                if (gameObject != null)
                {
                    gameObject.GetComponent<LetterCollision>().enabled = false;
                    gameObject.GetComponent<LetterCollision>().dragRing.SetActive(false);
                }
            }
        }
        
        switch (letterAnimationState)
        {
            case LetterAnimationState.MovingLaterally:

                HandleMovingLaterally();
                break;

            case LetterAnimationState.MovingTowardCamera:

                
                HandleMovingTowardCamera();
                break;

            case LetterAnimationState.OpeningParticles:

                HandleOpeningParticles();
                break;

            case LetterAnimationState.MovingOffscreen:

                HandleMovingOffscreen();
                break;
        }
        
        
    }

    private void HandleMovingLaterally()
    {
        // Hovering keeps running until focus is held and the hover timer sits at its maximum;
        // without focus the letter stays at the curve's end.
        if (!movingToFocusPoint && !openingParticles)
        {
            HandleLateralMovement(Time.deltaTime);

            if (hoverTowardsCameraTimer >= hoverTowardsCameraTimerMax && focussed)
            {
                StartMovingTowardCamera();
            }
        }
    }

    private void HandleMovingTowardCamera()
    {
        if (movingToFocusPoint && !openingParticles)
        {
            moveToFocusPointTimer += Time.deltaTime;
        
            // Example: with the last key at 0.5 and 0.25 s elapsed, the curve is sampled at 0.5,
            // and the phase ends once 0.5 s have passed.
            float curveVal = movementAnimationCurve.Evaluate(moveToFocusPointTimer / movementTimerMax);
            // Offset is the curve value times the vector from the focus point to the start
            // captured in StartMovingTowardCamera.
            transform.localPosition = startingPoint + ((startingPoint - letterFocusPoint) * curveVal);

            if (moveToFocusPointTimer >= movementTimerMax)
            {
                StartOpeningParticles();
            }
        }
    }

    private void HandleOpeningParticles()
    {
        if (openingParticles)
        {
            if (!isBox)
            {
                // Dragging counts only while selection is held. Releasing hides the arrow and
                // pauses the sound but leaves the particles where they are, so the next hold
                // resumes progress.
                if (inputManager.GetSelectionHold())
                {
                    if (!waitingForDrag)
                    {
                        ToggleDraggingArrow(true);
                    }
                
                
                    waitingForDrag = true;
                    
                    Vector2 mouseDelta = ManagerUtility.GetManager<CursorManager>().GetCursorMovement();
                    // Rightward and downward cursor motion both advance the opening, since y is
                    // negated; motion the other way clamps to zero rather than undoing progress.
                    float newX = mouseDelta.x + mouseDelta.y * -1f;
                    newX = Mathf.Clamp(newX, 0f, float.MaxValue);

                    if (newX > 0f)
                    {
                        // The sound was played then paused in StartOpeningParticles, so it is only
                        // unpaused on the first moving frame of a hold.
                        if (!openSoundPlaying)
                        {
                            ManagerUtility.GetManager<AudioManager>().UnpauseGlobalSound(letterOpenSound);
                        }

                        openSoundPlaying = true;
                    }
                    // Scaling by the negative dragFactor turns the positive drag into a step
                    // toward lower x.
                    newX *= Time.deltaTime * dragFactor;

                    if (controllerManager.controllerActive)
                    {
                        newX /= 500f; // because controller delta is huge
                    }
                    else
                    {
                        // Mouse movement is divided by screen height so the same hand motion opens
                        // the letter at a similar rate at any resolution.
                        newX /= ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize().y;
                    }
                
                    // Drag speeds up with distance: at half of maxParticleMovement the step is 1.5
                    // times as large, and near the limit about 2 times.
                    float distanceRatio = 1f + (Mathf.Abs(openingParticlesParent.transform.localPosition.x - particleStartingPosition.x) / maxParticleMovement);
                    newX *= distanceRatio;

                    if (ManagerUtility.GetManager<InputManager>().GetInputType() == ControlUtility.InputDto.InputType.Controller)
                    {
                        // Applied on top of the divide by 500 whenever the input manager reports a
                        // controller.
                        newX *= 10f;
                    }
                
                    Vector3 particlePosition = openingParticlesParent.transform.localPosition;
                    particlePosition.x += newX;
                    openingParticlesParent.transform.localPosition = particlePosition;
                    
                    // Past the limit the particles snap to exactly start minus
                    // maxParticleMovement, which matches the negative drag direction. The drag
                    // visuals are destroyed and the letter heads offscreen.
                    if (Mathf.Abs(openingParticlesParent.transform.localPosition.x - particleStartingPosition.x) > maxParticleMovement)
                    {
                        Vector3 particlesLocalPosition = openingParticlesParent.transform.localPosition;
                        particlesLocalPosition.x = particleStartingPosition.x - maxParticleMovement;
                        openingParticlesParent.transform.localPosition = particlesLocalPosition;
                    
                        openingParticles = false;
                        // The offscreen slide interpolates from this position.
                        startingPoint = transform.localPosition;

                        fountainParticles.SetActive(false);
                        Destroy(dragArrow);
                        Destroy(dragRing);
                        waitingForDrag = false;

                        ManagerUtility.GetManager<AudioManager>().StopGlobalSound(letterOpenSound);
                        letterAnimationState = LetterAnimationState.MovingOffscreen;
                    }
                }
                else
                {
                    // Visuals swap only on the frame the hold ends, not on every idle frame.
                    if (waitingForDrag)
                    {
                        ToggleDraggingArrow(false);
                    }
                    
                    waitingForDrag = false;
                    if (openSoundPlaying)
                    {
                        ManagerUtility.GetManager<AudioManager>().PauseGlobalSound(letterOpenSound);
                    }

                    openSoundPlaying = false;
                }
            }
            else
            {
                // is box
                if (inputManager.SelectionInitialPress())
                {
                    OpenBox();
                }
            }
        }
    }

    /// <summary>
    /// Starts the box front animation and particles, then begins the offscreen slide. The timer
    /// starts at -0.5, and because it advances at a third of real time, 1.5 s pass before it
    /// reaches zero.
    /// </summary>
    private void OpenBox()
    {
        boxFront.GetComponent<WorldObjectAnimate>().StartForwardAnimation();
        boxParticles.SetActive(true);
        
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("BoxParticlesOpen");
        letterAnimationState = LetterAnimationState.MovingOffscreen;
        moveOffScreenTimer = -0.5f;
    }

    private void HandleMovingOffscreen()
    {
        // Runs at one third speed and ends at half the last key time. With the last key at 1, the
        // slide takes 1.5 s once the timer is past zero.
        moveOffScreenTimer += Time.deltaTime / 3f;
        
        
        float curveVal = movementAnimationCurve.Evaluate(moveOffScreenTimer / movementTimerMax);
        // Moves along the vector from the offscreen spot to the start, scaled by the curve, from
        // the startingPoint set when opening began or ended.
        transform.localPosition = startingPoint + ((startingPoint - offscreenStartSpot) * curveVal);

        if (moveOffScreenTimer >= movementTimerMax / 2)
        {
            // Hands the opened item to the manager, then removes this mail object.
            mailManager.OpenLetter(mailItem);
                    
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Playing then pausing the sound at once lets the drag unpause it mid-clip and pause it again
    /// on release. A box keeps its particle parent hidden.
    /// </summary>
    private void StartOpeningParticles()
    {
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound(letterOpenSound);
        ManagerUtility.GetManager<AudioManager>().PauseGlobalSound(letterOpenSound);
        movingToFocusPoint = false;
        if (!isBox)
        {
            openingParticlesParent.SetActive(true);
        }
        openingParticles = true;
        letterAnimationState = LetterAnimationState.OpeningParticles;
        startingPoint = transform.localPosition;
    }

    /// <summary>
    /// The arrow shows while dragging and the ring while waiting; they are never shown together.
    /// </summary>
    private void ToggleDraggingArrow(bool toggle)
    {
        dragArrow.SetActive(toggle);
        dragRing.SetActive(!toggle);
    }

    /// <summary>
    /// Destroys every sibling mail object, including disabled ones, and starts the move to the
    /// focus point from the current position.
    /// </summary>
    private void StartMovingTowardCamera()
    {
        foreach (GameObject gameObject in otherMailItems)
        {
            Destroy(gameObject);
        }
        movingToFocusPoint = true;
        startingPoint = transform.localPosition;
        letterAnimationState = LetterAnimationState.MovingTowardCamera;
    }

    /// <summary>
    /// Advances and clamps the hover timer, samples the hover curve at that raw time, and moves
    /// from startingPoint toward the letter's first position expressed in the main camera's local
    /// space.
    /// </summary>
    private void HandleLateralMovement(float timerAdjustment)
    {
        if (cameraPosition == Vector3.zero)
        {
            cameraPosition = Camera.main.transform.InverseTransformPoint(transform.position);
        }
        hoverTowardsCameraTimer += timerAdjustment;
        hoverTowardsCameraTimer = Mathf.Clamp(hoverTowardsCameraTimer, 0f, hoverTowardsCameraTimerMax);
        
        float curveVal = hoverAnimationCurve.Evaluate(hoverTowardsCameraTimer);
        
        transform.localPosition = startingPoint + ((cameraPosition - startingPoint) * curveVal);
    }

    /// <summary>
    /// Set by pointer focus; HandleUpdate also sets it directly when a controller is active.
    /// </summary>
    public override void HandleFocusStart()
    {
        focussed = true;
    }

    public override void HandleFocusEnd()
    {
        focussed = false;
    }
}
