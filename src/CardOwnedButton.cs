/*
 * Drives one entry in the scrolling list of owned cards: its tinted tile, status indicators, hover
 * focus, click actions and the start of dragging the card out of the list. SetCard configures the
 * entry and stores the card. CheckDistanceFromMidPoint hides entries that scroll far from the
 * list's midpoint. Focus and selection callbacks then route the card into price-chart viewing,
 * card-stand listing, the binder or bounties, depending on input device and UI state. Dragging is
 * coordinated through the shared CursorManager: its currentlyDraggingCard is set either on the
 * first press over the entry or on controller selection, before StartDragging reads it.
 */
using ZenneTix;
using System.Collections.Generic;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.Mathf;

public class CardOwnedButton : CardHoverPreview
{
    /// <summary>
    /// Tile alpha levels for resting and focused states; the tile keeps its rarity colour, and only
    /// alpha changes.
    /// </summary>
    [SerializeField] private float unfocusAlpha = 0.6f;
    [SerializeField] private float focusAlpha = 1f;
    [SerializeField] private float draggingAlpha = 0.2f;
    public BoxCollider2D smallCollider;
    public BoxCollider2D bigCollider;
    public GameObject forSaleIndicator;
    public GameObject chartIndicator;
    public GameObject newIndicator;
    public GameObject soldInClearanceSaleIndicator;
    public GameObject fireParticles;
    public GameObject favouriteIndicator;
    public GameObject offsetFavouriteIndicator;
    public GameObject tile;
    public UIElementAnimate focusAnimation;
    public GameObject cardUiElement;

    private Image tileImage;

    /// <summary>
    /// Mirrors whether the chart indicator is shown, so the favourite icon can pick its offset
    /// position.
    /// </summary>
    private bool priceChangeIndicatorOn = false;

    private bool firstCardInList;

    public GameObject gradientTexture;
    public Transform scrollManagerMidpoint;
    /// <summary>
    /// Entries more than one full screen height from the midpoint, measured vertically, are hidden.
    /// </summary>
    private const float maxRatioFromMidpointBeforeDisabling = 1f;
    private OwnedCardsUIManager ownedCardsUIManager;
    private ScreenSizeUtility screenSizeUtility;
    bool finalCardInList;

    private void Awake()
    {
        tileImage = tile.GetComponent<Image>();
        screenSizeUtility = ManagerUtility.GetManager<ScreenSizeUtility>();
    }
    float _holdToSelectTimer;
    const float _holdToSelectTimerMax = 0.25f;
    private void OnEnable()
    {
        _holdToSelectTimer = float.MaxValue;
    }

    public void SetCard(PhysicalCard cardToSet, bool cardForSale, OwnedCardsUIManager manager, float proportionInList, bool firstCardInList)
    {
        this.firstCardInList = firstCardInList;
        // Only the entry at proportion exactly 1 counts as last; it uses the big collider, and
        // every other entry uses the small one.
        finalCardInList = proportionInList == 1;
        smallCollider.enabled = !finalCardInList;
        bigCollider.enabled = finalCardInList;
        ownedCardsUIManager = manager;
        cardUiElement.GetComponent<CardImageHandler>().SetPhysicalCard(cardToSet);
        forSaleIndicator.SetActive(cardForSale);
        physicalCard = cardToSet;

        float halfClamp = 0.15f;
        float halfBase = 1f;
        // Later entries hover at lower pitch: proportion 0 gives 1.15, 0.5 gives 1.075 and 1 gives
        // 1.0.
        hoverSfxPitchOffset = halfBase + (halfClamp * (1f - proportionInList));

        Color color = ToTextUtilities.GetRarityTextColour(cardToSet.card.rarity, true);
        // The rarity colour is dimmed to the resting alpha; HandleFocusStart and HandleFocusEnd
        // only swap alpha afterwards.
        color.a = unfocusAlpha;
        tileImage.color = color;
    }

    // determines whether to activate the tile and collider, based on the distance from the scroll midpoint
    public void CheckDistanceFromMidPoint()
    {
        if (scrollManagerMidpoint == null || screenSizeUtility == null)
            return;

        // currently checking for y distance
        if (Abs(transform.position.y - scrollManagerMidpoint.transform.position.y) / screenSizeUtility.GetScreenSize().y > maxRatioFromMidpointBeforeDisabling)
        {
            // disable
            if (tile.activeInHierarchy)
            {
                // Hides the tile and also switches off whichever collider SetCard chose, so
                // off-screen entries cannot be focused.
                ToggleInMask(false);
            }
        }
        else
        {
            // enable
            if (!tile.activeInHierarchy)
            {
                ToggleInMask(true);
            }
        }
    }

    private void ToggleInMask(bool toggle)
    {
        tile.SetActive(toggle);
        // The choice follows the one made in SetCard, so re-enabling restores only the collider
        // that entry uses.
        if (finalCardInList)
        {
            bigCollider.enabled = toggle;
        }
        else
        {
            smallCollider.enabled = toggle;
        }
    }

