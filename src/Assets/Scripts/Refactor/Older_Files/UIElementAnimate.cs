#region

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;


#endregion

public class UIElementAnimate : MonoBehaviour
{
    //Public
    public AnimationCurve    curve;
    
    /// <summary>
    /// Pausing freezes the timer without resetting it, so unpausing resumes mid-curve.
    /// </summary>
    public bool Paused
    {
        get => paused;
        set => paused = value;
    }

    private void Awake()
    {
        Initialize();

        // The pause manager is only looked up in the cutscene scene; elsewhere only the global
        // game state can pause this.
        if (SceneUtility.currentScene == SceneUtility.Scene.Cutscene)
            pauseManager = ManagerUtility.GetManager<PauseManager>();
    }

    //Private

    //Runtime
    private float      animationTimerMax;
    /// <summary>
    /// Starts huge so a forward one-shot does nothing until SetUpAnimation resets the timer.
    /// </summary>
    private float      animationTimer              = float.MaxValue;
    private float      timeDilationFactor          = 1f;
    private RectTransform rt;
    private Image         image;

    /// <summary> Reference to the image for another graphic </summary>
    public Image alternateImageToUse;
    private bool          paused;
    public bool           useRawImage;
    private RawImage      rawImage;

    /// <summary>
    /// Captures the start scale, colour, position and rotation from the element's current state, so
    /// it must run before anything else moves or tints it. Position, rotation and colour are only
    /// captured if their flag is already set.
    /// </summary>
    public void Initialize()
    {
        rt = GetComponent<RectTransform>();
        startSize = rt.localScale;
        if(alternateImageToUse != null)
            image = alternateImageToUse;
        else
            image = GetComponent<Image>();
        
        if(useRawImage)
            rawImage = GetComponent<RawImage>();
        if (animateColour)
        {
            if (useRawImage)
                startingColour = rawImage.color;
            else
                startingColour = image.color;
        }
        
        if(animatePosition)
            startPosition = rt.localPosition;
        if(animateRotation)
            startRotation = rt.localEulerAngles;
        
        // Only a curve clamped forever after its last key finishes; with any other wrap mode the
        // timer keeps running and the curve loops per that mode.
        oneShot = curve.postWrapMode == WrapMode.ClampForever;

        initialized = true;
    }
    
    public bool dilateTime;
    public float minTimeDilationFactor;

    public float maxTimeDilationFactor;

    public bool offsetTime;
    public float timeOffsetAmount;

    public bool disableOnEnd;

    public bool destroyOnEnd;

    public bool animateOnEnable;
    //Scale
    public bool      animateScale;
    public Vector3      finalSize;
    private Vector3 startSize;
   private Vector3 sizeDelta;

    //Position
    public bool      animatePosition;
    public Vector3      positionDelta;
    private Vector3 startPosition;

    //Rotation
    public bool      animateRotation;
    public Vector3      rotationDelta;
    private Vector3 startRotation;

    //Colour
    public bool  animateColour;
    public Color finalColour;
    private Color startingColour;

    //Boolean to check whether this is a one shot or not
    public bool oneShot;

    /// <summary>
    /// Whether or not to animate even when the game is paused
    /// </summary>
    public bool animateOnPause;
    
    private bool initialized;
    
    //Runtime
    private bool reverse;
    private bool animating;

    private PauseManager pauseManager;


    private void OnEnable()
    {
        if (animateOnEnable)
        {
            StartAnimation();
            Animate();
        }
    }

    private void LateUpdate()
    {
        Animate();
    }
    /// <summary>
    /// Function to animate the UI elements.
    /// </summary>
    private void Animate()
    {
        //If we don't want to animate if the game pauser is paused, then leave the function
        if (!animateOnPause && (GameStateManager.gameState == GameStateManager.GameState.Paused || SceneUtility.currentScene == SceneUtility.Scene.Cutscene && pauseManager != null && pauseManager.paused))
        {
            return;
        }

        //If this object is supposed to be animating...
        if (animating && !paused)
        {
            //Lower than or greater than the max
            if (!oneShot
                || (!reverse && animationTimer < animationTimerMax)
                || (reverse && animationTimer > 0))
            {
                //Increase the animation timer by the slipped time
                animationTimer += Time.deltaTime * timeDilationFactor;
                //Evaluate the animation curve, using a different timer variable so we dont overwrite the main animation timer
                float fakeTimer = animationTimer;

                if (reverse)
                {
                    // Reverse plays the curve backwards: with a max of 0.5 and a timer of 0.2, the
                    // curve is read at 0.3.
                    fakeTimer = animationTimerMax - animationTimer;
                }
             
                
                var curveEvaluation = curve.Evaluate(fakeTimer);
                
                if (animateScale)
                {
                    rt.localScale = startSize + curveEvaluation * sizeDelta;
                }

                if (animateColour)
                {
                    if (useRawImage)
                        rawImage.color = Color.Lerp(startingColour, finalColour, curveEvaluation);
                    else
                        image.color = Color.Lerp(startingColour, finalColour, curveEvaluation);
                }

                if (animatePosition)
                {
                    rt.localPosition = startPosition + curveEvaluation * positionDelta;
                }

                if (animateRotation)
                {
                    rt.localEulerAngles = startRotation + curveEvaluation * rotationDelta;
                }

                

                //Once past the end of the curve, disable or destroy the object if requested
                if (fakeTimer > animationTimerMax)
                {
                    if (disableOnEnd)
                        gameObject.SetActive(false);
                    if (destroyOnEnd)
                        Destroy(gameObject);
                    
                }

                //Finish the animation
                if (oneShot)
                {
                    if ((!reverse && fakeTimer >= animationTimerMax) || (reverse && fakeTimer <= 0))
                        FinishAnimation();
                }
            }
        }
    }

