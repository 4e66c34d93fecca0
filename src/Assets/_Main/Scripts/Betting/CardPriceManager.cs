/*
 * Keeps one mint, non-shiny price per card in a static dictionary and logs every change as a
 * numbered price event, so a card's history can be shown or replayed by turn. InitializeVariables
 * has to run first: it reads the rarity base prices and the random, used-condition and shiny
 * multipliers from balance values and clears all state. Condition and shiny multipliers are
 * applied only when prices are read, both in GetCardPrice and in the event copies from
 * GetCardPriceEvents. Changes go through ChangeCardPriceByProportion, which adjusts for trends and
 * a floor, then ChangeCardPrice, which rounds, stores and appends an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;


public static class CardPriceManager
{
    /// <summary>
    /// Keyed by GetKey, the card id as text. GetCardPrices and LoadCardPrices hand this same
    /// instance in and out, not a copy.
    /// </summary>
    static Dictionary<string, decimal> cardPrices = new Dictionary<string, decimal>();
    static List<GlobalEvent> todaysChangedEvents = new List<GlobalEvent>();
    /// <summary>
    /// Events for all cards in one list; changeEventOrder is a single sequence across every card.
    /// </summary>
    static List<CardPriceEvent> cardPriceEvents = new List<CardPriceEvent>();

    /// <summary>
    /// Only Common, Uncommon and Rare get entries, so indexing it with any other rarity throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<CardRarity, decimal> rarityBasePrices;
    static decimal baseCommonPrice;
    static decimal baseUncommonPrice;
    static decimal baseRarePrice;

    static decimal randomPriceModifier;
    public static decimal poorConditionPriceModifier;
    static decimal shinyPriceModifier;

    /// <summary>
    /// Until this runs, the multipliers and base prices are zero and rarityBasePrices is null.
    /// </summary>
    public static void InitializeVariables()
    {
        baseCommonPrice = (decimal)BalanceUtility.GetFloatValue("baseCommonPrice");
        baseUncommonPrice = (decimal)BalanceUtility.GetFloatValue("baseUncommonPrice");
        baseRarePrice = (decimal)BalanceUtility.GetFloatValue("baseRarePrice");

        randomPriceModifier = (decimal)BalanceUtility.GetFloatValue("randomPriceModifier");
        poorConditionPriceModifier = (decimal)BalanceUtility.GetFloatValue("poorConditionPriceModifier");
        shinyPriceModifier = (decimal)BalanceUtility.GetFloatValue("shinyPriceModifier");

        cardPrices = new Dictionary<string, decimal>();
        cardPriceEvents = new List<CardPriceEvent>();
        todaysChangedEvents = new List<GlobalEvent>();

        // Rebuilt on each call, so calling InitializeVariables again never hits a duplicate-key
        // Add.
        rarityBasePrices = new Dictionary<CardRarity, decimal>();
        rarityBasePrices.Add(CardRarity.Common, baseCommonPrice);
        rarityBasePrices.Add(CardRarity.Uncommon, baseUncommonPrice);
        rarityBasePrices.Add(CardRarity.Rare, baseRarePrice);
    }

    #region Getters & Setters

    public static List<CardPriceEvent> GetOrderedPriceEvents()
    {
        // Sorts a new list by changeEventOrder and leaves the stored list in insertion order.
        return cardPriceEvents.OrderBy(e => e.changeEventOrder).ToList();
    }

	public static List<CardPriceEvent> GetCardPriceEvents(PhysicalCard card)
	{
		List<CardPriceEvent> newCardPricePriceEvents = new List<CardPriceEvent>();
		foreach (CardPriceEvent priceEvent in GetOrderedPriceEvents())
		{
			if (priceEvent.cardId == card.card.id)
			{
				// Copies each event so the shiny and condition scaling below never changes the
				// stored history.
				CardPriceEvent newPriceEvent = new CardPriceEvent
				{
					cardId = priceEvent.cardId,
					changeEventOrder = priceEvent.changeEventOrder,
					eventDescription = priceEvent.eventDescription,
					eventTurn = priceEvent.eventTurn,
					priceAfterEvent = priceEvent.priceAfterEvent,
					priceChangeAmount = priceEvent.priceChangeAmount,
					highlightOnGraph = priceEvent.highlightOnGraph,
					trending = priceEvent.trending
				};

                if(card.shiny)
                {
                    newPriceEvent.priceChangeAmount = newPriceEvent.priceChangeAmount * shinyPriceModifier;
                    newPriceEvent.priceAfterEvent = newPriceEvent.priceAfterEvent * shinyPriceModifier;
                }

                if (card.condition == CardCondition.Used)
                {
                    newPriceEvent.priceChangeAmount = newPriceEvent.priceChangeAmount * poorConditionPriceModifier;
                    newPriceEvent.priceAfterEvent = newPriceEvent.priceAfterEvent * poorConditionPriceModifier;
                }

				// Rounding comes after both multipliers. With shiny 2 and used 0.5, a stored 3.00
				// becomes 6.00 and then 3.00.
				newPriceEvent.priceChangeAmount = MathUtilities.RoundToFiveCents(newPriceEvent.priceChangeAmount);
				newPriceEvent.priceAfterEvent = MathUtilities.RoundToFiveCents(newPriceEvent.priceAfterEvent);

				newCardPricePriceEvents.Add(newPriceEvent);
			}
		}

		return newCardPricePriceEvents;
	}

	/// <summary>
	/// Starts from the first event, so a turn before release still returns the release price. The
	/// loop stops at the first event later than the turn, so events must run in turn order. With
	/// events at turns 2 (1.00), 5 (1.20) and 9 (0.95), turn 6 gives 1.20. A card with no events
	/// makes the [0] index throw.
	/// </summary>
	public static decimal GetCardPriceAtTurn(PhysicalCard card, int turn)
	{
		List<CardPriceEvent> cardPriceEvents = GetCardPriceEvents(card);

		decimal cardPrice = cardPriceEvents[0].priceAfterEvent;
		foreach (CardPriceEvent priceEvent in cardPriceEvents)
		{
			if (priceEvent.eventTurn > turn)
			{
				break;
			}

			cardPrice = priceEvent.priceAfterEvent;
		}

		return cardPrice;
	}

	public static void SetCardPriceEvents(List<CardPriceEvent> input)
    {
        // Stores the caller's list itself, so later changes made through either reference are
        // shared.
        cardPriceEvents = input;
    }

    public static decimal GetShinyPriceModifier()
    {
        return shinyPriceModifier;
    }

    public static void SetStartingCardPrice(int cardId, bool generatePriceHistory, bool favourInflation)
    {
        Card card = CardLibraryManager.GetCardById(cardId);
        CardRarity rarity = card.rarity;
        decimal startingPrice = rarityBasePrices[rarity];
        // With no history the release event lands on the current turn; otherwise it is back-dated
        // by turnsToRender.
        int numberOfTurnsToSimulate = generatePriceHistory ? CardDisplayManager.turnsToRender : 0;
        SetCardPrice(cardId, startingPrice, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn - numberOfTurnsToSimulate);

        if(!generatePriceHistory)
        {
            return;
        }

        // The simulated window is cut into equal integer slices, one random change per slice. With
        // 30 turns, current turn 40 and 3 changes, the slices are 10–20, 20–30 and 30–40. Integer
        // division can leave the last few turns without a slice.
        int numberOfPricesToGenerate = RandomUtility.Range(2, 7);
        decimal rangeToGenerateRandomly = randomPriceModifier / numberOfPricesToGenerate;
        for (int i = 0; i < numberOfPricesToGenerate; i++)
        {
            int priceChangeTurn = RandomUtility.Range(ManagerUtility.GetManager<GameTurnManager>().CurrentTurn - numberOfTurnsToSimulate + (i * (numberOfTurnsToSimulate / numberOfPricesToGenerate)), ManagerUtility.GetManager<GameTurnManager>().CurrentTurn - numberOfTurnsToSimulate + ((i + 1) * (numberOfTurnsToSimulate / numberOfPricesToGenerate)));
            // Each change scales by a factor within randomPriceModifier divided by the count on
            // either side of 1. With favourInflation a factor below 1 is redrawn from 1 up to 1.2
            // times that width.
            decimal proportionToFluctuate = (decimal)RandomUtility.Range(1f - (float)rangeToGenerateRandomly, 1f + (float)rangeToGenerateRandomly);
            while (favourInflation && proportionToFluctuate < 1)
            {
                proportionToFluctuate = (decimal)RandomUtility.Range(1f, 1f + ((float)rangeToGenerateRandomly * 1.2f));
            }
            // A factor of exactly 1 is labelled as devalued. The ?? keeps the description from
            // being null.
            string description = LocalisationUtility.GetLocalisation(proportionToFluctuate > 1 ? "Card inflated" : "Card devalued") ?? "";
            // The last three flags measure the change against the rarity base price, let trends
            // apply, and date the event on the chosen turn.
            CardPriceManager.ChangeCardPriceByProportion(proportionToFluctuate, card, false, description, false, false, true, priceChangeTurn);
        }
    }

    public static void SetCardPrice(int cardId, decimal mintPrice, int turnToSet)
    {
        // On a duplicate id the error is logged and the old price is kept. A release event is
        // still added below, outside the DevTools scene.
        mintPrice = MathUtilities.RoundToFiveCents(mintPrice);
        string key = GetKey(cardId);
        if (cardPrices.ContainsKey(key))
        {
            Debug.LogError($"Trying to set card price that already exists");
        }
        else
        {
            cardPrices.Add(key, mintPrice);
        }

        if(SceneUtility.currentScene != SceneUtility.Scene.DevTools)
        {
            AddNewPriceEvent(cardId, mintPrice, mintPrice, turnToSet, LocalisationUtility.GetLocalisation("Price at release"), false);
        }
    }

    static void AddNewPriceEvent(int cardId, decimal priceChange, decimal priceAfterEvent, int eventTurn, string eventDescription, bool highlightEventOnGraph)
    {
        // The next number is the highest existing order plus one, starting at 0 on an empty list,
        // so it stays above any loaded event.
        int nextEventOrder = 0;
        if(cardPriceEvents.Count > 0)
        {
            nextEventOrder = cardPriceEvents.OrderBy(e => e.changeEventOrder).Last().changeEventOrder + 1;
        }
        cardPriceEvents.Add(new CardPriceEvent
        {
            cardId = cardId,
            eventTurn = eventTurn,
            priceAfterEvent = priceAfterEvent,
            changeEventOrder = nextEventOrder,
            eventDescription = eventDescription,
            priceChangeAmount = priceChange,
            highlightOnGraph = highlightEventOnGraph,
            trending = ManagerUtility.GetManager<TrendManager>().CardIsTrending(CardLibraryManager.GetCardById(cardId))
        });
    }

    public static decimal GetBoosterPrice(int setId)
    {
        decimal basePrice = 5;
        // Uses the mint price of the first Rare found in the set. A rare worth 3.00 gives 5 + 1.50
        // = 6.50.
        decimal rareCardPrice = GetCardPrice(CardLibraryManager.GetCardsFromSet(setId).Find(c => c.rarity == CardRarity.Rare).id, CardCondition.Mint, false);
        return MathUtilities.RoundToFiveCents(basePrice + (rareCardPrice * 0.5m));
    }

    #endregion

    #region Price Modification
	public static void ChangeCardPriceByProportion(decimal proportionToFluctuate, Card cardToChange, bool addChangedPriceToTurnSummary, string priceChangeDescription, bool highlightEventOnGraph = false, bool changeByProportionOfCardPrice = false, bool affectedByTrending = true, int priceChangeTurn = int.MinValue)
    {
        decimal trendProportion = ManagerUtility.GetManager<TrendManager>().GetProportionFromTrends(cardToChange);
        bool isTrending = ManagerUtility.GetManager<TrendManager>().CardIsTrending(cardToChange);

		// Falls are divided by the trend proportion and rises multiplied by it. A proportion above
		// 1 softens drops and strengthens rises for trending cards.
		if (proportionToFluctuate < 1)
        {
            proportionToFluctuate = affectedByTrending && isTrending ? proportionToFluctuate / trendProportion : proportionToFluctuate;
        }
        else
        {
            proportionToFluctuate = affectedByTrending && isTrending ? proportionToFluctuate * trendProportion : proportionToFluctuate;
        }

        decimal oldPoorConditionPrice = GetCardPrice(cardToChange.id, CardCondition.Used, false);
        decimal oldMintConditionPrice = GetCardPrice(cardToChange.id, CardCondition.Mint, false);
        // The change is (factor − 1) times this amount: either the card's current mint price or
        // its rarity base price. A rarity outside the three cases leaves 0, so the price does not
        // move.
        decimal priceChangeProportion = 0;
        if(changeByProportionOfCardPrice)
        {
            priceChangeProportion = oldMintConditionPrice;
        }
        else
        {
            switch(cardToChange.rarity)
            {
                case Types.CardRarity.Common:
                    priceChangeProportion = baseCommonPrice;
                    break;
                case Types.CardRarity.Uncommon:
                    priceChangeProportion = baseUncommonPrice;
                    break;
                case Types.CardRarity.Rare:
                    priceChangeProportion = baseRarePrice; 
                    break;
            }
        }

        decimal newPoorConditionPriceWithoutAffect = oldPoorConditionPrice + ((proportionToFluctuate - 1) * priceChangeProportion * poorConditionPriceModifier);
        // With a common base of 1.00, factor 1.2 and mint 2.00, the new mint price is 2.20.
        decimal newMintConditionPrice = oldMintConditionPrice + ((proportionToFluctuate - 1) * priceChangeProportion);

        decimal minPrice = .1m;
        // Floors the used price at 0.10 by scaling mint by the ratio that puts used exactly there.
        // With used modifier 0.5 and mint 0.30, used is 0.15. Factor 0.5 on base 1.00 would give
        // −0.10, so the factor becomes 0.10/0.15 and mint becomes 0.20.
        if(newPoorConditionPriceWithoutAffect < minPrice)
        {
            proportionToFluctuate = minPrice / GetCardPrice(cardToChange.id, CardCondition.Used, false);
            newMintConditionPrice = proportionToFluctuate * GetCardPrice(cardToChange.id, CardCondition.Mint, false);
        }

        ChangeCardPrice(cardToChange.id, newMintConditionPrice, priceChangeDescription, highlightEventOnGraph, priceChangeTurn);
        decimal priceChangeAmount = GetCardPrice(cardToChange.id, CardCondition.Mint, false);
        if (addChangedPriceToTurnSummary)
        {
            Debug.Log("TODO: ADD TOURNAMENT CHANGES TO END SCREEN SOMEHOW!");
        }
    }

    /// <summary>
    /// The card must already have a price; the dictionary indexer throws if the key is missing.
    /// int.MinValue means the event is dated on the current turn.
    /// </summary>
    static void ChangeCardPrice(int cardId, decimal newPrice, string eventDescription, bool highlightEventOnGraph, int priceChangeTurn = int.MinValue)
    {
        string key = GetKey(cardId);
        decimal roundedNewPrice = MathUtilities.RoundToFiveCents(newPrice);
        // The change is measured between two rounded prices, so event amounts add up to the stored
        // price.
        decimal priceChange = roundedNewPrice - cardPrices[key];
        cardPrices[key] = roundedNewPrice;
        AddNewPriceEvent(cardId, priceChange, roundedNewPrice, priceChangeTurn == int.MinValue ? ManagerUtility.GetManager<GameTurnManager>().CurrentTurn : priceChangeTurn, eventDescription, highlightEventOnGraph);
	}
    #endregion

    #region Price Queries
    public static decimal GetMedianCardPrice()
    {
        return GetCardPrice(CardLibraryManager.GetMedianCardByPrice().id, CardCondition.Mint, false);
    }
    #endregion

    #region EventSummarys
    public static void ResetTodaysChangedEvents()
    {
        // Replaces the list, so a list already returned by GetTodaysChangedEvents keeps its old
        // contents.
        todaysChangedEvents = new List<GlobalEvent>();
    }
    public static List<GlobalEvent> GetTodaysChangedEvents()
    {
        return todaysChangedEvents;
    }

    public static void AddEventToTurnSummary(GlobalEvent globalEvent)
    {
        todaysChangedEvents.Add(globalEvent);
    }
    #endregion

    #region Card Prices

    public static decimal GetCardPrice(PhysicalCard card)
    {
        return GetCardPrice(card.card.id, card.condition, card.shiny);
    }

    /// <summary>
    /// Multiplies the stored mint price and rounds once. Mint 1.00 with shiny 2.5 and used 0.5
    /// gives 1.25.
    /// </summary>
    public static decimal GetCardPrice(int cardId, CardCondition condition = CardCondition.Mint, bool shiny = false)
    {
        decimal shinyMultiplier = shiny ? shinyPriceModifier : 1;
        decimal conditionMultiplier = condition == CardCondition.Used ? poorConditionPriceModifier : 1;
        string key = GetKey(cardId);
        if (!cardPrices.ContainsKey(key))
        {
            Debug.LogError($"Failed to get card price of card with ID: {cardId}");
            // A missing card logs an error and returns this large negative value instead of
            // throwing.
            return -100000000;
        }

        return MathUtilities.RoundToFiveCents(cardPrices[key] * shinyMultiplier * conditionMultiplier);
    }

    private static string GetKey(int cardId)
    {
        return cardId.ToString();
    }
    #endregion

    public static Dictionary<string, decimal> GetCardPrices()
    {
        return cardPrices;
    }

    /// <summary>
    /// Only the prices are replaced; SetCardPriceEvents loads the event history separately.
    /// </summary>
    public static void LoadCardPrices(Dictionary<string, decimal> input)
    {
        cardPrices = input;
    }
}
