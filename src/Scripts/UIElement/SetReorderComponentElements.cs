/*
 * One row of the set reorder list. It shows a set's name and card previews, and has up and down
 * buttons that ask ReorderSetsManager to move the set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;


namespace ZenneTix
{
    /// <summary>
    /// This component is duplicated for each assigned selectable pack set inside the tournament rules menu. 
    /// </summary>
    public class SetReorderComponentElements : GenericUIButton
    {

        public List<CardImageHandler> cardPreviews;
        public TextMeshProUGUI setName;

        public GameObject moveSetUpButton;
        public GameObject moveSetDownButton;
        public GenericUIButton moveUpButton;
        public GenericUIButton moveDownButton;

        Types.Set set;
        public Types.Set Set
        {
            get { return set; }
        }

        public override void HandleFocusUpdate()
        {
            base.HandleFocusUpdate();

            // Shortcuts for controller users: triangle presses the up button and alt-select
            // presses the down button, so the player does not have to move focus onto the small
            // arrows.
            if (controllerManager.controllerActive)
            {
                if (inputManager.GetPressingTriangle())
                    moveUpButton.Select();
                if (inputManager.GetPressingAltSelect())
                    moveDownButton.Select();
            }
        }

        public void SetSet(Types.Set _set, bool canMoveUp, bool canMoveDown)
        {
            set = _set;

            // Cards are sorted by rarity, highest first, so the previews show the set's rarest
            // cards. The set must hold at least as many cards as there are previews, or the
            // indexing below goes out of range.
            List<Types.Card> cardsOfSet = CardLibraryManager.GetCardsFromSet(_set.id).OrderByDescending(c => c.rarity).ToList();
            for (int i = 0; i < cardPreviews.Count; i++)
            {
                cardPreviews[i].SetCard(cardsOfSet[i]);
            }

            setName.text = _set.LocalisedName;

            // Each move button is both hidden and made unselectable when that move is not allowed,
            // so controller navigation cannot land on a hidden button either.
            moveUpButton.canBeSelected = canMoveUp;
            moveSetUpButton.SetActive(canMoveUp);
            moveDownButton.canBeSelected = canMoveDown;
            moveSetDownButton.SetActive(canMoveDown);
        }

        public void MoveSet(bool up)
        {
            ManagerUtility.GetManager<ReorderSetsManager>().MoveSet(Set, up);
        }
    }
}
