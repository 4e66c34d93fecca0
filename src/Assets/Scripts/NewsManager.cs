/*
 * Drives a slide-out news side panel that stays hidden until unlocked, opens on a right trigger
 * press or when the cursor enters a collider, and closes on trigger release or cursor exit.
 * Opening rebuilds the scrolling list from ChangeCardPriceManager's phone events for the current
 * turn, hides the hover sections and bounties, and stores the controller selection. Closing
 * reverses these steps, refreshes the unseen-event dot and restores focus. The twitterUnlocked and
 * twitterOpen flags gate both paths, and short timers toggle anchorToggler after each change.
 */
using System.Collections.Generic;
using System.Linq;
using KkUtilities;
using TMPro;
using static Types;
using UnityEngine;

public class NewsManager : MonoBehaviour
{
    public GameObject uiParent;

    public GameObject twitterNewsEvent;

    public GameObject anchor;
    public GameObject anchorToggler;
    public GameObject notificationDot;
    public List<GameObject> hoverOpenSections;

    public ScrollContainerLogic twitterEventsParent;

    public BasicTranslation twitterAnimation;
    public bool cursorInCollider;

    public UIElementAnimate newsNotification;

    PauseManager pauseManager;
    InputManager inputManager;

    bool initialized;
    bool twitterOpen;
    bool twitterUnlocked;
    bool twitterTournamentEventsUnlocked;

    #region properties

    /// <summary>
    /// Setting this shows or hides the anchor at once and, on unlock, starts the notification
    /// animation. OpenTwitter and CloseTwitter both check this value before doing anything else.
    /// </summary>
    public bool TwitterUnlocked
    {
        get => twitterUnlocked;
        set
        {
            twitterUnlocked = value;
            anchor.SetActive(value);

            if (twitterUnlocked)
                ToggleTwitterNotification(true);
        }
    }

    public bool TwitterTournamentEventsUnlocked
    {
        get => twitterTournamentEventsUnlocked;
        set => twitterTournamentEventsUnlocked = value;
    }

    public bool TwitterOpen
    {
        get => twitterOpen;
        set => twitterOpen = value;
    }

    #endregion

    /// <summary>
    /// The anchor appears only when it is both requested and unlocked, and the dot is refreshed
    /// each time it appears; a false toggle hides it whatever the unlock state.
    /// </summary>
    public void ToggleTwitterButton(bool toggle)
    {
        if (toggle && twitterUnlocked)
        {
            anchor.SetActive(true);
            UpdateNotification();
        }
        else
            anchor.SetActive(false);
    }

    /// <summary>
    /// The dot is lit when at least one phone event still has seen set to false; an empty event
    /// list turns it off.
    /// </summary>
    void UpdateNotification()
    {
        notificationDot.SetActive(ManagerUtility.GetManager<ChangeCardPriceManager>().GetPhoneEvents().Any(e => !e.seen));
    }

    #region monobehaviour

    void Awake()
    {
        pauseManager = ManagerUtility.GetManager<PauseManager>();
        inputManager = ManagerUtility.GetManager<InputManager>();

        // While twitterUnlocked is still false, this call returns at the unlock check, so it only
        // closes a panel that is already unlocked and open.
        CloseTwitter(false);
    }

    private void Start()
    {
        TimerUtility.AddTimer(1, () => UpdateNotification());
    }

    void Update()
    {
        // A trigger press opens the panel only when the game is not paused and the current UI
        // state allows side menus.
        if (inputManager.GetRightTriggerDown()
            && !pauseManager.paused
            && ManagerUtility.GetManager<UIStateManager>().CanOpenSideMenus())
            OpenTwitter(false);

        // On release, the panel closes when a controller is active or the cursor is outside the
        // collider. With a mouse hovering inside the collider, it stays open until CloseTwitter is
        // called from the collider.
        if (inputManager.GetRightTriggerUp())
        {
            if (ManagerUtility.GetManager<ControllerManager>().controllerActive || !cursorInCollider)
                CloseTwitter(false);
        }
    }

