// Stand-in for the Unity player: the mainMenu scene, built in code.
using System.Collections.Generic;
using UnityEditor.Events;
using UnityEngine;
using ZenneTix;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void BuildMainMenu()
        {
            GameObject managers = Managers(typeof(MainMenuManagers), typeof(SaveSlotManager), typeof(ReorderSetsManager), typeof(CreditsManager),
                typeof(PauseManager), typeof(PlayerOptionsManager), typeof(InputManager), typeof(ControllerManager), typeof(CursorManager),
                typeof(AudioManager), typeof(ScreenBlackoutManager), typeof(TimerUtility), typeof(ScreenSizeUtility), typeof(ColourblindManager), typeof(LocalisedTMProUtility));
            SetUpAudio(Manager<AudioManager>(managers), managers);
            GameObject canvas = Canvas(managers);
            Blackout(managers, canvas);
            PauseMenu(managers, canvas);

            var credits = Manager<CreditsManager>(managers);
            credits.creditsParent = UiObj("CreditsPanel", canvas, false);
            credits.creditsText = Add<TMPro.TextMeshProUGUI>(UiObj("CreditsText", credits.creditsParent));

            var mainMenu = Manager<MainMenuManagers>(managers);
            mainMenu.textAccessor = TextAccessor();
            mainMenu.pauseManager = Manager<PauseManager>(managers);
            mainMenu.loadingBlackout = UiObj("LoadingBlackout", canvas, false);
            mainMenu.versionText = Add<TMPro.TextMeshProUGUI>(UiObj("VersionText", canvas));

            GameObject menu = Obj("Menu");
            foreach (MenuCollider.MenuButtonType type in System.Enum.GetValues(typeof(MenuCollider.MenuButtonType)))
            {
                GameObject button = Obj(type.ToString(), menu);
                button.tag = "RoomObject";
                Add<BoxCollider>(button);
                Add<TMPro.TextMeshPro>(button).text = type == MenuCollider.MenuButtonType.NewGame ? "New Game" : type.ToString();
                Add<LocalisedTMPro>(button);
                var menuCollider = Add<MenuCollider>(button);
                menuCollider.menuButtonType = type;
                menuCollider.worldColliderSelection = true;
                mainMenu.textButtons.Add(button);
            }
        }
    }
}
