/*
 * Shows a floating hover panel for a booster, a card, a physical card, a legendary card or a card
 * on the card game island, and keeps it near the cursor or the focused controller selectable. Each
 * StartFocus variant first calls RenderContainer, which plays the appear sound, shows the
 * container, restarts its animation and hides the tag panel. The variant then switches on the
 * sub-elements for its kind of item and stores that item. Update repositions the container through
 * HandlePosition whenever focussed is set or focusTimer is not negative. The EndFocus variants
 * compare their argument with the stored item and call EndFocusRoutine, which hides the container
 * and the controller line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static SceneUtility;
using static AudioManager;
using static CardPriceManager;
using static CardLibraryManager;
using static ToTextUtilities;
using static UIStateManager;

public class CardHoverCloneHandler : MonoBehaviour
{
    
    /// <summary>
    /// Set by ShowBoosterFocusInformation and ShowCardFocusInformation and cleared by
    /// EndFocusRoutine; the island and legendary focus paths leave it unchanged.
    /// </summary>
    private bool focussed;
    
    /// <summary>
    /// Fraction of screen width the panel is pushed towards the screen centre; with a width of
    /// 1920, an offset of 0.1 and a point at x 1500, the panel lands at 1308.
    /// </summary>
    public float hoverXOffset;
    /// <summary>
    /// Scales the gap between the point's y and screensize.y; with a height of 1080, an offset of
    /// 0.5 and y at 480, the panel lands at 780.
    /// </summary>
    public float hoverYOffset;

    private RectTransform parentRect;

    /// <summary>
    /// RenderContainer sets this to 1 and EndFocusRoutine sets it to -1.5.
    /// </summary>
    private float focusTimerFactor = -1;
    
    public GameObject boosterElement;
    public LegendaryCardUiComponent legendaryElement;
    public GameObject parentContainer;
    public GameObject purchasedPriceSection;

    public CardImageHandler twoDcardElement;

    public GameObject chartParent;

    public GameObject clickForPriceHistory;
    
    public GameObject controllerHoldToPlaceOnSale;
    
    public GameObject controllerHoldToPutInBinder;

    public GameObject controllerHoldToFillRequest;

    public WorldCardHandler threeDCard;

    /// <summary>
    /// Switched on or off together, and only in the CafeBaba scene, depending on whether the card
    /// is trending.
    /// </summary>
    public List<GameObject> trendingObjects;
    public TextMeshProUGUI trendingMessage;

    public AmbientRotation threeDCardRotateX;
    public AmbientRotation threeDCardRotateY;

    /// <summary>
    /// Reset on each card game island focus so that an earlier power override does not carry over.
    /// </summary>
    public BattlingCardElements hoverBattlingElements;
    
    public UIElementAnimate enableAnimate;

    public GameObject managerGo;

    public CardPriceUiElement cardPrice;
    
    public TextMeshProUGUI nInCollection;
    public GameObject priceInfos;
    /// <summary>
    /// The card icons are re-parented between this transform and the next one, depending on whether
    /// the purchase price section is visible.
    /// </summary>
    public Transform cardIconsParentWithPurchasedPrice;
    public Transform cardIconsParentWithoutPurchasedPrice;

    public CardIconsHandler cardIcons;

    public GameObject soldInClearanceSaleIndicator;

    private float focusTimer;
    private float focusTimerMax;
    private Vector3 lastFocussedSpotForCardGameIsland;
    
    public AnimationCurve focusSizeCurve;

    private GameObject cursor;
    
    private Booster currentBooster;
    private Card currentCard;
    private PhysicalCard currentPhysicalCard;

    private AudioManager audioManager;
    
    private AudioSource audioSource;
    
    private InputManager inputManager;
    
    private ControllerManager controllerManager;

    private ScreenSizeUtility screenSizeUtility;

    public GameObject tagParent;
    public TextMeshProUGUI tagName;
    public TextMeshProUGUI tagDescription;
    public Image tagImage;
    public List<KVPTextHandler> tagKVPs;
    
    private float infoContainerHeightSmall = 83.5f;
    private float infoContainerHeightLarge = 125f;

    public UIElementAnimate cgiCardAnimation;
    
    public RectTransform cgiCardControllerLine;

    /// <summary>
    /// Multiplied as a whole by the screen width, so y is scaled by width as well: (0.8, 0.3, 0) at
    /// a width of 1920 gives (1536, 576, 0).
    /// </summary>
    public Vector3 fixedScreenPointForCgiController;
    
    /// <summary>
    /// Caches the managers and adds a fresh AudioSource component to this GameObject.
    /// </summary>
    private void Awake()
    {
        parentRect = parentContainer.GetComponent<RectTransform>();
        // Takes the time of the curve's last key, so focusSizeCurve must have at least one key or
        // this index fails.
        focusTimerMax = focusSizeCurve.keys[focusSizeCurve.keys.Length - 1].time;
        audioManager = ManagerUtility.GetManager<AudioManager>();
        audioSource = gameObject.AddComponent<AudioSource>();
        cursor = ManagerUtility.GetManager<CursorManager>().cursorObject;
        inputManager = ManagerUtility.GetManager<InputManager>();
        controllerManager = ManagerUtility.GetManager<ControllerManager>();
        screenSizeUtility = ManagerUtility.GetManager<ScreenSizeUtility>();
    }

    private void Update()
    {
        if (focussed || focusTimer >= 0)
        {
            Vector3 mousePos = cursor.transform.position;
            // On the card game island with a controller there is no cursor to follow, so a fixed
            // screen point is used instead.
            if (currentScene == Scene.CardGameIsland && controllerManager.controllerActive)
            {
                mousePos = GetCgiControllerCardPosition();
            }
            HandlePosition(mousePos);
        }
    }

    private Vector3 GetCgiControllerCardPosition()
    {
        return fixedScreenPointForCgiController * screenSizeUtility.GetScreenSize().x;
    }

    /// <summary>
    /// Int32.MinValue marks that no power override was given. This path does not set focussed.
    /// </summary>
    public void StartFocusForCardGameIsland(PhysicalCard card, Vector3 cardWorldScreenPosition, int overridePower = Int32.MinValue)
    {
        if (controllerManager.controllerActive)
        {
            cgiCardAnimation.ResetState();
            cgiCardAnimation.StartAnimation();
            
            // Set start and end points
            cgiCardControllerLine.gameObject.SetActive(true);
                
            // The line runs from its own anchored position to the card's screen position, so both
            // must be in the same space for the angle and length to match.
            Vector3 start = cgiCardControllerLine.anchoredPosition;
            
            // Calculate direction and rotation for the line
            Vector3 direction = cardWorldScreenPosition - start;
                
            // Calculate the angle in degrees
            float angle = Mathf.Atan2(direction.y, direction.x) * 180f / Mathf.PI;
                
            // Apply rotation
            cgiCardControllerLine.transform.localRotation = Quaternion.Euler(0, 0, angle);
                
            // Vector2.Distance drops z. With a direction of (100, 100) the angle above is 45
            // degrees and the distance is about 141.
            float distance = Vector2.Distance(cardWorldScreenPosition, start);
                
            // Set width based on distance and thickness
            // Width of line should adapt to distance, while height (thickness) stays same
            cgiCardControllerLine.sizeDelta = new Vector2(distance * (1f / cgiCardControllerLine.transform.localScale.x), cgiCardControllerLine.sizeDelta.y);

        }
        RenderContainer();
        currentPhysicalCard = card;
        
        hoverBattlingElements.ResetElements();
        
        twoDcardElement.SetPhysicalCard(card);

        // The override is applied after ResetElements so that the reset does not wipe it.
        if (overridePower != Int32.MinValue)
        {
            hoverBattlingElements.SetPower(overridePower);
        }
    }
    
    public void StartFocus(Booster boosterToSet)
    {
        RenderContainer();
        currentBooster = boosterToSet;
        
        // A booster has no card icons or card images, so those are hidden and the booster element
        // shown.
        cardIcons.gameObject.SetActive(false);

        priceInfos.SetActive(true);

        legendaryElement.gameObject.SetActive(false);
        boosterElement.SetActive(true);
        twoDcardElement.transform.parent.gameObject.SetActive(false);
        threeDCard.gameObject.SetActive(false);
        boosterElement.GetComponent<BoosterUIElementHandler>().SetBooster(boosterToSet);
        ShowBoosterFocusInformation(boosterToSet);
    }

    /// <summary>
    /// The price shown is the Mint, non-shiny market price. Decimal.MinValue as the purchase price
    /// means no comparison is made.
    /// </summary>
    public void StartFocus(Card cardToSet, bool tooltipInfo)
    {
        RenderContainer();

        priceInfos.SetActive(true);

        currentCard = cardToSet;

        legendaryElement.gameObject.SetActive(false);
        chartParent.SetActive(false);
        clickForPriceHistory.SetActive(false);
        
        controllerHoldToPlaceOnSale.SetActive(false);
        
        controllerHoldToPutInBinder.SetActive(false);

        boosterElement.SetActive(false);
        twoDcardElement.transform.parent.gameObject.SetActive(true);
        ShowCardFocusInformation(cardToSet, tooltipInfo, Decimal.MinValue, GetCardPrice(cardToSet.id, CardCondition.Mint, false), false);

        // The 2D image is only refilled in CafeBaba; elsewhere this method does not update it.
        if (currentScene == Scene.CafeBaba)
        {
            twoDcardElement.SetCard(cardToSet);
        }

    }

    /// <summary>
    /// A pitchOffset of -1 means the default appear pitch. A marketPriceOverride of
    /// Decimal.MinValue means the price is looked up from the card's condition and shininess.
    /// </summary>
    public void StartFocus(PhysicalCard cardToSet, bool tooltipInfo, bool purchasedAt, bool priceHistory, bool threeDView, float pitchOffset = -1, decimal marketPriceOverride = Decimal.MinValue)
    {
        RenderContainer(pitchOffset);
        
        currentPhysicalCard = cardToSet;

        cardIcons?.SetIconsForCard(cardToSet);
        cardIcons?.gameObject.SetActive(true);

        priceInfos.SetActive(true);

        legendaryElement?.gameObject.SetActive(false);
        boosterElement.SetActive(false);
        twoDcardElement.transform.parent.gameObject.SetActive(true);

        decimal purchasePrice = Decimal.MinValue;

        if (cardIconsParentWithPurchasedPrice != null)
        {
            cardIconsParentWithPurchasedPrice.gameObject.SetActive(true);
        }
        
        clickForPriceHistory.SetActive(priceHistory);

        if (currentScene != Scene.DevTools)
        {
            // The hold prompts appear only when price history is enabled and the UI is in the room
            // state (place on sale) or the binder state (put in binder).
            controllerHoldToPlaceOnSale?.SetActive(priceHistory && ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateType.RoomState);
        
            controllerHoldToPutInBinder?.SetActive(priceHistory && ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateType.CardBinderState);
        }

        // Moves the icons under the parent that fits whether the purchase price row is shown.
        if (purchasedAt)
        {
            purchasedPriceSection.SetActive(true);
            purchasePrice = cardToSet.purchasedAt;
            if (cardIcons != null)
            {
                cardIcons.transform.parent = cardIconsParentWithPurchasedPrice;
            }
        }
        else
        {
            purchasedPriceSection.SetActive(false);
            if (cardIcons != null)
            {
                cardIcons.transform.parent = cardIconsParentWithoutPurchasedPrice;
            }
        }

        if (cardIcons != null)
        {
            // After re-parenting, the icons are zeroed so they sit at the new parent's origin.
            cardIcons.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        }

        ShowCardFocusInformation(cardToSet.card, tooltipInfo, purchasePrice, marketPriceOverride != Decimal.MinValue ? marketPriceOverride : GetCardPrice(cardToSet.card.id, cardToSet.condition, cardToSet.shiny), cardToSet.fromBooster);
        
        twoDcardElement.SetPhysicalCard(cardToSet);

        if (currentScene == Scene.CafeBaba)
        {
            chartParent.SetActive(false);
            if (ManagerUtility.GetManager<TrendManager>().CardIsTrending(cardToSet.card))
            {
                trendingMessage.text = ManagerUtility.GetManager<TrendManager>().GetTrendingMessageForCard(cardToSet.card);
                foreach (GameObject obj in trendingObjects)
                {
                    obj.SetActive(true);
                }
            }
            else
            {
                foreach (GameObject obj in trendingObjects)
                {
                    obj.SetActive(false);
                }
            }
        }

        if (currentScene != Scene.DevTools)
        {
            // The indicator is shown only while a clearance sale is booked and the card Equals one
            // of the cards listed for it.
            if (ManagerUtility.GetManager<ClearanceSaleManager>().UpcomingClearanceBooked())
            {
                soldInClearanceSaleIndicator?.SetActive(ManagerUtility.GetManager<ClearanceSaleManager>()
                    .GetCardsToSellAtClearanceSale().Any(c => c.Equals(cardToSet)));
            }
            else
            {
                soldInClearanceSaleIndicator?.SetActive(false);
            }
        }

        // The 3D card is always given the card, even when hidden; threeDView decides which of the
        // 2D and 3D views is active.
        threeDCard.SetCard(cardToSet);
        twoDcardElement.gameObject.SetActive(!threeDView);
        threeDCard.gameObject.SetActive(threeDView);
    }

    /// <summary>
    /// Hides all price information; focussed is not set here.
    /// </summary>
    public void StartFocus(LegendaryCard legendaryCard)
    {
        RenderContainer();

        cardIcons.gameObject.SetActive(false);
        
        chartParent.SetActive(false);
        clickForPriceHistory.SetActive(false);
        boosterElement.SetActive(false);
        legendaryElement.gameObject.SetActive(true);

        legendaryElement.SetLegendary(legendaryCard.unlockCondition);
        priceInfos.SetActive(false);
    }

    public void EnableCardNameTear()
    {
        threeDCard.ToggleNameTear(true);
    }
    
    /// <summary>
    /// Because the tag panel is hidden here, SetTag must be called after StartFocus for a tag to
    /// show.
    /// </summary>
    private void RenderContainer(float pitchOffset = -1f)
    {
        tagParent.SetActive(false);

        // -1 is the "no offset" sentinel and maps to a pitch offset of 0.
        if (pitchOffset == -1)
        {
            audioManager.PlayCardAppearSound(0);
        }
        else
        {
            audioManager.PlayCardAppearSound(pitchOffset);
        }
        
        parentContainer.SetActive(true);
        
        focusTimerFactor = 1f;
        
        enableAnimate.ResetState();
        enableAnimate.StartAnimation();

        if (threeDCardRotateX != null)
        {
            threeDCardRotateX.StartForwardRotation();
        }
    }

    /// <summary>
    /// Either shows the description text or, when it is blank, two key/value rows, so tagKVPs needs
    /// at least two entries.
    /// </summary>
    public void SetTag(Tag tag)
    {
        tagParent.SetActive(true);
        tagName.text = tag.LocalisedName;
        tagImage.sprite = ManagerUtility.GetManager<TagManager>().GetSpriteForTag(tag);

        string market = "";

        // A modifier above 1 gives a positive-coloured ">" (1.2 gives ">"). Exactly 1 or below
        // gives a negative-coloured "<".
        if (tag.priceModifier - 1 > 0)
        {
            market = "<" + positiveColourHex + ">>";
        }
        else
        {
            market = "<" + negativeColourHex + "><";
        }

        string reputationText = tag.GetReputationString();

        if (string.IsNullOrWhiteSpace(tag.descriptionText))
        {
            tagDescription.gameObject.SetActive(false);
            tagKVPs[0].gameObject.SetActive(true);
            tagKVPs[1].gameObject.SetActive(true);
            tagKVPs[0].SetText(LocalisationUtility.GetLocalisation("Price", false), market);
            tagKVPs[1].SetText(LocalisationUtility.GetLocalisation("Reputation"), reputationText);
        }
        else
        {
            tagDescription.gameObject.SetActive(true);
            tagKVPs[0].gameObject.SetActive(false);
            tagKVPs[1].gameObject.SetActive(false);
            tagDescription.text = tag.LocalisedDescription;
        }
    }

    private void ShowBoosterFocusInformation(Booster booster)
    {
        // The booster price is looked up by the booster's set id.
        cardPrice.SetUpElement(GetBoosterPrice(booster.set.id));
        
        focussed = true;
        parentContainer.SetActive(true);
    }

    private void ShowCardFocusInformation(Card cardToSet, bool tooltipInfo, decimal purchasedPrice, decimal marketPrice, bool fromBooster)
    {

        // When tooltipInfo is false the price element is not touched and keeps whatever it last
        // showed.
        if (tooltipInfo)
        {
            if (purchasedPrice != Decimal.MinValue)
            {

                // Cards from boosters show a "From booster" label in a neutral colour instead of a
                // market-versus-purchase comparison.
                if (!fromBooster)
                {
                    cardPrice.SetUpElementForComparison(marketPrice, purchasedPrice);
                }
                else
                {
                    cardPrice.SetUpElement(marketPrice);
                    cardPrice.purchasedPrice.text = LocalisationUtility.GetLocalisation("From booster");
                    cardPrice.price.color = GetNeutralColour();
                }
            }
            else
            {
                cardPrice.SetUpElement(marketPrice);
            }
        }

        focussed = true;
        parentContainer.SetActive(true);

    }

    public void ForceUnfocus()
    {
        // EndFocusRoutine does not clear currentPhysicalCard, so once any physical card has been
        // focused, this always ends the focus.
        if (currentPhysicalCard != null)
        {
            EndFocusRoutine();
        }
    }
    
    public void EndFocus(PhysicalCard physicalCard)
    {
        if (currentPhysicalCard != null && currentPhysicalCard.Equals(physicalCard))
        {
            EndFocusRoutine();
        }
    }

    public void EndFocus(Card card)
    {
        // Uses == here, while the physical card overload uses Equals.
        if (card == currentCard)
        {
            EndFocusRoutine();
        }
    }

    public void EndFocus(Booster booster)
    {
        if (currentBooster == booster)
        {
            EndFocusRoutine();
        }
    }

    /// <summary>
    /// Public, so callers can end the focus without matching an item; the controller line is hidden
    /// only when one is assigned.
    /// </summary>
    public void EndFocusRoutine()
    {
        focusTimerFactor = -1.5f;
        focussed = false;
        parentContainer.SetActive(false);

        if (cgiCardControllerLine != null)
        {
            cgiCardControllerLine.gameObject.SetActive(false);
        }
    }

    private void HandlePosition(Vector3 toMove)
    {
        Vector2 screensize =  ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize();

        // Outside the card game island, when controller input and a scheme are active, the panel
        // follows the focused selectable plus its tooltip offset instead of the cursor.
        if (currentScene != Scene.CardGameIsland && inputManager.GetInputType() == ControlUtility.InputDto.InputType.Controller && controllerManager.CurrentScheme != default)
        {
            ZenneTix.DirectionalSelectableForController currentSelectable = ManagerUtility.GetManager<ControllerManager>().CurrentlyFocussedSelectable;
            if (currentSelectable != null)
            {
                toMove = currentSelectable.transform.position + currentSelectable.tooltipOffset;
            }
        }
        
        float toolTipXOffsetFromLeftScreenEdge = 0.22f;

        // Keeps the point at least 22% of the width from the left edge; at a width of 1920, any x
        // below 422.4 becomes 422.4.
        if (toMove.x / screensize.x < toolTipXOffsetFromLeftScreenEdge)
        {
            toMove.x = screensize.x * toolTipXOffsetFromLeftScreenEdge;
        }

        toMove = GetContainerPositionForScreenSize(screensize, toMove);
        
        // Each frame closes 40% of the remaining gap, so a 100 px gap becomes 60 and then 36; the
        // speed depends on the frame rate.
        parentContainer.transform.position = Vector3.Lerp(parentContainer.transform.position, toMove, 0.4f);
    }

    private Vector3 GetContainerPositionForScreenSize(Vector2 screensize, Vector3 toMove)
    {
        // Points on the right half are pushed left and all others right, so the panel leans
        // towards the centre.
        if (toMove.x / screensize.x > 0.5f)
        {
            toMove.x -= hoverXOffset * screensize.x;
        }
        else
        {
            toMove.x += hoverXOffset * screensize.x;
        }

        toMove.y += hoverYOffset * ((1- toMove.y/screensize.y) * screensize.y);
        
        return toMove;
    }
}
