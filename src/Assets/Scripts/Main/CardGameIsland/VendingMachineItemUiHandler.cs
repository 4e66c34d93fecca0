/*
 * Shows one vending machine slot. Every call first hides both the card image parent and the sold
 * marker, then shows the sold marker for a sold item, or the card image when the item has a card.
 */
using ZenneTix;
using UnityEngine;

namespace CardGameIsland
{
    public class VendingMachineItemUiHandler : MonoBehaviour
    {
        public CardImageHandler cardImageHandler;
        public GameObject soldParent;

        public void SetItem(IslandVendingMachineManager.VendingMachineItem item)
        {
            DisableEverything();
            
            // A sold item returns here, so its card is never drawn.
            if (item.sold)
            {
                soldParent.SetActive(true);
                return;
            }

            if (item.card != null)
            {
                cardImageHandler.transform.parent.gameObject.SetActive(true);
                cardImageHandler.SetPhysicalCard(item.card);
            }
        }

        private void DisableEverything()
        {
            cardImageHandler.transform.parent.gameObject.SetActive(false);
            soldParent.SetActive(false);
        }
        
    }
}
