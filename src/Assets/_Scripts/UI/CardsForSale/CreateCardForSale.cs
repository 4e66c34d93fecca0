/*
 * Shows one counter stand's listing, where currentListing is null while the stand is empty.
 * AddCard and ClearStand fill and empty it, register the change with CardsForSaleManager and
 * switch the card, price, tag, remove-button and drag-text objects to match. Mouse drops arrive
 * through HandleFocusUpdate and controller selections through HandleSelection, and both lead to
 * PlaceDraggedCard or PlaceDraggedTag. Focusing a filled stand opens the shared hover clone, and
 * losing focus closes it.
 */
using TMPro;
using static Types;
using UnityEngine;

/// <summary>
/// One card stand on the shop counter: shows the card for sale with its price and an optional price tag.
/// Cards and tags are dropped onto it with the mouse, or placed with the controller while it is focussed.
/// </summary>
public class CreateCardForSale : WorldCollider
{
    public GameObject cardObject;
    public TextMeshPro priceText;
    public GameObject tagObject;
    public GameObject removeButton;
    public GameObject dragText;
    public GameObject canBeFocussedIndicator;

    /// <summary>
    /// Null means the stand is empty. AddTagToStand and RerenderListing read it without a check, so
    /// they need a card on the stand first.
    /// </summary>
    private CardStoreListing currentListing;

    public CardStoreListing CurrentListing => currentListing;

    public CardStoreListing GetListing()
    {
        return currentListing;
    }

    public void AddCard(PhysicalCard card, decimal price)
    {
        // A fresh listing is built on each call, and the price passed in is the one shown.
        // CardsForSaleManager is handed the listing together with this stand's object.
        currentListing = new CardStoreListing { card = card, price = price };
        ManagerUtility.GetManager<CardsForSaleManager>().UpdateListing(currentListing, gameObject);

        cardObject.SetActive(true);
        cardObject.GetComponent<WorldCardHandler>().SetCard(card);
        removeButton.SetActive(true);
        dragText.SetActive(false);
        RerenderListing();

        ManagerUtility.GetManager<CardsForSaleManager>().UpdateCardStandSelectables();
    }

    public void AddTagToStand(Tag tag)
    {
        // Needs a filled stand; PlaceDraggedTag returns early when the stand is empty, so it never
        // reaches here with a null listing.
        currentListing.SetTag(tag);
        RerenderListing();
    }

    public void RerenderListing()
    {
        priceText.text = ToTextUtilities.GetMoneyToString(currentListing.price);

        Tag tag = currentListing.GetTag();
        // Hiding the tag object when there is no tag keeps a tag from an earlier render off the
        // stand.
        tagObject.SetActive(tag != null);
        if (tag != null)
        {
            tagObject.GetComponent<WorldTagHandler>().RenderTag(tag, false);
        }
    }

    // reclaimTag gives the tag on the stand back to the player
    public void ClearStand(bool reclaimTag)
    {
        // With reclaimTag false the tag is only dropped with the listing, and TagManager is not
        // told that it has left the stand.
        if (reclaimTag && currentListing.GetTag() != null)
        {
            ManagerUtility.GetManager<TagManager>().ToggleTagOnStand(currentListing.GetTag(), false);
        }

        // Setting the listing to null is how the focus and drop handlers later tell that the stand
        // is empty. The drag text is not switched back on here.
        currentListing = null;
        cardObject.SetActive(false);
        priceText.text = "";
        tagObject.SetActive(false);
        removeButton.SetActive(false);

        ManagerUtility.GetManager<CardsForSaleManager>().UpdateCardStandSelectables();
    }

    public void ToggleDragText(bool toggle)
    {
        dragText.SetActive(toggle);
    }

