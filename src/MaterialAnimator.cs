/*
 * Scrolls the texture offset of this renderer's own material while animating, and can optionally
 * blend its base colour between two colours. A curve read at elapsed seconds sets both the scroll
 * speed and the blend amount. StartAnimation resets the offset and the timer, and StopAnimation
 * only halts updates and leaves the offset and colour where they are.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class MaterialAnimator : MonoBehaviour
{
    public AnimationCurve animationCurve;
    public bool offsetCurved;
    public bool colourAnimate;
    public Vector2 offsetAnimation;
    public Color startingColour;
    public Color endingColour;
    public bool animateOnEnable;
    private Color defaultColour;
    private float timer = 0;
    Vector2 offsetDefault;
    private bool animating = false;
    private Material mat;


    void Awake()
    {
        // Reading .material gives this renderer its own material instance, so the offset and
        // colour changes do not reach other objects that share the asset.
        mat = GetComponent<MeshRenderer>().material;
        offsetDefault = mat.GetTextureOffset("_BaseMap");
    }

    public void StopAnimation()
    {
        animating = false;
        timer = 0;
    }

    public void StartAnimation()
    {
        mat.SetTextureOffset("_BaseMap", offsetDefault);
        
        animating = true;
        timer = 0;
    }
    
    void Update()
    {
        if (animating)
        {
            timer += Time.deltaTime;
            float multiplier = animationCurve.Evaluate(timer);

            // With offsetCurved off, the scroll runs at a constant offsetAnimation units per
            // second, whatever the curve returns.
            AnimateOffset(offsetCurved ? multiplier : 1);

            if (colourAnimate)
            {
                Color colour = Color.Lerp(startingColour, endingColour, multiplier);
                mat.SetColor("_BaseColor", colour);
            }
        }
    }

    void AnimateOffset(float animationAmount)
    {
        Vector2 offset = mat.GetTextureOffset("_BaseMap");
        
        // The offset builds up frame by frame; for example, offsetAnimation (0.5, 0) at 60 fps
        // with a multiplier of 1 moves x by about 0.0083 each frame.
        offset += offsetAnimation * Time.deltaTime * animationAmount;
        
        mat.SetTextureOffset("_BaseMap", offset);

    }
}
