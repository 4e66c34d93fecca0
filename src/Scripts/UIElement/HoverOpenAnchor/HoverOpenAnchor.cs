using UnityEngine;

namespace ZenneTix
{
    /// <summary>
    /// This kkButton when selected opens a UI Panel. 
    /// It also increases its collider size when selected, to stop the use having to repetitively enter the collider as they move between panels.
    /// </summary>
    public class HoverOpenAnchor : GenericUIButton
    {
        public BoxCollider2D matchingCloseAnchor; // This Anchor's matching close panel Anchor, the collider of which the player could open this colldier by hovering over

        public bool cardInventory;
        public bool bounties;
        public bool tags;
        public bool twitter;

        private CalendarManager calendarManager;
        private OwnedCardsUIManager ownedCardsUIManager;
        private AcceptedBountiesUiManager acceptedBountiesUiManager;
        private TagManager tagManager;

        private Vector3 defaultPosition;
        private Vector3 bigPosition;

        private void Start()
        {
            // The resting position is captured in Start, so ToggleBigCollider must not run before
            // Start or it will move the anchor to zero.
            defaultPosition = GetComponent<RectTransform>().transform.localPosition;
            calendarManager = ManagerUtility.GetManager<CalendarManager>();
            tagManager = ManagerUtility.GetManager<TagManager>();
            ownedCardsUIManager = ManagerUtility.GetManager<OwnedCardsUIManager>();
            acceptedBountiesUiManager = ManagerUtility.GetManager<AcceptedBountiesUiManager>();

            bigPosition = defaultPosition;
            // The widened state shifts the anchor 130 units left in local space. For example, a
            // default x of 500 becomes 370.
            bigPosition.x -= 130;
        }

        /// <summary>
        /// The flags are checked in order, and only the first true one opens a panel. If none is
        /// set, focusing opens nothing.
        /// </summary>
        public override void HandleFocusStart()
        {
            if (cardInventory)
            {
                ownedCardsUIManager.ToggleOwnedCards(true, true, false, true, false);
            }
            else if (bounties)
            {
                acceptedBountiesUiManager.ToggleBounties(true, true, false);
            }
            else if (tags)
            {
                tagManager.ToggleTagMenu(true, true, false);
            }
            else if (twitter)
            {
                ManagerUtility.GetManager<NewsManager>().OpenTwitter(true);
            }
        }

        /// <summary>
        /// The object is moved between its two stored positions. Its size is never changed.
        /// </summary>
        public void ToggleBigCollider(bool toggle)
        {
            GetComponent<RectTransform>().transform.localPosition = (toggle ? bigPosition : defaultPosition);
        }
    }
}