    public void ToggleIsNew(bool toggle)
    {
        newIndicator.SetActive(toggle);
    }

    public void ToggleChartIndicator(bool toggle)
    {
        chartIndicator.SetActive(toggle);
        priceChangeIndicatorOn = toggle;
    }

    public void ToggleTrendingParticles(bool toggle)
    {
        fireParticles.SetActive(toggle);
    }

    public override void HandleFocusStart()
    {
        // No focus effects while any card is being dragged, or while the owned cards panel is
        // closed.
        if(cursorManager.draggingPhysicalCard)
        {
            return;
        }

        // if the cards aren't open, dont go any futher
        if(!ManagerUtility.GetManager<OwnedCardsUIManager>().GetOwnedCardsOpen())
        {
            return;
        }

        base.HandleFocusStart();

        if (ownedCardsUIManager != null)
        {
            ownedCardsUIManager.FocussedCard(physicalCard, false);
        }

        Color colour = tile.GetComponent<Image>().color;
        colour.a = focusAlpha;
        tileImage.color = colour;

        // The first entry never plays the focus animation; HandleFocusEnd skips stopping it for
        // the same entry.
        if (!firstCardInList)
        {
            focusAnimation.StartAnimation();
        }


        gradientTexture.SetActive(false);
        // Focusing an entry clears its "new" marker.
        newIndicator.SetActive(false);
    }

    public override void HandleFocusEnd()
    {
        base.HandleFocusEnd();

        Color colour = tile.GetComponent<Image>().color;
        colour.a = unfocusAlpha;
        tile.GetComponent<Image>().color = colour;
        gradientTexture.SetActive(true);

        if (!firstCardInList)
        {
            focusAnimation.StopAnimation();
            focusAnimation.ResetState();
        }

        

            // With the mouse, leaving the entry while the button is still held counts as dragging
            // the card out of the list.
            if (inputManager.GetInputType() == ControlUtility.InputDto.InputType.Mouse
            && inputManager.GetSelectionHold())
        {
            StartDragging();
        }
    }

    public override void HandleFocusUpdate()
    {
        base.HandleFocusUpdate();
        if (!controllerManager.controllerActive)
        {
            // A first mouse press records this card as the one to drag, so StartDragging can pick
            // it up later from CursorManager.
            if (inputManager.SelectionInitialPress() && !controllerManager.controllerActive)
            {
                ManagerUtility.GetManager<CursorManager>().currentlyDraggingCard = physicalCard;
            }
            if (inputManager.StartingToDragElementInList())
            {
                StartDragging();
            }
        }
    }

    void StartDragging()
    {
        // Closes the owned cards panel and marks a drag in progress; card stands then show which
        // ones can take the card.
        ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(false, true, true, true, false, false);
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("MouthPop");
        cursorManager.draggingPhysicalCard = true;

        ManagerUtility.GetManager<CardsForSaleManager>().ToggleCardStandFocusableIndicators(true);
        ManagerUtility.GetManager<CardsForSaleManager>().UpdateCardStandSelectables(true);

        if(physicalCard != null)
            ManagerUtility.GetManager<CursorManager>().cardHoverClone.EndFocus(physicalCard);

        // Cleared only when, on a controller with bounties open, there are no attribute bounties
        // to show; the panel is then toggled again at the end.
        bool hasBountiesToRender = true;
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
        {
            // Controller drags skip the cursor drag. The card goes straight to whatever the
            // current screen offers: bounties, the binder, or card-stand selection in the room.
            UnfocusSelf();
            ManagerUtility.GetManager<CursorManager>().RecenterCursor();

            if (ManagerUtility.GetManager<AcceptedBountiesUiManager>().GetBountiesOpen())
            {
                if (ManagerUtility.GetManager<BountyBoard>().GetAttributeBounties() != null
                    && ManagerUtility.GetManager<BountyBoard>().GetAttributeBounties().Count > 0)
                {
                    ManagerUtility.GetManager<AcceptedBountiesUiManager>().RenderBounties();
                }
                else
                {
                    hasBountiesToRender = false;
                }
            }
            else if (ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.CardBinderState)
            {
                ManagerUtility.GetManager<CardBinderManager>().TryAddCardToBinder(physicalCard);
                // The drag flag is cleared after a 0.01 second timer, not at once, once the binder
                // has been given the card.
                TimerUtility.AddTimer(0.01f, () =>
                {
                    ManagerUtility.GetManager<CursorManager>().StopDraggingPhysicalCard();
                }, false);
            }
            else if (ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.RoomState)
            {
                ManagerUtility.GetManager<CardsForSaleManager>().StartCardStandSelection(ManagerUtility.GetManager<CursorManager>().currentlyDraggingCard);
                ManagerUtility.GetManager<BargainBinManager>().ToggleCanBeFocussed(true);
                ManagerUtility.GetManager<BargainBinManager>().ToggleDownSelectableForStands(true);
            }
        }
        else
        {
            // The mouse path hands CursorManager the card recorded by the first press, not
            // necessarily this entry's card.
            cursorManager.StartDraggingPhysicalCard(ManagerUtility.GetManager<CursorManager>().currentlyDraggingCard);
        }

        if (!hasBountiesToRender)
        {
            ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(false, true, true, true, false, false);
        }
    }

