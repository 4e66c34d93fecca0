/*
 * Mouse-only shortcut that opens the card inventory, bounties or news panel; the first flag that
 * is set among cardInventory, bounties and news wins, in that order.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ZenneTix
{
    public class OpenAnchorClickCollider : GenericUIButton
    {

        public bool cardInventory, bounties, news;

        public bool slideOutWhenClicked = true;

        public override void HandleSelection()
        {
            // While a controller is active, the click returns before the base selection runs or
            // any panel opens.
            if (controllerManager.controllerActive)
            {
                return;
            }

            if (cardInventory)
            {
                ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(true, true, false, true, false, false);
            }
            else if (bounties)
            {
                ManagerUtility.GetManager<AcceptedBountiesUiManager>().ToggleBounties(true, true);
            }
            else if (news)
            {
                ManagerUtility.GetManager<NewsManager>().OpenTwitter(true);
            }
        }
    }
}
