/*
 * Shows the cursor manager's shared card hover clone while focussed, using physicalCard when it is
 * assigned and otherwise the card from this object's CardImageHandler.
 */
using UnityEngine;

namespace ZenneTix {
    public class CardHoverPreview : GenericUIButton {
        private CardHoverCloneHandler hoverClone;
        private CardImageHandler cardImageHandler;

        public Types.PhysicalCard physicalCard;

        public bool showTooltipInfo;

        /// <summary>
        /// Passed to the clone only on the physicalCard path; the CardImageHandler path does not
        /// pass it.
        /// </summary>
        public float hoverSfxPitchOffset = -1;
        
        /// <summary>
        /// FocusSelf and UnfocusSelf still run Initialize on demand if it has not run yet.
        /// </summary>
        private void Awake() {
            cardImageHandler = GetComponent<CardImageHandler>();
        }

        private void Start() {
            GetHoverClone();
        }

        private void GetHoverClone() {
            hoverClone = ManagerUtility.GetManager<CursorManager>().cardHoverClone;
        }

        public override void HandleFocusStart() {
            if (physicalCard != null) {
                hoverClone.StartFocus(physicalCard, showTooltipInfo, true, true, true, hoverSfxPitchOffset);
            }

            else {
                hoverClone.StartFocus(cardImageHandler.GetCard(), showTooltipInfo);
            }
        }

        public override void HandleFocusEnd() {
            UnfocusClone();
        }

        /// <summary>
        /// Fetches the clone if Start has not run yet, as when the object is disabled or destroyed
        /// early. It then ends focus for whichever card source is set; with neither, nothing is
        /// ended.
        /// </summary>
        private void UnfocusClone() {
            if (hoverClone == null) {
                GetHoverClone();
            }

            if (physicalCard != null) {
                hoverClone.EndFocus(physicalCard);
            }

            else if (cardImageHandler != null && cardImageHandler.GetCard() != null) {
                hoverClone.EndFocus(cardImageHandler.GetCard());
            }
        }

        void OnDisable() {
            UnfocusClone();
        }

        private void OnDestroy() {
            UnfocusClone();
        }
    }
}
