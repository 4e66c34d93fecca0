// Stand-in for the Unity player: the logos and languageSelect scenes, built in code.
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

        // The flag buttons' select events do the work, as wired in the inspector.
        static void BuildLanguageSelect()
        {
            GameObject managers = Managers(typeof(FlagSelectManager), typeof(PlayerOptionsManager), typeof(AudioManager), typeof(InputManager), typeof(ControllerManager), typeof(CursorManager), typeof(ScreenSizeUtility), typeof(ColourblindManager));
            SetUpAudio(Manager<AudioManager>(managers), managers);
            var options = Manager<PlayerOptionsManager>(managers);
            GameObject canvas = Canvas(managers);

            foreach (LocalisationUtility.Language language in System.Enum.GetValues(typeof(LocalisationUtility.Language)))
            {
                GameObject flag = UiObj(language.ToString(), canvas);
                var button = Add<GenericUIButton>(flag);
                button.canBeSelected = true;
                UnityEventTools.AddPersistentListener(button.selectEvent, () => options.SetOption(PlayerOptionsManager.PlayerOption.Language, (int)language));
                UnityEventTools.AddPersistentListener(button.selectEvent, () => options.SetOption(PlayerOptionsManager.PlayerOption.SelectedLanguage, 1));
                UnityEventTools.AddPersistentListener(button.selectEvent, options.SavePrefs);
                UnityEventTools.AddPersistentListener(button.selectEvent, () => SceneUtility.SwitchScene(SceneUtility.Scene.MainMenu));
            }
        }

        // The screen fader: black fades in, holds while the day's text shows, then fades out.
        static void Blackout(GameObject managers, GameObject canvas)
        {
            var blackout = Manager<ScreenBlackoutManager>(managers);
            blackout.blackoutObject = UiObj("Blackout", canvas);
            Add<UnityEngine.UI.Image>(blackout.blackoutObject);
            var fade = Add<UIElementAnimate>(blackout.blackoutObject);
            fade.animateColour = true;
            fade.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 1f), new Keyframe(1.5f, 0f));
            blackout.blackoutPrimaryTextGo = UiObj("BlackoutPrimaryText", blackout.blackoutObject);
            Add<TMPro.TextMeshProUGUI>(blackout.blackoutPrimaryTextGo);
            blackout.blackoutSecondaryTextGo = UiObj("BlackoutSecondaryText", blackout.blackoutObject);
            Add<TMPro.TextMeshProUGUI>(blackout.blackoutSecondaryTextGo);
            blackout.trafficIcon = Add<UnityEngine.UI.Image>(UiObj("TrafficIcon", blackout.blackoutObject));
        }

        // The overlay canvas with the cursor that the CursorManager moves, and the main camera.
        public static GameObject Canvas(GameObject managers)
        {
            GameObject camera = Obj("Main Camera");
            camera.tag = "MainCamera";
            Add<Camera>(camera);

            GameObject canvas = UiObj("Canvas");
            Add<Canvas>(canvas);
            GameObject cursor = UiObj("Cursor", canvas);
            GameObject mouseCursor = UiObj("MouseCursor", cursor);
            mouseCursor.tag = "Cursor";
            Add<BoxCollider2D>(mouseCursor);
            Add<Rigidbody2D>(mouseCursor);
            GameObject controllerCursor = UiObj("ControllerCursor", cursor, false);
            controllerCursor.tag = "Cursor";
            Add<BoxCollider2D>(controllerCursor);

            var controllerManager = Manager<ControllerManager>(managers);
            if (controllerManager != null)
            {
                controllerManager.cursorCanvas = cursor;
            }
            var inputManager = Manager<InputManager>(managers);
            if (inputManager != null)
            {
                // A held direction moves the pad's focus again after half a second, then every 0.15 s.
                inputManager.directionalAutoSpeed = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(1f, 0.5f), new Keyframe(2f, 0.15f));
            }
            var cursorManager = Manager<CursorManager>(managers);
            if (cursorManager != null)
            {
                cursorManager.cursorObject = cursor;
                cursorManager.mouseCursorObject = mouseCursor;
                cursorManager.mouseCursorImage = Add<UnityEngine.UI.Image>(mouseCursor);
                cursorManager.controllerCursorObject = controllerCursor;
                cursorManager.cameraDolly = camera;
                cursorManager.unfocussedCursorSize = 1f;
                cursorManager.focussedCursorSize = 1.2f;
            }
            return canvas;
        }
    }
}
