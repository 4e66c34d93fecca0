/*
 * Art choice in the card creator. SetUpArt shows one sprite in both the normal and dark images and
 * keeps the manager, and selection tells that manager which object was picked.
 */
using KkUtilities;
using UnityEngine;
using UnityEngine.UI;

namespace ZenneTix
{
    public class CardCreatorArtHandler : GenericUIButton
    {
        public Image art;
        public Image darkArt;

        private CardCreationManager manager;
        
        public void SetUpArt(Sprite image, CardCreationManager _manager)
        {
            manager = _manager;
            art.sprite = image;
            darkArt.sprite = image;
        }

        public override void HandleSelection()
        {
            base.HandleSelection();
            manager.SelectCardArt(gameObject);
        }

    }
}
