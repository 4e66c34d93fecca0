/*
 * Plays a curve-driven rotation on this transform. Each unpaused frame moves a timer by tiltSpeed
 * in the current direction and sets the local Euler angles to a stored base plus toRotate times
 * the curve value. The start methods arm the timer and set the direction. For a non-looping curve,
 * playback stops at either end and raises onAnimationFinish.
 */
using UnityEngine;
using UnityEngine.Events;

public class AmbientRotation : MonoBehaviour
{
    
    public float TiltTimer
    {
        get { return tiltTimer; }
        set { tiltTimer = value; }
    }

    public float tiltSpeed = 1f;
    private Vector3 defaultRotation;
    public Vector3 toRotate;
    public AnimationCurve tiltCurve;
    public bool randomizeStartTimer;
    public bool runOnPause;
    public UnityEvent onAnimationFinish;
    public bool animateOnAwake;
    
    private float tiltTimer;
    private float tiltTimerMax;
    private bool animate = false;
    private bool loop;
    private float direction = 1f;


    private void Awake()
    {
        // With Loop or PingPong the curve wraps past its last key, so the end checks in Update are
        // skipped and the timer runs on without a bound.
        loop = tiltCurve.postWrapMode == WrapMode.Loop || tiltCurve.postWrapMode == WrapMode.PingPong;
        defaultRotation = transform.localEulerAngles;
        // The last key's time is the curve's length, which is the end point for forward runs and
        // the start point for reverse runs.
        tiltTimerMax = tiltCurve.keys[tiltCurve.keys.Length - 1].time;
        if (animateOnAwake) StartForwardRotation();
    }

    public void StartForwardRotation() {
        if (randomizeStartTimer)
            TiltTimer = RandomUtility.Range(0f, 3f);
        else
            TiltTimer = 0;
        animate = true;
        direction = 1f;
    }

    public void SetDefaultRotation() {
        defaultRotation = transform.localEulerAngles;
    }
    
    public void StartReverseRotation() {
        animate = true;
        direction = -1f;
        TiltTimer = tiltTimerMax;
    }

    public void StopRotation()
    {
        animate = false; 
    }

    public void ResetToDefault()
    {
        transform.localEulerAngles = defaultRotation;
    }
    
    public float GetTimeLeft()
    {
        // Forward with a length of 2 and a timer of 0.5 gives 1.5. A reverse run counts down to 0,
        // so the timer itself is what remains.
        return direction == 1f ? tiltTimerMax - TiltTimer : TiltTimer;
    }
    
    private void Update()
    {
        
        if(GameStateManager.gameState == GameStateManager.GameState.Paused 
           && !runOnPause) return;
        
        if (animate)
        {
            if (loop || TiltTimer <= tiltTimerMax) 
            {
                TiltTimer += Time.deltaTime * tiltSpeed * direction;
                var tiltRotation = defaultRotation;
                // For example, toRotate (0,0,10) with a curve value of 0.5 adds 5 degrees to z on
                // top of the base rotation.
                tiltRotation += toRotate * tiltCurve.Evaluate(TiltTimer);
                transform.localEulerAngles = tiltRotation; 
                if (!loop)
                {
                    // Stops and fires the finish event once: when a forward run reaches the
                    // curve's length, or when a reverse run reaches 0.
                    if (tiltTimer >= tiltTimerMax || direction == -1f && tiltTimer <= 0f)
                    {
                        animate = false;
                        if (onAnimationFinish != null)
                            onAnimationFinish.Invoke(); 
                    }
                }
            }
        }
    }
}