    public void StopAnimation()
    {
        animating = false;
    }
    

    public UnityEvent onAnimationFinished;
    /// <summary> End the animation </summary>
    private void FinishAnimation()
    {
        animating = false;
        if (!reverse)
        {
            // Snaps to the last key's value, so the end state is exact even if the final frame
            // overshot the curve.
            var finalInfluence = curve.keys[curve.keys.Length - 1].value;
            //Set the final scale values
            rt.localScale = startSize + finalInfluence * sizeDelta;

            if (animateColour)
            {
                if (useRawImage)
                    rawImage.color = Color.Lerp(startingColour, finalColour, finalInfluence);
                else
                    image.color = Color.Lerp(startingColour, finalColour, finalInfluence);
            }

            if (animatePosition)
            {
                rt.localPosition = startPosition + finalInfluence * positionDelta;
            }

            if (animateRotation)
            {
                rt.localEulerAngles = startRotation + finalInfluence * rotationDelta;
            }
        }
        else
        {
            if (animateScale)
            {
                //Set the final scale values
                rt.localScale = startSize;
            }

            if (animateColour)
            {
                if (useRawImage)
                    rawImage.color = startingColour;
                else
                    image.color = startingColour;
            }

            if (animatePosition)
            {
                rt.localPosition = startPosition;
            }

            if (animateRotation)
            {
                rt.localEulerAngles = startRotation;
            }
        }

        onAnimationFinished?.Invoke();
    }

    /// <summary> Set the starting colour </summary>
    public void SetStartingColour(Color colour)
    {
        startingColour = colour;
    }
    
    /// <summary> Set the start size </summary>
    public void SetStartSize(Vector3 size)
    {
        startSize = size;
    }
    
    /// <summary> Reset the state of the object to the original state</summary>
    public void ResetState()
    {
        // Before Initialize the cached components are unset, so there is nothing to reset.
        if (!initialized)
        {
            return;
        }
        if (animateScale)
        {
            rt.localScale = startSize;
        }

        if (animateColour)
        {
            if (useRawImage)
                rawImage.color = startingColour;
            else
                image.color = startingColour;
        }

        if (animateRotation)
        {
            rt.localEulerAngles = startRotation;
        }

        if (animatePosition)
        {
            rt.localPosition = startPosition;
        }
    }

    /// <summary> Start animating the UI element </summary>
    public void StartAnimation()
    {
        // Restores the start values and recomputes the deltas before the first frame is evaluated.
        SetUpAnimation();
        reverse   = false;
        animating = true;
        
        //Animate straight away to stop a single frame with an incorrect animation running
        Animate();
    }
    
    public void StartReverseAnimation()
    {
        SetUpAnimation();
        reverse = true;
        animating = true;
        Animate();
    }
    
    private void SetUpAnimation()
    {
        if (!initialized)
        {
            Initialize();
        }
        //Figure out the maximum time for the animation by grabbing the last key on the AnimationCurve
        animationTimerMax = curve.keys[curve.keys.Length - 1].time;


        //Reset the timer to zero
        animationTimer = 0;
        
        if (offsetTime)
            animationTimer += timeOffsetAmount;

        if (animateScale)
        {
            rt.localScale = startSize;

            // For example, a start of (1,1,1) and a final size of (1.5,1.5,1) give a delta of
            // (0.5,0.5,0), so a curve value of 0.5 scales to (1.25,1.25,1).
            sizeDelta = finalSize - startSize;
        }

        if (animateColour)
        {
            if (useRawImage)
                rawImage.color = startingColour;
            else
                image.color = startingColour;
        }

        if (animatePosition)
        {
            rt.localPosition = startPosition;
        }

        if (animateRotation)
        {
            rt.localEulerAngles = startRotation;
        }

        if (dilateTime)
        {
            // A new random speed is rolled on every start, so repeated runs can differ in length.
            timeDilationFactor = RandomUtility.Range(minTimeDilationFactor, maxTimeDilationFactor);
        }

        
    }

    /// <summary> Skip ahead in time by a multiple of the time that it takes to finish </summary>
    public void SkipToPointInAnimation(float proportion)
    {
        // This uses the max from the last SetUpAnimation, so call it after starting. For example,
        // a max of 2 and a proportion of 0.5 set the timer to 1.
        animationTimer = animationTimerMax * proportion;
    }
}
