/*
 * Card reward option. SetCard shows the card, at most one binder icon and the current price, and
 * selecting sends the stored card to IslandRewardsManagers.SelectCardForReward.
 */
using CardGameIsland;
using TMPro;
using UnityEngine;

namespace ZenneTix
{
    public class CardRewardHandler : GenericUIButton
    {
        public CardImageHandler cardImageHandler;
        public GameObject inBinderIcon, shinyInBinderIcon;

        public TextMeshProUGUI currentPrice;
        
        private Types.PhysicalCard card;

        public void SetCard(Types.PhysicalCard card, bool inBinder, bool shinyInBinder, decimal currentPrice)
        {
            inBinderIcon.SetActive(false);
            shinyInBinderIcon.SetActive(false);
            this.card = card;
            cardImageHandler.SetPhysicalCard(card);

            // The shiny icon wins when both flags are set; both icons are hidden first, so a
            // reused element shows neither when both flags are false.
            if (shinyInBinder)
            {
                shinyInBinderIcon.SetActive(true);
            }
            else if (inBinder)
            {
                inBinderIcon.SetActive(true);
            }

            this.currentPrice.text = currentPrice.GetMoneyToString(false, true);
        }

        public override void HandleSelection()
        {
            base.HandleSelection();
            ManagerUtility.GetManager<IslandRewardsManagers>().SelectCardForReward(card);
        }
        
    }
}
