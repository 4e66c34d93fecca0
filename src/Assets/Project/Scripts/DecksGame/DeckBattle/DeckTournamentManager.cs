/*
 * Generates candidate decks around each released rare, plays them all against each other and ranks
 * cards by how often they appear in the winning decks. CreateDecksForTournament builds nine
 * two-card groups from the uncommons for each rare. It then makes 32 five-common extensions of
 * each group and keeps the ten highest-power decks. BattleAllDecks accumulates wins over every
 * ordered pair through DeckBattleManager.ResolveCardBattle, and GetCardsInTopNDecks reads those
 * wins to rank cards, so it depends on battles having been run first.
 */
using System.Collections.Generic;
using System.Linq;

public static class DeckTournamentManager {
    public static List<Types.DeckTournamentStat> CreateDecksForTournament() {
        List<Types.Card> raresToUse = CardLibraryManager.GetReleasedCardsByRarity(Types.CardRarity.Rare);
        List<Types.Card> uncommonsToUse = CardLibraryManager.GetReleasedCardsByRarity(Types.CardRarity.Uncommon);
        List<Types.Card> commonsToUse = CardLibraryManager.GetReleasedCardsByRarity(Types.CardRarity.Common);
        List<Types.DeckTournamentStat> allDecks = new List<Types.DeckTournamentStat>();
        // Each rare yields 9 × 32 = 288 decks, so taking the first ten stays in range.
        int nDecksWantedFromSeedCard = 10;
        // choose a rare, find subsets for that rare including common cards (with varying decks/powers)
        foreach(Types.Card rare in raresToUse) { // choose a rare
            List<Types.DeckValue> allValuesForThisRare = new List<Types.DeckValue>();
            // find the subsets
            var subsets = GetRareSubsetsForLegendary(uncommonsToUse, rare);
            // The subsets come from passing uncommons as GetRareSubsetsForLegendary's raresToUse
            // pool, so each subset holds two uncommons plus this rare.
            List<List<Types.Card>> commonCardsForLegendaries = GetSeedSubsets(subsets, commonsToUse, rare);
            foreach(var subset in commonCardsForLegendaries) { // get each card combination from those subsets and add them
                Types.DeckValue deckValue = DeckBattleManager.GetDeckValue(subset);
                allValuesForThisRare.Add(deckValue);
            }
            // Ranking uses the plain summed power from GetDeckValue; the boosts and penalties used
            // to pick the cards play no part here.
            List<Types.DeckValue> orderedValues = allValuesForThisRare.OrderByDescending(d => d.power).ToList();
            for(int i = 0; i < nDecksWantedFromSeedCard; i++) {
                allDecks.Add(new Types.DeckTournamentStat() { value = orderedValues[i], wins = 0 });
            }
        }
        return allDecks;
    }

    /// <summary>
    /// Weights the commons for one seed. Commons sharing the seed's ability id get +30%. Then, for
    /// each subset, every common loses 30% of its boosted value per subset card of its colour.
    /// Example: power 10 with the seed's ability becomes 13, and with two same-colour cards in the
    /// subset it falls to 13 - 0.3 * 2 * 13 = 5.2.
    /// </summary>
    private static List<List<Types.Card>> GetSeedSubsets(List<List<Types.Card>> subsets, List<Types.Card> commonsToUse, Types.Card seed) {
        float boost = 0.30f;
        List<List<Types.Card>> allDecksWithCommons = new List<List<Types.Card>>();
        Dictionary<Types.Card, float> commonPowersWithBoosts = new Dictionary<Types.Card, float>();

        foreach(Types.Card c in commonsToUse) {
            float power = c.power;
            if(c.ability.id == seed.ability.id)
                power += boost * power;
            commonPowersWithBoosts.Add(c, power);
        }

        float penaltyPerMax = 0.30f;

        foreach(var subset in subsets) {
            Dictionary<Types.Card, float> adjustedValuesBasedOnThisSubset = new Dictionary<Types.Card, float>();
            // Copied per subset so that each subset's colour penalty starts from the boosted
            // values rather than from the previous subset's results.
            foreach(var entry in commonPowersWithBoosts)
                adjustedValuesBasedOnThisSubset.Add(entry.Key, entry.Value);
            Dictionary<Types.CardColour, int> colourCounts = new Dictionary<Types.CardColour, int>();
            foreach(Types.Card c in subset) {
                if(!colourCounts.ContainsKey(c.colour))
                    colourCounts.Add(c.colour, 0);
                colourCounts[c.colour] += 1;
            }
            foreach(Types.Card c in commonsToUse) {
                int cc = 0;
                colourCounts.TryGetValue(c.colour, out cc);
                adjustedValuesBasedOnThisSubset[c] = adjustedValuesBasedOnThisSubset[c] - penaltyPerMax * cc * adjustedValuesBasedOnThisSubset[c];
            }

            var orderedDict = adjustedValuesBasedOnThisSubset.OrderByDescending(entry => entry.Value);

            List<Types.Card> orderedCards = new List<Types.Card>();
            foreach(var entry in orderedDict) {
                orderedCards.Add(entry.Key);
            }

            // Each loop picks one of a pair of adjacent ranks (0/1, 2/3, 4/5, 6/7, 8/9), giving 32
            // decks per subset. Each deck is the subset cards plus five commons. At least ten
            // commons are needed, or the indexing throws.
            for(int i = 0; i <= 1; i++) {
                for(int j = 2; j <= 3; j++) {
                    for(int k = 4; k <= 5; k++) {
                        for(int l = 6; l <= 7; l++) {
                            for(int m = 8; m <= 9; m++) {
                                List<Types.Card> cardSubset = new List<Types.Card>();
                                foreach(var card in subset) {
                                    cardSubset.Add(card);
                                }
                                cardSubset.Add(orderedCards[i]);
                                cardSubset.Add(orderedCards[j]);
                                cardSubset.Add(orderedCards[k]);
                                cardSubset.Add(orderedCards[l]);
                                cardSubset.Add(orderedCards[m]);
                                allDecksWithCommons.Add(cardSubset);
                            }
                        }
                    }
                }
            }
        }

        return allDecksWithCommons;
    }

