/*
 * Offers one reward per campfire visit. RestockCampfireOptions draws a random option type for each
 * button, prepares a prize card if needed and wires each button to SelectCampfireOption with its
 * own index. The first selection applies the reward and then either returns to the map or, for
 * card removal, hands over to the island's remove-card state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace CardGameIsland
{
    public class CampfireManager : MonoBehaviour
    {
        public enum CampfireOptionType
        {
            Coins,
            WarlockToken,
            Card,
            RemoveCard
        }

        public class CampfireOption
        {
            public CampfireOptionType optionType;
            public Types.PhysicalCard card;
        }

        public List<Transform> toEnableForState;
        public List<ZenneTix.GenericUIButton> optionButtons;

        private List<CampfireOption> currentOptions = new List<CampfireOption>();
        private bool optionTaken;

        private const int coinsFromCampfire = 2;
        private const int tokensFromCampfire = 1;
        private const int copiesOfCardFromCampfire = 2;

        public void ToggleState(bool toggle)
        {
            toEnableForState.ForEach(t => t.gameObject.SetActive(toggle));
        }

        public void RestockCampfireOptions()
        {
            optionTaken = false;
            // The type list is rebuilt on each restock, so every restock draws from all four types
            // again.
            currentOptions = new List<CampfireOption>();
            List<CampfireOptionType> optionTypes = new List<CampfireOptionType>
            {
                CampfireOptionType.Coins,
                CampfireOptionType.WarlockToken,
                CampfireOptionType.Card,
                CampfireOptionType.RemoveCard
            };

            for (int i = 0; i < optionButtons.Count; i++)
            {
                CampfireOption option = new CampfireOption { optionType = RandomUtility.PopRandomElementFromList(optionTypes) };
                if (option.optionType == CampfireOptionType.Card)
                {
                    // A Card option fixes its uncommon prize card here, so the button text and the
                    // cards later given match.
                    option.card = ManagerUtility.GetManager<IslandInventoryManager>().GetCardForPrize(Types.CardRarity.Uncommon);
                }
                currentOptions.Add(option);

                // The copy matters because a C# for loop shares one i across iterations. A lambda
                // capturing i would see optionButtons.Count once the loop ends and index past the
                // options.
                int index = i;
                // Without clearing, listeners from earlier restocks would stay on the button and
                // one press would also run the older selections.
                optionButtons[i].selectEvent.RemoveAllListeners();
                optionButtons[i].selectEvent.AddListener(() => SelectCampfireOption(index));
                optionButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = GetOptionText(option);
            }
        }

        private string GetOptionText(CampfireOption option)
        {
            switch (option.optionType)
            {
                case CampfireOptionType.Coins:
                    // The placeholder is filled in after localisation, so translated keys keep
                    // {amount}; Coins reads "+2 Coins" in the untranslated text.
                    return LocalisationUtility.GetLocalisation("+{amount} Coins").Replace("{amount}", coinsFromCampfire.ToString());
                case CampfireOptionType.WarlockToken:
                    return LocalisationUtility.GetLocalisation("+{amount} Warlock Token").Replace("{amount}", tokensFromCampfire.ToString());
                case CampfireOptionType.Card:
                    return LocalisationUtility.GetLocalisation("Take {amount}x {cardName}").Replace("{amount}", copiesOfCardFromCampfire.ToString()).Replace("{cardName}", option.card.card.LocalisedName);
                default:
                    return LocalisationUtility.GetLocalisation("Remove a card from your deck");
            }
        }

        private void SelectCampfireOption(int index)
        {
            // Only the first selection after a restock counts; later presses return here until
            // RestockCampfireOptions resets the flag.
            if (optionTaken)
            {
                return;
            }
            optionTaken = true;

            IslandInventoryManager inventoryManager = ManagerUtility.GetManager<IslandInventoryManager>();
            CampfireOption option = currentOptions[index];
            switch (option.optionType)
            {
                case CampfireOptionType.Coins:
                    inventoryManager.PlayerCoins += coinsFromCampfire;
                    break;
                case CampfireOptionType.WarlockToken:
                    inventoryManager.WarlockTokens += tokensFromCampfire;
                    break;
                case CampfireOptionType.Card:
                    for (int i = 0; i < copiesOfCardFromCampfire; i++)
                    {
                        // Fresh mint copies are made from the prize card's card data, two by
                        // default, rather than handing over the prize card itself.
                        inventoryManager.AddCardToPlayerDeck(CardLibraryManager.GeneratePhysicalCard(option.card.card, Types.CardCondition.Mint, 0, false, false));
                    }
                    break;
                case CampfireOptionType.RemoveCard:
                    ManagerUtility.GetManager<IslandManager>().SwitchState(IslandManager.CardGameIslandState.RemoveCardFromDeck);
                    // Returns early because the remove-card state takes over instead of the map.
                    return;
            }

            ManagerUtility.GetManager<IslandMapManager>().ReturnToMap();
        }
    }
}
