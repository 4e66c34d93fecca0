/*
 * Scores decks and decides battles between them. GetDeckValue sums a card list into a DeckValue
 * with total power, per-colour counts and per-ability counts and power totals, then picks the
 * majority ability. ResolveCardBattle runs SubtractColourPenalties on the values returned by
 * ObjectUtilities.Copy for each deck. It then adds at most one countering bonus based on the two
 * majority abilities and compares the adjusted powers. The bonus scales with the static
 * CounteringFactor, which callers can change, and colour penalties scale with the fixed
 * colourPenalty.
 */
using System;
using System.Collections.Generic;

public static class DeckBattleManager {
    /// <summary>
    /// Fraction of the deck's starting power removed for each card above the per-colour cap.
    /// </summary>
    private static float colourPenalty = 0.04f;
    private static float counteringFactor = 0.2f;
    /// <summary>
    /// Shared static state, so changing it alters every later ResolveCardBattle result.
    /// </summary>
    public static float CounteringFactor { get { return counteringFactor; } set { counteringFactor = value; } }

    public static Types.DeckBattleOutcome ResolveCardBattle(Types.DeckValue deck0Value, Types.DeckValue deck1Value) {
        // Penalties are applied to the values returned by ObjectUtilities.Copy rather than to the
        // arguments themselves.
        Types.DeckValue deck0Initial = ObjectUtilities.Copy<Types.DeckValue>(deck0Value);
        Types.DeckValue deck1Initial = ObjectUtilities.Copy<Types.DeckValue>(deck1Value);

        // Apply colour penalties for colours over the allowed amount
        SubtractColourPenalties(deck0Initial);
        SubtractColourPenalties(deck1Initial);

        // Apply if abilities are countering
        int deck0PowerAdjusted = 0;
        int deck1PowerAdjusted = 0;
        ApplyAbilityCounteringEffects(deck0Initial, deck1Initial, out deck0PowerAdjusted, out deck1PowerAdjusted);

        // Equal adjusted powers fall to the else branch, so deck 1 wins ties, with a winningMargin
        // of 0.
        int winningDeck = 0;
        if(deck0PowerAdjusted > deck1PowerAdjusted) {
            winningDeck = 0;
        } else {
            winningDeck = 1;
        }

        return new Types.DeckBattleOutcome() {
            winningDeck = winningDeck,
            winningMargin = Math.Abs(deck0PowerAdjusted - deck1PowerAdjusted)
        };
    }

    /// <summary>
    /// Only deck 0's majority ability fields are checked. If deck 0's majority ability counters
    /// deck 1's, deck 0 gains the bonus. Otherwise, if deck 0's is countered by deck 1's, deck 1
    /// gains it. Either way, at most one deck gets a bonus per battle.
    /// </summary>
    private static void ApplyAbilityCounteringEffects(Types.DeckValue deck0Value, Types.DeckValue deck1Value, out int deck0PowerAdjusted, out int deck1PowerAdjusted) {
        deck0PowerAdjusted = deck0Value.power;
        deck1PowerAdjusted = deck1Value.power;
        
        if(deck0Value.majorityAbility.counterableId == deck1Value.majorityAbility.id) {
            deck0PowerAdjusted += ReturnCounterBonus(deck0Value, deck1Value);
        } else {
            if(deck0Value.majorityAbility.counteredById == deck1Value.majorityAbility.id) {
                deck1PowerAdjusted += ReturnCounterBonus(deck1Value, deck0Value);
            }
        }
    }

    /// <summary>
    /// Adds the share of each deck's power that comes from its majority ability, then scales by the
    /// countering deck's power and CounteringFactor. Example: a countering deck of power 100 with
    /// 60 from its majority ability gives 0.6, and a deck of 80 with 40 gives 0.5. With a factor of
    /// 0.2, (0.6 + 0.5) * 100 * 0.2 = 22. In a battle the power here is already colour-penalised,
    /// while abilityPowerTotals are not.
    /// </summary>
    private static int ReturnCounterBonus(Types.DeckValue counteringDeck, Types.DeckValue counterableDeck) {
        int cAbility = 0;
        // A missing ability leaves the out value at 0, so that deck contributes no share.
        counteringDeck.abilityPowerTotals.TryGetValue(counteringDeck.majorityAbility, out cAbility);
        int cAbility2 = 0;
        counterableDeck.abilityPowerTotals.TryGetValue(counterableDeck.majorityAbility, out cAbility2);

        float percentContribution = (float)cAbility / (float)counteringDeck.power;
        float percentContribution2 = (float)cAbility2 / (float)counterableDeck.power;

        return (int)((percentContribution + percentContribution2) * counteringDeck.power * CounteringFactor);
    }

