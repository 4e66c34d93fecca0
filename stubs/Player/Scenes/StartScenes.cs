// Stand-in for the Unity player: the logos, languageSelect and mainMenu scenes, built in code.
using System.Collections.Generic;
using UnityEditor.Events;
using UnityEngine;
using ZenneTix;

namespace Player
{
    public static partial class SceneBuilders
    {
        static void BuildLogos()
        {
            GameObject managers = Managers(typeof(LogoManager), typeof(PlayerOptionsManager), typeof(AudioManager), typeof(ScreenSizeUtility));
            SetUpAudio(Manager<AudioManager>(managers), managers);

            GameObject mileRa = Obj("MileRaLogo");
            GameObject mileRaFirst = Obj("MileRaLogoFrame1", mileRa, false);
            GameObject mileRaSecond = Obj("MileRaLogoFrame2", mileRa, false);
            GameObject torralor = Obj("TorralorLogo", null, false);

            var logoManager = Manager<LogoManager>(managers);
            logoManager.logoTimes = new List<LogoManager.LogoTime>
            {
                new LogoManager.LogoTime { logoType = LogoManager.LogoType.MileRa, timeOnLogo = 1f, logoParent = mileRa },
                new LogoManager.LogoTime { logoType = LogoManager.LogoType.Torralor, timeOnLogo = 1f, logoParent = torralor },
            };
            logoManager.mileRaSequence = new List<LogoManager.ToEnableAtTime>
            {
                new LogoManager.ToEnableAtTime { timeToEnable = 0.1f, objectsToEnable = new List<GameObject> { mileRaFirst } },
                new LogoManager.ToEnableAtTime { timeToEnable = 0.5f, objectsToEnable = new List<GameObject> { mileRaSecond } },
            };
        }

        // No class of the game drives this scene: its flag buttons' select events do the work, as wired in the inspector.
        static void BuildLanguageSelect()
        {
            GameObject managers = Managers(typeof(PlayerOptionsManager), typeof(AudioManager), typeof(InputManager), typeof(ControllerManager), typeof(CursorManager));
            SetUpAudio(Manager<AudioManager>(managers), managers);
            var options = Manager<PlayerOptionsManager>(managers);
            GameObject canvas = Canvas(managers);

            foreach (LocalisationUtility.Language language in System.Enum.GetValues(typeof(LocalisationUtility.Language)))
            {
                GameObject flag = UiObj(language.ToString(), canvas);
                var button = Add<GenericUIButton>(flag);
                UnityEventTools.AddPersistentListener(button.selectEvent, () => options.SetOption(PlayerOptionsManager.PlayerOption.Language, (int)language));
                UnityEventTools.AddPersistentListener(button.selectEvent, () => options.SetOption(PlayerOptionsManager.PlayerOption.SelectedLanguage, 1));
                UnityEventTools.AddPersistentListener(button.selectEvent, options.SavePrefs);
                UnityEventTools.AddPersistentListener(button.selectEvent, () => SceneUtility.SwitchScene(SceneUtility.Scene.MainMenu));
            }
        }

        static void BuildMainMenu()
        {
            GameObject managers = Managers(typeof(MainMenuManagers), typeof(SaveSlotManager), typeof(ReorderSetsManager), typeof(CreditsManager),
                typeof(PauseManager), typeof(PlayerOptionsManager), typeof(InputManager), typeof(ControllerManager), typeof(CursorManager),
                typeof(AudioManager), typeof(ScreenBlackoutManager), typeof(TimerUtility));
            SetUpAudio(Manager<AudioManager>(managers), managers);
            GameObject canvas = Canvas(managers);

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
                Add<TMPro.TextMeshPro>(button).text = type.ToString();
                Add<MenuCollider>(button).menuButtonType = type;
                mainMenu.textButtons.Add(button);
            }
        }

        // The overlay canvas with the cursor that the CursorManager moves, and the main camera.
        static GameObject Canvas(GameObject managers)
        {
            GameObject camera = Obj("Main Camera");
            camera.tag = "MainCamera";
            Add<Camera>(camera);

            GameObject canvas = UiObj("Canvas");
            Add<Canvas>(canvas);
            GameObject cursor = UiObj("Cursor", canvas);
            cursor.tag = "Cursor";
            Add<BoxCollider2D>(cursor);
            Add<Rigidbody2D>(cursor);

            var cursorManager = Manager<CursorManager>(managers);
            if (cursorManager != null)
            {
                cursorManager.cursorObject = cursor;
                cursorManager.cameraDolly = camera;
            }
            return canvas;
        }
    }
}
