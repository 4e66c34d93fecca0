/*
 * Picks cards out of an input list by checking them against game state held by managers. The
 * price-change filters walk every phone event from ChangeCardPriceManager and every price change
 * in it. They collect the input cards whose id matches the changed card. The request filter tests
 * each card against every attribute bounty on the BountyBoard. Results keep one entry per match,
 * so a card can appear more than once.
 */
using System.Collections.Generic;
using System.Linq;

public static class LatticeUtility
{
    /// <summary>
    /// Results are grouped by event, then by price change, with input order kept inside each group;
    /// a card hit by two price changes is added twice.
    /// </summary>
    public static List<Types.PhysicalCard> FilterCardsRelativeToGlobalEvents(List<Types.PhysicalCard> input)
    {
        var changeCardPriceManager = ManagerUtility.GetManager<ChangeCardPriceManager>();
        List<Types.PhysicalCard> cardsWithReducedPriceDueToEvents = new List<Types.PhysicalCard>();
        foreach (Types.GlobalEvent globalEvent in changeCardPriceManager.GetPhoneEvents())
        {
            foreach (Types.EventPriceChange priceChange in globalEvent?.priceChanges)
            {
                cardsWithReducedPriceDueToEvents.AddRange(input.Where(c => c.card.id == priceChange.card.id && input.Count(i => i.card.id == c.card.id) > 0).ToList());
            }
        }
        return cardsWithReducedPriceDueToEvents;
    }
    /// <summary>
    /// Same matching as the physical-card overload, but it compares Card ids directly.
    /// </summary>
    public static List<Types.Card> FilterCardsRelativeToGlobalEvents(List<Types.Card> input)
    {
        var changeCardPriceManager = ManagerUtility.GetManager<ChangeCardPriceManager>();
        List<Types.Card> cardsWithReducedPriceDueToEvents = new List<Types.Card>();
        foreach (Types.GlobalEvent globalEvent in changeCardPriceManager.GetPhoneEvents())
        {
            foreach (Types.EventPriceChange priceChange in globalEvent.priceChanges)
            {
                cardsWithReducedPriceDueToEvents.AddRange(input.Where(c => c.id == priceChange.card.id && input.Count(i => i.id == c.id) > 0).ToList());
            }
        }
        return cardsWithReducedPriceDueToEvents;
    }
    /// <summary>
    /// Each card is wrapped as a mint physical card with the fixed arguments shown, because
    /// CheckIfCardIsLegitimate takes a physical card; a card that meets n bounties is returned n
    /// times.
    /// </summary>
    public static List<Types.Card> FilterCardsRelativeToRequests(List<Types.Card> input)
    {
        List<Types.Card> legitimateCardsToBeRemovedDueToRequests = new List<Types.Card>();
        //Atrribute Bounties
        foreach (Types.AttributeBounty attributeBounty in new List<Types.AttributeBounty>(ManagerUtility.GetManager<BountyBoard>().GetAttributeBounties()))
        {
            foreach (Types.Card card in input)
            {
                if (BountyBoard.CheckIfCardIsLegitimate(CardLibraryManager.GeneratePhysicalCard(card, Types.CardCondition.Mint, 1, false, true, 1), attributeBounty))
                    legitimateCardsToBeRemovedDueToRequests.Add(card);
            }
        }
        return legitimateCardsToBeRemovedDueToRequests;
    }
}
