/*
 * One legendary card entry in a selection list. SetupElement greys out locked cards and blocks
 * their focus, shows a trophy when asked, and picks a description by unlock condition. Selection
 * passes the stored card to CgiLegendaryCardManager.
 */
using TMPro;
using UnityEngine;

namespace ZenneTix
{
    public class LegendaryCardSelectorForCgi : GenericUIButton
    {
        public GameObject greyOutCover, trophyIcon, descriptionParent;
        public TextMeshProUGUI descriptionText;

        private Types.LegendaryCard card;

        public void SetupElement(Types.LegendaryCard card, bool trophy, bool showDescription)
        {
            this.card = card;

            // In the editor environment every card counts as unlocked.
            var unlocked = KkUtilities.EnvironmentUtility.environment == KkUtilities.EnvironmentUtility.Environment.Editor || card.unlocked;
            
            GetComponent<LegendaryCardUiComponent>().SetLegendary(card.unlockCondition);
            greyOutCover.SetActive(!unlocked);
            descriptionParent.SetActive(unlocked);
            trophyIcon.SetActive(trophy);
            canBeFocussed = unlocked;

            var descriptionTextString = "";
            
            // Any condition not listed here leaves the string empty before localisation.
            switch (card.unlockCondition)
            {
                case Types.LegendaryCardUnlock.GivenByPhantomMask:
                    descriptionTextString = "Discards all creatures";
                    break;
                case Types.LegendaryCardUnlock.TalkToPostie:
                    descriptionTextString = "Discards all supports";
                    break;
                case Types.LegendaryCardUnlock.FillAllDecorationSlots:
                    descriptionTextString = "Swaps player and opponent decks";
                    break;
                case Types.LegendaryCardUnlock.MakeLotsOfMoney:
                    descriptionTextString = "Upgrades all creatures and supports";
                    break;
                case Types.LegendaryCardUnlock.MakeLotsOfTradesAndHaveAValuableCard:
                    descriptionTextString = "Adds five weak cards to hand";
                    break;
                case Types.LegendaryCardUnlock.GenerouslyFillARequest:
                    descriptionTextString = "Reverses the arena power";
                    break;
            }

            // With showDescription false the text is "???" for every condition, and the
            // description parent is still shown only for unlocked cards.
            if (showDescription)
            {
                descriptionText.text = LocalisationUtility.GetLocalisation(descriptionTextString);    
            }
            else
            {
                descriptionText.text = "???";
            }
        }

        public override void HandleSelection()
        {
            base.HandleSelection();
            ManagerUtility.GetManager<CgiLegendaryCardManager>().SelectLegendaryCardForCgi(card);
        }
    }
}
