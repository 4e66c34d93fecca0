/*
 * A text row naming a card, booster, tag, decoration, legendary card or island ticket, filled by
 * one of the Set methods, which store the display string and the object holding the
 * CardHoverCloneHandler. While focussed the row turns bold and, unless a controller is active,
 * previews its card or booster through that handler. Focus end, disable and destroy restore the
 * plain text and end the preview. With a cartRemovalButton attached, selecting either the row or
 * that button toggles listing in the marketplace cart and redraws the laptop UI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace ZenneTix {
    public class CardNameUIElement : GenericUIButton {
        private GameObject hoverCloneParent;
        public GenericUIButton cartRemovalButton;
        public TextMeshProUGUI price;
        /// <summary>
        /// Separate from the base class's cursorManager field of the same name; only this one is
        /// set in Awake.
        /// </summary>
        private CursorManager cursorManager;
        private Types.PhysicalCard card;
        private Types.Booster booster;
        private Types.LegendaryCard legendary;
        /// <summary>
        /// Plain label as set, kept so the bold prefix added on focus can be removed by rewriting
        /// it.
        /// </summary>
        private string textString;
        public GameObject text;
        public GameObject shinyIcon;
        public GameObject checkBox;
        public GameObject tick;

        /// <summary>
        /// None of the Set methods assign it; RemoveThisFromCart toggles whatever it holds.
        /// </summary>
        public Types.MarketplaceListing listing;
        
        /// <summary>
        /// Defaults the preview owner to the cursor manager's hover clone; each Set method replaces
        /// it with the object passed in.
        /// </summary>
        private void Awake() {
            cursorManager = ManagerUtility.GetManager<CursorManager>();
            hoverCloneParent = cursorManager.cardHoverClone.gameObject;
        }

        /// <summary>
        /// Ending focus here sends EndFocus to the hover clone when the row goes away while
        /// previewing.
        /// </summary>
        private void OnDestroy() {
            HandleFocusEnd();
        }
        private void OnDisable() {
            HandleFocusEnd();
        }
        
        public void SetLegendaryCard(Types.LegendaryCardUnlock legendaryCard, GameObject _hoverCloneParent) {
            hoverCloneParent = _hoverCloneParent;
            // The unlock must match an entry's unlockCondition; otherwise Find returns null and
            // the next line throws.
            legendary = ManagerUtility.GetManager<LegendaryCardManager>().legendaryCards.Find(l => l.unlockCondition == legendaryCard);

            textString = legendary.LocalisedName;
            text.GetComponent<TextMeshProUGUI>().text = legendary.LocalisedName;
            text.GetComponent<TextMeshProUGUI>().color = Color.white;
        }

        public void SetPhysicalCard(Types.PhysicalCard cardToSet, GameObject manager, bool lightVariant, GameObject _hoverCloneParent) {
            hoverCloneParent = _hoverCloneParent;
            // card must be assigned before SetCardText, which reads the name from this field and
            // the colour from its argument.
            card = cardToSet;

            SetCardText(cardToSet, lightVariant);
            
            checkBox.SetActive(false);
            shinyIcon.SetActive(false);

            // selectEvent is replaced rather than added to, so reusing a row for another item
            // leaves exactly one RemoveThisFromCart listener.
            if (cartRemovalButton != null) {
                cartRemovalButton.selectEvent = new UnityEvent();
                cartRemovalButton.selectEvent.AddListener(RemoveThisFromCart);
            }
        }

        /// <summary>
        /// After the cart changes, the laptop UI is redrawn so the row list reflects it.
        /// </summary>
        private void RemoveThisFromCart() {
            ManagerUtility.GetManager<MarketplaceManager>().ToggleItemInCart(listing);
            ManagerUtility.GetManager<LaptopUIManager>().RenderCurrentState();
        }


        public void SetBooster(Types.Booster boosterToSet, GameObject manager, GameObject _hoverCloneParent) {
            hoverCloneParent = _hoverCloneParent;
            shinyIcon.SetActive(false);
            
            booster = boosterToSet;
            
            textString = boosterToSet.GetLocalisedName();
            text.GetComponent<TextMeshProUGUI>().text = textString;
            text.GetComponent<TextMeshProUGUI>().color = Color.white;

            SetTextColliderSize();
            
            checkBox.SetActive(false);

            if (cartRemovalButton != null) {
                cartRemovalButton.selectEvent = new UnityEvent();
                cartRemovalButton.selectEvent.AddListener(RemoveThisFromCart);
            }
        }
        
        
        public void SetTag(Types.Tag tagToSet, GameObject manager, GameObject _hoverCloneParent) {
            hoverCloneParent = _hoverCloneParent;
            shinyIcon.SetActive(false);
            // With numberOfCopiesInPack 3 the label reads "3x " followed by the localised
            // description.
            textString = tagToSet.numberOfCopiesInPack + "x " + tagToSet.LocalisedDescription;
            text.GetComponent<TextMeshProUGUI>().text = textString;
            text.GetComponent<TextMeshProUGUI>().color = Color.white;

            SetTextColliderSize();
            
            checkBox.SetActive(false);
            
            if (cartRemovalButton != null) {
                cartRemovalButton.selectEvent = new UnityEvent();
                cartRemovalButton.selectEvent.AddListener(RemoveThisFromCart);
            }
        }
        
        public void SetDecoration(Types.Decoration decoration, GameObject manager, GameObject _hoverCloneParent) {
            hoverCloneParent = _hoverCloneParent;
            shinyIcon.SetActive(false);
            textString = decoration.LocalisedName;
            text.GetComponent<TextMeshProUGUI>().text = textString;
            text.GetComponent<TextMeshProUGUI>().color = Color.white;

            SetTextColliderSize();
            
            checkBox.SetActive(false);
            
            if (cartRemovalButton != null) {
                cartRemovalButton.selectEvent = new UnityEvent();
                cartRemovalButton.selectEvent.AddListener(RemoveThisFromCart);
            }
        }

        public void SetCardGameIslandTicket(GameObject _hoverCloneParent) {
            hoverCloneParent = _hoverCloneParent;
            shinyIcon.SetActive(false);
            textString = LocalisationUtility.GetLocalisation("Card Game Island Ticket");
            text.GetComponent<TextMeshProUGUI>().text = textString;
            text.GetComponent<TextMeshProUGUI>().color = Color.white;

            SetTextColliderSize();
            
            checkBox.SetActive(false);
            
            if (cartRemovalButton != null) {
                cartRemovalButton.selectEvent = new UnityEvent();
                cartRemovalButton.selectEvent.AddListener(RemoveThisFromCart);
            }
        }

        /// <summary>
        /// Shows the checkbox with the tick set to ticked; unlike SetPhysicalCard it wires no cart
        /// removal and always passes false for the light variant.
        /// </summary>
        public void SetPhysicalCardWithTick(Types.PhysicalCard cardToSet, GameObject manager, bool ticked, GameObject _hoverCloneParent) {
            hoverCloneParent = _hoverCloneParent;
            card = cardToSet;

            SetCardText(cardToSet, false);
            
            shinyIcon.SetActive(false);

            checkBox.SetActive(true);
            tick.SetActive(ticked);
        }

        private void SetCardText(Types.PhysicalCard cardToSet, bool lightVariant) {
            textString = card.card.LocalisedName;
            text.GetComponent<TextMeshProUGUI>().text = textString;

            // The text colour follows the card's colour, with lightVariant choosing between the
            // two variants.
            text.GetComponent<TextMeshProUGUI>().color = ToTextUtilities.GetCardColourTextColour(cardToSet.card.colour, lightVariant);

            SetTextColliderSize();
        }

        private void SetTextColliderSize() {
        }

        /// <summary>
        /// Prepends an unclosed rich-text bold tag, so the whole label renders bold until
        /// HandleFocusEnd writes textString back. With a controller active it stops after bolding:
        /// no preview and no tooltip title.
        /// </summary>
        public override void HandleFocusStart() {
            base.HandleFocusStart();

            string tooltipTitle = "";
            Color tooltipTitleColor = Color.white;
            text.GetComponent<TextMeshProUGUI>().text = "<b>" + textString;

            if (ManagerUtility.GetManager<ControllerManager>().controllerActive) {
                return;
            }
            
            if (hoverCloneParent != null) {
                if (card != null) {
                    hoverCloneParent.GetComponent<CardHoverCloneHandler>().StartFocus(card, true, false, false, false, -1f);
                }

                if (booster != null) {
                    hoverCloneParent.GetComponent<CardHoverCloneHandler>().StartFocus(booster);
                }
            }

            // tooltipTitle is never changed above, so the title sent is always an empty string in
            // white.
            ManagerUtility.GetManager<CursorManager>().SetTooltipTitle(tooltipTitle, tooltipTitleColor);
        }

        /// <summary>
        /// hoverCloneParent is not null-checked here, so a card or booster row needs a non-null
        /// owner when focus ends or the row is disabled.
        /// </summary>
        public override void HandleFocusEnd() {
            text.GetComponent<TextMeshProUGUI>().text = textString;
            if (card != null) {
                hoverCloneParent.GetComponent<CardHoverCloneHandler>().EndFocus(card);
            }

            if (booster != null) {
                hoverCloneParent.GetComponent<CardHoverCloneHandler>().EndFocus(booster);
            }
        }

        /// <summary>
        /// With a cartRemovalButton present, selecting the row itself also toggles the listing in
        /// the cart.
        /// </summary>
        public override void HandleSelection() {
            base.HandleSelection();
            
            if (cartRemovalButton != null) {
                RemoveThisFromCart();
            }
        }
    }
}
