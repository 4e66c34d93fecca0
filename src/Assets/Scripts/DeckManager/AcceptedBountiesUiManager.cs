/*
 * Drives the side panel of accepted bounties, opening and closing it from right-shoulder input or
 * from collider calls, and rebuilding its entries from the bounty board on each open.
 * ToggleBounties is the one gate every path goes through. It ignores requests while requests are
 * locked, while the UI state hides them, or when the panel is already in the asked-for state.
 * Otherwise it swaps the panel against the news tab, hover sections, card stand collider and
 * controller focus. Under controller input in the room state, the owned-cards panel opens and
 * closes alongside it.
 */
#region

using System.Collections.Generic;
using ZenneTix;
using static Types;
using UnityEngine;
using static ControlUtility;

#endregion

public class AcceptedBountiesUiManager : MonoBehaviour
{
    //Set in inspector
    public GameObject         hoverCloneParent;
    public BoxCollider        cardStandToDisableForBounties;
    public UIElementAnimate   leftTriggerIconAnimate;
    public List<GameObject>   hoverOpenSections;
    public GameObject         roomManagers;
    public BoxCollider2D      hoverCloseArea;
    public GameObject         bountyBoard;
    public GameObject         bountiesUI;
    public GameObject         bountiesScrollingSection;
    public GameObject         acceptedBountyPrefab;
    public GameObject         attributeBounty;
    public GameObject         bountyNotiCircle;
    public GameObject         newsTab;
    /// <summary>
    /// True while a collider-driven open is in effect; it stops the right-shoulder release in
    /// Update from closing a panel that the pointer opened.
    /// </summary>
    private                   bool cursorInCollider;
    private HoverCloseAnchor hoverCloseAnchor;
    private InputManager inputManager;
    private PauseManager pauseManager;
    private bool bountiesOpen;

    private AudioManager audioManager;
    private bool         triggerPressed;
    private bool initialized;

    private void Awake()
    {
        hoverCloseAnchor = hoverCloseArea.GetComponent<HoverCloseAnchor>();
        inputManager     = ManagerUtility.GetManager<InputManager>();
        audioManager     = ManagerUtility.GetManager<AudioManager>();
        pauseManager     = ManagerUtility.GetManager<PauseManager>();
    }

    private void Initialize()
    {
        
        initialized = true;
    }

    private void Update()
    {
        if (inputManager.GetRightShoulderDown() && !pauseManager.paused && ManagerUtility.GetManager<UIStateManager>().CanOpenSideMenus())
        {
            // ToggleBounties runs before triggerPressed is set, so the first shoulder open still
            // shows the left trigger hint unless the left trigger was pressed earlier. Once the
            // flag is set, later opens skip the hint.
            ToggleBounties(true, false);
            triggerPressed = true;
            
            // Under controller input in the room state, the owned-cards panel opens together with
            // the bounties. It closes again on shoulder release unless the left trigger is still
            // held or the game is paused.
            if (ManagerUtility.GetManager<BountyBoard>().RequestsUnlocked &&
                ManagerUtility.GetManager<ControllerManager>().controllerActive &&
                ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.RoomState)
            {
                ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(true, false, false, true);
            }
            
        }

        if (inputManager.GetLeftTriggerDown())
        {
            triggerPressed = true;
        }
        
        if (inputManager.GetRightShoulderUp() && !cursorInCollider)
        {
            ToggleBounties(false, false);

            if (ManagerUtility.GetManager<ControllerManager>().controllerActive && ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.RoomState && !ManagerUtility.GetManager<InputManager>().GetLeftTrigger() && !ManagerUtility.GetManager<PauseManager>().paused)
            {
                ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(false, false, false, true);
            }
        }
    }
    
    public bool GetBountiesOpen()
    {
        return bountiesOpen;
    }

