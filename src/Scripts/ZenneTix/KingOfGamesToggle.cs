using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZenneTix
{
    // i know there are better ways of doing this, i don't care, it works
    public class KingOfGamesToggle : GenericUIButton
    {

        public GameObject tick;

        private bool showToggle;
        public bool ToggleChecked { get => toggleChecked; set => toggleChecked = value; }
        private bool toggleChecked;

        private bool parentFocussed;

        /// <summary>
        /// Without save data the tick starts cleared. When showToggle is false the toggle cannot be
        /// selected, and ParentFocussed ignores focus changes.
        /// </summary>
        public void Setup(SaveUtility.SaveData saveData, bool showToggle)
        {
            this.showToggle = showToggle;
            canBeSelected = showToggle;
            
            if (saveData != null)
            {
                ToggleTick(saveData.kingOfGamesEnabled);
            }
            else
            {
                ToggleTick(false);
            }
        }

        public override void HandleSelection()
        {
            base.HandleSelection();
            // Each selection flips the tick.
            ToggleTick(!ToggleChecked);
        }

        /// <summary>
        /// Shows the toggle while its parent is focussed. Hiding waits briefly so that focus moving
        /// onto the toggle itself in the same frame keeps it visible.
        /// </summary>
        public void ParentFocussed(bool parentFocussed)
        {
            if (!showToggle)
            {
                return;
            }
            
            this.parentFocussed = parentFocussed;
            
            if (!parentFocussed)
            {
                //This is for when the user clicks off. Because events are fired like below the if(focussed) isn't working because it's checking after the focusEnd is called and it's now focussed
                /*
                 * HandleFocusStart t1234
                 * ParentFocused t1234
                 * HandleFocusSelect t1234
                 * HandleFocussed t1235
                 * 
                 * With click off just being
                 * HandleFocusEnd tX
                 * ParentUnFocused tX
                 * 
                 * So if it's unfocussed and we switch from mouse to gamepad then it's disabling the toggle!
                 */
                TimerUtility.AddTimer(0.01f, () =>
                {
                    if (!focussed)
                    {
                        gameObject.SetActive(false);  
                    }
                }, false);
            }
            else
            {
                gameObject.SetActive(true);
            }
        }

        public void ToggleTick(bool toggle)
        {
            tick.SetActive(toggle);
            ToggleChecked = toggle;
        }

        public override void HandleFocusEnd()
        {
            base.HandleFocusEnd();
            // Losing focus hides the toggle only when the parent is not focussed either.
            if (!parentFocussed)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
