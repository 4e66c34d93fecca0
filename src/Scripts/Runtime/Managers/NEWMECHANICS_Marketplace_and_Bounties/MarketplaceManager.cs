/*
 * Runs the card marketplace. Each turn it removes a random share of the listed ads, tops each shop
 * up to a random target with a hidden batch, and later releases that batch into listedAds. Players
 * toggle listings in a cart. The cart total is each shop's discounted item prices, plus flat
 * shipping for each distinct shop, plus a processing fee. Checkout removes the bought ads, mails
 * them grouped by shop, then charges the balance. Decoration and airline listings live in other
 * managers, so lookup and removal route by listing type. Awake must run before pricing, and
 * GenerateNewListings must run before ReleaseListingsForDay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MarketplaceManager : MonoBehaviour
{
    public List<Types.MarketplaceShop> shops;
    public List<Types.MarketplaceListing> listedAds;
    public List<Types.MarketplaceListing> adsToRelease;
    public List<Types.MarketplaceListing> cart;
    public MailManager mailManager;
    private LaptopUIManager laptopUIManager;
    private InventoryManager inventoryManager;
    private decimal listingPriceProportion;
    private decimal shippingPerStore;
    private decimal processingFee;
    /// <summary>
    /// Single.MinValue marks the rarity chances as not yet loaded; GenerateNewListings reads them
    /// on its first call. chanceOfUncommon holds a cumulative threshold, not a separate chance.
    /// </summary>
    private float chanceOfRare = Single.MinValue;
    private float chanceOfUncommon = Single.MinValue;
    /// <summary>
    /// Counts picks since the last rare in ChooseCardForStore, and resets to zero when a rare is
    /// picked.
    /// </summary>
    private int nonRareCardsGenerated;
    /// <summary>
    /// Pity threshold: after 50 non-rare picks in a row, the next pick that allows forcing is rare.
    /// </summary>
    private const int nCardsToForceRareAt = 50;

    private void Awake()
    {
        inventoryManager = ManagerUtility.GetManager<InventoryManager>();
        laptopUIManager = ManagerUtility.GetManager<LaptopUIManager>();

        cart = new List<Types.MarketplaceListing>();
        listedAds = new List<Types.MarketplaceListing>();

        // Each shop's id is its index in the list, and checkout relies on that when it reads
        // shops[shopId].
        for (var i = 0; i < shops.Count; i++)
        {
            shops[i].SetId(i);
        }
        
        // Scales market price down to the asking price; with a proportion of 0.8, a card worth
        // 10.00 lists at 8.00 after rounding to five cents.
        listingPriceProportion = (decimal) BalanceUtility.GetFloatValue("listingPriceProportion");
        shippingPerStore = (decimal) BalanceUtility.GetFloatValue("shippingPerStore");
        processingFee = (decimal) BalanceUtility.GetFloatValue("processingFee");
    }

    public void GenerateNewListings()
    {
        // Balance values are read lazily here, not in Awake.
        if (chanceOfRare == Single.MinValue)
        {
            chanceOfRare = BalanceUtility.GetFloatValue("chanceOfRareInStore");
            // With a rare chance of 0.05 and an uncommon chance of 0.2, rolls below 0.05 pick
            // rare, rolls from 0.05 to 0.25 pick uncommon, and the rest pick common.
            chanceOfUncommon = chanceOfRare + BalanceUtility.GetFloatValue("chanceOfUncommonInStore");
        }
        
        // Removal comes first so the top-up in GenerateListings counts only the ads that survive.
        RandomlyRemoveOldListings();

        // New ads stay in adsToRelease and are not shown until ReleaseListingsForDay moves them.
        adsToRelease = GenerateListings();
        ManagerUtility.GetManager<LegendaryCardManager>().CheckForLegendaryInMarketplace(adsToRelease);
        ListUtility.Shuffle(adsToRelease);
        
        laptopUIManager.StartNewTurn();
    }

    public void ClearCart()
    {
        cart = new List<Types.MarketplaceListing>();
    }

    public void ReleaseListingsForDay()
    {
        // Replacing adsToRelease with an empty list means a second call without new generation
        // adds nothing.
        listedAds.AddRange(adsToRelease);
        adsToRelease = new List<Types.MarketplaceListing>();
        
        ManagerUtility.GetManager<LaptopUIManager>().ChooseShopsToRenderForTurn();
    }

    // ReSharper disable Unity.PerformanceAnalysis
    private void RandomlyRemoveOldListings()
    {
        var proportionToMove = BalanceUtility.GetFloatValue("maxAdsToRemoveProportion");
        // Picks a random proportion between the min and max balance values.
        proportionToMove = RandomUtility.Range(BalanceUtility.GetFloatValue("minAdsToRemoveProportion"), proportionToMove);

        // The cast truncates, so 7 ads at a proportion of 0.3 gives 2.1, which removes 2 ads.
        var nAdsToRemove = (int)(listedAds.Count * proportionToMove);

        for (var i = 0; i < nAdsToRemove; i++)
        {
            if (listedAds != null && listedAds.Count > 0)
            {
                RandomUtility.PopRandomElementFromList(listedAds);
            }
        }
    }
    
    public void ToggleItemInCart(Types.MarketplaceListing listing)
    {
        // After each toggle the cart icon and the shop discount display are refreshed, because the
        // discount depends on how many items from one shop are in the cart.
        if (cart.Contains(listing))
        {
            cart.Remove(listing);
        }
        else
        {
            cart.Add(listing);
        }

        laptopUIManager.UpdateCartIcon();
        laptopUIManager.UpdateShopDiscount();
    }

    private List<Types.MarketplaceListing> GenerateListings()
    {
        var toReturn = new List<Types.MarketplaceListing>();

        var currentTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        var releasedSets = CardLibraryManager.GetReleasedSets();
        foreach (var shop in shops)
        {
            // Vintage shops are skipped until two sets are released; with one set, that set is in
            // the latest half and no vintage cards would remain.
            if (releasedSets.Count < 2 && shop.cardRange == Types.MarketplaceShop.CardRange.Vintage)
            {
                continue;
            }
            
            // Only the shortfall is generated: a target of 5 with 3 listed creates 2 ads, and a
            // shop at or above its target gets none. Ads still waiting in adsToRelease are not
            // counted.
            var nListingsWanted = RandomUtility.Range(shop.minAds, shop.maxAds + 1);
            var nExistingListings = GetListingsForShop(shop).Count;
            var difference = nListingsWanted - nExistingListings;
            
            if (difference < 1)
            {
                continue;
            }
            
            for (var i = 0; i < difference; i++)
            {
                GenerateListingForShop(shop, toReturn, currentTurn);
            }
        }

        return toReturn;
    }
    
    /// <summary>
    /// Reprices every listed booster and card ad from current prices. Boosters list at full price;
    /// cards list at the listing proportion, rounded to five cents.
    /// </summary>
    public void CheckForListingPriceConsistency()
    {
        foreach (var listing in listedAds)
        {
            if (listing.IsBoosterAd())
            {
                listing.price = CardPriceManager.GetBoosterPrice(listing.booster.set.id);
                listing.marketPrice = CardPriceManager.GetBoosterPrice(listing.booster.set.id);
            }
            else if (listing.IsCardAd())
            {
                listing.price = MathUtilities.RoundToFiveCents(CardPriceManager.GetCardPrice(listing.card) * listingPriceProportion);
                listing.marketPrice = CardPriceManager.GetCardPrice(listing.card);
            }
        }
    }

    public void GenerateListingForShop(Types.MarketplaceShop shop, List<Types.MarketplaceListing> listings, int currentTurn,
        Types.CardColour? colourNeeded = null)
    {
        var cards = CardLibraryManager.GetReleasedCards();
        var latestSet = ManagerUtility.GetManager<SetReleaseManagers>().GetNLatestReleasedSets(1)[0];
        // The latest half of the released sets, rounded up, counts as non-vintage: with 5 sets
        // released, the 3 newest are non-vintage and vintage shops draw from the other 2.
        var nonVintageSets =
            ManagerUtility.GetManager<SetReleaseManagers>()
                .GetNLatestReleasedSets(Mathf.CeilToInt(CardLibraryManager.GetReleasedSets().Count / 2f));
        
        switch (shop.cardRange)
        {
            case Types.MarketplaceShop.CardRange.Vintage:
                // Vintage keeps cards whose set is outside the latest half; Latest keeps only the
                // newest set; All keeps everything.
                cards.RemoveAll(c => nonVintageSets.Any(s => s.id == CardLibraryManager.GetSetForCard(c).id));
                break;
            case Types.MarketplaceShop.CardRange.Latest:
                cards.RemoveAll(c => CardLibraryManager.GetSetForCard(c).id != latestSet.id);
                break;
            case Types.MarketplaceShop.CardRange.All:
                break;
        }
        
        // ADS
        Types.PhysicalCard ad = null;
        Types.Booster booster = null;
        decimal marketPrice = default;
        decimal price = default;
        // A required colour always produces a card ad. Otherwise the ad is a booster with chance
        // chanceOfBooster, from any released set, at full booster price.
        if (colourNeeded == null &&
            RandomUtility.Range(0f, 1f) < shop.chanceOfBooster)
        {
            var set = RandomUtility.SelectRandomElementFromList(CardLibraryManager.GetReleasedSets());
            booster = BoosterUtility.CreateBooster(set);
            marketPrice = CardPriceManager.GetBoosterPrice(set.id);
            price = CardPriceManager.GetBoosterPrice(set.id);
        }
        else
        {
            var isMint = RandomUtility.Range(0f, 1f) < shop.chanceOfMintCondition;
            var isShiny = RandomUtility.Range(0f, 1f) < shop.chanceOfShiny;
            // When a colour is needed, the card is re-picked from that colour without rarity
            // forcing, so it comes out common. The first pick still updates the non-rare counter.
            var cardForShop = ChooseCardForStore(cards, true);
            
            if (colourNeeded != null)
            {
                cardForShop = ChooseCardForStore(cards.FindAll(c => c.colour == colourNeeded), false);
            }

            // The market price depends on condition and shininess, and the asking price is that
            // value times the listing proportion, rounded to five cents.
            marketPrice = CardPriceManager.GetCardPrice(cardForShop.id, isMint ? Types.CardCondition.Mint : Types.CardCondition.Used, isShiny);
            ad = CardLibraryManager.GeneratePhysicalCard(cardForShop, isMint ? Types.CardCondition.Mint : Types.CardCondition.Used, marketPrice, false, isShiny, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn);
            price = MathUtilities.RoundToFiveCents(marketPrice * listingPriceProportion);
        }

        // The ad is appended to the caller's list, not to listedAds, and starts unseen and
        // undiscounted.
        listings.Add(new Types.MarketplaceListing
        {
            card = ad,
            booster = booster,
            discount = false,
            marketPrice = marketPrice,
            price = price,
            seen = false,
            shopId = shop.GetId(),
            turnCreated = currentTurn
        });
    }

    /// <summary>
    /// Picks a rarity, then a random card of that rarity. Without forcing the rarity is always
    /// Common; with forcing, the pity counter overrides the roll.
    /// </summary>
    private Types.Card ChooseCardForStore(List<Types.Card> possibleCardsForShop, bool canForceRarity)
    {
        var roll = RandomUtility.Range(0f, 1f);
        var rarityToPick = Types.CardRarity.Common;
        if (canForceRarity)
        {
            if (nonRareCardsGenerated >= nCardsToForceRareAt)
            {
                rarityToPick = Types.CardRarity.Rare;
            } 
            else if (roll < chanceOfRare)
            {
                rarityToPick = Types.CardRarity.Rare;
            }
            else if (roll < chanceOfUncommon)
            {
                rarityToPick = Types.CardRarity.Uncommon;
            }
        }

        nonRareCardsGenerated = rarityToPick == Types.CardRarity.Rare ? 0 : nonRareCardsGenerated + 1;

        return RandomUtility.SelectRandomElementFromList(possibleCardsForShop.FindAll(c => c.rarity == rarityToPick));
    }

    public void CheckoutCurrentCart()
    {
        // The total is computed before the empty check. GetCartCardTotal also writes purchasedAt
        // onto the cards in the cart.
        var cartTotal = GetCartTotal();
        if (cart == null || cart.Count == 0)
        {
            laptopUIManager.HandleFailedCheckout(LocalisationUtility.GetLocalisation("Nothing in cart"));
            return;
        }
        if (!inventoryManager.CheckIfHaveEnoughBalance(cartTotal))
        {
            laptopUIManager.HandleFailedCheckout(LocalisationUtility.GetLocalisation("You cannot afford all these items"));
            return;
        }

        var shippingMap = new Dictionary<int, List<Types.MarketplaceListing>>();
        foreach (var item in cart)
        {
            // Each ad leaves its owning store first. Airline tickets only set a flag and are never
            // mailed.
            RemoveAd(item);
            if (item.IsAirlineAd())
            {
                ManagerUtility.GetManager<CgiAirlineManager>().hasAirlineTicket = true;
                continue;
            }

            if (item.IsDecorationAd())
            {
                ManagerUtility.GetManager<GoalManager>().ProgressTowardsGoal(item.price, GoalManager.GoalType.SpendMoneyOnDecorations);
            }

            if (item.IsBoosterAd())
            {
                ManagerUtility.GetManager<GoalManager>().ProgressTowardsGoal(1, GoalManager.GoalType.BuyBoosters);
            }

            // Items are grouped by shop so each shop sends one mail.
            if (!shippingMap.ContainsKey(item.shopId))
            {
                shippingMap.Add(item.shopId, new List<Types.MarketplaceListing> {item});
            }
            else
            {
                shippingMap[item.shopId].Add(item);
            }
        }

        foreach (var kvp in shippingMap)
        {
            // turnMod is always 0, so the mail arrives in the shop's minTimeToDeliver turns and
            // both arrival fields are equal.
            var turnMod = 0;
            mailManager.AddMail(new Types.MailItem
            {
                contents = kvp.Value, turnsToArrive = shops[kvp.Value[0].shopId].minTimeToDeliver + turnMod,
                maxTurnsToArrive = shops[kvp.Value[0].shopId].minTimeToDeliver + turnMod
            });
        }

        // The balance is charged once, after every mail is queued, and the cart is then emptied.
        inventoryManager.SubtractBalance(cartTotal, false, true, false);
        cart = new List<Types.MarketplaceListing>();
        laptopUIManager.HandleSuccessfulCheckout();
    }

    public decimal GetCartTotal()
    {
        // A fee of 1.00, two shops at 2.50 shipping each and 8.00 of items gives 14.00.
        return GetProcessingFee() + GetCartShipping() + (GetCartCardTotal());
    }

    public decimal GetCartCardTotal()
    {
        var cartTotal = default(decimal);


        foreach (var shop in shops)
        {
            var shopTotal = default(decimal);
            // The discount rate depends on how many of this shop's listings are in the cart.
            var itemsFromShopInCart = GetListingsForShop(shop).FindAll(item => cart.Contains(item));
            var discount = (decimal) shop.GetDiscount(itemsFromShopInCart.Count);
            foreach (var item in itemsFromShopInCart)
            {
                // A price of 3.00 with a 0.1 discount gives 2.70. Any result of zero or less is
                // raised to 0.05.
                var total = MathUtilities.RoundToFiveCents(item.price - (item.price * discount));
                if (total <= 0)
                {
                    total = 0.05M;
                }

                if (item.card != null)
                {
                    // Reading the total has a side effect: each card records the price it would be
                    // bought at.
                    item.card.purchasedAt = total;
                }

                shopTotal += total;
            }

            cartTotal += shopTotal;
        }

        return cartTotal;
    }

    public decimal GetCartShipping()
    {
        // Shipping is charged once for each distinct shop, whatever the number of items.
        var shopsInCart = new List<int>();
        foreach (var item in cart)
        {
            if (!shopsInCart.Contains(item.shopId))
            {
                shopsInCart.Add(item.shopId);
            }
        }

        return shopsInCart.Count * shippingPerStore;
    }

    public decimal GetShippingPerStore()
    {
        return shippingPerStore;
    }

    public decimal GetProcessingFee()
    {
        return processingFee;
    }

    public Types.MarketplaceShop GetShopFromId(int id)
    {
        // Returns null when no shop has the id.
        var shop = shops.Find(s => s.GetId() == id);

        return shop;
    }

    public List<Types.MarketplaceListing> GetListingsForShop(Types.MarketplaceShop shop)
    {
        // Decoration and airline listings are held by their own managers, not in listedAds.
        if (shop.decorationShop)
        {
            return ManagerUtility.GetManager<DecorationManager>().MarketplaceDecorations.FindAll(a => a.shopId == shop.GetId() );
        }

        if (shop.airlineShop)
        {
            return ManagerUtility.GetManager<CgiAirlineManager>().GetAirlineShopListings();
        }

        return listedAds.FindAll(a => a.shopId == shop.GetId() );
    }

    public void RemoveAd(Types.MarketplaceListing listingToRemove)
    {
        // Routes removal to the manager that owns the listing, matching GetListingsForShop.
        if (listingToRemove.IsDecorationAd())
        {
            ManagerUtility.GetManager<DecorationManager>().MarketplaceDecorations.Remove(listingToRemove);
            return;
        }

        if (listingToRemove.IsAirlineAd())
        {
            ManagerUtility.GetManager<CgiAirlineManager>().RemoveAirlineListing(listingToRemove);
            return;
        }
        
        listedAds.Remove(listingToRemove);
    }

    public Types.MarketplaceListing GetFirstAd()
    {
        // Throws when listedAds is empty.
        return listedAds[0];
    }
}
