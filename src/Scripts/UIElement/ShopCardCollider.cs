/*
 * A shop listing tile. SetListing first hides every optional visual, then turns on only the
 * visuals for the kind of item being sold, and marks the listing as seen. Selecting the tile adds
 * or removes the listing from the MarketplaceManager cart, but only while the cursor is inside the
 * visible part of the scroll area. Focus changes are forwarded to the CartButton, and the cart
 * button's state is refreshed from the cart after each toggle.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ZenneTix
{
    /// <summary>
    /// A wide kkButton, which is sent a MarketplaceListing, and take on the shape of the collider related to what item they are selling:
    ///  - A physical card,
    ///  - An Enket booster pack,
    ///  - A tag,
    ///  - A tournament decoration,
    ///  - An airline sticker.
    /// Can also be selected to toggle the listing being in the user's cart.
    /// </summary>
    public class ShopCardCollider : GenericUIButton
    {
        Types.MarketplaceListing listing;
        MarketplaceManager marketplaceManager;

        public GameObject newIndicator;

        public CardPriceUiElement price;
        public TextMeshProUGUI inCollection;
        public TextMeshProUGUI daysLeft;
        public TextMeshProUGUI discount;
        public GameObject dealOfTheDay;
        public CartButton cartButton;
        public GameObject cardImage;
        public LegendaryCardUiComponent legendaryImage;
        public GameObject fireParticles;
        public GameObject tagImage;
        public GameObject boosterImage;
        public GameObject decorationImage;
        public GameObject airlineParent;
        public GameObject cardHighlight;
        public GameObject boosterHighlight;
        public GameObject decorationHighlight;

        public CardIconsHandler cardIconsHandler;

        [Header("Binder Indicator Items")]
        public GameObject binderIndicatorParent;
        public GameObject cardInBinder;
        public GameObject shinyInBinder;

        RectTransform scrollContainer;
        public RectTransform ScrollContainer
        {
            get { return scrollContainer; }
            set { scrollContainer = value; }
        }

        /// <summary>
        /// Focus is passed straight to the cart button, which handles the highlight for the whole
        /// tile.
        /// </summary>
        public override void HandleFocusStart()
        {
            cartButton.ToggleParentFocus(true);
        }

        public override void HandleFocusEnd()
        {
            cartButton.ToggleParentFocus(false);
        }

        public override void HandleSelection()
        {
            base.HandleSelection();

            // This blocks clicks on tiles that have scrolled under the mask. Such a tile can still
            // collide with the cursor, but the player cannot see it.
            if (!InScrollMask()) return;

            ToggleListingInCart();
            // The in-cart display is read back from the cart after the toggle rather than flipped
            // locally, so it always matches what MarketplaceManager holds.
            cartButton.ToggleInCartUI(marketplaceManager.cart.Contains(listing));
        }

        /// <summary>
        /// The cursor's position is divided by the screen height and its y is compared with 0.75.
        /// For example, on a screen 1080 high a cursor at y 900 gives 0.83, so the click is
        /// ignored, while y 600 gives 0.56, so it goes through.
        /// </summary>
        bool InScrollMask()
        {
            Vector3 cursorPos = ManagerUtility.GetManager<CursorManager>().cursorObject.transform.position;
            Vector3 screenSize = ManagerUtility.GetManager<ScreenSizeUtility>().GetScreenSize();
            Vector3 posPercent = cursorPos / screenSize.y;

            return (posPercent.y < 0.75f);
        }

        /// <summary>
        /// The caller must pass a MarketplaceManager here, because HandleSelection and
        /// ToggleListingInCart use the one stored now.
        /// </summary>
        public void SetListing(Types.MarketplaceListing _listing, MarketplaceManager _mm)
        {
            marketplaceManager = _mm;
            listing = _listing;
            price.SetUpElement(_listing.price);
            // The "new" marker is set from the seen flag before the flag is set to true, so the
            // marker only appears the first time a listing is shown.
            newIndicator.SetActive(!_listing.seen);
            cartButton.ToggleInCartUI(marketplaceManager.cart.Contains(listing));
            _listing.seen = true;

            dealOfTheDay.SetActive(false);
            discount.transform.parent.gameObject.SetActive(false);

            // Tiles can be reused for a different listing, so all visuals are cleared before one
            // branch turns its own visuals back on.
            DisableAllElements();

            // The legendary flag is checked before the item type checks, so a legendary listing
            // gets only the legendary image and card highlight.
            if (_listing.legendaryCard)
            {
                legendaryImage.gameObject.SetActive(true);
                cardHighlight.SetActive(true);
            }
            else if (_listing.IsBoosterAd() == true)
            {
                boosterImage.SetActive(true);
                boosterHighlight.SetActive(true);
            }
            else if (_listing.IsCardAd() == true) // CARD
            { 
                cardImage.SetActive(true);
                cardIconsHandler.gameObject.SetActive(true);
                cardHighlight.SetActive(true);
                List<Types.PhysicalCard> binderCards = ManagerUtility.GetManager<InventoryManager>().GetBinderCards();
                // Binder indicators only appear if the binder holds any cards. The shiny check
                // comes first, so a shiny copy wins even when a plain copy of the same card is
                // also in the binder.
                if (binderCards.Count != 0)
                {
                    binderIndicatorParent.SetActive(true);
                    if (binderCards.Any(c => c.card.id == _listing.card.card.id && c.shiny == true))
                    {
                        shinyInBinder.SetActive(true);
                    }
                    else if (binderCards.Any(c => c.card.id == _listing.card.card.id))
                    {
                        cardInBinder.SetActive(true);
                    }
                }

                cardIconsHandler.SetIconsForCard(_listing.card);
            }
            else if (_listing.IsDecorationAd()) // DECORATION
            { 
                decorationImage.SetActive(true);
                decorationHighlight.SetActive(true);
                daysLeft.transform.parent.gameObject.SetActive(true);
                // The unit is requested as plural unless exactly one turn is left.
                daysLeft.text = _listing.turnsUntilExpiry.ToString() + " " + ToTextUtilities.GetTurnUnit(_listing.turnsUntilExpiry != 1);

                if (_listing.discount == true)
                {
                    dealOfTheDay.SetActive(true);
                    discount.transform.parent.gameObject.SetActive(true);
                    // The discount is one minus the rounded ratio of price to market price. For
                    // example, a ratio of 0.75 after rounding gives 0.25, which is shown as
                    // "-25%".
                    float discountValue = 1.0f - (float)MathUtilities.RoundToFiveCents(_listing.price / _listing.marketPrice);
                    discount.text = string.Format("-{0}%", discountValue * 100);
                }
            }
            else if (_listing.IsAirlineAd()) // AIRLINE
            { 
                airlineParent.SetActive(true);
            }
        }

        /// <summary>
        /// This covers every optional element a listing branch can turn on, including the binder
        /// indicators, so nothing left over from the previous listing stays visible.
        /// </summary>
        void DisableAllElements()
        {
            cardImage.SetActive(false);
            tagImage.SetActive(false);
            boosterImage.SetActive(false);
            decorationImage.SetActive(false);
            airlineParent.SetActive(false);
            dealOfTheDay.SetActive(false);
            
            legendaryImage.gameObject.SetActive(false);
            daysLeft.transform.parent.gameObject.SetActive(false);
            inCollection.transform.parent.gameObject.SetActive(false);
            cardIconsHandler.gameObject.SetActive(false);
            decorationHighlight.SetActive(false);
            cardHighlight.SetActive(false);
            boosterHighlight.SetActive(false);

            binderIndicatorParent.SetActive(false);
            cardInBinder.SetActive(false);
            shinyInBinder.SetActive(false);
        }

        public void ToggleListingInCart()
        {
            // Cart membership is checked after the toggle, so the add sound plays when the listing
            // has just entered the cart and the remove sound plays when it has just left.
            marketplaceManager.ToggleItemInCart(listing);

            if (marketplaceManager.cart.Contains(listing))
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("GbayAdd");
            else
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("GbayRemove");
        }

        Vector3 cartPositionForTagListing = new Vector3(102.3f, 157.7f, 0);
    }
}
