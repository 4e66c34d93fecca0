/*
 * Scales an object from the scale it had when first initialised toward finalSize along an
 * animation curve. It can start whenever the object is enabled, and it freezes while the game is
 * paused unless animateOnPause is set.
 */
using UnityEngine;

public class BasicScaleAnimate : MonoBehaviour {
    public AnimationCurve curve;
    private float animationTimer;
    private float animationTimerMax;

    public Vector3 finalSize;
    private Vector3 startingScale;
    private Vector3 sizeDelta;
    public bool animateOnEnable;
    public bool animateOnPause;
    private bool animate;
    private bool initialized = false;
    private void Awake () {
        Initialize();
    }

    private void Initialize() {
        // The starting scale is captured only once, so re-enabling mid-animation doesn't take an
        // in-between scale as the new start.
        if (initialized) return;
        startingScale = transform.localScale;
        initialized = true;
    }

    private void OnEnable () {
        Initialize();

        if (animateOnEnable) StartAnimation ();
    }

    private void Update () {
        if (GameStateManager.gameState == GameStateManager.GameState.Paused && !animateOnPause) return;
        if (animate) {
            animationTimer += Time.deltaTime;
            float curveValue = curve.Evaluate (animationTimer);
            // A curve value of 0 keeps the starting scale and 1 reaches finalSize: from (1,1,1) to
            // (2,2,2), a value of 0.5 gives (1.5,1.5,1.5). Nothing stops the animation when the
            // curve ends; later samples follow the curve's wrap mode until StopAnimation is
            // called.
            transform.localScale = startingScale + (sizeDelta * curveValue);
        }
    }

    public void StartAnimation () {
        Initialize();
        animate = true;
        animationTimerMax = curve.keys[curve.keys.Length - 1].time;
        animationTimer = 0;
        // The delta is recomputed on every start, so a changed finalSize takes effect at the next
        // start.
        sizeDelta = finalSize - startingScale;
    }

    public void ResetToDefaultSize() {
        Initialize();
        transform.localScale = startingScale;
    }

    public void StopAnimation () {
        animate = false;
    }


}
