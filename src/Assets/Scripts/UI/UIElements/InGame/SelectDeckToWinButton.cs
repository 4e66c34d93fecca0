/*
 * Shows deckHighlight while focussed unless the DeckComparisonManager reports a winner already
 * decided, and hides it when focus ends or after passing deckNumber to SelectDeckToWin.
 */
using UnityEngine;

namespace ZenneTix {
    public class SelectDeckToWinButton : GenericUIButton {
        public GameObject deckHighlight;
        public int deckNumber;

        public override void HandleFocusStart() {
            if (ManagerUtility.GetManager<DeckComparisonManager>().GetDeckWinnerDecided()) { return; }

            deckHighlight.SetActive(true);
        }

        public override void HandleFocusEnd() {
            deckHighlight.SetActive(false);
        }

        public override void HandleSelection() {
            ManagerUtility.GetManager<DeckComparisonManager>().SelectDeckToWin(deckNumber);
            deckHighlight.SetActive(false);
        }
    }
}
