/*
 * Makes a world collider act as a target for dropping cards onto either the creature row or the
 * support row, depending on the creatures flag. While a card is dragged, hovering toggles the
 * area's highlight. Releasing or dropping a card over it plays that card for the human player on
 * the next timer tick, unless the card is already on the board.
 */
using System.Linq;
using UnityEngine;

namespace CardGameIsland
{
    public class CardGameDropArea : WorldCollider
    {
        public bool creatures = false;
        public GameObject noSpaceIndicator;
        public GameObject areaHoverIndicator;
        
        private CardGameUiManager uiManager;

        public override void HandleAwake()
        {
            base.HandleAwake();

            uiManager = ManagerUtility.GetManager<CardGameUiManager>();
        }

        /// <summary>
        /// The hover highlight changes only while a card is being dragged.
        /// </summary>
        public override void HandleFocusStart()
        {
            base.HandleFocusStart();

            if (uiManager.IsCurrentlyDraggingCard)
                uiManager.ToggleDropAreaHover(this, creatures, true);
        }

        public override void HandleFocusEnd()
        {
            base.HandleFocusEnd();
            
            if (uiManager.IsCurrentlyDraggingCard)
                uiManager.ToggleDropAreaHover(this, creatures, false);
        }

        /// <summary>
        /// Fires on a drop reported last frame, or on release while dragging. A controller counts
        /// the button coming up; other input counts the selection being unpressed.
        /// </summary>
        public override void HandleFocusUpdate()
        {
            base.HandleFocusUpdate();

            // Playing card, or letting it go!
            if (uiManager.droppedCardLastFrame ||
                (uiManager.IsCurrentlyDraggingCard &&
                 ((controllerManager.controllerActive && inputManager.GetSelectionUp()) ||
                 (!controllerManager.controllerActive && inputManager.GetSelectionUnpressed()))))
            {
                // Take a frame off to get the IsCurrentlyDraggingCard
                TimerUtility.AddTimer(
                    0.01f, 
                    () =>
                    {
                        // Uses the dragged card if dragging is still reported, otherwise the last
                        // dropped card.
                        Types.PhysicalCard cardToDrop = uiManager.IsCurrentlyDraggingCard
                            ? uiManager.CurrentlyDraggingCard
                            : uiManager.lastDroppedCard;

                        // Both trigger conditions can hold across frames, so this check keeps a
                        // card already placed from being played twice.
                        if (CardPresentInAnyPile(cardToDrop))
                            return;

                        if (creatures)
                        {
                            ManagerUtility.GetManager<CardGameManager>().PlayCardToCreatures(true, cardToDrop);
                        }
                        else
                        {
                            ManagerUtility.GetManager<CardGameManager>().PlayCardToSupport(true, cardToDrop);
                        }

                        noSpaceIndicator.SetActive(false);

                        // On a controller, focus is ended after the drop.
                        if (controllerManager.controllerActive)
                            EndFocus();
                    });
            }
        }

        private bool CardPresentInAnyPile(Types.PhysicalCard cardToDrop)
        {
            return ManagerUtility.GetManager<CardGameManager>().playerGameState.creatures.Any(c => c.Equals(cardToDrop)) ||
                   ManagerUtility.GetManager<CardGameManager>().playerGameState.supports.Any(c => c.Equals(cardToDrop));
        }
    }
}
