/*
 * Drives position, rotation, scale and sprite colour from one AnimationCurve, each as a start
 * value plus the curve value times a delta. Initialize captures the start values for the enabled
 * channels once, from Awake. StartForwardAnimation or StartBackwardAnimation resets the transform
 * to those values and restarts the timer. LateUpdate advances the timer, mirrors it for backward
 * play, and ends a one-shot curve at its last key by snapping to the end and invoking onEnd. Any
 * other curve keeps animating, following its wrap modes, unless FinishAnimation is called.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class WorldObjectAnimate : MonoBehaviour
{
    public AnimationCurve curve;

    float animationTimer;
    float animationTimerMax;

    public bool animateOnEnable;

    public bool animateOnPause;

    public bool animatePosition;
    public Vector3 positionDelta;
    public bool worldPosition;
    Vector3 startPosition;

    public bool animateRotation;
    public Vector3 rotationDelta;
    Vector3 startRotation;
    public float rotationFactor = 1;

    public bool animateScale;
    public Vector3 scaleDelta;
    Vector3 startScale;

    public bool animateColour;
    public Color finalColour;
    Color startingColour;

    public UnityEvent onEnd;

    bool oneShot;
    bool reverse;

    SpriteRenderer spriteRenderer;

    bool animating;
    bool initialized;

    void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Start values are captured only for the channels enabled at that moment; pass force to
    /// capture them again after moving the object or enabling a channel.
    /// </summary>
    public void Initialize(bool force = false)
    {
        if (initialized && !force)
        {
            return;
        }

        if (animatePosition)
        {
            if (worldPosition)
            {
                startPosition = transform.position;
            }
            else
            {
                startPosition = transform.localPosition;
            }
        }

        if (animateRotation)
        {
            startRotation = transform.localEulerAngles;
        }

        if (animateScale)
        {
            startScale = transform.localScale;
        }

        if (animateColour)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            startingColour = spriteRenderer.color;
        }

        animationTimerMax = curve.keys[curve.keys.Length - 1].time;
        // Only these post-wrap modes end the animation, so Loop or PingPong curves never reach
        // FinishAnimation from LateUpdate.
        oneShot = curve.postWrapMode == WrapMode.Once || curve.postWrapMode == WrapMode.ClampForever || curve.postWrapMode == WrapMode.Default;

        initialized = true;
    }

    void OnEnable()
    {
        if (animateOnEnable)
        {
            StartForwardAnimation();
        }
    }

    void LateUpdate()
    {
        if (animating == false)
        {
            return;
        }

        // While the game is paused the timer doesn't advance, so the animation resumes where it
        // stopped.
        if (GameStateManager.gameState == GameStateManager.GameState.Paused && !animateOnPause)
        {
            return;
        }

        animationTimer += Time.deltaTime;

        var deltaTime = animationTimer;

        if (reverse)
        {
            // Backward play mirrors the time: with a last key at 1 and 0.2 seconds elapsed, the
            // curve is read at 0.8.
            deltaTime = animationTimerMax - animationTimer;
        }

        // Curves that don't end get times past the last key and rely on the curve's wrap mode for
        // their values.
        if (!oneShot || (oneShot && animationTimer < animationTimerMax))
        {
            Animate(deltaTime);
        }

        if (oneShot && animationTimer >= animationTimerMax)
        {
            FinishAnimation();
        }
    }

    void Animate(float timer)
    {
        if (animatePosition)
        {
            float animatePositionValue = curve.Evaluate(timer);

            if (worldPosition)
            {
                transform.position = startPosition + (animatePositionValue * positionDelta);
            }
            else
            {
                transform.localPosition = startPosition + (animatePositionValue * positionDelta);
            }

        }

        if (animateRotation)
        {
            // rotationFactor speeds up only the rotation's curve time, and 0 is treated as 1: a
            // factor of 2 at 0.5 seconds reads the curve at 1.
            float animateRotationFactor = rotationFactor != 0 ? timer * rotationFactor : timer;
            float animateRotationValue = curve.Evaluate(animateRotationFactor);
            transform.localEulerAngles = startRotation + (animateRotationValue * rotationDelta);
        }

        if (animateScale)
        {
            float animateScaleValue = curve.Evaluate(timer);
            transform.localScale = startScale + (animateScaleValue * scaleDelta);
        }

        if (animateColour)
        {
            // Color.Lerp clamps its factor to 0..1, so curve values outside that range don't
            // overshoot the colours.
            spriteRenderer.color = Color.Lerp(startingColour, finalColour, curve.Evaluate(timer));
        }
    }

    public void FinishAnimation()
    {
        // Snaps every channel to the curve's end, or to its start in reverse, even when called
        // before the timer finishes.
        Animate(reverse ? 0 : curve.keys.Last().time);

        if (onEnd != null)
        {
            onEnd.Invoke();
        }

        animating = false;
    }

    public void StartForwardAnimation()
    {
        reverse = false;
        StartAnimation();
    }

    public void StartBackwardAnimation()
    {
        reverse = true;
        StartAnimation();
    }

    public void ResetAnimation()
    {
        Initialize();

        if (animatePosition)
        {
            if (worldPosition)
            {
                transform.position = startPosition;
            }
            else
            {
                transform.localPosition = startPosition;
            }
        }

        if (animateRotation)
        {
            transform.localEulerAngles = startRotation;
        }

        if (animateScale)
        {
            transform.localScale = startScale;
        }

        if (animateColour)
        {
            spriteRenderer.color = startingColour;
        }
    }

    void StartAnimation()
    {
        animating = true;

        // This is worked out again on each start, so changes to the curve's keys after Initialize
        // take effect.
        animationTimerMax = curve.keys[curve.keys.Length - 1].time;

        animationTimer = 0;

        if (animatePosition)
        {
            if (worldPosition)
            {
                transform.position = startPosition;
            }
            else
            {
                transform.localPosition = startPosition;
            }
        }

        if (animateRotation)
        {
            transform.localEulerAngles = startRotation;
        }

        if (animateScale)
        {
            transform.localScale = startScale;
        }
    }
}
