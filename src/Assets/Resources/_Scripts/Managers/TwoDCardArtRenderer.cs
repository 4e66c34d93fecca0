/*
 * Shows a card's art sprite sized to the aspect of the goal size, and shifts and scales it through
 * artOffset. Offsets are fractions of the art size, multiplied by the current size factor and
 * added to the position artOffset had when any of these methods was first called.
 */
using UnityEngine;
using UnityEngine.UI;

public class TwoDCardArtRenderer : MonoBehaviour
{
    public Transform artOffset;
    public RectTransform rt;
    public Image image;

    Vector2 artSize;
    Vector2 artStartingPosition;
    Vector2 artGoalSize = new Vector2(713.8f, 854);

    bool initialized;

    float currentSizeFactor = 1;

    public void SetCardArt(Sprite spriteToSet)
    {
        Initialize();

        image.sprite = spriteToSet;
        Vector2 rtSize = ImageUtility.ScaleVectorToAspect(new Vector2(spriteToSet.rect.width, spriteToSet.rect.height), artGoalSize);
        rt.sizeDelta = rtSize;
        artSize = rt.sizeDelta;
    }

    public void SetArtSizeFactor(float factor)
    {
        Initialize();

        artOffset.localScale = new Vector3(factor, factor, factor);
        currentSizeFactor = factor;
    }

    public void SetXOffset(float offset)
    {
        Initialize();

        Vector3 pos = artOffset.localPosition;
        // Set the art and the size factor first: with artSize 700 wide, factor 2 and offset 0.1, x
        // moves 140 from the start, but before SetCardArt artSize is zero and nothing moves.
        pos.x = artStartingPosition.x + (artSize.x * offset * currentSizeFactor);
        artOffset.localPosition = pos;
    }
    
    public void SetYOffset(float offset)
    {
        Initialize();

        Vector3 pos = artOffset.localPosition;
        pos.y = artStartingPosition.y + (artSize.y * offset * currentSizeFactor);
        artOffset.localPosition = pos;
    }

    void Initialize()
    {
        if (initialized)
        {
            return;
        }

        artStartingPosition = artOffset.localPosition;

        initialized = true;
    }

}