    public override void HandleFocusStart()
    {
        base.HandleFocusStart();

        // No preview is shown for an empty stand or while a card or tag is being dragged.
        if (currentListing == null || cursorManager.draggingPhysicalCard || cursorManager.draggingTag)
        {
            return;
        }

        CardHoverCloneHandler hoverClone = ManagerUtility.GetManager<CardsForSaleManager>().hoverClone;
        hoverClone.StartFocus(currentListing.card, true, true, false, true);
        if (currentListing.GetTag() != null)
        {
            hoverClone.SetTag(currentListing.GetTag());
        }
    }

    public override void HandleFocusEnd()
    {
        base.HandleFocusEnd();

        if (currentListing != null)
        {
            ManagerUtility.GetManager<CardsForSaleManager>().hoverClone.EndFocus(currentListing.card);
        }
    }

    public override void HandleDirectionalFocus()
    {
        base.HandleDirectionalFocus();
        // Records this stand as the one the controller last moved to.
        ManagerUtility.GetManager<CardsForSaleManager>().lastFocussedStand = this;
    }

    // Mouse: the dragged card or tag is let go over the stand
    public override void HandleFocusUpdate()
    {
        base.HandleFocusUpdate();

        // While a controller is active, placement comes only through HandleSelection, so the same
        // drop is not placed twice.
        if (controllerManager.controllerActive)
        {
            return;
        }

        // Catches the release whether the cursor manager already ended the drag last frame or the
        // button comes up this frame. A card is checked before a tag, so a card drop wins if both
        // hold.
        if (cursorManager.droppedCardLastFrame || (cursorManager.draggingPhysicalCard && inputManager.GetSelectionUnpressed()))
        {
            PlaceDraggedCard();
        }
        else if (cursorManager.droppedTagLastFrame || (cursorManager.draggingTag && inputManager.GetSelectionUnpressed()))
        {
            PlaceDraggedTag();
        }
    }

    // Controller: the stand is selected while a card or tag is being placed
    public override void HandleSelection()
    {
        base.HandleSelection();

        if (cursorManager.draggingPhysicalCard)
        {
            PlaceDraggedCard();
        }
        else if (cursorManager.draggingTag)
        {
            PlaceDraggedTag();
        }
    }

    private void PlaceDraggedCard()
    {
        PhysicalCard card = cursorManager.currentlyDraggingCard;
        if (currentListing != null)
        {
            // A card already on the stand is taken off sale before it is replaced, so the stand
            // never holds two listings.
            ManagerUtility.GetManager<CardsForSaleManager>().RemoveCardFromSale(currentListing.card, true);
        }

        // The price comes from the card's id, condition and shiny flag; for example, a stand
        // holding a card priced 3.50 shows the text GetMoneyToString makes from 3.50.
        AddCard(card, CardPriceManager.GetCardPrice(card.card.id, card.condition, card.shiny));
        // The collection view is redrawn from the inventory's current collection-tab cards.
        ManagerUtility.GetManager<OwnedCardsUIManager>().RenderCards(ManagerUtility.GetManager<InventoryManager>().GetPlayerCardsInCollectionTab(), true);

        cursorManager.StopDraggingPhysicalCard();
        // Ends the drag and lifts the controller blocker that OwnedCardsUIManager holds for state
        // actions.
        ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(ManagerUtility.GetManager<OwnedCardsUIManager>(), false);
    }

    private void PlaceDraggedTag()
    {
        // A tag needs a card under it, so a drop on an empty stand does nothing and the tag stays
        // in the drag.
        if (currentListing == null)
        {
            return;
        }

        TagManager tagManager = ManagerUtility.GetManager<TagManager>();
        if (currentListing.GetTag() != null)
        {
            // The old tag is released before the new one is marked, so dropping the same tag again
            // ends with it marked as on the stand.
            tagManager.ToggleTagOnStand(currentListing.GetTag(), false);
        }

        Tag tag = cursorManager.currentlyDraggingTag;
        tagManager.ToggleTagOnStand(tag, true);
        AddTagToStand(tag);

        cursorManager.StopDraggingTag();
        ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(tagManager, false);
    }
}
