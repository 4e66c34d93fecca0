/*
 * Collects pending option values and writes them to PlayerOptionsManager only when this button is
 * selected. Option elements call SetOptionValue to record changes, SetManager must be called
 * before selection, and HandleSelection applies each recorded value. Focus raises the label's
 * alpha to 1 and unfocus lowers it to 0.85.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ZenneTix
{
    public class ApplyOptionsButton : GenericUIButton
    {
        public TextMeshProUGUI text;

        /// <summary>
        /// Created on the first SetOptionValue call and holds the latest value recorded for each
        /// option.
        /// </summary>
        private Dictionary<PlayerOptionsManager.PlayerOption, int> optionsToApply;

        private PlayerOptionsManager playerOptionsManager;
        
        // Text didn't match the outline well.
        private Color pauseButtonFocusColour;
        private Color pauseButtonUnfocusColour;

        public override void HandleAwake()
        {
            base.HandleAwake();
            
            // Both colours copy the label's colour from the scene and differ only in alpha.
            pauseButtonFocusColour = text.color;
            pauseButtonUnfocusColour = text.color;

            pauseButtonFocusColour.a = 1f;
            pauseButtonUnfocusColour.a = 0.85f;
        }

        public void SetManager(PlayerOptionsManager _manager)
        {
            playerOptionsManager = _manager;
        }

        public void SetOptionValue(PlayerOptionsManager.PlayerOption key, int value)
        {
            if (optionsToApply == null)
            {
                optionsToApply = new Dictionary<PlayerOptionsManager.PlayerOption, int>();
            }
            // A repeated key overwrites its earlier value, so only the latest change to each
            // option is applied.
            if (optionsToApply.ContainsKey(key))
            {
                optionsToApply[key] = value;
            }
            else
            {
                optionsToApply.Add(key, value);
            }
        }

        public override void HandleSelection()
        {
            base.HandleSelection();
            
            // Entries stay after applying, so selecting again writes the same values again.
            foreach (var item in optionsToApply)
            {
                playerOptionsManager.SetOption(item.Key, item.Value);
            }
        }

        public override void HandleFocusStart()
        {
            base.HandleFocusStart();
            text.color = pauseButtonFocusColour;
        }

        public override void HandleFocusEnd()
        {
            base.HandleFocusEnd();
            text.color = pauseButtonUnfocusColour;
        }
        
    }
}
