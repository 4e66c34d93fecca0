/*
 * Shows the rules as pages taken from pageParent's children, with on-screen arrows, shoulder
 * buttons and a page counter, and returns to the island state it was opened from. ToggleState
 * opens it on the first page, and QuitRulesState hands back to IslandManager after a short delay.
 * Awake must have built the page list before any page is set.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CardGameIsland
{
    public class IslandRulesManager : MonoBehaviour
    {
        public GameObject uiParent;
        public GameObject pageParent;
        public GameObject nextPageButton;
        public GameObject previousPageButton;
        /// <summary>
        /// State switched back to on quitting; a Battle state also triggers the card game UI's
        /// return from rules.
        /// </summary>
        public IslandManager.CardGameIslandState lastIslandState;
        public UIElementAnimate marloweWiggle;
        public GameObject speechBubble;
        public GameObject buttonsParent;
        public TextMeshProUGUI pageCount;

        private InputManager inputManager;

        private List<GameObject> pages;
        private int currentIndex;

        private static readonly int minPageIndex = 0;
        /// <summary>
        /// Last page index, taken from the child count in Awake; the next arrow hides at it, as the
        /// previous arrow does at minPageIndex.
        /// </summary>
        private static int maxPageIndex;
        private bool checkForInputs = true;

        private void Awake()
        {
            inputManager = ManagerUtility.GetManager<InputManager>(); 
            pages = new List<GameObject>();
            foreach(Transform child in pageParent.transform)
            {
                pages.Add(child.gameObject);
            }
            maxPageIndex = pages.Count - 1;
        }

        private void Update()
        {
            if(!checkForInputs)
            {
                return;
            }

            // Shoulder buttons act only when the matching arrow is visible, so they can't move
            // past the first or last page.
            if(inputManager.GetLeftShoulderDown() && previousPageButton.activeInHierarchy)
            {
                previousPageButton.GetComponent<ZenneTix.GenericUIButton>().Select();
            }
            if (inputManager.GetRightShoulderDown() && nextPageButton.activeInHierarchy)
            {
                nextPageButton.GetComponent<ZenneTix.GenericUIButton>().Select();
            }

            if(inputManager.GetPressingBack())
            {
                QuitRulesState();
            }
        }

        public void QuitRulesState()
        {
            speechBubble.SetActive(true);
            buttonsParent.SetActive(false);
            // Input stops at once so back can't start the exit twice during the delay.
            checkForInputs = false;
            // After 0.6 seconds the state switches back; for a battle the inner timer is added
            // just before that switch and fires one second after it.
            TimerUtility.AddTimer(0.6f, () => 
            {
                // we want to show the full battle before exiting back to it
                if (lastIslandState == IslandManager.CardGameIslandState.Battle)
                {
                    TimerUtility.AddTimer(1, () =>
                    {
                        ManagerUtility.GetManager<CardGameUiManager>().ReturnToGameFromRules();
                    }, false);
                }
                ManagerUtility.GetManager<IslandManager>().SwitchState(lastIslandState, false);
            }, false);
        }

        public void ToggleState(bool toggle)
        {
            uiParent.SetActive(toggle);
            if (toggle)
            {
                checkForInputs = true;
                SetCurrentPage(0);
                buttonsParent.SetActive(true);
                speechBubble.SetActive(false);
            }
        }

        public void TogglePage(bool next)
        {
            // Does not clamp the index itself; it relies on the arrows being hidden at the ends.
            SetCurrentPage(next ? currentIndex + 1 : currentIndex -1);
        }

        public void SetCurrentPage(int index)
        {
            currentIndex = index;
            for(int i = 0; i < pages.Count; i++)
            {
                pages[i].SetActive(i == currentIndex);
            }

            previousPageButton.SetActive(currentIndex != minPageIndex);
            nextPageButton.SetActive(currentIndex != maxPageIndex);

            marloweWiggle.ResetState();
            marloweWiggle.StartAnimation();
            // Shown one-based: index 0 of five pages reads 1 / 5.
            pageCount.text = string.Format("{0} / {1}", currentIndex + 1, pages.Count);
        }
    }
}
