/*
 * Runs a vending machine of three cards, two uncommons at 2 coins and one rare at 4, filled by
 * RestockMachine. The player pages through the items with left and right input, which wraps
 * around, and buys the shown one by button or controller select, paying island coins for two mint
 * copies added to the deck. UpdateUi redraws the shown item after each restock, page change or
 * purchase attempt. RestockMachine must run before paging or buying, since it creates
 * currentItems.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static ZenneTix.DirectionalSelectableForController;

namespace CardGameIsland
{
    public class IslandVendingMachineManager : MonoBehaviour
    {
        public class VendingMachineItem
        {
            public Types.PhysicalCard card;
            public int price;
            public bool sold;
        }

        public List<Transform> toEnableForState;
        public List<UIElementAnimate> introAnimations;
        public List<VendingMachineItem> currentItems;
        public VendingMachineItemUiHandler itemUi;
        public Transform priceUiParent;
        public TextMeshProUGUI priceUi;
        public Image leftArrow;
        public Image rightArrow;
        public ZenneTix.GenericUIButton backButton;

        private InputManager inputManager;
        private ControllerManager controllerManager;
        private int currentlyViewingIndex = 0;
        private const int uncommonCardPrice = 2;
        private const int rareCardPrice = 4;

        private Color arrowFocusColour;
        private Color arrowUnfocusColour;

        /// <summary>
        /// Intro animations play only on the first ToggleState after a restock; RestockMachine sets
        /// this again.
        /// </summary>
        private bool animateOnEnable = true;

        private void Awake()
        {
            inputManager = ManagerUtility.GetManager<InputManager>();
            controllerManager = ManagerUtility.GetManager<ControllerManager>();
            arrowUnfocusColour = leftArrow.color;
            // The focused arrow colour is white with the arrow's own alpha, so flashing it keeps
            // its transparency.
            arrowFocusColour = new Color(1, 1, 1, arrowUnfocusColour.a);
        }

        private void Update()
        {
            // With a controller, the select input buys whichever item is shown.
            if(controllerManager.controllerActive && inputManager.IsSelecting())
            {
                TryBuyCurrentItem();
            }

            if(inputManager.GetDirectionalSelecting(Direction.Left))
            {
                leftArrow.color = arrowFocusColour;
                // The arrow lights for 0.2 seconds as feedback while the view moves.
                TimerUtility.AddTimer(0.2f, () => leftArrow.color = arrowUnfocusColour, false);
                SwitchViewingItem(false);
            }
            if(inputManager.GetDirectionalSelecting(Direction.Right))
            {
                rightArrow.color = arrowFocusColour;
                TimerUtility.AddTimer(0.2f, () => rightArrow.color = arrowUnfocusColour, false);
                SwitchViewingItem(true);
            }

            // Holding back fills the back button's hold indicator; releasing resets it.
            if (controllerManager.controllerActive)
            {
                if(inputManager.GetBackUnpressed())
                {
                    backButton.ResetHoldIcon();
                }
                else
                {
                    backButton.ProgressHoldToSelectIndicator();
                }
            }
        }

        public void ToggleState(bool toggle)
        {
            toEnableForState.ForEach(t => t.gameObject.SetActive(toggle));
            if (animateOnEnable)
            {
                introAnimations.ForEach(a => a.StartAnimation());
            }
            // The flag clears on every call, so later toggles skip the intro even when hiding.
            animateOnEnable = false;
        }

        public void SwitchViewingItem(bool next)
        {
            currentlyViewingIndex += (next ? 1 : -1);
            // Wraps both ways: with three items, forward from 2 gives 3 % 3 = 0, and back from 0
            // gives -1, since the C# remainder keeps the sign, which is then set to 2.
            currentlyViewingIndex %= currentItems.Count;

            if(currentlyViewingIndex == -1)
            {
                currentlyViewingIndex = currentItems.Count - 1;
            }

            UpdateUi();
        }

        public void TryBuyCurrentItem()
        {
            var item = currentItems[currentlyViewingIndex];
            // Picking a sold item changes nothing, and lacking coins only plays a sound and a
            // notice; UpdateUi still runs either way.
            if (!item.sold)
            {
                if (item.price <= ManagerUtility.GetManager<IslandInventoryManager>().PlayerCoins)
                {
                    ManagerUtility.GetManager<IslandInventoryManager>().PlayerCoins -= item.price;

                    if (item.card != null)
                    {
                        // Each purchase adds two fresh mint copies of the shown card, priced 0,
                        // rather than the stocked card object itself.
                        int cardsRequired = 2;
                        for (int i = 0; i < cardsRequired; i++)
                        {
                            ManagerUtility.GetManager<IslandInventoryManager>().AddCardToPlayerDeck(CardLibraryManager.GeneratePhysicalCard(item.card.card, Types.CardCondition.Mint, 0, false, false));
                        }
                    }
                    item.sold = true;
                }
                else
                {
                    ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("WindowClick");
                    ManagerUtility.GetManager<IslandInventoryManager>().NotifyNotEnoughCoins();
                }
            }

            UpdateUi();
        }

        public void RestockMachine()
        {
            animateOnEnable = true;
            currentItems = new List<VendingMachineItem>();
            for (int i = 0; i < 3; i++)
            {
                Types.PhysicalCard card = new Types.PhysicalCard();
                int price = -1;
                // Slots 0 and 1 get an uncommon prize card at 2 coins and slot 2 a rare at 4; the
                // initial -1 price is always replaced.
                if (i != 2) {
                    card = ManagerUtility.GetManager<IslandInventoryManager>().GetCardForPrize(Types.CardRarity.Uncommon);
                    price = uncommonCardPrice;
                }
                else
                {
                    card = ManagerUtility.GetManager<IslandInventoryManager>().GetCardForPrize(Types.CardRarity.Rare);
                    price = rareCardPrice;
                }
                currentItems.Add(new VendingMachineItem()
                {
                    card = card,
                    price = price
                });
            }
            currentlyViewingIndex = 0;
            UpdateUi();
        }

        private void UpdateUi()
        {
            var itemToView = currentItems[currentlyViewingIndex];
            itemUi.SetItem(itemToView);
            // The price tag hides once the item is sold, though its text is still set.
            priceUiParent.gameObject.SetActive(!itemToView.sold);
            priceUi.text = string.Format("x{0}", itemToView.price);
        }
    }
}
