/*
 * A laptop app icon for one marketplace shop. SetShopUI stores the shop and fills in its name and
 * image, SetShopNotifications updates the badge, and selecting the icon opens the stored shop
 * through LaptopUIManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace ZenneTix
{
    /// <summary>
    /// A laptop app buttton that can be selected to open an enket shop site, where you can browse listings for that page.
    /// </summary>
    public class ShopButtonHandler : GenericUIButton
    {
        public TextMeshProUGUI shopName;
        public GameObject notificationParent;
        public Sprite notificationHex;
        public Sprite noNotificationHex;
        public Image shopImage;
        public Image notificationImage;
        public TextMeshProUGUI notificationCount;

        LaptopUIManager laptopUIManager;
        Types.MarketplaceShop shop;

        private void Start()
        {
            laptopUIManager = ManagerUtility.GetManager<LaptopUIManager>();
        }

        public void SetShopUI(Types.MarketplaceShop shopInput)
        {
            shopName.text = shopInput.LocalisedName;
            shopImage.sprite = shopInput.shopSprite;
            shop = shopInput;
        }

        public void SetShopNotifications(List<Types.MarketplaceListing> listings)
        {
            // The badge number counts every listing passed in, seen or not, while the hex sprite
            // only shows whether any of them are still unseen.
            int listingCount = listings.Count;
            bool unseenListings = listings.FindAll(l => !l.seen).Count != 0;

            notificationImage.sprite = unseenListings ? notificationHex : noNotificationHex;
            notificationCount.text = listingCount.ToString();
        }

        /// <summary>
        /// SetShopUI must have been called first, because the shop stored there is what gets
        /// opened.
        /// </summary>
        public override void HandleSelection()
        {
            base.HandleSelection();
            laptopUIManager.OpenShop(shop);
        }
    }
}
