/*
 * Hand card button that turns focus, hover and input events into drag starts and focus bookkeeping
 * in the card game UI manager. HandleFocusStart registers the card with the UI manager unless a
 * drag is under way. HandleFocusUpdate and HandleFocusEnd can both start a drag when the pointer
 * is held. StartDragging runs only on the player's turn and once per focus cycle. It takes the
 * focussed card out of the hand, drops its focus, then points the next focus at a drop area.
 */
using ZenneTix;
using UnityEngine;
using CardGameIsland;
using KkUtilities;



namespace CardGameIsland
{
    public class CardInHandCollider : GenericUIButton
    {
        public CardImageHandler imageHandler;
        public GameObject mangoIndicator;

        /// <summary>
        /// Set when a drag starts and cleared in HandleFocusStart, so StartDragging runs at most
        /// once between two focus starts.
        /// </summary>
        private bool beingDraggedOut;
        private float _holdToSelectTimer;
        private const float _holdToSelectTimerMax = 0.5f;

        // -------------- BUTTON EVENTS ----------------- // 

        public override void HandleFocusUpdate()
        {
            base.HandleFocusUpdate();


            // Pointer input only: with no controller active, outside mango mode, while the
            // selection input is not reported unpressed and no card is being dragged, hovering
            // turns into a drag.
            if (!controllerManager.controllerActive && !ManagerUtility.GetManager<CardGameUiManager>().InMangoMode && !inputManager.GetSelectionUnpressed() &&
                !ManagerUtility.GetManager<CardGameUiManager>().IsCurrentlyDraggingCard)
            {
                StartDragging();
            }
        }

        public void StartDragging()
        {
            if (!ManagerUtility.GetManager<CardGameManager>().PlayersTurn)
            { return; }

            if (beingDraggedOut)
            { return; }

            // The dragged card comes from the UI manager's currently focussed card, which need not
            // be this instance.
            ManagerUtility.GetManager<CardGameUiManager>().CurrentlyDraggingCard =
                ManagerUtility.GetManager<CardGameUiManager>().CurrentlyFocussedCard.imageHandler.GetPhysicalCard();

            ManagerUtility.GetManager<CardGameManager>()
                .RemoveCardFromHand(true, ManagerUtility.GetManager<CardGameUiManager>().CurrentlyDraggingCard);

            ManagerUtility.GetManager<CardGameUiManager>().RemoveCardFromFocus(this, true);

            beingDraggedOut = true;
            ToggleHandCardImage(true);

            // With a controller, directional focus moves to the creature drop area if it can take
            // focus, otherwise to the support area. The method returns before the pointer checks
            // below.
            if (controllerManager.controllerActive)
            {
                if (ManagerUtility.GetManager<CardGameUiManager>().CreatureAreaFocussable())
                {
                    controllerManager.SetFocusForDirectionalEvents(ManagerUtility.GetManager<CardGameUiManager>()
                        .creatureDropAreaCollider.GetComponentInChildren<CardGameDropArea>());
                }
                else
                {
                    controllerManager.SetFocusForDirectionalEvents(ManagerUtility.GetManager<CardGameUiManager>()
                        .supportDropAreaCollider.GetComponentInChildren<CardGameDropArea>());
                }

                return;
            }

            // Pointer path: a drop area the pointer is already over gets StartFocus called
            // explicitly, so it begins focus with the card now held.
            if (ManagerUtility.GetManager<CardGameUiManager>().creatureDropAreaCollider
                .GetComponentInChildren<CardGameDropArea>().WorldFocussed)
            {
                ManagerUtility.GetManager<CardGameUiManager>().creatureDropAreaCollider
                    .GetComponentInChildren<CardGameDropArea>().StartFocus();
            }

            if (ManagerUtility.GetManager<CardGameUiManager>().supportDropAreaCollider
                .GetComponentInChildren<CardGameDropArea>().WorldFocussed)
            {
                ManagerUtility.GetManager<CardGameUiManager>().supportDropAreaCollider
                    .GetComponentInChildren<CardGameDropArea>().StartFocus();
            }
        }

        public override void HandleFocusStart()
        {
            base.HandleFocusStart();

            beingDraggedOut = false;

            // While a card is being dragged, hovering other hand cards does not add them to focus.
            if (ManagerUtility.GetManager<CardGameUiManager>().IsCurrentlyDraggingCard)
            {
                return;
            }

            ManagerUtility.GetManager<CardGameUiManager>().AddCardToFocus(this);
        }

        public override void HandleDirectionalFocus()
        {
            base.HandleDirectionalFocus();

            ManagerUtility.GetManager<CardGameUiManager>().FocusHandCard(this);
        }

        public override void HandleFocusEnd()
        {
            base.HandleFocusEnd();

            // Start Dragging Automatically after holding card - to prevent unwanted card drags 
            if (inputManager.GetInputType() == ControlUtility.InputDto.InputType.Mouse
                && inputManager.GetSelectionHold()
                && !ManagerUtility.GetManager<CardGameUiManager>().IsCurrentlyDraggingCard)
            {
                StartDragging();
            }

            // The card leaves focus with false, not the true used in StartDragging, and its hand
            // image is shown again.
            ManagerUtility.GetManager<CardGameUiManager>().RemoveCardFromFocus(this, false);
            ToggleHandCardImage(true);
        }

        public override void HandleSelection()
        {
            base.HandleSelection();


            ManagerUtility.GetManager<CardGameUiManager>().CardInHandSelected(this);
        }

        public void ToggleHandCardImage(bool toggle)
        {
            if (imageHandler != null)
            {
                // The image handler's parent object is switched, not the handler itself.
                imageHandler?.transform?.parent?.gameObject?.SetActive(toggle);
            }
        }
    }
}
