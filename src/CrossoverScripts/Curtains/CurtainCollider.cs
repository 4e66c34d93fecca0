/*
 * Lets the player drag the curtains wider or narrower. A drag that starts while this collider has
 * focus records the cursor's local x and the current curtain width. Each Update then scales both
 * curtain pivots together by the cursor's horizontal travel, clamped to the allowed range.
 */
using UnityEngine;

public class CurtainCollider : WorldCollider
{
    public GameObject leftCurtainPivot;
    public GameObject rightCurtainPivot;

    public bool leftCollider;

    private float minSize = 0.6f;
    private float maxSize = 2f;

    private float startingSize;
    private Vector3 cursorPosWhenClicked;
    
    private float cursorTranslationFactor = 0.0125f;
    
    private bool draggingCurtain = false;

    public override void HandleFocusUpdate()
    {
        HandleSelection();

        if (inputManager.GetDragStart())
        {
            draggingCurtain = true;
            cursorPosWhenClicked = ManagerUtility.GetManager<CursorManager>().cursorObject.transform.localPosition;
            startingSize = leftCurtainPivot.transform.localScale.x;
        }
    }

    void Update()
    {
        base.Update();

        if (draggingCurtain)
        {
            // On release the drag ends, but this frame's resize still applies.
            if (inputManager.GetSelectionUnpressed())
            {
                draggingCurtain = false;
            }
            
            // The offset is the leftward cursor travel scaled down, with the sign flipped for the
            // left collider. For example, the right collider with 40 units of leftward travel
            // gives 0.5. That adds 1.4 × 0.5 = 0.7, so a starting width of 1 becomes 1.7, then is
            // clamped to between 0.6 and 2.
            float newSize = cursorTranslationFactor * (cursorPosWhenClicked.x - ManagerUtility.GetManager<CursorManager>().cursorObject.transform.localPosition.x);

            if (leftCollider)
                newSize *= -1;
            
            newSize = startingSize + (maxSize - minSize) * newSize;
            newSize = Mathf.Clamp(newSize, minSize, maxSize);

            // Both pivots receive the left pivot's scale, with only x changed, so the curtains
            // stay symmetric.
            var size = leftCurtainPivot.transform.localScale;
            size.x = newSize;
            leftCurtainPivot.transform.localScale = size;
            rightCurtainPivot.transform.localScale = size;
        }
    }
}
