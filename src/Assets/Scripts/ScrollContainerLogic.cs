/*
 * Runs a vertically scrolling container around a GridLayoutGroup with a fixed column count. Mouse
 * wheel input builds up a goal that HandleScrollMovement turns into movement each LateUpdate, and
 * the scrollbar can also be dragged to place the section directly. Controller navigation links
 * each grid button to its neighbours and scrolls when the focused button leaves a screen band.
 * DetermineGridValues, run on every enable, works out how far the section may travel and starts a
 * staggered appear animation for the active children, which AnimateAppearingItems plays from
 * parallel per-item lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneTix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ScrollContainerLogic : MonoBehaviour
{
    public bool resetToDefaultValuesOnEnable = true;

    [NonSerialized]
    public GameObject inputManagerObject;
    public GameObject scrollingSectionObject;
    public GameObject gridLayoutObject;
    /// <summary>
    /// Set by trigger events from a collider tagged Cursor; wheel input counts only while this is
    /// true.
    /// </summary>
    public bool mouseInside = false;

    public RectTransform scrollBar;

    public bool animateItems = true;
    public bool animateItemChildPositions;
    public bool animateItemScales = true;
    /// <summary>
    /// When there are more active children than this, the appear animation is dropped and the items
    /// are snapped to their final state.
    /// </summary>
    public int maxItemsToAnimateFor = 1000;

    public Vector3 animationPositionOffset = Vector3.zero;
    public float itemTimerOffset = .03f;
    /// <summary>
    /// Fractions of screen height that bound where a controller-focused item may sit before the
    /// container scrolls toward it.
    /// </summary>
    public float minYScreenProportionForMask;
    public float maxYScreenProportionForMask;
    /// <summary>
    /// Turns a screen fraction into a scroll goal; a value of 0 is replaced by 1 in Awake.
    /// </summary>
    public float containerScrollCorrectionFactor;

    public AnimationCurve animationForAppearingItems;

    /// <summary>
    /// These lists are indexed together per animating item. itemFinalPositions is filled only when
    /// child positions are animated, so it can be shorter than the others.
    /// </summary>
    private List<float> itemTimers;
    private List<Vector3> itemMaxSizes;
    private List<Vector3> itemFinalPositions;
    private List<Transform> itemsInSection;

    /// <summary>
    /// Wheel scale, lerp factor toward the goal (1 means the step jumps straight to the goal), and
    /// the divisor that shrinks the goal each frame.
    /// </summary>
    private float scrollAcceleration=800f;
    private float scrollLerp = 1f;
    private float scrollDeceleration = 1.18f;

    private InputManager inputManager;
    private CursorManager cursorManager;

    private Rigidbody2D rb;
    private BoxCollider2D collider;

    private RectTransform scrollingSection;
    private Vector3 scrollingSectionDefaultPosition;

    private Vector2 scrollbarPositionAtMouseDown;
    /// <summary>
    /// Distance scrolled, 0 at the top and scrollMax at the bottom.
    /// </summary>
    private float currentScrollPosition;
    private float currentScrollAmount;
    private float goalScrollAmount;
    private float scrollMax;
    /// <summary>
    /// How far the scrollbar handle can travel downward.
    /// </summary>
    private float bottomScrollbarPosition;
    private bool draggingScrollbar;
    private bool initialized = false;

    private float timeSinceOnScrollInvoked = 0f;
    private const float maxTimeToInvokeOnScroll = .05f;

    public UnityEvent onScroll;

    /// <summary>
    /// Adds a kinematic Rigidbody2D and a trigger BoxCollider2D the size of this RectTransform, so
    /// the cursor's collider produces the trigger callbacks that set mouseInside.
    /// </summary>
    private void Awake()
    {
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Kinematic;
        }
        if (collider == null){
            collider = gameObject.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            collider.size = GetComponent<RectTransform>().rect.size;
        }

        if(containerScrollCorrectionFactor == 0f)
        {
            containerScrollCorrectionFactor = 1f;
        }
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.CompareTag("Cursor"))
        {
            mouseInside = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other) {
        if (other.gameObject.CompareTag("Cursor")) 
        {
            mouseInside = false;
        }
    }

    /// <summary>
    /// Resets only when already initialized, because ResetToDefaultValues needs the section
    /// reference that the first Initialize fetches.
    /// </summary>
    private void OnEnable() {
        if (initialized && resetToDefaultValuesOnEnable)
        {
            ResetToDefaultValues();
        }
        Initialize();
        DetermineGridValues();
    }

    private void OnDisable()
    {
        ClampAnimationToEnd();
    }

    /// <summary>
    /// Pushing every timer to float.MaxValue makes the next pass set each item to full size and its
    /// final position and then drop it from the lists.
    /// </summary>
    private void ClampAnimationToEnd()
    {
        //clamp the animation. This is to ensure that disabling doesnt cause issues
        for(int i = 0; i < itemTimers.Count; i++)
        {
            itemTimers[i] = float.MaxValue;
        }
        AnimateAppearingItems();
    }

    /// <summary>
    /// The first call captures the section's default position; later calls return at once.
    /// </summary>
    private void Initialize()
    {
        if (initialized)
        {
            return;
        }
        if(inputManager == null)
        {
            inputManager = ManagerUtility.GetManager<InputManager>();
        }
        cursorManager = ManagerUtility.GetManager<CursorManager>();

        if(scrollingSection == null)
        {
            SetDefaultValues();
        }
        else if(resetToDefaultValuesOnEnable){
            ResetToDefaultValues();
        }
        initialized = true;
    }

    /// <summary>
    /// scrollMax is rows × cell height + bottom padding − the section's sizeDelta height. With 10
    /// items in 3 columns (4 rows), 100 px cells, 20 px padding and a 300 px section, scrollMax is
    /// 120. A grid that fits gives 0, which resets the position and hides the scrollbar. Any
    /// constraint other than a fixed column count throws, since rows are derived from columns.
    /// </summary>
    public void DetermineGridValues(bool animate = true)
    {
        Initialize();
        if (animate)
        {
            SetUpAnimationForGridItems();
        }

        GridLayoutGroup grid = gridLayoutObject.GetComponent<GridLayoutGroup>();

        if(grid.constraint != GridLayoutGroup.Constraint.FixedColumnCount)
        {
            throw new Exception("Grid layout should be constrained by column count");
        }

        float rowCount = GetRowCount();

        //calucalte the height of the grid
        float gridHeight = rowCount * grid.cellSize.y;
        gridHeight += Mathf.Abs(grid.padding.bottom);

        gridHeight -= scrollingSection.sizeDelta.y;

        scrollMax = gridHeight;
        if (scrollMax < 0)
        {
            scrollMax = 0;
            ResetToDefaultValues();
        }

        if (scrollBar != null)
        {
            scrollBar.gameObject.SetActive(!(scrollMax == 0));
        }

        if (animate)
        {
            AnimateAppearingItems();
        }
        
    }

    private int GetRowCount(bool onlyCountDirectionalSelectables = false)
    {
        int elements = GetElementCount();
        if (onlyCountDirectionalSelectables)
        {
            elements = GetDirectionalElementsInScrollingSection().Count;
        }

        // Rounds up so a partial row still counts: 7 items in 3 columns give 3 rows.
        return Mathf.CeilToInt(elements / (GetColumnCount()*1f));
    }

    private int GetColumnCount()
    {
        GridLayoutGroup grid = gridLayoutObject.GetComponent<GridLayoutGroup>();
        return grid.constraintCount;
    }

    /// <summary>
    /// Links buttons using 1-based positions. With 3 columns and 7 buttons, button 4 starts a row
    /// (4 % 3 == 1), so it gets no left link; it links right to 5, up to 1 and down to 7. Button 7
    /// both starts the last row and is last, so it only links up to 4. A single column never gets
    /// left or right links.
    /// </summary>
    public void SetupDirectionalControllerSelection(bool focusFirstElement = true)
    {
        var directionalElements = GetDirectionalElementsInScrollingSection();

        int columnCount = GetColumnCount();
        
        int elementCount = directionalElements.Count;

        for (int i = 0; i < elementCount; i++)
        {
            //clear existing values
            directionalElements[i].leftSelectionObject = null;
            directionalElements[i].rightSelectionObject = null;
            directionalElements[i].upSelectionObject = null;
            directionalElements[i].downSelectionObject = null;

            var objectIndex = i + 1;

            bool needsLeftItem = (objectIndex % columnCount != 1) && columnCount != 1;
            bool needsRightItem = (objectIndex % columnCount != 0) && objectIndex != elementCount && columnCount != 1;
            bool needsUpItem = ((objectIndex - columnCount) >= (1));
            bool needsDownItem = ((objectIndex + columnCount) <= (elementCount));
            
            if (needsLeftItem)
            {
                directionalElements[i].leftSelectionObject = directionalElements[i - 1];
            }
            if (needsRightItem)
            {
                directionalElements[i].rightSelectionObject = directionalElements[i + 1];
            }
            if (needsUpItem)
            {
                directionalElements[i].upSelectionObject = directionalElements[i - columnCount];
            }
            if (needsDownItem)
            {
                directionalElements[i].downSelectionObject = directionalElements[i + columnCount];
            }

            directionalElements[i].SetScrollManager(this);
        }

        if (focusFirstElement)
        {
            var element = directionalElements.FirstOrDefault();
            if (element != null)
            {
                // The first button is focused after a short timer rather than immediately.
                TimerUtility.AddTimer(.01f, () => ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(element));
            }
        }
    }

    /// <summary>
    /// Points toSet down at the first button and the first row up at toSet. When everything fits on
    /// one row, the last index is the button count minus one, so 2 buttons in 3 columns link only
    /// indices 0 and 1.
    /// </summary>
    public void SetUpDirectionalForFirstRow(DirectionalSelectableForController toSet)
    {
        var directionalElements = GetDirectionalElementsInScrollingSection();

        if(directionalElements.Count == 0)
        {
            return;
        }

        int rowCount = GetRowCount(true);
        int columnCount = GetColumnCount()-1;
        if(rowCount == 1)
        {
            columnCount = directionalElements.Count-1;
        }

        toSet.downSelectionObject = directionalElements[0];
        for(int i = 0; i <= columnCount; i++)
        {
            directionalElements[i].upSelectionObject = toSet;
        }
    }

    /// <summary>
    /// With 7 buttons in 3 columns there are 3 rows, so the start index is 6.
    /// </summary>
    public void SetDownDirectionalForFinalRow(DirectionalSelectableForController toSet)
    {
        var directionalElements = GetDirectionalElementsInScrollingSection();

        if (directionalElements.Count == 0)
        {
            return;
        }

        int rowCount = GetRowCount(true);
        int columnCount = GetColumnCount();

        int startIndex = (rowCount - 1) * columnCount;

        toSet.upSelectionObject = directionalElements[startIndex];
        for (int i = startIndex; i < directionalElements.Count; i++)
        {
            directionalElements[i].downSelectionObject = toSet;
        }
    }

    /// <summary>
    /// Takes at most one focusable directional button per grid child and logs an error when a child
    /// has several. Children without one are skipped, so list positions can differ from child
    /// positions.
    /// </summary>
    private List<GenericUIButton> GetDirectionalElementsInScrollingSection()
    {
        var buttons = new List<GenericUIButton>();

        foreach (Transform child in gridLayoutObject.transform)
        {
            var childButtons = child.GetComponentsInChildren<GenericUIButton>().ToList().FindAll(b => b.isDirectionalSelectable && b.canBeFocussed);
            if(childButtons.Count > 1)
            {
                Debug.LogError($"{child.gameObject.name}: too many possible buttons!");
            }

            var childButton = childButtons.FirstOrDefault();
            if (childButton != null)
            {
                buttons.Add(childButton);
            }
        }
        return buttons;
    }

    /// <summary>
    /// Positions are compared as fractions of screen height. Below the band the goal turns
    /// negative, which raises the section so the item moves up into view; above the band the goal
    /// turns positive. E.g. min 0.2, an item at 0.1 and a factor of 500 give a goal of -50. Inside
    /// the band the goal is left as it is and keeps decaying.
    /// </summary>
    public void CheckIfNeedingToScrollForDirectionalSelection(ZenneTix.DirectionalSelectableForController selectable)
    {
        var screenSize = ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize();
        
        //Go down
        if(selectable.transform.position.y / screenSize.y < minYScreenProportionForMask)
        {
            float distanceBelow = Mathf.Abs(minYScreenProportionForMask - selectable.transform.position.y / screenSize.y);
            goalScrollAmount = -(distanceBelow * containerScrollCorrectionFactor);
        }

        //Go up
        if(selectable.transform.position.y / screenSize.y > maxYScreenProportionForMask)
        {
            float distanceAbove = Mathf.Abs(maxYScreenProportionForMask - selectable.transform.position.y / screenSize.y);
            goalScrollAmount = distanceAbove * containerScrollCorrectionFactor;
        }
    }

    /// <summary>
    /// Gives each active child a timer starting below zero, staggered by itemTimerOffset, so with
    /// 0.03 the timers reach zero 0.03, 0.06 and 0.09 s later. The deferred check counts active
    /// children again and, if there are more than maxItemsToAnimateFor, snaps the recorded items to
    /// their final state and empties the lists.
    /// </summary>
    private void SetUpAnimationForGridItems()
    {
        int elementCount = 0;
        itemTimers = new List<float>();
        itemMaxSizes = new List<Vector3>();
        itemFinalPositions = new List<Vector3>();
        itemsInSection = new List<Transform>();

        int itemTimerCount = 0;
        foreach (Transform child in gridLayoutObject.transform)
        {
            if (child.gameObject.activeSelf)
            {
                elementCount++;

                if (animateItems)
                {
                    float defaultTimer = -itemTimerOffset * elementCount;
                    itemTimers.Add(defaultTimer);
                    
                    itemMaxSizes.Add(child.localScale);

                    if (animateItemChildPositions)
                    {
                        itemFinalPositions.Add(GetObjectToAnimateFromItem(child.gameObject).transform.localPosition);
                    }

                    itemsInSection.Add(child);
                    
                    itemTimerCount++;
                }
            }
        }

        //call this on a timer to ensure everything is correct
        TimerUtility.AddTimer(.001f, () =>
        {
            //Recount to ensure we know how many items there should be
            int acutalElementCount = 0;
            foreach (var element in gridLayoutObject.transform)
            {
                if (((Transform)element).gameObject.activeSelf)
                {
                    acutalElementCount++;
                }
            }

            if (acutalElementCount > maxItemsToAnimateFor)
            {
                for (int i = 0; i < itemTimers.Count; i++)
                {
                    if (animateItemScales)
                    {
                        itemsInSection[i].transform.localScale = itemMaxSizes[i];
                    }
                    if (animateItemChildPositions)
                    {
                        GetObjectToAnimateFromItem(itemsInSection[i].gameObject).transform.localPosition = itemFinalPositions[i];
                    }
                }

                itemsInSection = new List<Transform>();
                itemTimers = new List<float>();
                itemMaxSizes = new List<Vector3>();
            }
        });
    }

    /// <summary>
    /// Uses the item's first child, so each item needs at least one child when child positions are
    /// animated.
    /// </summary>
    private GameObject GetObjectToAnimateFromItem(GameObject input)
    {
        return input.transform.GetChild(0).gameObject;
    }

    private int GetElementCount()
    {
        int elementCount = 0;
        foreach (var element in gridLayoutObject.transform)
        {
            if (((Transform)element).gameObject.activeSelf)
            {
                elementCount++;
            }
        }
        return elementCount;
    }

    /// <summary>
    /// With scrollMax at 0, HandleScrollMovement returns at once; scrollBar must be assigned when
    /// this is called.
    /// </summary>
    public void DisableScrolling()
    {
        scrollBar.gameObject.SetActive(false);
        scrollMax = 0;
    }

    public void ResetToDefaultValues()
    {
        scrollingSection.localPosition = scrollingSectionDefaultPosition;
        currentScrollPosition = 0;
        goalScrollAmount = 0;
    }
    private void SetDefaultValues()
    {
        scrollingSection = scrollingSectionObject.GetComponent<RectTransform>();
        scrollingSectionDefaultPosition = scrollingSection.localPosition;

        if(scrollBar != null)
        {
            // The handle's travel is the section height minus the scrollbar's width.
            bottomScrollbarPosition = scrollingSection.rect.height - scrollBar.rect.width;
        }
    }

    /// <summary>
    /// Wheel input and eased movement are skipped if HandleScrollbarDrag ran since the last
    /// LateUpdate. The flag is cleared here every time, so dragging has to call HandleScrollbarDrag
    /// every frame.
    /// </summary>
    void LateUpdate()
    {
        timeSinceOnScrollInvoked += Time.deltaTime;

        if (!draggingScrollbar)
        {
            HandleScrollInput();
            HandleScrollMovement();
        }
        draggingScrollbar = false;
        AnimateAppearingItems();
    }

    /// <summary>
    /// Needs a curve with at least one key. Each item's curve value scales its recorded size and
    /// moves its first child from animationPositionOffset (value 0) to its final position (value
    /// 1). Once a timer passes the last key, the item is set to its final state and removed.
    /// </summary>
    private void AnimateAppearingItems()
    {
        if (itemTimers.Count <= 0 || !(animationForAppearingItems?.keys?.Length > 0))
        {
            return;
        }

        List<int> indexesToRemove = new List<int>();
        var maxTime = animationForAppearingItems.keys.Last().time;

        //only do this if there is supposed to be an animation
        for (int i = 0; i < itemTimers.Count; i++)
        {
            itemTimers[i] += Time.deltaTime;

            float scale = animationForAppearingItems.Evaluate(itemTimers[i]);

            if (animateItemScales)
            {
                itemsInSection[i].transform.localScale = itemMaxSizes[i] * scale;
            }
            
            if (animateItemChildPositions)
            {
                var offset = itemFinalPositions[i] - animationPositionOffset;
                GetObjectToAnimateFromItem(itemsInSection[i].gameObject).transform.localPosition = itemFinalPositions[i] - (offset) * (1 - scale);
            }

            //if we reach the end of the animation, stop the animation
            if (itemTimers[i] > maxTime)
            {
                if (animateItemScales)
                {
                    itemsInSection[i].transform.localScale = itemMaxSizes[i];
                }
                if (animateItemChildPositions)
                {
                    GetObjectToAnimateFromItem(itemsInSection[i].gameObject).transform.localPosition = itemFinalPositions[i];
                }
                indexesToRemove.Add(i);
            }
        }

        //remove the indexes at the end, and in reverse order
        for(int i = indexesToRemove.Count-1; i >= 0; i--)
        {
            int index = indexesToRemove[i];
            itemsInSection.RemoveAt(index);
            itemTimers.RemoveAt(index);
            itemMaxSizes.RemoveAt(index);
            // itemFinalPositions is empty unless child positions are animated, hence the bound
            // check.
            if (index < itemFinalPositions.Count)
            {
                itemFinalPositions.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// While selection is held, moves the handle by the cursor's vertical movement. It then clamps
    /// the handle between 0 and -bottomScrollbarPosition and places the section at the same
    /// fraction of scrollMax. A handle at -100 of 400 gives 0.25, so with scrollMax 120 the section
    /// sits at 30. onScroll fires on every call, without throttling.
    /// </summary>
    public void HandleScrollbarDrag()
    {
        draggingScrollbar = true;
        if (inputManager.GetSelectionHold())
        {
            Vector2 result = scrollBar.anchoredPosition;
            result.y += cursorManager.GetCursorMovement().y;

            scrollBar.anchoredPosition = result;
        }

        onScroll.Invoke();

        //clamp it up
        Vector2 newBarPos = scrollBar.anchoredPosition;
        newBarPos.y = Mathf.Clamp(newBarPos.y, -bottomScrollbarPosition, 0);
        scrollBar.anchoredPosition = newBarPos;

        //move the scrolling section according to our scroll bar position
        float scrollPropotion = Mathf.Abs(newBarPos.y / bottomScrollbarPosition);

        //variable to hold info about where the section is
        Vector3 sectionPosition = scrollingSection.localPosition;
        sectionPosition.y = scrollPropotion * scrollMax;
        scrollingSection.localPosition = sectionPosition;

        currentScrollPosition = sectionPosition.y;
    }

    /// <summary>
    /// Adds wheel × deltaTime × 800 to the goal, so -1 at 60 fps adds about -13.3; nothing is added
    /// while the cursor is outside.
    /// </summary>
    private void HandleScrollInput()
    {
        //if our mouse is actually inside the container
        if (mouseInside)
        {
            //if we scroll up
            if (inputManager.GetScrollAmount() < 0)
            {
                goalScrollAmount += inputManager.GetScrollAmount() * Time.deltaTime * scrollAcceleration;
            }
            //if we scroll down
            if (inputManager.GetScrollAmount() > 0)
            {
                goalScrollAmount += inputManager.GetScrollAmount() * Time.deltaTime * scrollAcceleration;
            }
        }
    }
    /// <summary>
    /// With scrollLerp at 1, the step equals the goal. A step that would pass either end is pulled
    /// 80% of the way toward the step that lands exactly on that end: at position 10, a step of 30
    /// becomes 14, ending at -4. Dividing the goal by 1.18 each frame makes it fade, e.g. 100,
    /// 84.7, 71.8.
    /// </summary>
    private void HandleScrollMovement()
    {
        if (scrollMax == 0)
        {
            return;
        }

        Vector3 scrollPosition = scrollingSection.localPosition;

        currentScrollAmount = Mathf.Lerp(currentScrollAmount, goalScrollAmount, scrollLerp);

        //clamp it at the max and min
        if (currentScrollPosition - currentScrollAmount < 0)
        {
            currentScrollAmount = Mathf.Lerp(currentScrollAmount, currentScrollPosition, .8f);
        }
        else if (currentScrollPosition - currentScrollAmount > scrollMax)
        {
            currentScrollAmount = Mathf.Lerp(currentScrollAmount, -(scrollMax - currentScrollPosition), .8f);
        }

        //yeah do the scrolling woo
        currentScrollPosition -= currentScrollAmount;
        scrollPosition.y -= currentScrollAmount;

        // Throttled to once per 0.05 s, and only while the section is actually moving.
        if(timeSinceOnScrollInvoked > maxTimeToInvokeOnScroll && Mathf.Abs(currentScrollAmount) > float.Epsilon)
        { 
            onScroll.Invoke();
            timeSinceOnScrollInvoked = 0f;
        }

        goalScrollAmount /= scrollDeceleration;

        scrollingSection.localPosition = scrollPosition;

        HandleScrollbarMovement(currentScrollPosition / scrollMax);
    }

    /// <summary>
    /// A proportion of 0 puts the handle at the top and 1 puts it at -bottomScrollbarPosition.
    /// </summary>
    private void HandleScrollbarMovement(float scrollProportion)
    {
        if (scrollBar == null)
        {
            return;
        }

        Vector2 result = scrollBar.anchoredPosition;
        result.y = bottomScrollbarPosition * scrollProportion * -1;
        scrollBar.anchoredPosition = result;
    }
}
