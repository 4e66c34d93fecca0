/*
 * Tracks the island minigame's coin and token balances and the player's card deck, and pushes each
 * balance change to on-screen text. A coin change shows a signed delta at once, then 0.8 seconds
 * later plays a sound and updates the total. A token change updates two labels at once and
 * refreshes the legendary ability buttons. The deck is restored from save data, added to card by
 * card, or built on first request from released cards. Prize cards come from a shuffled pool of
 * released cards not in the deck, and the pool is rebuilt when no card of the requested rarity is
 * left.
 */
using System.Linq;
using static Types;
using System.Collections.Generic;
using KkUtilities;
using TMPro;
using UnityEngine;

namespace CardGameIsland
{
    public class IslandInventoryManager : MonoBehaviour
    {
        public TextMeshProUGUI coinCount, deltaCoinCount;
        public TextMeshProUGUI tokenCount;
        public TextMeshProUGUI cardGameTokenCount;
        public GameObject notEnoughCoinsAnim;

        private const int startingCoins = 3;
        private const int startingTokens = 1;

        private int playerCoins;
        private int warlockTokens;

        private List<PhysicalCard> playerDeck = new List<PhysicalCard>();
        private List<Card> possiblePrizeCards = new List<Card>();

        public int PlayerCoins
        {
            get { return playerCoins; }
            set
            {
                // The delta is taken against the old value before it is stored. For example, going
                // from 3 to 5 shows "+2" in the positive colour, and going from 5 to 2 shows "-3",
                // because the minus sign comes from ToString. A zero delta returns early, so no
                // sound plays and no popup appears.
                int delta = value - playerCoins;
                if (delta == 0)
                {
                    return;
                }

                if (delta > 0)
                {
                    deltaCoinCount.text = "+" + delta;
                    deltaCoinCount.color = ToTextUtilities.GetPositiveColour();

                    ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CoinsShort");
                    deltaCoinCount.gameObject.SetActive(true);
                }
                else
                {
                    deltaCoinCount.text = delta.ToString();
                    deltaCoinCount.color = ToTextUtilities.GetNegativeColour();

                    ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CoinsShort");
                    deltaCoinCount.gameObject.SetActive(true);
                }

                // The field is updated at once, so reads see the new balance while the label lags
                // behind. The timer reads playerCoins when it fires, so several changes within 0.8
                // seconds each end by showing the latest total.
                playerCoins = value;
                TimerUtility.AddTimer(0.8f, () =>
                {
                    ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CoinsLong");
                    coinCount.text = $"x{playerCoins}";
                    deltaCoinCount.gameObject.SetActive(false);
                });
            }
        }

        public int WarlockTokens
        {
            get { return warlockTokens; }
            set
            {
                warlockTokens = value;

                // This local holds the token text shared by both token labels.
                string coinCount = $"x{warlockTokens}";

                tokenCount.text = coinCount;
                cardGameTokenCount.text = coinCount;

                // This runs on every token change, including loads and the starting grant.
                ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().UpdateLegendaryButtonStatus();
            }
        }

        public void NotifyNotEnoughCoins()
        {
            notEnoughCoinsAnim.SetActive(true);
        }

        public void FillStartingInventory()
        {
            // Because of the 1.5 second delay and the +=, the starting amounts are added to
            // whatever balances exist when the timer fires.
            TimerUtility.AddTimer(1.5f, () =>
            {
                PlayerCoins += startingCoins;
                WarlockTokens += startingTokens;
            });
        }

        public void LoadInventory(SaveUtility.CardGameIslandSavedState saveData)
        {
            // Both values go through the property setters, so loading plays the coin sound and
            // shows a delta against the current balance.
            WarlockTokens = saveData.warlockTokens;
            PlayerCoins = saveData.coins;

            // The loaded deck replaces the current one instead of being appended to it.
            playerDeck = new List<PhysicalCard>();

            foreach (SaveUtility.SavedPhysicalCard playerCardSave in saveData.playerDeck)
            {
                playerDeck.Add(SaveUtility.LoadCard(playerCardSave));
            }
        }

        public List<SaveUtility.SavedPhysicalCard> GetPlayerDeckForSave()
        {
            List<SaveUtility.SavedPhysicalCard> playerCards = new List<SaveUtility.SavedPhysicalCard>();

            playerDeck.ForEach((c) => { playerCards.Add(new SaveUtility.SavedPhysicalCard(c)); });
            return playerCards;
        }

        public void AddCardToPlayerDeck(PhysicalCard cardToAdd)
        {
            playerDeck.Add(cardToAdd);
        }

        public List<PhysicalCard> GetPlayerDeck()
        {
            // An empty deck, whether it was never filled or had every card removed, is regenerated
            // here. The live list is returned, so changes a caller makes to it change the deck.
            if (playerDeck.Count == 0)
            {
                GeneratePlayerDeck();
            }

            return playerDeck;
        }

