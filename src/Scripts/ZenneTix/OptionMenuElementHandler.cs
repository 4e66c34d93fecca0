/*
 * One row in the options menu, holding an integer value for optionKey. OpInitialize runs once from
 * HandleAwake: it reads the stored value from PlayerOptionsManager, builds display strings for
 * list-based options and sets maxValue from them. Changes come from ToggleValue for two-state
 * rows, or from IncrementValue through the arrow buttons and left/right input. They are written
 * straight to PlayerOptionsManager or, when an ApplyOptionsButton is assigned, recorded there
 * until that button is selected. UpdateUi shows the value as a tick, a mapped string or a plain
 * number.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using KkUtilities;

namespace ZenneTix
{
    public class OptionMenuElementHandler : GenericUIButton
    {

        /// <summary>
        /// IncrementValue keeps this within minValue to maxValue, while ToggleValue flips it
        /// between 0 and 1.
        /// </summary>
        private int currentValue;

        /// <summary>
        /// A range of exactly 0 to 1 makes UpdateUi show a tick instead of text; for list-based
        /// options OpInitialize overwrites maxValue.
        /// </summary>
        public int minValue, maxValue;
        
        public GameObject valueUi;

        public ApplyOptionsButton applyButton;

        public Image tick;
        
        public OptionMenuButton decreaseButton, increaseButton;

        public GameObject toggleButton;

        public GameObject whiteCover;

        // only for elements that are list based
        private List<string> uiValueMapping;

        private PlayerOptionsManager playerOptionsManager;

        public PlayerOptionsManager.PlayerOption optionKey;

        /// <summary>
        /// Stops repeated awakes from reloading the value or rebuilding the mappings.
        /// </summary>
        private bool optionMenuInitialized = false;

        public override void HandleSelection()
        {
            base.HandleSelection();          
            
            // Only rows with an active toggle button flip on selection; other rows change through
            // the arrow buttons.
            if (toggleButton.gameObject.activeSelf)
            {
                ToggleValue();
            }
        }

        public override void HandleFocusStart()
        {
            base.HandleFocusStart();
            
            // whiteCover is hidden while the row is focussed and shown again when focus ends.
            whiteCover.SetActive(false);
        }

        public override void HandleFocusEnd()
        {
            base.HandleFocusEnd();

            whiteCover.SetActive(true);
        }

        public override void HandleAwake()
        {
            base.HandleAwake();
            
            // needed when it sits under RoomUI -> OptionsMenu for preview
            OpInitialize();
        }

        public override void HandleEnable()
        {
            base.HandleEnable();

            // Rows without an active toggle button cannot be selected, so left/right input in
            // HandleFocusUpdate is their only way to change; UpdateUi also redraws on every
            // enable.
            if (!toggleButton.gameObject.activeSelf)
            {
                canBeSelected = false;
            }
            
            UpdateUi();
        }

        public override void HandleFocusUpdate()
        {
            base.HandleFocusUpdate();

            // Left and right call the arrow buttons' HandleSelection directly, which runs the same
            // IncrementValue path as clicking them.
            if (!toggleButton.gameObject.activeSelf)
            {
                if (inputManager.GetDirectionalSelecting(DirectionalSelectableForController.Direction.Left))
                {
                    decreaseButton.HandleSelection();
                }

                if (inputManager.GetDirectionalSelecting(DirectionalSelectableForController.Direction.Right))
                {
                    increaseButton.HandleSelection();
                }
            }
        }

        private void OpInitialize()
        {
            if (optionMenuInitialized)
            {
                return;
            }
            playerOptionsManager = ManagerUtility.GetManager<PlayerOptionsManager>();
            // The value is read only once, so later changes made elsewhere are not picked up by
            // this row.
            currentValue = playerOptionsManager.Options[optionKey];
            switch (optionKey)
            {
                case PlayerOptionsManager.PlayerOption.ScreenResolution:
                    uiValueMapping = new List<string>();
                    // Each resolution pair becomes text such as "1920 x 1080", and maxValue
                    // becomes the last index of the list.
                    playerOptionsManager.possibleResolutions.ForEach(resolution =>
                    {
                        uiValueMapping.Add($"{resolution[0]} x {resolution[1]}");
                    });
                    maxValue = playerOptionsManager.possibleResolutions.Count - 1;
                    break;
                case PlayerOptionsManager.PlayerOption.TextSpeed:
                    // Values 0, 1 and 2 map to Slow, Normal and Instant.
                    uiValueMapping = new List<string>()
                    {
                        LocalisationUtility.GetLocalisation("Slow"),
                        LocalisationUtility.GetLocalisation("Normal"),
                        LocalisationUtility.GetLocalisation("Instant")
                    };
                    maxValue = uiValueMapping.Count - 1;
                    break;
                case PlayerOptionsManager.PlayerOption.Language:
                    // Languages are listed in the order Enum.GetValues returns them, so the value
                    // is an index into that order, and each name is localised.
                    var languageEnumArray = Enum.GetValues(typeof(LocalisationUtility.Language));
                    uiValueMapping = new List<string>();
                    for (int i = 0; i < languageEnumArray.Length; i++)
                    {
                        uiValueMapping.Add(LocalisationUtility.GetLocalisation(languageEnumArray.GetValue(i).ToString()));
                    }
                    maxValue = uiValueMapping.Count - 1;
                    break;
            }
            // Seeds the apply button with the starting value, so applying without changes writes
            // the current setting back.
            if(applyButton!=null)
                applyButton.SetOptionValue(optionKey, currentValue);
            optionMenuInitialized = true;
        }

        private void UpdateUi()
        {
            // A 0 to 1 range is drawn as a tick that is lit for 1. List options index
            // uiValueMapping, so currentValue must lie inside the list, and any other row prints
            // the number.
            if (minValue == 0 && maxValue == 1)
            {
                tick.enabled = currentValue == 1;
            }
            else if (uiValueMapping != null && uiValueMapping.Count > 0)
            {
                valueUi.GetComponent<TextMeshProUGUI>().text = uiValueMapping[currentValue].ToString();
            }
            else
            {
                valueUi.GetComponent<TextMeshProUGUI>().text = currentValue.ToString();
            }
        }

        public void ToggleValue()
        {
            // Any value other than 0 becomes 0, and 0 becomes 1.
            currentValue = currentValue == 0 ? 1 : 0;
            UpdateUi();
            // Without an apply button the change takes effect at once; with one it waits until
            // that button is selected.
            if (applyButton == null)
            {
                playerOptionsManager.SetOption(optionKey, currentValue);
            }
            else
            {
                applyButton.SetOptionValue(optionKey, currentValue);
            }
        }

        public void IncrementValue(bool increase)
        {
            if (increase)
            {
                // At either bound the method returns before anything is written; with maxValue 2
                // and value 2, an increase does nothing.
                if (currentValue + 1 <= maxValue)
                {
                    currentValue++;
                    UpdateUi();
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (currentValue - 1 >= minValue)
                {
                    currentValue--;
                    UpdateUi();
                }
                else
                {
                    return;
                }
            }

            if (applyButton == null)
            {
                playerOptionsManager.SetOption(optionKey, currentValue);
                // A language change written directly while in the main menu sets PauseManager's
                // needToRestartScene flag.
                if (optionKey == PlayerOptionsManager.PlayerOption.Language)
                {
                    if (SceneUtility.currentScene == SceneUtility.Scene.MainMenu)
                    {
                        ManagerUtility.GetManager<PauseManager>().needToRestartScene = true;
                    }
                }
                
            }
            else
            {
                applyButton.SetOptionValue(optionKey, currentValue);
            }
        }
    }
}
