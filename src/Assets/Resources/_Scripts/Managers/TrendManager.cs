/*
 * Tracks which cards are trending and for how long, and turns that into a price multiplier. A
 * global event narrows the released cards to candidates by rarity, colour, ability and specific
 * cards. Random candidates then become CardTrend entries that end a fixed number of turns after
 * the current turn. Pricing code asks GetProportionFromTrends for a multiplier, UI code asks
 * CardIsTrending and GetTrendingMessageForCard, and RemoveAnyFinishedTrends drops expired entries
 * as turns advance. Awake must have read the balance values before any trend is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;

public class TrendManager : MonoBehaviour
{

    /// <summary>
    /// The most trends one global event creates; it creates fewer when the candidate list runs out
    /// first.
    /// </summary>
    private int nTrendingCardsFromGlobalEvent;
    private int trendingDuration;
    private float trendingPriceChangeFactor;
    private List<CardTrend> currentTrends = new List<CardTrend>();

    public List<CardTrend> CurrentTrends { get => currentTrends; set => currentTrends = value; }
    public bool TrendingUnlocked { get => trendingUnlocked; set => trendingUnlocked = value; }
    public bool TrendingEventOccurred { get => trendingEventOccurred; set => trendingEventOccurred = value; }

    private bool trendingUnlocked;
    private bool trendingEventOccurred;

    private void Awake()
    {
        nTrendingCardsFromGlobalEvent = BalanceUtility.GetIntegerValue("nTrendingCardsFromGlobalEvent");
        trendingDuration = BalanceUtility.GetIntegerValue("trendingDuration");
        trendingPriceChangeFactor = BalanceUtility.GetFloatValue("trendingPriceChangeFactor");
    }

    public void CreateAndLoadTrendForGlobalEvent(GlobalEvent globalEvent)
    {

        var cards = CardLibraryManager.GetReleasedCards();
        var possibleCards = new List<Card>();

        if (globalEvent.cardRaritiesAffected.Count() > 0)
        {
            // The duplicate check only compares against cards collected by the earlier filters, so
            // a card matching both a rarity and a colour is added once.
            possibleCards.AddRange(cards.Where(c => globalEvent.cardRaritiesAffected.Any(rarityAffected => c.rarity == rarityAffected) && possibleCards.Any(duplicate => duplicate.id == c.id) == false).ToList());
        }
        if (globalEvent.cardColoursAffected.Count() > 0)
        {
            possibleCards.AddRange(cards.Where(c => globalEvent.cardColoursAffected.Any(colourAffected => c.colour == colourAffected) && possibleCards.Any(duplicate => duplicate.id == c.id) == false).ToList());
        }
        if (globalEvent.cardAbilitiesAffected.Count() > 0)
        {
            possibleCards.AddRange(cards.Where(c => globalEvent.cardAbilitiesAffected.Any(abilityAffected => abilityAffected.id == c.ability.id) && possibleCards.Any(duplicate => duplicate.id == c.id) == false).ToList());
        }
        if (globalEvent.specificCardsAffected.Count() > 0)
        {
            possibleCards.AddRange(globalEvent.specificCardsAffected);
        }

        // Each pick is removed from the candidates, so one event doesn't pick the same entry
        // twice, and once the list is empty the remaining iterations do nothing.
        for (int i = 0; i < nTrendingCardsFromGlobalEvent; i++)
        {
            if (possibleCards.Count > 0)
            {
                currentTrends.Add(CreateNewTrend(RandomUtility.PopRandomElementFromList(possibleCards)));
            }
        }
    }

    public bool CardIsTrending(Card card)
    {
        return CurrentTrends.Any(c => c.CardId == card.id);
    }

    public string GetTrendingMessageForCard(Card card)
    {
        // Uses the trend for this card that ends last, and First throws when the card has none, so
        // check CardIsTrending first; a final turn of 12 on turn 9 gives 3 days.
        int daysLeft = CurrentTrends.FindAll(c => c.CardId == card.id).OrderByDescending(c => c.FinalTurnForTrend).First().FinalTurnForTrend - ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        return LocalisationUtility.GetLocalisation("All price changes will be doubled for the next {daysLeft} days!", false, false).Replace("{daysLeft}", daysLeft.ToString());
    }

    public decimal GetProportionFromTrends(Card card)
    {
        // Trends on one card add up: two trends with an adjusted factor of 1.5 give 3, while a
        // card with no trend gets the neutral 1.
        int trendsForCard = CurrentTrends.Count(t => t.CardId == card.id);
        decimal adjustedTrendingFactor = ManagerUtility.GetManager<KingOfGamesManager>().GetAdjustedTrendFactor((decimal)trendingPriceChangeFactor);

        if (trendsForCard != 0)
        {
            return trendsForCard * adjustedTrendingFactor;
        }
        else
        {
            return 1;
        }
    }

    public void RemoveAnyFinishedTrends()
    {
        int turn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        // The comparison is strictly greater, so a trend stays active through its final turn: made
        // on turn 5 with duration 3, it ends at 8 and is removed from turn 9.
        currentTrends.RemoveAll(t => turn > t.FinalTurnForTrend);
    }

    private CardTrend CreateNewTrend(Card card)
    {
        return new CardTrend() { CardId = card.id, FinalTurnForTrend = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn + trendingDuration };
    }
}
