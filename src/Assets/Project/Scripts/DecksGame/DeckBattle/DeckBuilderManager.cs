/*
 * Builds a random deck from a pool of cards. The pool is split by rarity, and DeckStats sets how
 * many commons, uncommons and rares are drawn from each bucket with
 * RandomUtility.PopRandomElementFromList. Each drawn card is added maxCopiesOfEachCard times, and
 * the finished list is scored by DeckBattleManager.GetDeckValue.
 */
using System.Collections.Generic;

public static class DeckBuilderManager {
    public static Types.DeckValue CreateDeckFromCards(List<Types.Card> cardsToUse) {
        List<Types.Card> usedCards = new List<Types.Card>();
        List<Types.Card> availableRares = new List<Types.Card>();
        List<Types.Card> availableUncommons = new List<Types.Card>();
        List<Types.Card> availableCommons = new List<Types.Card>();

        foreach(Types.Card c in cardsToUse) {
            // Cards of any other rarity go into no bucket and can never be drawn.
            switch(c.rarity) {
                case Types.CardRarity.Common:
                    availableCommons.Add(c);
                    break;
                case Types.CardRarity.Uncommon:
                    availableUncommons.Add(c);
                    break;
                case Types.CardRarity.Rare:
                    availableRares.Add(c);
                    break;
            }
        }

        for(int i = 0; i < DeckStats.nCommonsInDeck; i++) {
            // Draws act on the local bucket lists, not on the caller's cardsToUse list.
            Types.Card card = RandomUtility.PopRandomElementFromList(availableCommons);
            for(int j = 0; j < DeckStats.maxCopiesOfEachCard; j++) {
                usedCards.Add(card);
            }
        }

        for(int i = 0; i < DeckStats.nUncommonsInDeck; i++) {
            Types.Card card = RandomUtility.PopRandomElementFromList(availableUncommons);
            for(int j = 0; j < DeckStats.maxCopiesOfEachCard; j++) {
                usedCards.Add(card);
            }
        }

        for(int i = 0; i < DeckStats.nRaresInDeck; i++) {
            Types.Card card = RandomUtility.PopRandomElementFromList(availableRares);
            for(int j = 0; j < DeckStats.maxCopiesOfEachCard; j++) {
                usedCards.Add(card);
            }
        }

        return DeckBattleManager.GetDeckValue(usedCards);
    }
}
