/*
 * A hover region that tells one panel's manager whether the cursor is inside and closes that panel
 * when focus ends. The first flag set in the tested order is used, with twitter tested before tags
 * on focus start but after tags on focus end. Update adds a periodic check that runs
 * HandleFocusEnd if focus was lost without that hook running.
 */
using UnityEngine;

namespace ZenneTix {
    public class HoverCloseAnchor : GenericUIButton {
        private UIStateManager uiStateManager;
        private OwnedCardsUIManager ownedCardsUIManager;
        private AcceptedBountiesUiManager acceptedBountiesUiManager;
        private TagManager tagManager;

        private BoxCollider2D boxCollider2D;

        public bool cardInventory;
        public bool bounties;
        public bool tags;
        public bool twitter;

        /// <summary>
        /// Seconds between the fallback checks in Update.
        /// </summary>
        const float timeToCheckUnfocussed = 0.2f;

        /// <summary>
        /// Reset to 0 on focus start. HandleFocusEnd sets float.MinValue, and adding frame times of
        /// about 0.02 to roughly -3.4e38 leaves it unchanged, so checks stop until focus starts
        /// again.
        /// </summary>
        public float checkUnfocussedTimer;

        /// <summary>
        /// Set at the end of Start; HandleFocusEnd returns early before then, since OnEnable and
        /// OnDisable can call UnfocusSelf while the manager fields are still null.
        /// </summary>
        private bool managersLoaded;

        void Start() {
            ownedCardsUIManager = ManagerUtility.GetManager<OwnedCardsUIManager>();
            acceptedBountiesUiManager = ManagerUtility.GetManager<AcceptedBountiesUiManager>();
            uiStateManager = ManagerUtility.GetManager<UIStateManager>();
            tagManager = ManagerUtility.GetManager<TagManager>();
            
            boxCollider2D = GetComponent<BoxCollider2D>();

            managersLoaded = true;
        }

        public override void HandleFocusStart() {
            base.HandleFocusStart();

            if (cardInventory) {
                ownedCardsUIManager.ToggleCursorInCollider(true);
            }
            else if (bounties) {
                acceptedBountiesUiManager.ToggleCursorInCollider(true);
            }
            else if (twitter) {
                ManagerUtility.GetManager<NewsManager>().cursorInCollider = true;
            }
            else if (tags) {
                ManagerUtility.GetManager<TagManager>().cursorInCollider = true;
            }

            checkUnfocussedTimer = 0;
        }

        public override void HandleFocusEnd() {
            if (!managersLoaded) {
                return;
            }
            
            if (cardInventory) {
                ownedCardsUIManager.ToggleCursorInCollider(false);
                // Holding the left trigger keeps the owned cards open after the cursor leaves;
                // bounties likewise stay open while the right shoulder is held.
                if (!inputManager.GetLeftTrigger()) {
                    ownedCardsUIManager.ToggleOwnedCards(false, true, false);
                }
            }

            else if (bounties) {
                acceptedBountiesUiManager.ToggleCursorInCollider(false);
                if (!inputManager.GetRightShoulder()) {
                    acceptedBountiesUiManager.ToggleBounties(false, true, false);
                }
            }

            else if (tags) {
                // The tag menu is closed only in LaptopState, and the tag cursor flag is left as
                // it is.
                if (uiStateManager.GetCurrentState() == UIStateManager.UIStateType.LaptopState) {
                    tagManager.ToggleTagMenu(false, true, false);
                } 
            }
            
            else if (twitter) {
                ManagerUtility.GetManager<NewsManager>().CloseTwitter(true);
                ManagerUtility.GetManager<NewsManager>().cursorInCollider = false;
            }

            checkUnfocussedTimer = float.MinValue;
        }

        /// <summary>
        /// Hides the base Update but calls it first, so focus handling still runs before the
        /// fallback timer.
        /// </summary>
        void Update() {
            base.Update();
            
            checkUnfocussedTimer += Time.deltaTime;

            if (checkUnfocussedTimer > timeToCheckUnfocussed) {
                checkUnfocussedTimer = 0;

                // A counting timer means HandleFocusEnd has not run since the last focus start, so
                // an unfocussed button with an enabled collider runs it now.
                if (!focussed && boxCollider2D.enabled) {
                    HandleFocusEnd();
                }
            }
        }
    }
}