    public static Types.DeckValue GetDeckValue(List<Types.Card> deck) {
        Types.DeckValue deckValue = new Types.DeckValue();
        List<int> idsForPrint = new List<int>();

        deckValue.power = 0;
        deckValue.cardCount = 0;
        deckValue.abilityCounts = new Dictionary<Types.CardAbility, int>();
        deckValue.colourCounts = new Dictionary<Types.CardColour, int>();
        deckValue.abilityPowerTotals = new Dictionary<Types.CardAbility, int>();
        deckValue.cards = new List<Types.Card>();

        foreach (Types.Card c in deck) {
            deckValue.power += c.power;
            deckValue.cardCount += 1;
            deckValue.cards.Add(c);
            IterateCardAbility(deckValue, c);
            IterateCardColour(deckValue, c);
            idsForPrint.Add(c.id);
        }

        // Runs after the loop, once both ability dictionaries hold every card.
        DetermineMajorityAbilityByPower(deckValue);

        return deckValue;
    }

    /// <summary>
    /// The highest summed power wins. On equal power, the ability with more cards wins, and any
    /// further tie keeps whichever entry the dictionary enumerated first. The comparison starts at
    /// 0, so negative totals are never picked. With no ability entries, majorityAbility is left as
    /// it was.
    /// </summary>
    private static void DetermineMajorityAbilityByPower(Types.DeckValue deckValue) {
        int topPowerTotal = 0;
        int topAbilityCount = 0;
        foreach(KeyValuePair<Types.CardAbility, int> abilityPowerTotal in deckValue.abilityPowerTotals) {
            if(topPowerTotal < abilityPowerTotal.Value) {
                topPowerTotal = abilityPowerTotal.Value;
                topAbilityCount = deckValue.abilityCounts[abilityPowerTotal.Key];
                deckValue.majorityAbility = abilityPowerTotal.Key;
            } else if(topPowerTotal == abilityPowerTotal.Value) {
                if(deckValue.abilityCounts[abilityPowerTotal.Key] > topAbilityCount) {
                    topAbilityCount = deckValue.abilityCounts[abilityPowerTotal.Key];
                    deckValue.majorityAbility = abilityPowerTotal.Key;
                }
            }
        }
    }

    /// <summary>
    /// Same selection with the roles swapped: the most cards wins, and ties go to the higher power
    /// total.
    /// </summary>
    private static void DetermineMajorityAbilityByCardCount(Types.DeckValue deckValue) {
        int topAbilityCount = 0;
        int topPowerTotal = 0;
        foreach(KeyValuePair<Types.CardAbility, int> abilityCount in deckValue.abilityCounts) {
            if(topAbilityCount < abilityCount.Value) {
                topAbilityCount = abilityCount.Value;
                topPowerTotal = deckValue.abilityPowerTotals[abilityCount.Key];
                deckValue.majorityAbility = abilityCount.Key;
            } else if(topAbilityCount == abilityCount.Value) {
                if(deckValue.abilityPowerTotals[abilityCount.Key] > topPowerTotal) {
                    topPowerTotal = deckValue.abilityPowerTotals[abilityCount.Key];
                    deckValue.majorityAbility = abilityCount.Key;
                }
            }
        }
    }

    /// <summary>
    /// The cap per colour is nUniqueCardsInDeck times maxCopiesOfEachCard, divided by the number of
    /// colours with integer division. Each card over the cap removes colourPenalty of the original
    /// power, truncated per colour. Using originalPower stops several over-cap colours from
    /// compounding. Example: with a cap of 6, a colour with 9 cards in a deck of power 500 loses
    /// (int)(3 * 0.04 * 500) = 60. Returns the total number of over-cap cards; only power is
    /// changed.
    /// </summary>
    public static int SubtractColourPenalties(Types.DeckValue deckValue) {
        int nColours = Enum.GetNames(typeof(Types.CardColour)).Length;
        int maxAmountPerColour = DeckStats.nUniqueCardsInDeck * DeckStats.maxCopiesOfEachCard / nColours;
        int originalPower = deckValue.power;
        int removedCards = 0;
        foreach(KeyValuePair<Types.CardColour, int> cardCountEntry in deckValue.colourCounts) {
            if(maxAmountPerColour < cardCountEntry.Value) {
                int overAmount = cardCountEntry.Value - maxAmountPerColour;
                deckValue.power -= (int)(overAmount * colourPenalty * originalPower);
                removedCards += overAmount;
            }
        }
        return removedCards;
    }

    private static void IterateCardAbility(Types.DeckValue deckValue, Types.Card card) {
        // Cards whose ability name is "None" still add power and colour but never enter the
        // ability dictionaries, so they cannot become the majority ability.
        if(card.ability.name == "None")
            return;
        if(!deckValue.abilityCounts.ContainsKey(card.ability))
            deckValue.abilityCounts[card.ability] = 0;
        deckValue.abilityCounts[card.ability] += 1;

        if(!deckValue.abilityPowerTotals.ContainsKey(card.ability))
            deckValue.abilityPowerTotals[card.ability] = 0;
        deckValue.abilityPowerTotals[card.ability] += card.power;

    }

    private static void IterateCardColour(Types.DeckValue deckValue, Types.Card card) {
        if(!deckValue.colourCounts.ContainsKey(card.colour))
            deckValue.colourCounts[card.colour] = 0;
        deckValue.colourCounts[card.colour] += 1;
    }
}
