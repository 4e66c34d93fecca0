/*
 * One calendar day cell. SetUp stores the manager and day number, clears the tooltip and hides the
 * clearance sale elements. SetUpForClearanceSale can then show a card count and a localised
 * tooltip. Focus swaps the highlight colour, and selection reports the day to CalendarManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenneTix
{
    public class CalendarDayCollider : GenericUIButton
    {

        private CalendarManager calendarManager;

        public Image highlight;

        public GameObject clearanceSaleElements;
        public TextMeshProUGUI claranceSaleCardCount;

        public Color highlightUnfocusColour;
        public Color highlightFocusColour;

        private int dayNumber;

        /// <summary>
        /// Call this after SetUp, which hides these elements again; for 3 cards the count reads
        /// "x3" and {nCards} in the localised text becomes 3.
        /// </summary>
        public void SetUpForClearanceSale(int nCardsOnDay)
        {
            clearanceSaleElements.SetActive(true);
            claranceSaleCardCount.text = $"x{nCardsOnDay}";
            tooltipText = LocalisationUtility.GetLocalisation("{nCards} of your cards will be sold").Replace("{nCards}", nCardsOnDay.ToString());
        }

        public void SetUp(CalendarManager _manager, int _day)
        {
            tooltipText = "";
            calendarManager = _manager;
            dayNumber = _day;
            highlight.color = highlightUnfocusColour;
            
            clearanceSaleElements.SetActive(false);
        }

        public override void HandleFocusStart()
        {
            base.HandleFocusStart();
            highlight.color = highlightFocusColour;
        }

        public override void HandleFocusEnd()
        {
            base.HandleFocusEnd();
            highlight.color = highlightUnfocusColour;
        }

        public override void HandleSelection()
        {
            base.HandleSelection();
            calendarManager.HandleDayClicked(dayNumber);
        }
    }
}