    #endregion

    void Initialize()
    {
        twitterAnimation.SetFinalPosition();

        initialized = true;
    }

    /// <summary>
    /// Collider calls are ignored while a controller is active. cursorInCollider is recorded before
    /// the already-open check, so hovering over an open panel still marks the cursor as inside,
    /// which the trigger-release check in Update relies on.
    /// </summary>
    public void OpenTwitter(bool fromCollider)
    {
        if (fromCollider
            && ManagerUtility.GetManager<ControllerManager>().controllerActive)
            return;

        if (!TwitterUnlocked)
            return;

        if (fromCollider)
            cursorInCollider = true;

        if (TwitterOpen)
            return;

        // Don't open if the current state hides the tab
        if (ManagerUtility.GetManager<UIStateManager>().CurrentState.hideTwitterTab)
            return;

        SlideTwitterOut();
        ToggleTwitterNotification(false);

        ManagerUtility.GetManager<AcceptedBountiesUiManager>().ToggleBounties(false, true);
        ToggleHoverOpenSections(false);

        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("SideBarOpen");

        uiParent.SetActive(true);

        List<GlobalEvent> eventsToRender = ManagerUtility.GetManager<ChangeCardPriceManager>().GetPhoneEvents();

        int currentTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;

        // Delete the existing children first
        foreach (Transform child in twitterEventsParent.scrollingSectionObject.transform)
            Destroy(child.gameObject);

        // Destroy takes effect only at the end of the frame, so the old entries are detached here
        // to remove them from the transform at once; otherwise DetermineGridValues below would
        // still count them.
        twitterEventsParent.scrollingSectionObject.transform.DetachChildren();

        eventsToRender.ForEach((GlobalEvent eventToRender) =>
        {
            RenderGlobalEvent(currentTurn, eventToRender);
        });

        // Grid values are computed only after every event has been added, so the layout covers the
        // full new list.
        twitterEventsParent.DetermineGridValues(true);
        twitterEventsParent.DisableScrolling();

        // Set after SlideTwitterOut, which starts the forward animation only while TwitterOpen is
        // still false.
        TwitterOpen = true;

        ManagerUtility.GetManager<AcceptedBountiesUiManager>().ToggleNotiCircle(false);
        ManagerUtility.GetManager<CardsForSaleManager>().SideAnchorStatesChanged(); // Tell cards-for-sale manager to adjust icon states

        ManagerUtility.GetManager<ControllerManager>().StoreCurrentSelectable();

        // The toggler is hidden after a 0.01 delay, and CloseTwitter restores it after 0.02.
        TimerUtility.AddTimer(0.01f, () =>
        {
            anchorToggler.SetActive(false);
        });
    }

    void ToggleHoverOpenSections(bool toggle)
    {
        foreach (GameObject obj in hoverOpenSections)
            obj.SetActive(toggle);
    }

    /// <summary>
    /// Initialize runs once, on the first open, and snaps the animation to its final position
    /// before the first forward animation.
    /// </summary>
    void SlideTwitterOut()
    {
        if (!initialized)
            Initialize();

        if (!TwitterOpen)
            twitterAnimation.StartForwardAnimation();
    }

