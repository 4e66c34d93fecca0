/*
 * Drives a slide-out side panel that lists the player's owned cards on a pool of reusable tile
 * objects. Opening it, from the left trigger or a ToggleOwnedCards call, pulls the collection from
 * the inventory, sorts it by the current CardSorting order and binds one pooled tile per card,
 * growing the pool when the collection outgrows it. Tiles report focus back through FocussedCard,
 * which records seen cards and the last focused index; the next render and the controller's
 * left/right paging both reuse that index. Opening and closing also switch neighbouring buttons,
 * controller schemes, input blockers and focus restoration, and move the panel offset on or off
 * screen.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneTix;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Yarn.Unity;
using static ZenneTix.DirectionalSelectableForController;
#endregion
using UnityEngine.EventSystems;

public class OwnedCardsUIManager : MonoBehaviour
{
    #region Inspector Variables
    [SerializeField] public GameObject ownedCardsUI;
    [SerializeField] public RectTransform ownedCardsOffset;
    /// <summary>
    /// Put at its final position in Awake before any toggle, and played forward each time the panel
    /// opens.
    /// </summary>
    [SerializeField] public BasicTranslation ownedCardsOpenAnimation;
    /// <summary>
    /// Each object here is shown while the panel is closed and hidden while it is open.
    /// </summary>
    [SerializeField] public List<GameObject> toggleOnOwnedCardsOpen;
    /// <summary>
    /// Enabled only while the panel is open; closing the panel also resets its HoverCloseAnchor
    /// state.
    /// </summary>
    [SerializeField] public BoxCollider2D hoverCloseArea;
    [SerializeField] public GameObject closeFocussedAreaLeft;
    /// <summary>
    /// Instantiated in Awake and on pool growth; its local scale is recorded as the size every tile
    /// is reset to before a render.
    /// </summary>
    [SerializeField] public GameObject cardTilePrefab;
    [SerializeField] public GameObject cardScrollingSection;
    [SerializeField] public GameObject collectionAnchor;
    [SerializeField] public RoomFocusManager roomFocusManager;
    [SerializeField] public TextMeshProUGUI currentSortText;
    [SerializeField] public Image sortButtonImage;
    [SerializeField] public Transform ownedCardsScrollMidpoint;
    [SerializeField] public ScrollContainerLogic ownedCardsScrollContainer;
    /// <summary>
    /// When true, the next render reveals clearance-sale markers one by one with a sound.
    /// RenderTiles then resets it to false, so only that single render animates.
    /// </summary>
    [SerializeField] public bool animateClearanceSaleIndicators = false;
    [SerializeField] public FillHoldIndicator hoverCardFillIndicator;
    [SerializeField] public FillHoldIndicator hoverCardFillIndicatorBinder;
    [SerializeField] public UIElementAnimate sortControllerIconAnimate;
    #endregion

    #region Variables

    /// <summary>
    /// Tiles may be rescaled while displayed, so RenderTiles restores this scale on every pooled
    /// tile before binding.
    /// </summary>
    private Vector3 defaultCardTileSize;

    private Color defaultSortButtonColour;
    private Color hoverSortButtonColour;

    /// <summary>
    /// A card counts as favourited in the tile icon only when exactly one entry shares its serial
    /// number.
    /// </summary>
    private List<PhysicalCard> favouritedCards = new();
    /// <summary>
    /// Grows on every FocussedCard call, duplicates included. Any card whose serial number is
    /// absent is flagged as new when rendered.
    /// </summary>
    private List<PhysicalCard> seenCards = new();

    /// <summary>
    /// Number of tile objects in the pool. It starts at 50 and only grows, through
    /// CheckIfNeedingToExtendCardPool.
    /// </summary>
    private int renderedTiles = 50;
    private Vector3 ownedCardsOffsetEnabled = Vector3.zero;
    /// <summary>
    /// Anchored offset used while the panel is closed, 800 units left of the open position.
    /// </summary>
    private Vector3 ownedCardsOffsetDisabled = new(-800, 0, 0);

    #endregion

    #region Managers

    private UIStateManager uiStateManager;
    private InventoryManager inventoryManager;
    private HoverCloseAnchor hoverCloseAnchor;
    private InputManager inputManager;
    private CardsForSaleManager cardsForSaleManager;
    private AudioManager audioManager;
    private PauseManager pauseManager;
    private ControllerManager controllerManager;

    #endregion

    #region State

    /// <summary>
    /// Cards currently bound to tiles, in display order. Tile child index i shows renderedCards[i]
    /// for i below Count; tiles beyond that are inactive.
    /// </summary>
    private List<PhysicalCard> renderedCards = new();
    private List<CardStoreListing> currentCardsForSale = new();
    private bool ownedCardsOpen;
    private bool cursorInCollider;
    private CardSorting currentSortOrder;
    /// <summary>
    /// Backing field for CollectionUnlocked. ToggleOwnedCards refuses to act while it is false
    /// unless ignoreCollectionUnlocked is passed.
    /// </summary>
    private bool collectionUnlocked;

    public List<PhysicalCard> FavouritedCards
    {
        get => favouritedCards;
        set => favouritedCards = value;
    }

    /// <summary>
    /// Setting this also shows or hides the collection anchor object, so the flag and that object
    /// stay in step.
    /// </summary>
    public bool CollectionUnlocked
    {
        get => collectionUnlocked;
        set
        {
            collectionUnlocked = value;
            collectionAnchor.SetActive(value);
        }
    }

    /// <summary>
    /// Index into renderedCards of the tile last focused. It is kept between renders so focus
    /// returns to the same position, and it is the anchor for controller paging in Update.
    /// </summary>
    private int lastFocussedIndex;

    #endregion

    /// <summary>
    /// Caches the default tile scale and sort button colour, builds the initial pool of 50 tiles,
    /// and fetches managers by scene. The pause manager is fetched outside DevTools only, and the
    /// sale, inventory and UI state managers in CafeBaba only.
    /// </summary>
    private void Awake()
    {
        defaultCardTileSize = cardTilePrefab.transform.localScale;
        if (sortButtonImage != null)
            defaultSortButtonColour = sortButtonImage.color;
        hoverSortButtonColour = Color.white;
        if (hoverCloseArea != null)
            hoverCloseAnchor = hoverCloseArea.GetComponent<HoverCloseAnchor>();
        inputManager = ManagerUtility.GetManager<InputManager>();
        ownedCardsOpenAnimation.SetFinalPosition();
        ExtendCardPool(renderedTiles);
        audioManager = ManagerUtility.GetManager<AudioManager>();
        controllerManager = ManagerUtility.GetManager<ControllerManager>();
        if (SceneUtility.currentScene != SceneUtility.Scene.DevTools)
            pauseManager = ManagerUtility.GetManager<PauseManager>();
        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
        {
            cardsForSaleManager = ManagerUtility.GetManager<CardsForSaleManager>();
            inventoryManager = ManagerUtility.GetManager<InventoryManager>();
            uiStateManager = ManagerUtility.GetManager<UIStateManager>();
        }
    }

    /// <summary>
    /// Adds nTilesToRender new tiles under the scrolling section. Passing false to SetParent keeps
    /// the prefab's local transform instead of preserving its world position.
    /// </summary>
    private void ExtendCardPool(int nTilesToRender) 
    { 
        for (var i=0;i<nTilesToRender;i++)
        {
            GameObject cardTile = Instantiate(cardTilePrefab);
            cardTile.transform.SetParent(cardScrollingSection.transform, false);
        }
    }

    /// <summary>
    /// Left trigger down opens the panel if side menus may open, and release closes it unless the
    /// cursor is inside the hover collider. While the panel is open, Triangle cycles the sort
    /// order, and with a controller active, left/right jump focus four tiles back or forward.
    /// </summary>
    private void Update()
    {
        if (SceneUtility.currentScene == SceneUtility.Scene.DevTools) return;

        if (inputManager.GetLeftTriggerDown() && !pauseManager.paused && ManagerUtility.GetManager<UIStateManager>().CanOpenSideMenus())
            ToggleOwnedCards(true, false);
        if (inputManager.GetLeftTriggerUp() && !pauseManager.paused && !cursorInCollider)
            ToggleOwnedCards(false, false);

        if (ownedCardsOpen)
        {
            if (inputManager.IsTriangleSelecting())
            {
                sortControllerIconAnimate.ResetState();
                sortControllerIconAnimate.StartAnimation();
                ChangeCardSorting();
            }
            
            if (controllerManager.controllerActive)
            {
                // Left moves four tiles back and clamps at the first tile. For example, index 2
                // becomes -2, which is clamped to 0.
                if (inputManager.GetDirectionalButtonAutoScroll(Direction.Left) && lastFocussedIndex != 0)
                {
                    cardScrollingSection.transform.GetChild(lastFocussedIndex).GetComponent<CardOwnedButton>().UnfocusSelf();
                    lastFocussedIndex = lastFocussedIndex - 4;
                    if (lastFocussedIndex < 0)
                    {
                        lastFocussedIndex = 0;
                    }
                    controllerManager.SetFocusForDirectionalEvents(cardScrollingSection.transform.GetChild(lastFocussedIndex).GetComponent<CardOwnedButton>());
                    cardScrollingSection.transform.GetChild(lastFocussedIndex).GetComponent<CardOwnedButton>().CheckForScrollManagerChange();
                }
                // Right moves four tiles forward and clamps at the last card. With 10 cards, index
                // 8 becomes 12, which is clamped to 9. The Count check keeps an empty list from
                // clamping to -1.
                if (inputManager.GetDirectionalButtonAutoScroll(Direction.Right) && renderedCards.Count > 0 && lastFocussedIndex != renderedCards.Count-1)
                {
                    cardScrollingSection.transform.GetChild(lastFocussedIndex).GetComponent<CardOwnedButton>().UnfocusSelf();
                    lastFocussedIndex = lastFocussedIndex + 4;
                    if (lastFocussedIndex > renderedCards.Count - 1)
                    {
                        lastFocussedIndex = renderedCards.Count - 1;
                    }
                    controllerManager.SetFocusForDirectionalEvents(cardScrollingSection.transform.GetChild(lastFocussedIndex).GetComponent<CardOwnedButton>());
                    cardScrollingSection.transform.GetChild(lastFocussedIndex).GetComponent<CardOwnedButton>().CheckForScrollManagerChange();
                }
            }
        }
    }

    public void ToggleHoverSortButton(bool toggle)
    {
        sortButtonImage.color = toggle ? hoverSortButtonColour : defaultSortButtonColour;
    }

    /// <summary>
    /// Advances to the next CardSorting value, then refreshes the label and re-renders the tiles so
    /// the new order shows at once.
    /// </summary>
    public void ChangeCardSorting()
    {
        currentSortOrder = EnumHelper.Next(currentSortOrder);
        RenderCurrentSortOrder();
        RenderTiles();
    }

    /// <summary>
    /// Builds the "Sorted by" label from the localised enum name. Power is shown as "Power/Rarity"
    /// because that order also uses card id as its tie-breaker.
    /// </summary>
    private void RenderCurrentSortOrder()
    {
        var textString = LocalisationUtility.EnumToLocalisedString(currentSortOrder);
        if (currentSortOrder == CardSorting.Power)
            textString = LocalisationUtility.GetLocalisation("Power", false, false) + "/" + LocalisationUtility.GetLocalisation("Rarity", false, false);
        currentSortText.text = LocalisationUtility.GetLocalisation("Sorted by", false, true) + textString;
    }

    public bool GetOwnedCardsOpen() => ownedCardsOpen;

    /// <summary>
    /// Each known order sorts descending by its key and breaks ties by descending card id,
    /// replacing renderedCards with a new list. An unknown value only logs an error and leaves the
    /// order as it was.
    /// </summary>
    private void SortCards()
    {
        switch (currentSortOrder)
        {
            case CardSorting.Power:
                renderedCards = renderedCards.OrderByDescending(c => c.card.power).ThenByDescending(c => c.card.id).ToList();
                break;
            case CardSorting.Colour:
                renderedCards = renderedCards.OrderByDescending(c => c.card.colour).ThenByDescending(c => c.card.id).ToList();
                break;
            case CardSorting.Ability:
                renderedCards = renderedCards.OrderByDescending(c => c.card.ability.id).ThenByDescending(c => c.card.id).ToList();
                break;
            case CardSorting.Set:
                renderedCards = renderedCards.OrderByDescending(c => CardLibraryManager.GetSetForCard(c.card).LocalisedName).ThenByDescending(c => c.card.id).ToList();
                break;
            case CardSorting.Price:
                renderedCards = renderedCards.OrderByDescending(c => CardPriceManager.GetCardPrice(c.card.id, c.condition, c.shiny)).ThenByDescending(c => c.card.id).ToList();
                break;
            case CardSorting.Condition:
                renderedCards = renderedCards.OrderByDescending(c => c.condition).ThenByDescending(c => c.card.id).ToList();
                break;
            default:
                Debug.LogError($"Could not sort cards by {currentSortOrder}");
                break;
        }
    }

    /// <summary>
    /// Opens (toggle true) or closes the panel. The guards run in order: collider calls under a
    /// controller that are not from card dragging, the DevTools scene, a state that hides the
    /// collection (unless forceToggle), opening while hidden, closing under a controller while
    /// bounties are open, and a locked collection. Any of them returns with nothing changed.
    /// </summary>
    public void ToggleOwnedCards(bool toggle, bool fromCollider, bool fromDraggingCard = false, bool focusCard = true, bool forceToggle = false,
        bool ignoreCollectionUnlocked = false)
    {
        if (!fromDraggingCard && fromCollider && ManagerUtility.GetManager<ControllerManager>().controllerActive)
            return;
        if (SceneUtility.currentScene == SceneUtility.Scene.DevTools) return;
        if (uiStateManager.CurrentState.hideCardCollection && !forceToggle) return;
        if (toggle && ManagerUtility.GetManager<UIStateManager>().CurrentState.hideCardCollection)
            return;
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive && !toggle && ManagerUtility.GetManager<AcceptedBountiesUiManager>().GetBountiesOpen())
            return;
        if (!CollectionUnlocked && !ignoreCollectionUnlocked) return;
        if (fromCollider) ToggleCursorInCollider(toggle);

        // Opening runs only on a closed-to-open change, so a repeated open does not re-render or
        // replay the sound. The current selectable is stored so that closing can refocus it.
        if (toggle && !ownedCardsOpen)
        {
            RenderCards(inventoryManager.GetPlayerCardsInCollectionTab(), focusCard);
            RenderCurrentSortOrder();
            ownedCardsOpenAnimation.StartForwardAnimation(0f);
            audioManager.PlayGlobalSound("SideBarOpen");
            ManagerUtility.GetManager<DecorationManager>().ToggleDecorationButton(false);
            ManagerUtility.GetManager<MagazineManager>().ToggleMagazineButton(false);
            if (ManagerUtility.GetManager<InputManager>().GetInputType() == ControlUtility.InputDto.InputType.Controller) 
                ManagerUtility.GetManager<UIStateManager>().ToggleBlockerForHighlightDots(this, toggle);
            if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
            {
                ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(this, toggle);
                ManagerUtility.GetManager<ControllerManager>().SwitchScheme
                    (ControllerManager.ControllerSchemeType.FullyActionDriven);
            }
            ManagerUtility.GetManager<ControllerManager>().StoreCurrentSelectable();
        }

        // Mirror of the open branch: it restores the side buttons and blockers and clears tile
        // refocusing before the stored selectable is refocused. In dialogue states it also
        // refocuses the dialogue button.
        if (!toggle && ownedCardsOpen)
        {
            ownedCardsOpen = toggle;
            audioManager.PlayGlobalSound("SideBarClose");
            ManagerUtility.GetManager<DecorationManager>().ToggleDecorationButton(true);
            ManagerUtility.GetManager<MagazineManager>().ToggleMagazineButton(true);
            ManagerUtility.GetManager<ControllerManager>().ClearCurrentlyFocussedSelectable(true);
            if (ManagerUtility.GetManager<InputManager>().GetInputType() == ControlUtility.InputDto.InputType.Controller) 
                ManagerUtility.GetManager<UIStateManager>().ToggleBlockerForHighlightDots(this, toggle);
            if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
                ManagerUtility.GetManager<ControllerManager>().ToggleBlockerForStateActions(this, toggle);
            PreventCardTilesFromRefocussing();
            ManagerUtility.GetManager<ControllerManager>().RefocusStoredSelectable(true);
            if (ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.DialogueState ||
                ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.GuiseppeDialogueState)
                ManagerUtility.GetManager<DialogueUI>().RefocusDefaultDialogueButton();
        }

        // The code from here on runs for every toggle call that passed the guards, even when the
        // open state did not change.
        closeFocussedAreaLeft.SetActive(!toggle);
        ownedCardsOpen = toggle;
        ManagerUtility.GetManager<CardsForSaleManager>().SideAnchorStatesChanged();
        if (ownedCardsOpen) ownedCardsOffset.anchoredPosition = ownedCardsOffsetEnabled;
        else ownedCardsOffset.anchoredPosition = ownedCardsOffsetDisabled;

        foreach (var go in toggleOnOwnedCardsOpen) go.SetActive(!ownedCardsOpen);

        hoverCloseArea.enabled = toggle;
        if (!toggle)
        {
            hoverCloseAnchor.focussed = true;
            hoverCloseAnchor.checkUnfocussedTimer = 0;
        }
    }

    public void ToggleCursorInCollider(bool toggle)
    {
        cursorInCollider = toggle;
    }

    /// <summary>
    /// Takes the given list as renderedCards and, in CafeBaba only, fetches current shop listings
    /// so tiles can mark cards being sold. Passing focusFirstCard as false skips the delayed
    /// controller focus in RenderTiles.
    /// </summary>
    public void RenderCards(List<PhysicalCard> cardsToRender, bool focusFirstCard = true)
    {
        renderedCards = cardsToRender;
        currentCardsForSale = new List<CardStoreListing>();

        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
            currentCardsForSale = cardsForSaleManager.GetListings();

        RenderTiles(focusFirstCard);
    }

    /// <summary>
    /// Grows the pool if needed, hides and rescales all tiles, sorts, then binds each card in order
    /// to the child tile at the same index. It also sets up/down neighbours and scroll midpoint
    /// tracking, and in CafeBaba the new, trending, favourite and clearance markers.
    /// </summary>
    private void RenderTiles(bool controllerFocusFirstTile = true)
    {
        CheckIfNeedingToExtendCardPool();
        foreach (Transform cardTileUI in cardScrollingSection.transform)
        {
            cardTileUI.gameObject.SetActive(false);
            cardTileUI.transform.localScale = defaultCardTileSize;
        }
        SortCards();

        var cardNumber = 0;
        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
        {
            var currentTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        }

        var cardCount = renderedCards.Count;
        var clearanceCardsToSell = new List<PhysicalCard>();
        if (SceneUtility.currentScene != SceneUtility.Scene.DevTools &&
            ManagerUtility.GetManager<ClearanceSaleManager>().UpcomingClearanceBooked())
            clearanceCardsToSell = ManagerUtility.GetManager<ClearanceSaleManager>().GetCardsToSellAtClearanceSale();
        var clearanceIteration = 0.0f;
        var indexOfCardToFocus = 0;
        // ElementAtOrDefault returns null for an index out of range, including -1 from a card not
        // found, so focus then falls back to the first card.
        if (renderedCards.ElementAtOrDefault(lastFocussedIndex) != null)
            indexOfCardToFocus = lastFocussedIndex;
        foreach (var cardToRender in renderedCards)
        {
            var cardTileUI = cardScrollingSection.transform.GetChild(cardNumber).gameObject;
            cardTileUI.SetActive(true);

            var cardBeingSoldInCardShop = false;
            if (currentCardsForSale.Any(c => c.card.serialNumber == cardToRender.serialNumber))
                cardBeingSoldInCardShop = true;
            
            var isNewCardToSee = false;
            if (!seenCards.Any(c => c.serialNumber == cardToRender.serialNumber))
                isNewCardToSee = true;

            var cardOwnedButton = cardTileUI.GetComponent<CardOwnedButton>();
            cardOwnedButton.refocusAfterSwitchingStates = true;
            cardOwnedButton.holdIndicators.Add(hoverCardFillIndicator);
            cardOwnedButton.holdIndicators.Add(hoverCardFillIndicatorBinder);
            // The fourth argument is the card's position as a fraction of the list: with 4 cards
            // the tiles get 0.25, 0.5, 0.75 and 1. The last argument marks the first tile.
            cardOwnedButton.SetCard(cardToRender, cardBeingSoldInCardShop,this, (float)(cardNumber+1) / cardCount, cardNumber==0);
            cardOwnedButton.scrollManagerMidpoint = ownedCardsScrollMidpoint;
            cardOwnedButton.CheckDistanceFromMidPoint();
            if(ownedCardsScrollContainer != null)
                ownedCardsScrollContainer.onScroll.AddListener(cardOwnedButton.CheckDistanceFromMidPoint);

            // Links each tile to its neighbours so controller up/down moves between adjacent
            // cards. The first tile gets no up link and the last no down link.
            if (cardNumber != renderedCards.Count - 1)
                cardOwnedButton.downSelectionObject = cardScrollingSection.transform.GetChild(cardNumber + 1).gameObject.GetComponent<CardOwnedButton>();
            // Default focus is set after a 0.01s timer, not at once, so it lands once this render
            // has finished.
            if (controllerFocusFirstTile && cardNumber == indexOfCardToFocus)
                TimerUtility.AddTimer(0.01f, () =>
                {
                    ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(cardOwnedButton);
                });
            if (cardNumber != 0)
                cardOwnedButton.upSelectionObject = cardScrollingSection.transform.GetChild(cardNumber - 1).gameObject.GetComponent<CardOwnedButton>();

            if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
            {
                cardOwnedButton.ToggleIsNew(isNewCardToSee);
                cardOwnedButton.ToggleChartIndicator(ManagerUtility.GetManager<TrendManager>().CardIsTrending(cardToRender.card));
                cardOwnedButton.ToggleFavouriteCardIcon(FavouritedCards.Count(c => c.serialNumber == cardToRender.serialNumber) == 1);
                if (animateClearanceSaleIndicators)
                {
                    if (clearanceCardsToSell.Any(c => c.Equals(cardToRender)))
                    {
                        // Successive clearance cards reveal 0.1s apart: the first at 0.8s, the
                        // second at 0.9s, the third at 1.0s.
                        TimerUtility.AddTimer(0.8f + clearanceIteration, () =>
                        {
                            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("NPCVoice5");
                            cardOwnedButton.soldInClearanceSaleIndicator.SetActive(true);
                        });
                        clearanceIteration += 0.1f;
                    }
                    else
                    {
                        cardOwnedButton.soldInClearanceSaleIndicator.SetActive(false);
                    }
                }
                else
                {
                    cardOwnedButton.soldInClearanceSaleIndicator.SetActive(clearanceCardsToSell.Any(c => c.Equals(cardToRender)));
                }
            }

            cardNumber++;
        }
        // Grid values are recomputed after a short delay, once the newly activated tiles are in
        // place.
        TimerUtility.AddTimer(0.01f, () =>
        {
            ownedCardsScrollContainer.DetermineGridValues(true);
        });
        ownedCardsScrollContainer.SetupDirectionalControllerSelection(false);

        animateClearanceSaleIndicators = false;
    }

    /// <summary>
    /// Clears refocusAfterSwitchingStates on every pooled tile so a closed panel does not pull
    /// focus back. RenderTiles sets it true again on each bound tile.
    /// </summary>
    private void PreventCardTilesFromRefocussing()
    {
        foreach (var cardTile in cardScrollingSection.transform)
        {
            ((Transform)cardTile).GetComponent<DirectionalSelectableForController>().refocusAfterSwitchingStates = false;
        }
    }

    public bool ToggleFavouritingCard(PhysicalCard card)
    {
        return true;
    }

    /// <summary>
    /// Starts at 10 extra tiles and doubles until the pool covers the list. For example, with 50
    /// tiles and 75 cards it tries 10 (60), 20 (70), then 40 (90), so it adds 40. With 60 cards, 10
    /// tiles already reach 60 and are enough.
    /// </summary>
    private void CheckIfNeedingToExtendCardPool()
    {
        if (renderedCards.Count > renderedTiles)
        {
            var necessaryNewTiles = 10;
            while (renderedTiles + necessaryNewTiles < renderedCards.Count)
                necessaryNewTiles *= 2;
            ExtendCardPool(necessaryNewTiles);
            renderedTiles += necessaryNewTiles;
        }
    }

    /// <summary>
    /// Called as a tile gains focus. It marks the card seen and, except while a game is loading,
    /// records its index, which is -1 if the card is not in renderedCards.
    /// </summary>
    public void FocussedCard(PhysicalCard card, bool isLoadingGame = false)
    {
        seenCards.Add(card);
        if(!isLoadingGame)
            lastFocussedIndex = renderedCards.IndexOf(card);
    }

    /// <summary>
    /// Order of these values is the cycle order used by ChangeCardSorting.
    /// </summary>
    public enum CardSorting
    {
        Power,
        Colour,
        Ability,
        Set,
        Price,
        Condition
    }
}
