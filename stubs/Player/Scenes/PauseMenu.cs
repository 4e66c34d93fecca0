// Stand-in for the Unity player: the pause/settings menu of PauseManager, as the prefab that each scene holds built it.
using System.Collections.Generic;
using UnityEngine;
using ZenneTix;
using static PauseManager;
using Option = PlayerOptionsManager.PlayerOption;

namespace Player
{
    public static partial class SceneBuilders
    {
        // One page a PauseMenuStateType: its title, where back leads, and its buttons; option pages hold one element an option.
        public static void PauseMenu(GameObject managers, GameObject canvas)
        {
            var pause = Manager<PauseManager>(managers);
            pause.pauseScreenParent = UiObj("PauseMenu", canvas, false);
            pause.pauseTitle = Add<TMPro.TextMeshProUGUI>(UiObj("PauseTitle", pause.pauseScreenParent));
            pause.backButton = PauseButton(pause.pauseScreenParent, PauseButtonType.Main, "Back");
            pause.backButton.gameObject.name = "Back";
            pause.startingState = PauseMenuStateType.Main;
            pause.states = new List<PauseMenuState>();

            GameObject main = Page(pause, PauseMenuStateType.Main, PauseButtonType.Resume, "Paused");
            PauseButton(main, PauseButtonType.Resume, "Resume");
            PauseButton(main, PauseButtonType.Options, "Options");
            pause.reorderSetsButton = PauseButton(main, PauseButtonType.ReorderSets, "Reorder Sets").gameObject;
            pause.reorderSetsButton.SetActive(false);
            PauseButton(main, PauseButtonType.QuitToMenu, "Quit to Menu");

            GameObject options = Page(pause, PauseMenuStateType.Options, PauseButtonType.Main, "Options");
            PauseButton(options, PauseButtonType.AudioOptions, "Audio");
            PauseButton(options, PauseButtonType.VideoOptions, "Video");
            PauseButton(options, PauseButtonType.GameplayOptions, "Gameplay");
            PauseButton(options, PauseButtonType.InputOptions, "Controls");
            PauseButton(options, PauseButtonType.ResetOptions, "Reset Options");

            GameObject input = Page(pause, PauseMenuStateType.InputOptions, PauseButtonType.Options, "Controls");
            OptionElement(input, Option.StickSensitivity, "Stick Sensitivity", 10);
            OptionElement(input, Option.CameraMovement, "Camera Movement", 1);

            GameObject audio = Page(pause, PauseMenuStateType.AudioOptions, PauseButtonType.Options, "Audio");
            OptionElement(audio, Option.MasterVolume, "Master Volume", 10);
            OptionElement(audio, Option.SFXVolume, "SFX Volume", 10);
            OptionElement(audio, Option.MusicVolume, "Music Volume", 10);

            // The screen's options wait for Apply; the others take effect as they change.
            GameObject video = Page(pause, PauseMenuStateType.VideoOptions, PauseButtonType.Options, "Video");
            GameObject applyObject = UiObj("Apply", video);
            var apply = Add<ApplyOptionsButton>(applyObject);
            apply.text = Text(applyObject, "Apply");
            apply.canBeSelected = true;
            apply.canBeFocussedOnPause = true;
            OptionElement(video, Option.ScreenResolution, "Screen Resolution", 0, apply);
            OptionElement(video, Option.FullScreen, "Full Screen", 1, apply);
            OptionElement(video, Option.Vsync, "VSync", 1, apply);
            OptionElement(video, Option.ColourblindMode, "Colourblind Mode", 1);

            GameObject gameplay = Page(pause, PauseMenuStateType.GameplayOptions, PauseButtonType.Options, "Gameplay");
            OptionElement(gameplay, Option.TextSpeed, "Text Speed", 0);
            OptionElement(gameplay, Option.Language, "Language", 0);

            GameObject confirmQuit = Page(pause, PauseMenuStateType.ConfirmQuit, PauseButtonType.Main, "Quit to menu?");
            ConfirmQuit(confirmQuit, "ConfirmQuit", "Yes", true);
            ConfirmQuit(confirmQuit, "CancelQuit", "No", false);

            // The pad goes down each page's buttons, the first focussed as the page opens; an option's row takes left and right itself.
            foreach (PauseMenuState state in pause.states)
            {
                GenericUIButton[] buttons = System.Array.FindAll(state.stateParentObject.GetComponentsInChildren<GenericUIButton>(), b => !(b is OptionMenuButton));
                PadLinks(false, buttons);
                buttons[0].defaultFocusForUi = true;
            }
        }

        static GameObject Page(PauseManager pause, PauseMenuStateType type, PauseButtonType back, string title)
        {
            GameObject page = UiObj(type + "Page", pause.pauseScreenParent, false);
            pause.states.Add(new PauseMenuState { stateType = type, stateParentObject = page, backButtonType = back, stateTitle = title });
            return page;
        }

        static TMPro.TextMeshProUGUI Text(GameObject go, string english)
        {
            var text = Add<TMPro.TextMeshProUGUI>(go);
            text.text = english;
            Add<LocalisedTMPro>(go);
            return text;
        }

        static PauseMenuButton PauseButton(GameObject parent, PauseButtonType type, string english)
        {
            GameObject go = UiObj(type.ToString(), parent);
            Text(go, english);
            var button = Add<PauseMenuButton>(go);
            button.buttonType = type;
            button.canBeSelected = true;
            button.canBeFocussedOnPause = true;
            return button;
        }

        static void ConfirmQuit(GameObject parent, string name, string english, bool confirm)
        {
            GameObject go = UiObj(name, parent);
            Text(go, english);
            var button = Add<ConfirmQuitButton>(go);
            button.confirm = confirm;
            button.canBeSelected = true;
            button.canBeFocussedOnPause = true;
        }

        // An option's row: its label, its value (a tick for an on/off option, else a text), and for a ranged one the
        // decrease and increase buttons. maxValue 0 leaves the range to the element's own code (resolutions, text speeds, languages).
        static void OptionElement(GameObject parent, Option option, string label, int maxValue, ApplyOptionsButton apply = null)
        {
            GameObject row = UiObj(option.ToString(), parent);
            Text(UiObj(option + "Label", row), label);
            GameObject toggle = UiObj(option + "Toggle", row, maxValue == 1);
            GameObject value = UiObj(option + "Value", row, maxValue != 1);
            Add<TMPro.TextMeshProUGUI>(value);
            var element = Add<OptionMenuElementHandler>(row);
            element.optionKey = option;
            element.maxValue = maxValue;
            element.applyButton = apply;
            element.toggleButton = toggle;
            element.valueUi = value;
            element.tick = Add<UnityEngine.UI.Image>(UiObj(option + "Tick", toggle));
            element.whiteCover = UiObj(option + "Cover", row);
            element.canBeSelected = true;
            element.canBeFocussedOnPause = true;
            if (maxValue != 1)
            {
                element.decreaseButton = OptionButton(row, element, option + "Decrease", false);
                element.increaseButton = OptionButton(row, element, option + "Increase", true);
            }
        }

        static OptionMenuButton OptionButton(GameObject row, OptionMenuElementHandler element, string name, bool increase)
        {
            var button = Add<OptionMenuButton>(UiObj(name, row));
            button.handler = element.gameObject;
            button.increase = increase;
            button.canBeSelected = true;
            button.canBeFocussedOnPause = true;
            return button;
        }
    }
}
