/*
 * Handles dropping a dragged physical card onto a binder slot. A drop is accepted in two cases: a
 * mint card with the same id as the slot's assigned card when the slot holds no physical card, or
 * a shiny mint copy replacing a non-shiny one. Any other drop shakes the slot. Accepting a card
 * moves it from inventory into the binder, enables the store-card collider, plays a page-turn
 * sound and runs the placement animation.
 */
using UnityEngine;

public class CardInBinderHandler : WorldCollider
{
    public GameObject whiteout;
    public GameObject heavyWhiteout;
    public GameObject cardFront;
    public BinderPageHandler binderPageHandler;

    public BasicTranslation shakeTranslation;
    public BasicTranslation placingTranslation;

    public GameObject cgiVictoryIndicator;

    public override void HandleFocusUpdate()
    {
        base.HandleFocusUpdate();

        // A drop counts when the cursor reports a card dropped last frame, or when a physical card
        // is being dragged and the selection input is released.
        if (cursorManager.droppedCardLastFrame ||
            (cursorManager.draggingPhysicalCard && inputManager.GetSelectionUnpressed()))
        {
            var cardToDrop = cursorManager.currentlyDraggingCard;
            TryAddCardToBinder(cardToDrop);
        }
    }

    public void TryAddCardToBinder(Types.PhysicalCard cardToDrop)
    {
        // Stays true unless an existing card is swapped back to inventory. The value is passed on
        // to binderPageHandler.AddCardToPage.
        var incrementCardsInBinder = true;
        var thisCard = GetComponent<WorldCardHandler>().GetCard();
        var thisPhysicalCard = GetComponent<WorldCardHandler>().GetPhysicalCard();
        var deny = false;

        // A slot with neither an assigned card nor a placed physical card accepts nothing.
        if (thisCard == null && thisPhysicalCard == null)
        {
            deny = true;
        }

        if (cardToDrop.condition != Types.CardCondition.Mint)
        {
            deny = true;
        }

        if (thisCard != null && cardToDrop.card.id != thisCard.id)
        {
            deny = true;
        }

        if (thisPhysicalCard != null)
        {
            if (cardToDrop.card.id != thisPhysicalCard.card.id)
            {
                deny = true;
            }

            // A shiny copy may replace a placed non-shiny card of the same id. The old card goes
            // back to inventory and the binder count is not incremented.
            if (!deny && thisPhysicalCard.shiny == false && cardToDrop.shiny == true)
            {
                //Put this card back into inventory
                ManagerUtility.GetManager<InventoryManager>()
                    .RemoveCardFromBinder(thisPhysicalCard);
                ManagerUtility.GetManager<InventoryManager>()
                    .AddCardToInventory(thisPhysicalCard, true, false);
                incrementCardsInBinder = false;
            }
            else
            {
                // Every other drop onto an occupied slot is refused, including a second non-shiny
                // copy or a shiny copy onto a shiny card.
                deny = true;
            }
        }

        if (deny)
        {
            DenyCardInPage();
        }
        else
        {
            AddCardToPage(cardToDrop, incrementCardsInBinder);
        }
    }

    private void DenyCardInPage()
    {
        shakeTranslation.SetFinalPosition();
        shakeTranslation.StartForwardAnimation();
    }

    /// <summary>
    /// Shows the card in the slot with parallax art turned off, records it in the binder, enables
    /// restoring it, and removes it from inventory. It then plays the sound and the reversed
    /// placement animation and notifies the page.
    /// </summary>
    private void AddCardToPage(Types.PhysicalCard cardToDrop, bool incrementCardsInBinder)
    {
        GetComponent<WorldCardHandler>().SetCard(cardToDrop);
        GetComponent<WorldCardHandler>().physicalArtRenderer.parralaxArt = false;

        ManagerUtility.GetManager<InventoryManager>().AddCardToBinder(cardToDrop);

        //Enable the store card collider to allow cards to be restored
        ManagerUtility.GetManager<CardBinderManager>().EnableStoreCard(cardToDrop);

        //Remove this card from inventory
        ManagerUtility.GetManager<InventoryManager>().RemoveCardFromInventory(cardToDrop);

        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("MagazinePageTurn");

        placingTranslation.SetFinalPosition();
        placingTranslation.StartReverseAnimation();

        binderPageHandler.AddCardToPage(incrementCardsInBinder);
    }
}
