/*
 * Builds the single airline-ticket listing for the airline shop and decides on which turns that
 * shop opens. RefreshShopListings replaces the list each time, RemoveAirlineListing takes a
 * listing out, and GetAirlineShopListings returns the live list rather than a copy.
 */
using System.Collections.Generic;
using UnityEngine;
using static Types;

public class CgiAirlineManager : MonoBehaviour
{
    public bool hasAirlineTicket;

    List<MarketplaceListing> shopListings;

    private static readonly decimal airlinePriceFactorOfCardPrice = 20;
    public static readonly int minTurnForTickets = 35;
    public static readonly int dayIndexForAirline = 0;
    public bool AirlineShopOpeningOnTurn(int turnToCheck)
    {
        // The shop opens only from turn 35 onward, and only on turns whose week day index is 0.
        return (turnToCheck >= minTurnForTickets && ManagerUtility.GetManager<WeekManager>().GetDayIndex(turnToCheck) == dayIndexForAirline);
    }

    public void RemoveAirlineListing(MarketplaceListing listing)
    {
        shopListings.Remove(listing);
    }

    public void RefreshShopListings()
    {
        shopListings = new List<MarketplaceListing>();
        decimal price = CardPriceManager.GetMedianCardPrice() * airlinePriceFactorOfCardPrice;

        decimal playerMoney = ManagerUtility.GetManager<InventoryManager>().GetBalance();
        decimal threshold = CardPriceManager.GetMedianCardPrice() * 3;
        // A player who cannot afford the normal price but holds more than three median card prices
        // is shown a price one median above their balance; for example, with a median of 2 and a
        // balance of 30, the normal price of 40 becomes 32.
        if (playerMoney < price && playerMoney > threshold)
        {
            price = playerMoney + CardPriceManager.GetMedianCardPrice();
        }

        price = MathUtilities.RoundToFiveCents(price);

        // FindIndex gives -1 when no shop is flagged as the airline shop.
        int shopIndex = ManagerUtility.GetManager<MarketplaceManager>().shops.FindIndex(s => s.airlineShop);

        shopListings.Add(new MarketplaceListing()
        {
            airlineTicket = true,
            price = price,
            marketPrice = price,
            booster = null,
            card = null,
            seen = false,
            shopId = shopIndex
        });
    }

    public List<MarketplaceListing> GetAirlineShopListings()
    {
        return shopListings;
    }
}
