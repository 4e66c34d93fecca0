/*
 * Keeps the player's owned tags as a list with one entry per copy, and drives the tag side menu
 * that shows them. Awake numbers the tags list so each tag's Id equals its position, and the
 * rendering, sprite and colour lookups rely on tagSpots, tagSprites and tagColours being in that
 * same order. ToggleTagMenu opens or closes the menu from shoulder input in Update, from collider
 * hovers or from tag drags, swaps which scene objects are active and registers controller
 * blockers. Opening the menu re-renders the counts from ownedTags. ModifyOwnedTags adds or removes
 * copies and refreshes the notification count.
 */
using ZenneTix;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TagManager : MonoBehaviour
{
    /// <summary>
    /// Enabled only while the menu is open; its HoverCloseAnchor is reset on every close.
    /// </summary>
    public BoxCollider2D hoverCloseArea;
    public GameObject tagAnchor;
    public GameObject tagMenuParent;
    public GameObject cardOpenCollider;
    public GameObject taxParent;
    public RoomFocusManager roomFocusManager;
    public List<GameObject> elementsToToggleOnUnlock = new List<GameObject>();
    public List<GameObject> tagSpots = new List<GameObject>();
    public List<Tag> tags = new List<Tag>();
    public List<Sprite> tagSprites = new List<Sprite>();
    public List<Color> tagColours = new List<Color>();
    public GameObject hintBox;
    public NotificationCircle notiCircle;
    public TMPro.TextMeshProUGUI tagTip;
    InputManager inputManager;
    AudioManager audioManager;
    PauseManager pauseManager;
    ControllerManager controllerManager;
    HoverCloseAnchor hoverCloseAnchor;
    /// <summary>
    /// One entry per owned copy, so three copies of a tag appear three times; its Count is the
    /// number shown on notiCircle.
    /// </summary>
    List<Tag> ownedTags = new List<Tag>();
    /// <summary>
    /// Both cooldown timers grow by frame time in LateUpdate; an open or close request is ignored
    /// until the matching timer reaches its 0.01 s maximum.
    /// </summary>
    float openCooldownTimer;
    float openCooldownTimerMax = 0.01f;
    float closeCooldownTimer;
    float closeCooldownTimerMax = 0.01f;
    /// <summary>
    /// Set once a tag is placed on a card; it hides hintBox on later openings and is not cleared in
    /// this class.
    /// </summary>
    bool tagDraggedOntoCard;
    bool menuOpen;
    bool tagsUnlocked;
    public bool TagsUnlocked { get => tagsUnlocked; set => tagsUnlocked = value; }
    /// <summary>
    /// Set by collider-driven toggles; while it is true, releasing the shoulder button with a mouse
    /// does not close the menu.
    /// </summary>
    public bool cursorInCollider;

    private void Awake()
    {
        hoverCloseAnchor = hoverCloseArea.GetComponent<HoverCloseAnchor>();
        audioManager = ManagerUtility.GetManager<AudioManager>();
        inputManager = ManagerUtility.GetManager<InputManager>();
        controllerManager = ManagerUtility.GetManager<ControllerManager>();

        // Ids follow list order, so the third tag gets Id 2; RenderOwnedTags and the sprite and
        // colour lookups index by this.
        int tagIndex = 0;
        tags.ForEach(tag =>
        {
            tag.Id = tagIndex;
            tagIndex++;
        });
    }

    private void Start()
    {
        pauseManager = ManagerUtility.GetManager<PauseManager>();
    }

    public void AddStartingTags()
    {
        tags.ForEach(tag =>
        {
            if (tag.startingTag)
            {
                for (int i = 0; i < 1; i++)
                {
                    ModifyOwnedTags(tag, true);
                }
            }
        });
    }

    public void AddDebugTags()
    {
        tags.ForEach(tag =>
        {
            // Gives ten copies of every tag.
            for (int i = 0; i < 10; i++)
            {
                ModifyOwnedTags(tag, true);
            }            
        });
    }

    public void ToggleTagsUnlocked(bool unlocked)
    {
        elementsToToggleOnUnlock.ForEach(e => e.SetActive(unlocked));
        tagsUnlocked = unlocked;
    }

    public void UnlockTagsForFirstTime()
    {
        ToggleTagsUnlocked(true);
        PingNotification();
    }

    public bool TagsOpen()
    {
        return menuOpen;
    }

    /// <summary>
    /// Opens (toggle true) or closes the side menu. Guards run first: while a controller is active,
    /// collider hovers are ignored unless a tag is being dragged. Opening is refused during a
    /// selection hold or drag start, when the UI state hides tags, or inside the open cooldown.
    /// Closing is refused inside the close cooldown.
    /// </summary>
    public void ToggleTagMenu(bool toggle, bool fromCollider, bool fromDraggingTag = false)
    {
        if (!fromDraggingTag && fromCollider && ManagerUtility.GetManager<ControllerManager>().controllerActive)
        {
            return;
        }

        if (toggle)
        {
            if (ManagerUtility.GetManager<InputManager>().GetSelectionHold() || ManagerUtility.GetManager<InputManager>().GetDragStart())
            {
                return;
            }
        }

        if (toggle && !ManagerUtility.GetManager<UIStateManager>().CurrentState.showTags)
        {
            return;
        }

        if (toggle && openCooldownTimer < openCooldownTimerMax)
        {
            return;            
        }

        if (!toggle && closeCooldownTimer < closeCooldownTimerMax)
        {
            return;
        }

        if (fromCollider)
        {
            cursorInCollider = toggle;
        }

        // These activations run on every call that passes the guards, even when the menu is
        // already in the requested state; the block below runs only on a real change.
        tagAnchor.SetActive(!toggle);
        cardOpenCollider.SetActive(!toggle);
        tagMenuParent.SetActive(toggle);
        taxParent.SetActive(!toggle);
        roomFocusManager.canFocusRoom = !toggle;

        if (toggle && !menuOpen)
        {
            hintBox.SetActive(!tagDraggedOntoCard);

            audioManager.PlayGlobalSound("SideBarOpen");
            menuOpen = true;
            // Opening resets the close cooldown, so a close that arrives within 0.01 s of opening
            // is dropped.
            closeCooldownTimer = 0;
            RenderOwnedTags();

            if (ManagerUtility.GetManager<InputManager>().GetInputType() == ControlUtility.InputDto.InputType.Controller)
            {
                // Blockers are registered with this component and released by the matching call
                // with toggle false on close.
                ManagerUtility.GetManager<UIStateManager>().ToggleBlockerForHighlightDots(this, toggle);
            }

            if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
            {
                ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
                ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(this, toggle);
            }
            // The selection stored here is restored by RefocusStoredSelectable when the menu
            // closes.
            ManagerUtility.GetManager<ControllerManager>().StoreCurrentSelectable();
        }

        else if (!toggle && menuOpen)
        {
            menuOpen = false;
            audioManager.PlayGlobalSound("SideBarClose");

            if (ManagerUtility.GetManager<InputManager>().GetInputType() == ControlUtility.InputDto.InputType.Controller)
            {
                ManagerUtility.GetManager<UIStateManager>().ToggleBlockerForHighlightDots(this, toggle);
                ManagerUtility.GetManager<CursorManager>().HideTooltip();
            }

            // When the menu closes because a tag is being dragged, the state-action blocker is
            // left in place.
            if (ManagerUtility.GetManager<ControllerManager>().controllerActive && !fromDraggingTag)
            {
                ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(this, toggle);
            }
            ManagerUtility.GetManager<ControllerManager>().RefocusStoredSelectable(false);
        }
        hoverCloseArea.enabled = toggle;
        if (!toggle)
        {
            // Resets the anchor so its unfocus check starts again from zero when the area is next
            // enabled.
            hoverCloseAnchor.focussed = true;
            hoverCloseAnchor.checkUnfocussedTimer = 0;
        }
    }

    /// <summary>
    /// Rebuilds the menu from ownedTags. Every tag gets the tagSpots element at its position, set
    /// up with count 0, greyed and skipped by navigation. Then each owned copy increments the
    /// element at its Id. This needs at least as many tagSpots as tags.
    /// </summary>
    private void RenderOwnedTags()
    {
        List<TagUIElement> tagSpotsA = new List<TagUIElement>();
        // Sorting by Id makes the distinct list below start with the lowest owned Id, which gets
        // default focus; the field is replaced by a new list.
        ownedTags = ownedTags.OrderBy(o => o.Id).ToList();
        int tagSpotIndex = 0;
        foreach (Tag tag in tags)
        {

            TagUIElement element = tagSpots[tagSpotIndex].GetComponentInChildren<TagUIElement>();
            element.SetUpElement(tag, 0);
            element.GreyOutElement();
            element.skipOver = true;

            tagSpotsA.Add(element);
            tagSpotIndex++;
        }

        foreach (var tag in ownedTags)
        {
            // Example: owned copies with Ids 2, 2, 0 increment element 0 once and element 2 twice.
            tagSpotsA.ElementAtOrDefault(tag.Id).IncrementTagCopy();
        }

        // One entry per owned Id; only these elements become navigable.
        var list1 = ownedTags.GroupBy(tag => tag.Id).Select(grp => grp.First()).ToList();

        tagSpotIndex = 0;

        foreach (var tag in list1)
        {
            TagUIElement renderedElement = tagSpotsA.ElementAtOrDefault(tag.Id);
            renderedElement.skipOver = false;
            if (tagSpotIndex == 0)
            {
                // Deferred by a 0.01 s timer; only the first, lowest-Id owned element becomes the
                // state's default focus.
                TimerUtility.AddTimer(0.01f, () => ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(renderedElement));
            }

            tagSpotIndex++;
        }

        if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
        {
            tagTip.text = "Place onto a card for sale";
        } else
        {
            tagTip.text = "Drag onto a card for sale";
        }
    }

    /// <summary>
    /// Placing a tag on a card uses up one copy and records that a tag has been placed; taking it
    /// back returns one copy.
    /// </summary>
    public void ToggleTagOnStand(Tag tag, bool toggle)
    {
        if (toggle)
        {
            tagDraggedOntoCard = true;
            ModifyOwnedTags(tag, false);
        }
        else
        {
            ModifyOwnedTags(tag, true);
        }
    }

    public void ModifyOwnedTags(Tag tag, bool add)
    {
        if (add)
        {
            ownedTags.Add(tag);
        }
        else
        {
            // Removes only one copy, the first with the same Id. If none is owned, the list stays
            // unchanged but the count is still refreshed.
            var tagToRemove = ownedTags.FirstOrDefault(t => t.Id == tag.Id);
            if (tagToRemove != null)
            {
                ownedTags.Remove(tagToRemove);
            }
        }
        notiCircle.SetNumber(ownedTags.Count);
    }

    public void PingNotification()
    {
    }

    /// <summary>
    /// Returns the field itself. Changes made through it skip the notification update, and
    /// RenderOwnedTags later replaces the field with a new sorted list.
    /// </summary>
    public List<Tag> GetOwnedTags() 
    {
        return ownedTags;
    }

    /// <summary>
    /// Restarts the open cooldown, so ToggleTagMenu refuses to open for the next 0.01 s.
    /// </summary>
    public void StartOpenCooldownTimer()
    {
        openCooldownTimer = 0;
    }

    /// <summary>
    /// Hold-to-open: pressing the shoulder button opens the menu and releasing it closes it. With a
    /// mouse, a release while the cursor is inside the menu collider leaves it open. Nothing
    /// happens before tags are unlocked, while paused, or when the UI state hides tags or blocks
    /// side menus.
    /// </summary>
    void Update()
    {
        if (tagsUnlocked && !pauseManager.paused && ManagerUtility.GetManager<UIStateManager>().CurrentState.showTags && ManagerUtility.GetManager<UIStateManager>().CanOpenSideMenus())
        {
            if (inputManager.GetLeftShoulderDown())
            {
                ToggleTagMenu(true, false);
            }
            if (inputManager.GetLeftShoulderUp())
            {
                if ((!cursorInCollider || controllerManager.controllerActive))
                {
                    ToggleTagMenu(false, false);
                }
            }
        }        
    }

    private void LateUpdate()
    {
        // At 60 fps deltaTime is about 0.0167, above the 0.01 maximum, so a timer reset during a
        // frame has expired by the next frame's Update.
        openCooldownTimer += Time.deltaTime;
        closeCooldownTimer += Time.deltaTime;
    }

    public Sprite GetSpriteForTag(Tag tag)
    {
        // Because Awake set each Id to its position, this index equals the Id, and tagSprites must
        // be parallel to tags.
        int index = tags.FindIndex(t => (t.Id == tag.Id));
        return (tagSprites[index]);
    }

    public Color GetColourForTag(Tag tag)
    {
        // Same lookup as GetSpriteForTag; tagColours must be parallel to tags.
        int index = tags.FindIndex(t => (t.Id == tag.Id));
        return (tagColours[index]);
    }
}