    /// <summary>
    /// Ranks the given pool for the seed. A matching ability id adds 30%, then a matching colour
    /// removes 15% of that value, for example 20 → 26 → 22.1. Cards are keyed by id and looked back
    /// up through CardLibraryManager.GetCardById. One card from ranks 0–2, one from ranks 3–5 and
    /// the seed form each of nine three-card subsets, so the pool needs at least six cards.
    /// </summary>
    private static List<List<Types.Card>> GetRareSubsetsForLegendary(List<Types.Card> raresToUse, Types.Card seed) {
        float boost = 0.30f;
        float bad = 0.15f;
        Dictionary<int, float> cards = new Dictionary<int, float>();
        foreach(Types.Card c in raresToUse) {
            float power = c.power;
            if(c.ability.id == seed.ability.id)
                power += boost * power;
            if(c.colour == seed.colour)
                power -= bad * power;
            // A repeated card id in the pool makes Dictionary.Add throw.
            cards.Add(c.id, power);
        }

        var orderedDict = cards.OrderByDescending(entry => entry.Value);

        List<Types.Card> orderedCards = new List<Types.Card>();
        foreach(var entry in orderedDict) {
            orderedCards.Add(CardLibraryManager.GetCardById(entry.Key));
        }

        List<List<Types.Card>> allDecksWithRares = new List<List<Types.Card>>();
        for(int i = 0; i <= 2; i++) {
            for(int j = 3; j <= 5; j++) {
                List<Types.Card> cardSubset = new List<Types.Card>();
                cardSubset.Add(orderedCards[i]);
                cardSubset.Add(orderedCards[j]);
                cardSubset.Add(seed);
                allDecksWithRares.Add(cardSubset);
            }
        }

        return allDecksWithRares;
    }



    /// <summary>
    /// Every ordered pair plays, so each pair meets twice, with each deck in first position once;
    /// this matters because ties go to the second deck. N decks mean N × (N - 1) battles. Wins are
    /// added to the existing counts rather than reset.
    /// </summary>
    public static void BattleAllDecks(List<Types.DeckTournamentStat> allDecks) {
        for(int i = 0; i < allDecks.Count; i++) {
            for(int j = 0; j < allDecks.Count; j++) {
                if(i == j) {
                    continue;
                } else {
                    int winDeck = DeckBattleManager.ResolveCardBattle(allDecks[i].value, allDecks[j].value).winningDeck;
                    if(winDeck == 0) { //first deck wins
                        allDecks[i].wins++;
                    } else {
                        allDecks[j].wins++;
                    }
                }
            }
        }
    }

    public static List<Types.CardTournamentStat> GetCardsInTopNDecks(List<Types.DeckTournamentStat> allDecks, int topNDecks) {
        // OrderByDescending is stable, so decks with equal wins keep their list order.
        var decksOrdered = allDecks.OrderByDescending(d => d.wins).ToList();
        List<Types.CardTournamentStat> cardStats = new List<Types.CardTournamentStat>();
        // topNDecks must not exceed the number of decks, or the indexing throws.
        for(int i = 0; i < topNDecks; i++) {
            var deck = decksOrdered[i];
            foreach(Types.Card card in deck.value.cards) {
                // Matches by card id with a linear search. Each copy in a deck adds one, so a card
                // held twice in one deck counts as 2.
                Types.CardTournamentStat cardObj = cardStats.FirstOrDefault(c => c.card.id == card.id);
                if(cardObj == null)
                    cardStats.Add(new Types.CardTournamentStat { card = card, occurance = 1 });
                else
                    cardObj.occurance += 1;
            }
        }

        return cardStats.OrderByDescending(c => c.occurance).ToList();
    }
}