        public void RemoveCardFromDeck(PhysicalCard card)
        {
            playerDeck.Remove(card);
        }

        private void GeneratePlayerDeck()
        {
            List<Card> cards = CardLibraryManager.GetReleasedCards();
            cards.Shuffle();

            // Colours are used in this shuffled order, cycling by modulo, so consecutive cards
            // spread across colours.
            List<CardColour> coloursRemaining = EnumHelper.GetListOfEnumValues<CardColour>();
            coloursRemaining.Shuffle();

            int currentColour = 0;

            playerDeck = new List<PhysicalCard>();

            // The rare check comes first, then uncommon, then common. That makes card 1 rare,
            // cards 2 to 10 uncommon, and cards 11 to 22 common.
            for (int i = 0; i < 22; i++)
            {
                Card cardToAdd = new Card();
                CardColour colourToPick = coloursRemaining[currentColour % coloursRemaining.Count];
                currentColour++;

                if (playerDeck.Count(c => c.card.rarity == CardRarity.Rare) < 1)
                {
                    cardToAdd = cards.FirstOrDefault(c => c.rarity == CardRarity.Rare && c.colour == colourToPick);

                    // When the current colour has no card of the needed rarity, this moves to the
                    // next colour in the cycle. The counter keeps advancing, so later picks
                    // continue from the new position.
                    while (cardToAdd == null)
                    {
                        colourToPick = coloursRemaining[currentColour % coloursRemaining.Count];
                        currentColour++;
                        cardToAdd = cards.FirstOrDefault(c => c.rarity == CardRarity.Rare && c.colour == colourToPick);
                    }
                }
                else if (playerDeck.Count(c => c.card.rarity == CardRarity.Uncommon) < 9)
                {
                    cardToAdd = cards.FirstOrDefault(c => c.rarity == CardRarity.Uncommon && c.colour == colourToPick);

                    while (cardToAdd == null)
                    {
                        colourToPick = coloursRemaining[currentColour % coloursRemaining.Count];
                        currentColour++;
                        cardToAdd = cards.FirstOrDefault(c => c.rarity == CardRarity.Uncommon && c.colour == colourToPick);
                    }
                }
                else
                {
                    cardToAdd = cards.FirstOrDefault(c => c.rarity == CardRarity.Common && c.colour == colourToPick);

                    while (cardToAdd == null)
                    {
                        colourToPick = coloursRemaining[currentColour % coloursRemaining.Count];
                        currentColour++;
                        cardToAdd = cards.FirstOrDefault(c => c.rarity == CardRarity.Common && c.colour == colourToPick);
                    }
                }

                // Removing the picked card from the shuffled pool keeps the deck from holding the
                // same card twice.
                cards.Remove(cardToAdd);
                playerDeck.Add(CardLibraryManager.GeneratePhysicalCard(cardToAdd, CardCondition.Mint, decimal.Zero, false, false, 0));
            }

            // The deck is shuffled so the rare and uncommon cards are not grouped at the front.
            playerDeck.Shuffle();

            Debug.Log("Player deck power: " + playerDeck.Select(c => c.card.power).Sum());
        }

        public PhysicalCard GetCardForPrize(CardRarity rarity)
        {
            // The pool starts empty, so the first prize request always generates it.
            Card cardToReturn = possiblePrizeCards.FirstOrDefault((c) => { return c.rarity == rarity; });

            if (cardToReturn == null)
            {
                GeneratePrizeCards();
                cardToReturn = possiblePrizeCards.FirstOrDefault((c) => { return c.rarity == rarity; });
            }

            // This fallback picks from all released cards, whatever their rarity and whether or
            // not the player already owns them.
            if (cardToReturn == null)
            {
                Debug.LogError("Unable to find suitable card, defaulting to random card");
                cardToReturn = RandomUtility.SelectRandomElementFromList(CardLibraryManager.GetReleasedCards());
            }

            // Removing the card prevents it from being awarded again. In the fallback case the
            // card may not be in the pool, and then nothing is removed.
            possiblePrizeCards.Remove(cardToReturn);
            return CardLibraryManager.GeneratePhysicalCard(cardToReturn, CardCondition.Mint, decimal.Zero, false, false, 1);
        }

        private void GeneratePrizeCards()
        {
            possiblePrizeCards = new List<Card>(CardLibraryManager.GetReleasedCards());
            // Cards are excluded by id if they are in the deck when the pool is built; cards added
            // to the deck later are not excluded.
            possiblePrizeCards.RemoveAll(c => { return playerDeck.Any(pc => pc.card.id == c.id); });
            possiblePrizeCards.Shuffle();
        }
    }
}
