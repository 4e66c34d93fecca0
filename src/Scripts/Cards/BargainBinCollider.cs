/*
 * Lets the player drop a dragged physical card into the bargain bin, by mouse release or by
 * controller selection. A controller user can also press back while focused to cancel the drag.
 * saleTimer, advanced each update, limits mouse sales to one per 0.2 seconds. Each sale resets the
 * timer, stops the drag and ends focus.
 */
using UnityEngine;
using KkUtilities;
using UnityEngine.EventSystems;

public class BargainBinCollider : WorldCollider
{
    public GameObject highlightRing;
    public WorldObjectAnimate highlightRingScaleUp;

    private UIStateManager uIStateManager;
    /// <summary>
    /// Starts at 10 so the first sale isn't held back by the 0.2-second limit.
    /// </summary>
    private float saleTimer = 10;
    private const float minTimeBetweenSales = 0.2f;
    
    public override void HandleAwake()
    {
        base.HandleAwake();

        uIStateManager = ManagerUtility.GetManager<UIStateManager>();
    }
    
    public override void HandleSelection()
    {
        base.HandleSelection();

        // On a controller, a selection sells only while a card is being dragged.
        if (!cursorManager.draggingPhysicalCard || !controllerManager.controllerActive)
        {
            return;
        }
        
        AddCardToBargainBin();
    }

    public override void HandleFocusUpdate()
    {
        base.HandleFocusUpdate();

        if (!controllerManager.controllerActive)
        {
            // On a mouse, a sale happens if a card was dropped last frame, or a card is dragged
            // and selection was released, and more than 0.2s have passed since the last sale. For
            // example, a drop 0.1s after a sale is ignored.
            if (!cursorManager.droppedCardLastFrame && (!cursorManager.draggingPhysicalCard || !inputManager.GetSelectionUnpressed()) || saleTimer <= minTimeBetweenSales) return;

            AddCardToBargainBin();
            return;
        }

        // On a controller, pressing back while dragging cancels the drag and returns to the room
        // state instead of selling.
        if (!(cursorManager.draggingPhysicalCard && inputManager.GetPressingBack()))
        {
            return;
        }
        
        cursorManager.StopDraggingPhysicalCard();
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        ManagerUtility.GetManager<CancelDragIconManager>().DisableIcon();
        ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(ManagerUtility.GetManager<OwnedCardsUIManager>(), false);
        EndFocus();
    }

    private void AddCardToBargainBin()
    {
        ManagerUtility.GetManager<BargainBinManager>().CardAddedToBargainBin(cursorManager.currentlyDraggingCard);
        highlightRing.SetActive(false);
        saleTimer = 0;
        ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(ManagerUtility.GetManager<OwnedCardsUIManager>(), false);
        ManagerUtility.GetManager<CancelDragIconManager>().DisableIcon();
        ManagerUtility.GetManager<CursorManager>().StopDraggingPhysicalCard();
        EndFocus();
    }

    public override void HandleDirectionalFocus()
    {
        base.HandleDirectionalFocus();
        
        // Pressing up from the bin goes back to the sale stand that was focused last.
        upSelectionObject = ManagerUtility.GetManager<CardsForSaleManager>().lastFocussedStand;
    }
    
    public override void HandleFocusStart()
    {
        base.HandleFocusStart();

        if (cursorManager.draggingPhysicalCard)
        {
            highlightRing.SetActive(true);
            ManagerUtility.GetManager<CancelDragIconManager>().SetPosition(ManagerUtility.GetManager<CursorManager>().CurrentCamera.WorldToScreenPoint(transform.position));
        }
        
        highlightRingScaleUp.Initialize(false);
        highlightRingScaleUp.StartForwardAnimation();
    }

    public override void HandleFocusEnd()
    {
        base.HandleFocusEnd();

        highlightRing.SetActive(false);
    }

    public override void HandleUpdate()
    {
        base.HandleUpdate();
        saleTimer += Time.deltaTime;
    }
}
