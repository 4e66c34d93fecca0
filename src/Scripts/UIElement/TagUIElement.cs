/*
 * A tag tile in the tag collection. SetUpElement fills it from a Tag and builds its tooltip, and
 * IncrementTagCopy adds owned copies and makes the tile hoverable. While the tile has focus,
 * starting a mouse drag or pressing select on a controller begins dragging the tag. The tag menu
 * is closed, and CursorManager either carries the tag, for the mouse, or CardsForSaleManager
 * starts picking a card stand, for the controller. Focus start and end swap the sprite tint
 * between white and the unfocussed colour, and reset the hold timer and its indicators.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZenneTix
{
    /// <summary>
    /// This class is given to a kkButton that represent a Tag, often inside a bargain bin.
    /// Holding down the select button over the element will spawn a copy of the tag, which can be placed over a Shop Card Stand.
    /// </summary>
    public class TagUIElement : GenericUIButton
    {
        public Types.Tag tag;
        public Image sprite;
        public Image highlightSprite;
        public TextMeshProUGUI name;
        public TextMeshProUGUI countText;
        public TextMeshProUGUI discount;
        public GameObject cross;
        public GenericUIButton colliderToPassHoverInfo;
        public Color onCardColour;
        /// <summary>
        /// When set, HandleFocusEnd leaves the tint alone and never starts a drag.
        /// </summary>
        public bool cursorDragTag; // Whether the ui element is attached to the physical cursor. Used for when a tag is placed onto a card stand
        /// <summary>
        /// Starts as white and becomes light grey once the first copy is added, so the white focus
        /// tint stands out.
        /// </summary>
        private Color unfocussedColor = Color.white;
        public int count;

        private bool tagUnavailable;

        /// <summary>
        /// This is reset to zero on every focus start and focus end.
        /// </summary>
        private float _holdToSelectTimer;
        private const float _holdToSelectTimerMax = 0.5f;

        //used by tagmanager when setting up the collection
        public void SetUpElement(Types.Tag input, int _count = 0)
        {
            tag = input;
            sprite.sprite = ManagerUtility.GetManager<TagManager>().GetSpriteForTag(tag);
            highlightSprite.sprite = ManagerUtility.GetManager<TagManager>().GetSpriteForTag(tag);
            sprite.color = Color.white;
            name.text = tag.LocalisedName;
            count = _count;
            // A count of zero shows an empty label rather than "0".
            countText.text = count == 0 ? "" : string.Format("{0}", count);
            // The collider stays off until IncrementTagCopy adds a copy, so the cursor cannot
            // focus a tile the player owns no copies of.
            GetComponent<BoxCollider2D>().enabled = false;

            if (input.discountText != null && input.discountText != "")
            {
                discount.text = input.discountText;
                discount.color = ManagerUtility.GetManager<TagManager>().GetColourForTag(input);
                discount.gameObject.SetActive(true);
            }
            else
            {
                discount.gameObject.SetActive(false);
            }

            // The tooltip lists are rebuilt on every setup, so calling this again does not stack
            // stats from an earlier tag.
            tooltipStatNames = new List<string>();
            tooltipStatValues = new List<string>();

            // A tag with description text shows that description only. Any other tag gets the
            // price and reputation stats instead.
            if (tag.descriptionText != "")
            {
                tooltipText = tag.LocalisedDescription;
            }
            else
            {
                AddTooltipStats();
            }

            if (tagUnavailable) sprite.color = onCardColour;
        }

        public void GreyOutElement()
        {
            // no shop cards have this tag name, turn it grey to indicate its not needed to complete listings
            sprite.color = new Color(0.1f, 0.1f, 0.1f);
        }

        public void PassHoverInfo()
        {
            // These are list references, not copies, so the other collider shows the same tooltip
            // entries this element holds.
            colliderToPassHoverInfo.tooltipStatNames = tooltipStatNames;
            colliderToPassHoverInfo.tooltipStatValues = tooltipStatValues;
            colliderToPassHoverInfo.tooltipText = tooltipText;
        }

        public void IncrementTagCopy()
        {
            GetComponent<BoxCollider2D>().enabled = true;
            count++;
            countText.text = string.Format("{0}", count);
            // The animation only runs when the count goes from 0 to 1, which is the first copy,
            // and not for later copies.
            if (count == 1)
            {
                float randomizeDelay = RandomUtility.Range(-0.15f, 0.0f);
                sprite.transform.parent.GetComponent<UIElementAnimate>().timeOffsetAmount = randomizeDelay;
                sprite.transform.parent.GetComponent<UIElementAnimate>().StartAnimation();
                // The timer waits for the curve's last key time plus the size of the random delay.
                // For example, a curve ending at 0.4 with a delay of -0.1 waits 0.5 seconds.
                TimerUtility.AddTimer(sprite.transform.parent.GetComponent<UIElementAnimate>().curve.keys.Last().time + -randomizeDelay, AnimationFinished);
                unfocussedColor = new Color(0.85f, 0.85f, 0.85f);
                sprite.color = unfocussedColor;
            }
        }

        public void AnimationFinished()
        {

        }

        void AddTooltipStats()
        {
            tooltipStatNames.Add(LocalisationUtility.GetLocalisation("Card Price"));
            string tendency;
            // A price modifier above 1 shows the positive-coloured ">" marker. A modifier of
            // exactly 1 or below shows the negative-coloured "<" marker.
            if (tag.priceModifier - 1 > 0)
            {
                tendency = "<b><" + ToTextUtilities.positiveColourHex + ">></b>";
            }
            else
            {
                tendency = "<b><" + ToTextUtilities.negativeColourHex + "><</b>";
            }

            tooltipStatValues.Add(tendency);

            tooltipStatNames.Add(LocalisationUtility.GetLocalisation("Reputation"));
            string reputationString = tag.GetReputationString();
            tooltipStatValues.Add(reputationString);
        }

        public Types.Tag GetTag()
        {
            return tag;
        }

        public override void HandleFocusUpdate()
        {
            base.HandleFocusUpdate();

            if (!tagUnavailable && canBeSelected)
            {
                if (controllerManager.controllerActive == false)
                {
                    // Mouse drags only start while the UI is in the room state.
                    if (inputManager.StartingToDragElementInList() && ManagerUtility.GetManager<UIStateManager>().CurrentState.type == UIStateManager.UIStateType.RoomState)
                    {
                        StartDraggingTag();
                    }
                }
                else if (inputManager.IsSelecting())
                {
                    StartDraggingTag();
                }
            }
        }

        void StartDraggingTag()
        {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("MouthPop");
            ManagerUtility.GetManager<TagManager>().ToggleTagMenu(false, true, true);
            cursorManager.currentlyDraggingTag = tag;
            cursorManager.draggingTag = true;

            // A controller cannot carry the tag around freely, so this element drops focus, card
            // stand selection starts for the tag, the cursor is recentred, and the stands' down
            // navigation is turned off.
            if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
            {
                UnfocusSelf();
                ManagerUtility.GetManager<CardsForSaleManager>().StartCardStandSelection(tag);
                ManagerUtility.GetManager<CursorManager>().RecenterCursor();
                ManagerUtility.GetManager<BargainBinManager>().ToggleDownSelectableForStands(false);
            }
            else
            {
                cursorManager.StartDraggingTag(tag);
            }
        }

        public override void HandleFocusEnd()
        {
            base.HandleFocusEnd();
            _holdToSelectTimer = 0;
            foreach (FillHoldIndicator holdIndicator in holdIndicators) holdIndicator.ResetHoldIcon();
            if (cursorDragTag) return;
            sprite.color = unfocussedColor;

            // If the mouse leaves the tile while select is still held, the drag starts here, so a
            // quick drag out of the tile still picks up the tag.
            if (inputManager.GetInputType() == ControlUtility.InputDto.InputType.Mouse && tagUnavailable == false && inputManager.GetSelectionHold())
            {
                StartDraggingTag();
            }
        }

        public override void HandleFocusStart()
        {
            base.HandleFocusStart();
            _holdToSelectTimer = 0;
            foreach (FillHoldIndicator holdIndicator in holdIndicators) holdIndicator.ResetHoldIcon();
            // Each hover picks one of the two hover sounds at random, with equal odds.
            if (RandomUtility.Range(0f, 1f) > 0.5f)
            {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("TagHover");
            }
            else
            {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("TagHover2");
            }
            sprite.color = new Color(1, 1, 1);
        }
    }
}
