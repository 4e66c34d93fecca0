/*
 * Button for one island reward. SetReward stores the reward, shows either a free or a price
 * indicator with an "x"-prefixed cost, picks the title and visual by reward type, and blocks focus
 * and selection for sold rewards. Selecting hands the stored reward to
 * IslandRewardsManagers.SelectReward.
 */
using CardGameIsland;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenneTix
{
    public class IslandRewardHandler : GenericUIButton
    {
        public Image decorationImage;
        
        public Transform decorationParent, wildcardParent, soldParent;
        
        public GameObject freeIndicator, priceIndicator;
        
        public TextMeshProUGUI cost, title;

        private IslandRewardsManagers.IslandReward reward;

        public void SetReward(IslandRewardsManagers.IslandReward reward)
        {
            this.reward = reward;
            // True when the reward is not sold. It drives focus and selection below, so sold
            // rewards are skipped by navigation and cannot be chosen.
            var isSold = !reward.sold;
            
            decorationParent.gameObject.SetActive(false);
            wildcardParent.gameObject.SetActive(false);
            
            freeIndicator.SetActive(reward.price == 0);
            priceIndicator.SetActive(reward.price != 0);
            // The cost text is set even for a free reward; price 0 gives "x0" under the hidden
            // price indicator.
            cost.text = "x" + reward.price.ToString();

            // Any other reward type leaves the title unchanged and keeps both visual parents
            // hidden.
            switch (reward.rewardType)
            {
                case IslandRewardsManagers.IslandRewardType.Decoration:
                    title.text = LocalisationUtility.GetLocalisation("Decoration");
                    
                    decorationImage.sprite = reward.decoration.image;
                    decorationParent.gameObject.SetActive(true);
                    break;
                case IslandRewardsManagers.IslandRewardType.WildcardShiny:
                    title.text = LocalisationUtility.GetLocalisation("Wildcard Shiny");
                    
                    wildcardParent.gameObject.SetActive(true);
                    break;
            }

            canBeFocussed = isSold;
            canBeSelected = isSold;
            skipOver = !isSold;
            
            soldParent.gameObject.SetActive(reward.sold);
        }
        
        public override void HandleSelection()
        {
            base.HandleSelection();
            ManagerUtility.GetManager<IslandRewardsManagers>().SelectReward(reward);
        }
        
    }
}