    public override void HandleSelection()
    {
        // In the dev tools card-creation screen, clicking an entry loads the card or saves over
        // it, depending on the creation manager's mode.
        if (SceneUtility.currentScene == SceneUtility.Scene.DevTools)
        {
            if (FindObjectOfType<DevToolsManager>().state == DevToolsManager.DevToolsState.CardCreation)
            {
                if (FindObjectOfType<CardCreationManager>().state == CardCreationManager.SaveLoadState.Load)
                {
                    FindObjectOfType<CardCreationManager>().LoadCard(physicalCard.card);
                }
                else
                {
                    // will handle saving - for editing existing cards for now
                    FindObjectOfType<CardCreationManager>().SaveAsExistingCard(physicalCard.card);
                }
            }
        }
        else if (!ManagerUtility.GetManager<ControllerManager>().controllerActive)
        {
            // A mouse click opens the price chart; a controller press in the room or binder starts
            // a drag instead.
            EnablePriceChart();
        }
        else
        {
            if (ManagerUtility.GetManager<UIStateManager>().CurrentState.type == UIStateManager.UIStateType.RoomState
                || ManagerUtility.GetManager<UIStateManager>().CurrentState.type == UIStateManager.UIStateType.CardBinderState)
            {
                // start dragging this
                ManagerUtility.GetManager<CursorManager>().currentlyDraggingCard = physicalCard;
                ManagerUtility.GetManager<NewsManager>().CloseTwitter(false, true);
                StartDragging();
            }

        }
    }

    private void EnablePriceChart()
    {
        ManagerUtility.GetManager<CursorManager>().cardHoverClone.chartParent.SetActive(true);
        ManagerUtility.GetManager<CursorManager>().cardHoverClone.clickForPriceHistory.SetActive(false);
        ManagerUtility.GetManager<CursorManager>().cardHoverClone.cardIconsParentWithPurchasedPrice.gameObject.SetActive(false);
        // Reuses the shared CardDisplayManager only to build the chart points for this card,
        // without enabling its close-up view.
        ManagerUtility.GetManager<CardDisplayManager>().SetCard(physicalCard);
        ManagerUtility.GetManager<CardDisplayManager>().RenderCardPriceChart();
        ManagerUtility.GetManager<CursorManager>().cardHoverClone.controllerHoldToPlaceOnSale.SetActive(false);
        ManagerUtility.GetManager<CursorManager>().cardHoverClone.controllerHoldToPutInBinder.SetActive(false);
    }

    public override void HandleAltSelection()
    {
        // On a controller, the alternate action opens the price chart; with the mouse, it lists
        // the card for sale.
        if (controllerManager.controllerActive)
        {
            EnablePriceChart();
            return;
        }

        if (ManagerUtility.GetManager<UIStateManager>().CurrentState.type == UIStateManager.UIStateType.CardBinderState)
        {
            return;
        }

        Dictionary<GameObject, CardStoreListing> listings = ManagerUtility.GetManager<CardsForSaleManager>().GetListingDictionary();
        GameObject emptyStand = null;
        // Takes the first stand with no listing, in the dictionary's enumeration order. If every
        // stand is occupied, nothing happens.
        foreach (KeyValuePair<GameObject, CardStoreListing> listing in listings)
        {
            if (listing.Value == null)
            {
                emptyStand = listing.Key;
                break;
            }
        }

        if (emptyStand == null)
        {
            return;
        }

        // The card is listed at its current market price for its id, condition and shine, and the
        // owned list is redrawn.
        emptyStand.GetComponent<CreateCardForSale>().AddCard(physicalCard, CardPriceManager.GetCardPrice(physicalCard.card.id, physicalCard.condition, physicalCard.shiny));
        ManagerUtility.GetManager<OwnedCardsUIManager>().RenderCards(ManagerUtility.GetManager<InventoryManager>().GetPlayerCardsInCollectionTab(), true);
    }

    public void ToggleFavouriteCardIcon(bool favouriting)
    {
        // Both icons are cleared first so at most one shows. The offset variant is used while the
        // chart indicator is on.
        favouriteIndicator.SetActive(false);
        offsetFavouriteIndicator.SetActive(false);

        if(favouriting)
        {
            if (priceChangeIndicatorOn)
                offsetFavouriteIndicator.SetActive(true);
            else
                favouriteIndicator.SetActive(true);
        }
    }
}