    public void ToggleBounties(bool toggle, bool fromCollider, bool forceClose = false)
    {
        // Under controller input, collider hover and exit calls are ignored, so only the shoulder
        // button drives the panel.
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
            if (fromCollider)
                return;
        
        //Block if requests are locked
        if (!ManagerUtility.GetManager<BountyBoard>().RequestsUnlocked)
            return;
        
        //Block if we are supposed to for gameplay
        if(!forceClose && ManagerUtility.GetManager<UIStateManager>().CurrentState.hideRequests)
            return;
        
        //Check if the bounties are open already or not
        if (!forceClose)
        {
            if (bountiesOpen && toggle ||
                !bountiesOpen        && !toggle)
                return;
        }

        ManagerUtility.GetManager<NewsManager>().CloseTwitter(true);
        if (fromCollider)
            ToggleCursorInCollider(toggle);

        // Both this check and the open branch below read bountiesOpen before it is updated, so
        // they see the previous state. Moving the assignment above them would silence the close
        // sound and skip re-rendering.
        if (bountiesOpen && !toggle)
        {
            audioManager.PlayGlobalSound("SideBarClose");
        }

        
        //Disable the box collider
        cardStandToDisableForBounties.enabled = !toggle;

        // On open, this hides the left tray sections, rebuilds the entries, clears the
        // notification dot and stores the current controller selectable so the close path can
        // refocus it.
        if (toggle && !bountiesOpen)
        {
            ToggleHoverOpenSections(false);
            RenderBounties();
            bountyNotiCircle.GetComponent<NotificationCircle>().ToggleNotification(false);
            audioManager.PlayGlobalSound("SideBarOpen");
            ManagerUtility.GetManager<ControllerManager>().StoreCurrentSelectable();
            ManagerUtility.GetManager<CursorManager>().cardHoverClone.controllerHoldToFillRequest.SetActive(true);
            newsTab.SetActive(false);
        }

        bountiesOpen = toggle;
        
        bountiesUI.SetActive(bountiesOpen);

        hoverCloseArea.enabled = toggle;
        
        //Reset the hover close anchor if the menu is closing
        if (!toggle)
        {
            // On close, the anchor is reset to focussed with a zeroed timer, so the next open
            // starts from a fresh hover-close state.
            hoverCloseAnchor.focussed = true;
            hoverCloseAnchor.checkUnfocussedTimer = 0;
            
            //Turn on the left tray icons
            ToggleHoverOpenSections(true);

            ManagerUtility.GetManager<CancelDragIconManager>().DisableIcon();
            newsTab.SetActive(ManagerUtility.GetManager<BountyBoard>().RequestsUnlocked);
            
            // With controller input, any card being dragged is dropped and the owned cards close.
            // Focus on a CardOwnedButton is cleared before the stored selectable is refocused.
            if (ManagerUtility.GetManager<InputManager>().GetInputType() == InputDto.InputType.Controller)
            {
                ManagerUtility.GetManager<UIStateManager>().ToggleBlockerForHighlightDots(this, toggle);
                ManagerUtility.GetManager<CursorManager>().StopDraggingPhysicalCard();
                ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(false, false, false, true);
                
                if (ManagerUtility.GetManager<ControllerManager>().CurrentlyFocussedSelectable != null &&
                    ManagerUtility.GetManager<ControllerManager>().CurrentlyFocussedSelectable.GetType() ==
                    typeof(CardOwnedButton))
                    ManagerUtility.GetManager<ControllerManager>().ClearCurrentlyFocussedSelectable(true);
                ManagerUtility.GetManager<ControllerManager>().RefocusStoredSelectable(true);
            }

            if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
            {
                ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(this, toggle);
            }

            ManagerUtility.GetManager<ControllerManager>().RefocusStoredSelectable(false);
            ManagerUtility.GetManager<CursorManager>().cardHoverClone.controllerHoldToFillRequest.SetActive(false);

        }
        
        // The trigger hint animates only on opens before any trigger press, and is reset on every
        // close.
        if (toggle)
        {
            if (!triggerPressed)
            {
                leftTriggerIconAnimate.enabled = true;
                leftTriggerIconAnimate.StartAnimation();
            }
        }
        else
        {
            leftTriggerIconAnimate.enabled = false;
            leftTriggerIconAnimate.ResetState();
        }

        // The notification dot shows only while the panel is closed. CardsForSaleManager is told
        // after every change that gets past the guards.
        ToggleNotiCircle(!toggle);
        
        ManagerUtility.GetManager<CardsForSaleManager>().SideAnchorStatesChanged();
    }

    public void ToggleNotiCircle(bool toggle)
    {
        bountyNotiCircle.SetActive(toggle);
    }
    
    private void ToggleHoverOpenSections(bool toggle)
    {
        foreach (var element in hoverOpenSections)
        {
            element.SetActive(toggle);
        }
    }

    public void ToggleCursorInCollider(bool toggle)
    {
        cursorInCollider = toggle;
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so DetachChildren is needed to take the old
    /// entries out of the container at once. Without it they would still sit in its layout beside
    /// the new ones for this frame.
    /// </summary>
    public void RenderBounties()
    {
        //Clear the previously rendered bounties
        foreach (Transform transform in bountiesScrollingSection.transform)
        {
            Destroy(transform.gameObject);
        }

        bountiesScrollingSection.transform.DetachChildren();

        //Render the bounties from the bounty board
        RenderAttributeBounties();
    }

    private void RenderAttributeBounties()
    {
        List<AttributeBounty> attributeBounties =
            ManagerUtility.GetManager<BountyBoard>().GetAttributeBounties();
        
        List<AttributeBountyUIHandler> localAttributeBounties = new List<AttributeBountyUIHandler>();

        // One prefab instance is made per attribute bounty, in board order. SetParent with false
        // keeps the prefab's local layout instead of its world position.
        for (int i = 0; i < attributeBounties.Count; i++)
        {
            AttributeBounty attributeBounty = attributeBounties[i];
            GameObject attributeBountyGO = Instantiate(this.attributeBounty);
            
            AttributeBountyUIHandler attributeBountyUiHandler =
                attributeBountyGO.GetComponent<AttributeBountyUIHandler>();
            attributeBountyUiHandler.SetUpAttributeBountyUI(attributeBounty, bountyBoard);
            attributeBountyGO.transform.SetParent(bountiesScrollingSection.transform, false);
            localAttributeBounties.Add(attributeBountyUiHandler);
        }
        
        // If a card is being dragged with the controller when the list is rebuilt, the scheme
        // switches to fully action-driven. The scroll container two levels above the list then
        // sets up directional selection over the new entries.
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive &&
        ManagerUtility.GetManager<CursorManager>().draggingPhysicalCard)
        {
            ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
            bountiesScrollingSection.transform.parent.parent.GetComponent<ScrollContainerLogic>().SetupDirectionalControllerSelection(true);
        }
    }
}
