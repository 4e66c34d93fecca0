/*
 * Runs the laptop marketplace screen as three pages (Home, Shop, Checkout). Each page change sets
 * currentState and then calls RenderCurrentState, which hides every page, draws the active one and
 * refreshes the cart icon. ChooseShopsToRenderForTurn fills ShopsToRenderThisTurn, and it must run
 * before the Home page is drawn, because the home page and the intro animation both read that
 * list. The first Home render after StartNewTurn starts a timed reveal of the shop icons, which
 * Update advances frame by frame. Update also hides the checkout result banners two seconds after
 * HandleSuccessfulCheckout or HandleFailedCheckout shows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneTix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Types;
using UnityEngine.Events;

public class LaptopUIManager : MonoBehaviour
{
    /// <summary>
    /// Starts at float.MaxValue so AnimateNotificationBox stays idle until a checkout handler sets
    /// it to 0; it then counts up to notificationTimerMax and hides both banners.
    /// </summary>
    private float notificationTimer = float.MaxValue;
    private float notificationTimerMax = 2.0f;

    /// <summary>
    /// The first shop icon appears 0.6 s after the intro starts and each later icon 0.1 s after the
    /// one before; with 3 shops they appear at 0.6, 0.7 and 0.8 s.
    /// </summary>
    private float timeToStartShopIconAnimations = 0.6f;
    /// <summary>
    /// float.MaxValue means no intro is running; StartNewTurnAnimation sets it to 0 to start one.
    /// </summary>
    private float shopIconTimer = float.MaxValue;
    private float shopIconTimerInterval = 0.1f;
    
    
    /// <summary>
    /// Taken from the same GameObject in Awake; it supplies the cart, the shops, the listings and
    /// the totals.
    /// </summary>
    private MarketplaceManager marketplaceManager;
    public TextMeshProUGUI cartCount;
    public TextMeshProUGUI cartCost;
    public Image cartImage;
    public GameObject cartImageParent;
    public GameObject notificationHex;
    public Sprite emptyCart;
    public Sprite fullCart;

    /// <summary>
    /// Matched by index to ShopsToRenderThisTurn. Child 0 of each spawn point holds the
    /// ShopButtonHandler and the UIElementAnimate that the intro plays.
    /// </summary>
    public List<GameObject> shopButtonSpawnPoints;
    
    
    
    [Serializable]
    public enum MarketplaceUiState
    {
        Home,
        Shop,
        Checkout,
    }
    /// <summary>
    /// Kept while the screen is disabled, but RenderCurrentState forces Home whenever
    /// openedThisTurn is false.
    /// </summary>
    private MarketplaceUiState currentState = MarketplaceUiState.Home;
    private MarketplaceShop currentShop;
    private List<MarketplaceListing> currentListings;

    public GameObject backToMenuButton;
    
    public GameObject homePageParent;
    public GameObject closeGbayButtonIndicator;
    public GameObject shopPageParent;
    public GameObject checkoutPageParent;
    public GameObject checkoutPageItemsInCartParent;
    public GameObject checkoutPageNoItemsInCartParent;
    public TextMeshProUGUI checkoutPageNoItemsInCartText;
    
    public GameObject shopPageScrollParent;
    public ScrollContainerLogic shopPageScrollContainer;
    
    // Checkout panel
    public GameObject checkoutScrollParent;
    public ScrollContainerLogic checkoutPageScrollContainer;
    public GenericUIButton checkoutButton;
    public GameObject cardListingPrefab;
    public GameObject cardNameCheckoutPrefab;
    public GameObject shopNameCheckoutPrefab;
    public GameObject hoverCloneParent;

    /// <summary>
    /// Wraps the private field shopsToRenderThisTurn, which stays null until
    /// ChooseShopsToRenderForTurn assigns it.
    /// </summary>
    public List<MarketplaceShop> ShopsToRenderThisTurn { get => shopsToRenderThisTurn; set => shopsToRenderThisTurn = value; }

    public TextMeshProUGUI processingFeeText;
    public TextMeshProUGUI totalCostText;

    public TextMeshProUGUI currentShopName;
    public TextMeshProUGUI currentShopDiscount;
    public TextMeshProUGUI discountStaticText;
    
    public TextMeshProUGUI currentShopDeliveryTime;
    
    public GameObject failedCheckoutParent;
    public GameObject successfulCheckoutParent;
    public TextMeshProUGUI successfulCheckoutText;
    public GameObject successfulCheckoutPart1;
    public GameObject successfulCheckoutPart2;
    public TextMeshProUGUI failedCheckoutMessage;

    public Image shopHeader;

    private List<MarketplaceShop> shopsToRenderThisTurn;
    /// <summary>
    /// Index in ShopsToRenderThisTurn of the shop opened last, used to give that button controller
    /// focus again on returning Home. Reset to 0 on the first open of a turn.
    /// </summary>
    private int lastShopIndexSelected;
    /// <summary>
    /// Stays 0 until the first intro, so the check shopIconTimer &gt;= shopIconTimerMax in
    /// RenderHomePage passes outside an intro.
    /// </summary>
    private float shopIconTimerMax = 0;
    private int nextIconToAnimate = 0;
    public GameObject kardscapeLogo;
    /// <summary>
    /// Cleared by StartNewTurn. The next render then forces Home and plays the intro, and
    /// OpenFirstTimeForTurn sets it again.
    /// </summary>
    public bool openedThisTurn = false;

    private bool decorationShopUnlocked = true;

    private void Awake()
    {
        marketplaceManager = GetComponent<MarketplaceManager>();
    }

    private void OnEnable()
    {
        // Hides any banner left over from the last time the screen was open before drawing the
        // current page.
        successfulCheckoutParent.SetActive(false);
        failedCheckoutParent.SetActive(false);
        RenderCurrentState();
    }

    private void Update()
    {
        AnimateNotificationBox();
        AnimateShopIcons();
    }

    private void AnimateShopIcons()
    {
        // The timer only advances on the Home page. If the player leaves Home mid-intro it pauses,
        // and the icons not yet revealed appear once Home is shown again.
        if(shopIconTimer < shopIconTimerMax && currentState == MarketplaceUiState.Home)
        {
            shopIconTimer += Time.deltaTime;
            // A while loop, so one long frame can reveal several icons. For example, at timer 0.75
            // with nextIconToAnimate 0 it reveals icon 0 (due 0.6) and icon 1 (due 0.7), then
            // stops at icon 2 (due 0.8).
            while (shopIconTimer >= timeToStartShopIconAnimations + shopIconTimerInterval * nextIconToAnimate)
            {
                shopButtonSpawnPoints[nextIconToAnimate].SetActive(true);
                shopButtonSpawnPoints[nextIconToAnimate].transform.GetChild(0).GetComponent<UIElementAnimate>()
                    .StartAnimation();
                nextIconToAnimate++;
                // After the last shop's icon the timer goes back to MaxValue to end the intro.
                // Controller focus moves to the first button after a 0.1 s delay.
                if (nextIconToAnimate > ShopsToRenderThisTurn.Count - 1)
                {
                    shopIconTimer = float.MaxValue;
                    TimerUtility.AddTimer(0.1f,
                        () => ManagerUtility.GetManager<ControllerManager>().SetFocusForDirectionalEvents(shopButtonSpawnPoints[0].transform.GetChild(0).GetComponent<ShopButtonHandler>()));
                    break;
                }
            }
        }
    }
    
    private void AnimateNotificationBox()
    {
        // Counts only during the two-second window that the checkout handlers open.
        if(notificationTimer < notificationTimerMax)
        {
            notificationTimer += Time.deltaTime;
            if(notificationTimer >= notificationTimerMax)
            {
                failedCheckoutParent.SetActive(false);
                successfulCheckoutParent.SetActive(false);
            }
        }
    }

    public void BackButtonPressed()
    {
        // On Home, back leaves the marketplace for the room; on any other page it returns to Home.
        if(currentState == MarketplaceUiState.Home)
        {
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
            return;
        }
        
        currentState = MarketplaceUiState.Home;
        RenderCurrentState();
    }

    public void RenderCurrentState()
    {
        // All pages are hidden first so that only the page chosen by the switch ends up active.
        homePageParent.SetActive(false);
        shopPageParent.SetActive(false);
        checkoutPageParent.SetActive(false);
        
        // The cart icon is on by default; RenderCheckoutPage turns it off again at its end.
        cartImageParent.SetActive(true);
        closeGbayButtonIndicator.SetActive(false);

        if (!openedThisTurn)
        {
            currentState = MarketplaceUiState.Home;
        }

        // The back-to-menu button shows only on the Shop and Checkout pages.
        backToMenuButton.SetActive(currentState == MarketplaceUiState.Shop ||
                                   currentState == MarketplaceUiState.Checkout);
        
        switch (currentState)
        {
            case MarketplaceUiState.Home:
                RenderHomePage();
                break;
            case MarketplaceUiState.Shop:
                RenderShopPage();
                break;
            case MarketplaceUiState.Checkout:
                RenderCheckoutPage();
                break;
            default:
                throw new Exception("State not implemented: " + currentState);
        }
        
        // Runs after every page change so the cart count, total and sprite match the cart.
        UpdateCartIcon();
    }

    private void RenderCheckoutPage()
    {
        List<int> shopIds = new List<int>();
    
        // Remove any cloned items first
        foreach (Transform item in checkoutScrollParent.transform)
        {
            Destroy(item.gameObject);
        }
        checkoutScrollParent.transform.DetachChildren();
        
        int itemsInCart = 0;
        // Walks shops in marketplaceManager.shops order, so each shop's header row comes right
        // before its own cart items.
        foreach (MarketplaceShop shop in marketplaceManager.shops)
        {
            List<MarketplaceListing> listings = marketplaceManager.GetListingsForShop(shop).FindAll(
                (item) => marketplaceManager.cart.Contains(item)
            );

            // The bulk discount depends on how many of this shop's listings are in the cart. It is
            // turned into decimal so the money maths below stays in decimal.
            decimal discount = (decimal)shop.GetDiscount(listings.Count);
            // A shop header is added only for shops that have items in the cart.
            if (listings is {Count: > 0})
            {
                GameObject clonedShopName = Instantiate(shopNameCheckoutPrefab);
                clonedShopName.GetComponent<CheckoutShopHandler>().shopName.text = shop.LocalisedName;
                if (discount != 0.0m)
                {
                    // A discount of 0.15 shows as "-15%"; "N0" rounds the percentage to a whole
                    // number.
                    clonedShopName.GetComponent<CheckoutShopHandler>().shopDiscount.text =
                        "-" + (discount * 100.0m).ToString("N0") + "%";
                }
                else
                {
                    clonedShopName.GetComponent<CheckoutShopHandler>().shopDiscount.text =
                        "";
                }

                
                clonedShopName.transform.SetParent(checkoutScrollParent.transform, false);
            }
            
            foreach (MarketplaceListing listing in listings)
            {
                GameObject clonedItem = Instantiate(cardNameCheckoutPrefab);
                // Each row shows its price after the shop's bulk discount, rounded by
                // RoundToFiveCents. For example, 4.00 at a 0.15 discount gives 4.00 - 0.60 = 3.40.
                clonedItem.GetComponent<CardNameUIElement>().price.text = MathUtilities.RoundToFiveCents(listing.price - listing.price * discount).GetMoneyToString(false, true);
                // Legendary is checked first, so it wins over the ad-type checks. A listing
                // matching no branch gets only its price and listing.
                if (listing.legendaryCard)
                {
                    clonedItem.GetComponent<CardNameUIElement>().SetLegendaryCard(listing.legendaryCardUnlockCondition, hoverCloneParent);
                } else if (listing.IsBoosterAd())
                {
                    clonedItem.GetComponent<CardNameUIElement>().SetBooster(listing.booster, gameObject.transform.parent.gameObject, hoverCloneParent);
                } else if (listing.IsCardAd())
                {
                    clonedItem.GetComponent<CardNameUIElement>().SetPhysicalCard(listing.card, gameObject.transform.parent.gameObject, true, hoverCloneParent);
                } else if (listing.IsDecorationAd())
                {
                    clonedItem.GetComponent<CardNameUIElement>().SetDecoration(ManagerUtility.GetManager<DecorationManager>().GetDecorationFromSaved(listing.decoration), gameObject.transform.parent.gameObject, hoverCloneParent);
                } else if (listing.airlineTicket)
                {
                    clonedItem.GetComponent<CardNameUIElement>().SetCardGameIslandTicket(hoverCloneParent);
                }
                
                clonedItem.GetComponent<CardNameUIElement>().listing = listing;
                clonedItem.transform.SetParent(checkoutScrollParent.transform, false);
                if (!shopIds.Contains(listing.shopId))
                {
                    shopIds.Add(listing.shopId);
                }

                itemsInCart++;
            }

            
        }
        
        checkoutPageParent.SetActive(true);

        // With a controller the empty-cart text leaves out the "click here" hint, which only makes
        // sense with a pointer.
        if (itemsInCart == 0)
        {
            checkoutPageItemsInCartParent.SetActive(false);
            checkoutPageNoItemsInCartParent.SetActive(true);

            if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
            {
                checkoutPageNoItemsInCartText.text = "No items in cart...".GetLocalisation();
            }
            else
            {
                checkoutPageNoItemsInCartText.text = "No items in cart, click here to go back...".GetLocalisation();
            }
        }
        else
        {
            checkoutPageItemsInCartParent.SetActive(true);
            checkoutPageNoItemsInCartParent.SetActive(false);
            // Controller navigation is set up only when the list has rows.
            checkoutPageScrollContainer.SetupDirectionalControllerSelection();
        }

        // The fee and total come from MarketplaceManager, not from adding up the rows drawn here.
        processingFeeText.text = marketplaceManager.GetProcessingFee().GetMoneyToString(false, true);
        totalCostText.text = marketplaceManager.GetCartTotal().GetMoneyToString(false, true);
        
        cartImageParent.SetActive(false);
    }
    
    private void RenderShopPage()
    {
        // Remove any cloned items first
        foreach (Transform item in shopPageScrollParent.transform)
        {
            Destroy(item.gameObject);
        }
        shopPageScrollParent.transform.DetachChildren();
        
        RectTransform scrollContainer = checkoutScrollParent.GetComponent<RectTransform>();
        
        // Rows are built in the order of currentListings, which OpenCardOrBoosterShop or
        // OpenDecorationOrAirlineShop have already sorted.
        foreach (MarketplaceListing listing in currentListings)
        {
            GameObject clonedItem = Instantiate(cardListingPrefab);
            SetListingImage(listing, clonedItem);
            clonedItem.GetComponent<ShopCardCollider>().SetListing(listing, marketplaceManager);
            clonedItem.GetComponent<ShopCardCollider>().enabled = true;
            clonedItem.GetComponent<ShopCardCollider>().ScrollContainer = scrollContainer;
            clonedItem.transform.SetParent(shopPageScrollParent.transform, false);
        }
        
        shopPageScrollContainer.SetupDirectionalControllerSelection();

        currentShopName.text = currentShop.LocalisedName;
        currentShopName.color = currentShop.shopNameColour;
        // GetTurnUnit receives true for every delivery time except exactly 1.
        currentShopDeliveryTime.text = $"{currentShop.minTimeToDeliver} {ToTextUtilities.GetTurnUnit(currentShop.minTimeToDeliver != 1)}";
        shopHeader.sprite = currentShop.shopHeaderSprite;
        shopPageParent.SetActive(true);
        // The scroll container is reset only after the page is active.
        shopPageScrollContainer.ResetToDefaultValues();
        // Shows the bulk discount for the items of this shop already in the cart.
        UpdateShopDiscount();
    }

    /// <summary>
    /// Fills a listing tile's picture by listing type. Each branch returns, so the first match
    /// wins, and a listing matching none keeps the prefab's default look.
    /// </summary>
    private static void SetListingImage(MarketplaceListing listing, GameObject listingObject)
    {
        CardImageHandler cardImageHandler = listingObject.GetComponentInChildren<CardImageHandler>();
        // The trending badge starts off; only the card-ad branch can turn it on.
        cardImageHandler.ToggleTrendingIndicator(false);
        
        if (listing.legendaryCard)
        {
            listingObject.GetComponentInChildren<LegendaryCardUiComponent>().SetLegendary(listing.legendaryCardUnlockCondition);
            return;
        }
        
        if (listing.IsBoosterAd())
        {
            listingObject.GetComponentInChildren<BoosterUIElementHandler>().SetBooster(listing.booster);
            return;
        }

        if (listing.IsCardAd())
        {
            cardImageHandler.SetPhysicalCard(listing.card);
            // A trending card also gets the trend message and the fire particles on its
            // ShopCardCollider.
            if (ManagerUtility.GetManager<TrendManager>().CardIsTrending(listing.card.card))
            {
                cardImageHandler.ToggleTrendingIndicator(true);
                cardImageHandler.trendingMessage.text =
                    ManagerUtility.GetManager<TrendManager>().GetTrendingMessageForCard(listing.card.card);
                listingObject.GetComponent<ShopCardCollider>().fireParticles.SetActive(true);
            }
            return;
        }
        
        if (listing.IsDecorationAd())
        {
            DecorationSelector decorationSelector = listingObject.GetComponentInChildren<DecorationSelector>();
            Decoration decoration = ManagerUtility.GetManager<DecorationManager>().GetDecorationFromSaved(listing.decoration);
            decorationSelector.SetDecoration(decoration);
            // The decoration image is also set on the collider's highlight Image.
            ManagerUtility.GetManager<DecorationManager>().SetImageForDecoration(decoration,
                listingObject.GetComponent<ShopCardCollider>().decorationHighlight.GetComponent<Image>(), true);
            return;
        }
    }

    private void RenderHomePage()
    {
        // The logo is hidden here; StartNewTurnAnimation turns it back on only for the first open
        // of a turn.
        kardscapeLogo.SetActive(false);
        closeGbayButtonIndicator.SetActive(true);
        
        if (!openedThisTurn)
        {
            OpenFirstTimeForTurn();
        }
        
        // Spawn points beyond the number of shops get their button hidden; the rest are bound to
        // the shop at the same index.
        for(int i = 0; i < shopButtonSpawnPoints.Count; i++)
        {
            if (i > ShopsToRenderThisTurn.Count - 1)
            {
                shopButtonSpawnPoints[i].transform.GetChild(0).gameObject.SetActive(false);
                continue;
            }
            GameObject shopButton = shopButtonSpawnPoints[i].transform.GetChild(0).gameObject;
            MarketplaceShop shop = ShopsToRenderThisTurn[i];
            shopButton.GetComponent<ShopButtonHandler>().SetShopUI(shop);
            // Notifications first come from the listed ads matching the shop's id. The decoration
            // and airline shops then replace them with their own lists, which come from other
            // managers.
            shopButton.GetComponent<ShopButtonHandler>().SetShopNotifications(
                marketplaceManager.listedAds.FindAll((a) => a.shopId == shop.GetId()));

            if (shop.decorationShop)
            {
                shopButton.GetComponent<ShopButtonHandler>().SetShopNotifications(ManagerUtility.GetManager<DecorationManager>().MarketplaceDecorations);
            } else if (shop.airlineShop)
            {
                shopButton.GetComponent<ShopButtonHandler>().SetShopNotifications(ManagerUtility.GetManager<CgiAirlineManager>().GetAirlineShopListings());
            }
            
            shopButton.SetActive(true);

            // Focus goes back to the last opened shop only when no intro is running; during an
            // intro AnimateShopIcons focuses the first button once it ends.
            if (lastShopIndexSelected == i && shopIconTimer >= shopIconTimerMax)
            {
                TimerUtility.AddTimer(0.1f, () => ManagerUtility.GetManager<ControllerManager>().SetFocusForDirectionalEvents(shopButton.GetComponent<ShopButtonHandler>()));
            }
        }
        
        homePageParent.SetActive(true);
    }

    private void OpenFirstTimeForTurn()
    {
        lastShopIndexSelected = 0;
        openedThisTurn = true;
        StartNewTurnAnimation();
    }

    public void ChooseShopsToRenderForTurn()
    {
        // Read from last turn's list before it is replaced, so it records whether a booster shop
        // was shown last turn.
        bool boosterShopOpen = ShopsToRenderThisTurn?.Find((s) => s.chanceOfBooster > 0f) != null;
        List<MarketplaceShop> shops = ManagerUtility.GetManager<MarketplaceManager>().shops;

        // The pool leaves out the decoration and airline shops; they are added or swapped in
        // below.
        ShopsToRenderThisTurn = shops.FindAll((s) => !s.decorationShop && !s.airlineShop);
        
        // Vintage shops are left out while three or fewer card sets are released.
        if (CardLibraryManager.GetReleasedSets().Count <= 3)
        {
            ShopsToRenderThisTurn.RemoveAll((s) => s.cardRange == MarketplaceShop.CardRange.Vintage);
        }
        
        if (boosterShopOpen)
        {
            // If a booster shop was shown last turn, the first shop with a booster chance is taken
            // out of this turn's pool.
            ShopsToRenderThisTurn.Remove(ShopsToRenderThisTurn.Find((s) => s.chanceOfBooster > 0f));
        }

        int spawnCount = 3;
        
        // Random shops are removed until at most three remain; a smaller pool is kept as it is.
        while (ShopsToRenderThisTurn.Count > spawnCount)
        {
            ShopsToRenderThisTurn.PopRandomElementFromList();
        }
        // In the local environment a debug shop, if one exists, replaces a random pick.
        if (KkUtilities.EnvironmentUtility.environment == KkUtilities.EnvironmentUtility.Environment.Local)
        {
            MarketplaceShop debugShop = shops.FirstOrDefault((s) => s.debugShop);
            if (debugShop != null && !ShopsToRenderThisTurn.Contains(debugShop))
            {
                ShopsToRenderThisTurn.PopRandomElementFromList();
                ShopsToRenderThisTurn.Add(debugShop);
            }
        }
        // Shuffled before the decoration shop is appended, so that shop is always last.
        ShopsToRenderThisTurn.Shuffle();

        if (decorationShopUnlocked && ManagerUtility.GetManager<DecorationManager>().GetDecorationsUnlocked())
        {
            spawnCount++;
            ShopsToRenderThisTurn.Add(ManagerUtility.GetManager<MarketplaceManager>().shops.Find((s) => s.decorationShop));
        }

        int turn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        // The airline shop takes the decoration shop's slot, or else the last slot, so the count
        // does not change. [A,B,C,Deco] becomes [A,B,C,Air], and [A,B,C] becomes [A,B,Air].
        if (ManagerUtility.GetManager<CgiAirlineManager>().AirlineShopOpeningOnTurn(turn))
        {
            int index = ShopsToRenderThisTurn.FindIndex((s) => s.decorationShop);
            if (index == -1)
            {
                index = ShopsToRenderThisTurn.FindLastIndex((s) => !s.decorationShop);
            }
            ShopsToRenderThisTurn[index] = ManagerUtility.GetManager<MarketplaceManager>().shops.Find((s) => s.airlineShop);
        }
    }

    private void StartNewTurnAnimation()
    {
        kardscapeLogo.SetActive(true);
        // Set just after the last icon is due. With 4 shops it is 0.6 + 0.4 = 1.0, and the last
        // icon is due at 0.9, so every icon is revealed before the timer reaches it.
        shopIconTimerMax = (timeToStartShopIconAnimations + (ShopsToRenderThisTurn.Count * shopIconTimerInterval));
        shopIconTimer = 0f;
        nextIconToAnimate = 0;
        // Every spawn point is hidden so that AnimateShopIcons can reveal them one at a time.
        for(int i = 0; i < shopButtonSpawnPoints.Count; i++)
        {
            shopButtonSpawnPoints[i].SetActive(false);
        }
    }

    public void HandleSuccessfulCheckout()
    {
        // Starts the two-second window after which AnimateNotificationBox hides the banner.
        notificationTimer = 0f;
        
        failedCheckoutParent.SetActive(false);
        successfulCheckoutParent.SetActive(true);
        successfulCheckoutPart1.SetActive(true);
        successfulCheckoutPart2.SetActive(false);
        successfulCheckoutText.text = ".";
        
        // The dots grow at 0.2 s and 0.4 s, and at 0.5 s part 1 gives way to part 2.
        TimerUtility.AddTimer(0.0f + 0.2f, () => successfulCheckoutText.text = "..");
        TimerUtility.AddTimer(0.0f + 0.2f + 0.2f, () =>successfulCheckoutText.text = "...");
        TimerUtility.AddTimer(0.0f + 0.2f + 0.2f + 0.1f, () =>
        {
            successfulCheckoutPart1.SetActive(false);
            successfulCheckoutPart2.SetActive(true);
        });

        // A successful checkout returns to Home.
        currentState = MarketplaceUiState.Home;
        RenderCurrentState();

        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("GbayCheckout");

        // Registered with UIStateManager for RoomState, so the calendar notification burst is
        // linked to the room state and does not start here.
        UnityEvent calendarNotiBurstEvent = new UnityEvent();
        calendarNotiBurstEvent.AddListener(() => ManagerUtility.GetManager<CalendarManager>().StartCalendarNotiBurst());
        
        ManagerUtility.GetManager<UIStateManager>().SetStateChangeCallback(
            new List<UnityEvent> {calendarNotiBurstEvent}, 
            UIStateManager.UIStateType.RoomState);
    }

    public void HandleFailedCheckout(string message)
    {
        // Shows the failure message and hides the success banner; both hide after two seconds.
        notificationTimer = 0f;
        successfulCheckoutParent.SetActive(false);
        failedCheckoutParent.SetActive(true);
        
        failedCheckoutMessage.text = message;
    }

    public void UpdateCartIcon()
    {
        int cartItemsCount = marketplaceManager.cart.Count;
        bool itemsInCart = cartItemsCount != 0;
        
        cartCount.gameObject.SetActive(itemsInCart);
        notificationHex.gameObject.SetActive(itemsInCart);
        cartCount.text = cartItemsCount.ToString();
        cartCost.text = marketplaceManager.GetCartTotal().GetMoneyToString(false, true);
        cartImage.sprite = itemsInCart ? fullCart : emptyCart;

        // A non-empty cart resets and replays the icon animation on every call. An empty cart
        // resets it and disables the component so the icon stays still.
        if (itemsInCart)
        {
            cartImage.transform.parent.GetComponent<UIElementAnimate>().enabled = true;
            cartImage.transform.parent.GetComponent<UIElementAnimate>().ResetState();
            cartImage.transform.parent.GetComponent<UIElementAnimate>().StartAnimation();
        }
        else
        {
            cartImage.transform.parent.GetComponent<UIElementAnimate>().ResetState();
            cartImage.transform.parent.GetComponent<UIElementAnimate>().enabled = false;
        }
    }

    public void UpdateShopDiscount()
    {
        List<MarketplaceListing> cart = marketplaceManager.cart;
        // Counts the items in the cart that belong to the open shop's listings. It needs
        // currentListings and currentShop, which OpenShop sets.
        int itemsInCartFromSameShop = currentListings.FindAll((l) => cart.Contains(l)).Count;
        
        float discount = currentShop.GetDiscount(itemsInCartFromSameShop);
        discountStaticText.gameObject.SetActive(!currentShop.decorationShop);
        currentShopDiscount.gameObject.SetActive(!currentShop.decorationShop);
        // The old text is saved so the animation plays only when the shown value changes.
        string currentDiscount = currentShopDiscount.text;
        // Hide the static and dynamic texts for the decoration shop, as it starts off false anyway and if the player opens the shop 2+ times, without resetting,
        // it will turn the decoration texts off and confuse the player..
        if (!currentShop.decorationShop)
        {
            discountStaticText.text = @"Bulk Discount".GetLocalisation();
            // A discount of 0.1 shows as "10%".
            string newDiscount = (discount * 100.0f).ToString() + "%";
            currentShopDiscount.text = newDiscount;
            if (currentDiscount != newDiscount)
            {
                currentShopDiscount.transform.parent.GetComponent<UIElementAnimate>().StartAnimation();
            }
        }
    }

    public void BackToHome()
    {
        currentState = MarketplaceUiState.Home;
        RenderCurrentState();
    }
    
    public void GoToCheckout()
    {
        //Auto checkout on second click
        if (ManagerUtility.GetManager<ControllerManager>().controllerActive && currentState == MarketplaceUiState.Checkout)
        {
            ManagerUtility.GetManager<MarketplaceManager>().CheckoutCurrentCart();
            return;
        }
        
        currentState = MarketplaceUiState.Checkout;
        RenderCurrentState();
    }
    
    public void StartNewTurn()
    {
        //If the player opens the marketplace and doesn't purchase anything, the next time
        //They open it the shops will still be available, so they can get "cheaper" cards.
        openedThisTurn = false;
    }

    public void OpenShop(MarketplaceShop shop)
    {
        // Saved so RenderHomePage can focus this shop's button on returning Home.
        lastShopIndexSelected = ShopsToRenderThisTurn.FindIndex((s) =>s.GetId() == shop.GetId());
        
        if (shop.decorationShop || shop.airlineShop)
        {
            OpenDecorationOrAirlineShop(shop);
            return;
        }

        OpenCardOrBoosterShop(shop);
    }
    
    private void OpenCardOrBoosterShop(MarketplaceShop shop)
    {
        currentShop = shop;
        currentState = MarketplaceUiState.Shop;
        currentListings = GetListingsForShop(currentShop);
        // Sorted by card id, then by price from highest to lowest. OrderByDescending is stable, so
        // cards with equal prices keep their id order. Prices 5, 5 and 2 with ids 9, 3 and 7 end
        // as id 3, id 9, id 7. Listings without a card use 1 for both keys.
        currentListings = currentListings.OrderBy((l) => ((l.card?.card.id) ?? 1)).ToList();
        currentListings = currentListings.OrderByDescending((l) =>
            ((l.card != null) ? CardPriceManager.GetCardPrice(l.card.card.id, l.card.condition, l.card.shiny) : 1)).ToList();
        // The bulk-discount panel shows for card and booster shops and is hidden for decoration
        // and airline shops.
        currentShopDiscount.transform.parent.gameObject.SetActive(true);
        RenderCurrentState();
    }
    
    public void OpenDecorationOrAirlineShop(MarketplaceShop shop)
    {
        currentShop = shop;
        currentState = MarketplaceUiState.Shop;
        currentListings = GetListingsForShop(currentShop);
        // Sorted by listing discount, highest first; equal discounts keep the earlier order, so
        // the fewest turns until expiry come first.
        currentListings = currentListings.OrderBy((l) => (l.turnsUntilExpiry)).ToList();
        currentListings = currentListings.OrderByDescending((l) => (l.discount)).ToList();
        currentShopDiscount.transform.parent.gameObject.SetActive(false);
        RenderCurrentState();
    }

    /// <summary>
    /// Decoration and airline listings come from their own managers, and other shops' listings from
    /// MarketplaceManager.
    /// </summary>
    private List<MarketplaceListing> GetListingsForShop(MarketplaceShop shop)
    {
        if (shop.decorationShop)
        {
            return ManagerUtility.GetManager<DecorationManager>().MarketplaceDecorations;
        }

        if (shop.airlineShop)
        {
            return ManagerUtility.GetManager<CgiAirlineManager>().GetAirlineShopListings();
        }
        
        return marketplaceManager.GetListingsForShop(shop);
    }
}
