/*
 * Moves an object along startingOffset by an animation curve, from startingPosition at curve 0 to
 * startingPosition + startingOffset at curve 1, forward or reversed. A non-looping run fires
 * onTranslationFinished and an optional global sound on the frame the timer passes the curve's
 * last key. On later frames it destroys or disables the object if asked. The SetFinalPosition
 * overloads derive the start and offset from the current position before a run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class BasicTranslation : MonoBehaviour {
    private Vector3 finalPositon;
    private Vector3 startingPosition;
    public Vector3 startingOffset;
    public AnimationCurve curve;
    private float curveTimer;
    private float timerMax;
    private bool animate;
    private bool reverse;
    public bool animateOnEnable;
    public bool destroyOnEnd;
    public bool disableOnEnd;
    private bool looping;
    public string endingSound = "";

    public float randomizeStartAmount = 0.8f; // 0 no randomize, 1 max randomize

    public UnityEvent onTranslationFinished;

    private void Start () {
        // A curve set to loop past its end never finishes, so the end event, sound, destroy and
        // disable never happen.
        looping = curve.postWrapMode == WrapMode.Loop;
    }
    private void OnEnable () {
        if (animateOnEnable) {
            looping = curve.postWrapMode == WrapMode.Loop;
            StartForwardAnimation ();
        }
    }
    private void Update () {
        if (animate) {
            if (looping || curveTimer < timerMax) {
                curveTimer += Time.deltaTime;
                float curveTimeSample = curveTimer;
                // Reverse reads the curve from its last key back toward its start.
                if (reverse) curveTimeSample = timerMax - curveTimer;
                float curveValue = curve.Evaluate (curveTimeSample);
                transform.localPosition = startingPosition + (startingOffset * curveValue);
                // This branch runs only once, because on the next frame the timer check fails and
                // control goes to the end-of-run branch.
                if (!looping && curveTimer >= timerMax) {
                    onTranslationFinished?.Invoke();
                    if (endingSound != "") {
                        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound(endingSound);
                    }
                }
            } else {
                if (destroyOnEnd) {
                    Destroy (gameObject);
                }

                if (disableOnEnd) {
                    gameObject.SetActive (false);
                }
            }

        }
    }

    public void StartForwardAnimation (float curveTimerStart = 0) {
        reverse = false;
        StartAnimation (curveTimerStart);
    }

    public void StartReverseAnimation (float curveTimerStart = 0) {
        reverse = true;
        StartAnimation (curveTimerStart);
    }

    private void StartAnimation (float curveTimerStart) {
        animate = true;
        curveTimer = 0;
        // Run (to make sure) position is correct in case it's asked for straight away
        float curveTimeSample = curveTimer;
        if (reverse) curveTimeSample = timerMax - curveTimer;
        float curveValue = curve.Evaluate (curveTimeSample);
        transform.localPosition = startingPosition + (startingOffset * curveValue);
        timerMax = curve.keys[curve.keys.Length - 1].time;
        curveTimer = curveTimerStart;
        // Pulls the timer below zero by a random amount to stagger objects. With a one-second
        // curve and the default 0.8, the run is delayed by up to 1.25 seconds, and during that
        // delay the curve is sampled before its first key.
        if (randomizeStartAmount > 0.001f) curveTimer -= RandomUtility.Range(0, timerMax/randomizeStartAmount);

    }

    public void StopAnimation () {
        animate = false;
    }

    public void ResetToStartingPosition () {
        transform.localPosition = startingPosition;
    }

    public void SetFinalPosition () {
        finalPositon = transform.localPosition;
        // Treats the current position as the destination and moves the object back by the offset
        // so the run starts there.
        startingPosition = finalPositon - startingOffset;
        transform.localPosition = startingPosition;
    }

    public void SetFinalPosition (Vector3 position) {
        startingPosition = transform.localPosition;
        finalPositon = position;
        // The current position becomes the start: at (0,0,0) with a target of (0,2,0), the offset
        // is (0,2,0).
        startingOffset = finalPositon - startingPosition;
    }
}