    /// <summary>
    /// forceClose skips the trigger-held and hideTwitterTab checks but not the unlock and open
    /// checks. A collider exit is ignored while the right trigger is still held.
    /// </summary>
    public void CloseTwitter(bool fromCollider, bool forceClose = false)
    {
        if (fromCollider
            && ManagerUtility.GetManager<ControllerManager>().controllerActive)
            return;

        // Return early if not unlocked
        if (!TwitterUnlocked)
            return;

        if (!TwitterOpen)
            return;

        if (!forceClose & fromCollider && inputManager.GetRightTrigger())
            return;

        if (!forceClose && ManagerUtility.GetManager<UIStateManager>().CurrentState.hideTwitterTab)
            return;

        // The dot is refreshed here so that it reflects events marked seen while the panel was
        // open.
        UpdateNotification();

        uiParent.SetActive(false);

        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("SideBarClose");

        ToggleTwitterNotification(false);
        ToggleHoverOpenSections(true);

        // Show laptop focus button if opened for the first time
        if (ManagerUtility.GetManager<GameTurnManager>().CurrentTurn == 1)
        {
            // On turn 1, the laptop focus object is enabled once any phone event has been seen.
            if (ManagerUtility.GetManager<ChangeCardPriceManager>().GetPhoneEvents().Any(o => o.seen))
                ManagerUtility.GetManager<RoomFocusManager>().ToggleFocussableObject(true, RoomFocusManager.FocussableObjectType.Laptop);
        }

        TwitterOpen = false;

        // Restores the toggler to match the unlock state after a 0.02 delay.
        TimerUtility.AddTimer(0.02f, () =>
        {
            anchorToggler.SetActive(twitterUnlocked);
        });

        ManagerUtility.GetManager<AcceptedBountiesUiManager>().ToggleNotiCircle(true);
        ManagerUtility.GetManager<CardsForSaleManager>().SideAnchorStatesChanged(); // Tell cards-for-sale manager to adjust icon states

        // Update the highlight blocker here because there may be sides open
        // that were blocking highlight dots on closing.. and now won't
        if (ManagerUtility.GetManager<InputManager>().GetInputType() == ControlUtility.InputDto.InputType.Controller)
            ManagerUtility.GetManager<UIStateManager>().ToggleBlockerForHighlightDots(this, false);

        if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
            ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(this, false);

        // Refocus
        ManagerUtility.GetManager<ControllerManager>().RefocusStoredSelectable();
        // In either dialogue state, the default dialogue button is focused after the stored
        // selectable is restored.
        if (ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.DialogueState ||
            ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.GuiseppeDialogueState)
            ManagerUtility.GetManager<Yarn.Unity.DialogueUI>().RefocusDefaultDialogueButton();
    }

    /// <summary>
    /// Turning on resets the animation, restarts it from the beginning and unpauses it; turning off
    /// only hides the object.
    /// </summary>
    public void ToggleTwitterNotification(bool toggle)
    {
        if (toggle)
        {
            newsNotification.gameObject.SetActive(true);
            newsNotification.ResetState();
            newsNotification.StartAnimation();
            newsNotification.Paused = false;
        } else
        {
            newsNotification.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When a controller is active, the event is marked seen before SetupElement, so the element is
    /// built as already seen. On turn 1 outside the Demo environment, an unseen event enables the
    /// first-day tip 1.2 after its first animation finishes, while a seen one enables it right
    /// away. Assigning onAnimationFinished replaces any listener that was already there.
    /// </summary>
    public void RenderGlobalEvent(int currentTurn, GlobalEvent eventToRender)
    {
        // Controller nav messes some stuff up, just set these to seen
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
        {
            eventToRender.seen = true;
        }

        GameObject renderedTwitterEvent = Instantiate(twitterNewsEvent);
        ZenneTix.TwitterPriceEventHandler eventHandler = renderedTwitterEvent.GetComponent<ZenneTix.TwitterPriceEventHandler>();

        eventHandler.SetupElement(currentTurn, eventToRender);
        // Passing false keeps the prefab's local position, rotation and scale under the scrolling
        // section.
        renderedTwitterEvent.transform.SetParent(twitterEventsParent.scrollingSectionObject.transform, false);

        if (KkUtilities.EnvironmentUtility.environment != KkUtilities.EnvironmentUtility.Environment.Demo && currentTurn == 1)
        {
            if (!eventToRender.seen)
            {
                UnityEngine.Events.UnityEvent eventFinished = new UnityEngine.Events.UnityEvent();
                eventFinished.AddListener(() =>
                {
                    TimerUtility.AddTimer(new TimerUtility.Timer(1.2f, eventHandler.EnableFirstDayTip));
                });
                eventHandler.twitterAnimations[0].onAnimationFinished = eventFinished;
            } else
                eventHandler.EnableFirstDayTip();
        }
    }
}
