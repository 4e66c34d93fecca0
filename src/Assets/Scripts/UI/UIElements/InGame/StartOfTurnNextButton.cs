/*
 * Advances the TurnSummaryManager when selected and hides itself once that call returns true; on
 * each later enable it restores its original scale and makes itself selectable again.
 */
using KkUtilities;
using UnityEngine;

namespace ZenneTix {
    public class StartOfTurnNextButton : GenericUIButton {

        private bool firstEnableForButton = true;

        private TurnSummaryManager turnSummaryManager;

        public GameObject shopExterior;

        public GameObject soldCardsGo;
        public GameObject priceChangesGo;

        public GameObject priceChangesScrollContainer;

        private Vector3 defaultScale;
        private void Start() {
            defaultScale = transform.localScale;
            turnSummaryManager = ManagerUtility.GetManager<TurnSummaryManager>();
        }

        /// <summary>
        /// The first OnEnable happens before Start, while defaultScale is still Vector3.zero, so
        /// restoring it then would shrink the button to nothing; only later enables reset the scale
        /// and canBeSelected.
        /// </summary>
        public override void HandleEnable() {
            base.HandleEnable();
            if (firstEnableForButton) {
                firstEnableForButton = false;
                return;
            }
            
            transform.localScale = defaultScale;
            canBeSelected = true;
        }

        public override void HandleSelection() {
            base.HandleSelection();
            if (turnSummaryManager.NextSummaryState(false)) {
                gameObject.SetActive(false);
            }
        }
    }
}
