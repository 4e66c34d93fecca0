/*
 * Lets a pack editor rarity slot accept a dragged physical card of the same rarity. The slot shows
 * the card and hides its prompt, or does the reverse when the card is removed, and either way asks
 * SetCreationManager to re-render its card list.
 */
using UnityEngine;

namespace ZenneTix
{
    /// <summary>
    /// This class is applied to the pack editor set rarity placeholder. This allows these placeholders to accept a valid card via dragging.
    /// </summary>
    public class SetEditorCard : GenericUIButton
    {
        public Types.CardRarity rarity;
        public GameObject dragText;
        public GameObject cardImage;

        private void Start()
        {
            dragText.GetComponent<TMPro.TextMeshProUGUI>().text = "Drag " + rarity.ToString() + " card here";
        }

        public override void HandleFocusUpdate()
        {
            // A drop counts if the cursor reported a card dropped last frame, or if a card is
            // still being dragged and the select input is released while this slot has focus.
            if (cursorManager.droppedCardLastFrame || (cursorManager.draggingPhysicalCard && inputManager.GetSelectionUnpressed()))
            {
                Types.PhysicalCard card = cursorManager.dragCardTile.GetComponent<CardImageHandler>().GetPhysicalCard();
                // Cards of any other rarity are ignored, so the slot stays empty and the drag text
                // stays visible.
                if (card.card.rarity != rarity)
                {
                    return;
                }
                SetCard(card);
            }
        }

        /// <summary>
        /// The card is handed to the image's CardImageHandler and is not kept in a field here.
        /// </summary>
        public void SetCard(Types.PhysicalCard card)
        {
            cardImage.SetActive(true);
            cardImage.GetComponent<CardImageHandler>().SetCard(card.card);
            dragText.SetActive(false);
            ManagerUtility.GetManager<SetCreationManager>().RenderCardList();
        }

        public void RemoveCard()
        {
            cardImage.SetActive(false);
            dragText.SetActive(true);
            ManagerUtility.GetManager<SetCreationManager>().RenderCardList();
        }
    }
}
