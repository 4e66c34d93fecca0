using UnityEngine;

/// <summary>
/// Animates a camera's field of view away from its default along a curve (the binder zooming in when its cover opens)
/// and back again.
/// </summary>
public class FovAnimator : MonoBehaviour
{
    public Camera animatedCamera;
    public float defaultFov;
    public float fovOffset;
    public AnimationCurve curve;

    private float curveTimer;
    private float timerMax;
    private bool animate;
    private bool reverse;

    private void Update()
    {
        if (!animate)
        {
            return;
        }

        curveTimer += Time.deltaTime;
        if (curveTimer >= timerMax)
        {
            curveTimer = timerMax;
            animate = false;
        }

        float curveTimeSample = reverse ? timerMax - curveTimer : curveTimer;
        animatedCamera.fieldOfView = defaultFov + fovOffset * curve.Evaluate(curveTimeSample);
    }

    public void StartForwardAnimation()
    {
        reverse = false;
        StartAnimation();
    }

    public void StartReverseAnimation()
    {
        reverse = true;
        StartAnimation();
    }

    private void StartAnimation()
    {
        timerMax = curve.keys[curve.keys.Length - 1].time;
        curveTimer = 0;
        animate = true;
    }

    public void StopAnimation()
    {
        animate = false;
    }

    public void ResetFOV()
    {
        animatedCamera.fieldOfView = defaultFov;
    }
}
