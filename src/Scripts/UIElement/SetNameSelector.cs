using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZenneTix
{
    /// <summary>
    /// Set name selector kkButton inside the tournament rules menu. Can be toggled to add the active set to the tournament.
    /// </summary>
    public class SetNameSelector : GenericUIButton
    {
        public GameObject highlightRing;
        public TextMeshProUGUI setText;
        public TextMeshProUGUI setLetter; // The first letter only, used to fill in the overall name if this set is selected
        public Image setImage;

        bool selected;

        Types.Set currentSet;
        CalendarManager calendarManager;

        public void SetSet(Types.Set set, CalendarManager _manager)
        {
            highlightRing.SetActive(false);
            setText.text = set.LocalisedName;
            // This takes the first character of the name, so LocalisedName must not be empty.
            setLetter.text = set.LocalisedName[0].ToString();
            setImage.sprite = CardLibraryManager.GetSetIcon(set);
            calendarManager = _manager;
            currentSet = set;
        }

        public override void HandleSelection()
        {
            base.HandleSelection();
            // The manager's return value becomes the new selection state, so the ring follows the
            // tournament's state rather than a local flip.
            selected = calendarManager.ToggleSetForTournament(currentSet);
            highlightRing.SetActive(selected);
        }

        public override void HandleFocusStart()
        {
            base.HandleFocusStart();
            highlightRing.SetActive(true);
        }

        public override void HandleFocusEnd()
        {
            base.HandleFocusEnd();
            // The ring lit on focus stays on only while the set is selected.
            if (selected == false)
                highlightRing.SetActive(false);
        }
    }
}
