/*
 * Keeps one integer per player option, fills them with defaults, replaces those with any values
 * found in PlayerPrefs, then pushes each value to the audio, cursor, screen, dialogue, language
 * and colourblind systems. Awake runs that chain in order and passes itself to every
 * ApplyOptionsButton it finds. After that, SetOption changes and applies a single value, and
 * SavePrefs writes the whole dictionary back under each option's enum name. Several options are
 * stored but not applied in scenes that lack the manager they drive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PlayerOptionsManager : MonoBehaviour
{
    /// <summary>
    /// Every supported resolution as {width, height}. The ScreenResolution option is an index into
    /// this list, not into possibleResolutions.
    /// </summary>
    [System.NonSerialized]
    public List<List<int>> resolutions;

    public List<List<int>> possibleResolutions;

    private Dictionary<PlayerOption, int> options;

    public Dictionary<PlayerOption, int> Options { get => options; set => options = value; }

    /// <summary>
    /// Left null in the OpeningLogos scene, which is why the cursor-driven cases in SetOption break
    /// early there.
    /// </summary>
    private CursorManager cursorManager;

    private AudioManager audioManager;

    public enum PlayerOption
    {
        StickSensitivity,
        MasterVolume,
        SFXVolume,
        MusicVolume,
        CameraMovement,
        ScreenResolution,
        FullScreen,
        Vsync,
        TextSpeed,
        Language,
        ColourblindMode,
        SelectedLanguage
    }

    void Awake()
    {
        if (SceneUtility.currentScene != SceneUtility.Scene.OpeningLogos)
        {
            cursorManager = ManagerUtility.GetManager<CursorManager>();
        }
        audioManager = ManagerUtility.GetManager<AudioManager>();

        resolutions = new List<List<int>>()
        {
            new List<int>() { 1024, 576 },    // 16:9
            new List<int>() { 1280, 720 },    // 16:9
            new List<int>() { 1366, 768 },    // 16:9
            new List<int>() { 1600, 900 },    // 16:9
            new List<int>() { 1920, 1080 },   // 16:9
            new List<int>() { 2048, 1152 },   // 16:9
            new List<int>() { 2560, 1440 },   // 16:9
            new List<int>() { 3840, 2160 },   // 16:9
        };

        int maxScreenWidth = Display.main.systemWidth;
        // Keeps the entries whose width fits the primary display's system width. On a 1920-wide
        // display the first five entries remain.
        possibleResolutions = resolutions.Where(r => r[0] <= maxScreenWidth).ToList();


        // Order matters: defaults come first so every key exists, saved values then replace them,
        // and only then is each value applied.
        SetUpDefaultValues();
        GetSavedPrefs();
        SetAllOptions();
        // FindObjectsOfTypeAll also returns inactive objects, so buttons in hidden option panels
        // get this manager too.
        var buttonsWithManager = Resources.FindObjectsOfTypeAll<ZenneTix.ApplyOptionsButton>();
        foreach (var button in buttonsWithManager)
        {
            button.SetManager(this);
        }
    }

    public void SetAllOptions()
    {
        // Entries are fetched by position, and SetOption writes each value back into Options while
        // this loop runs.
        for (int i = 0; i < Options.Count; i++)
        {
            KeyValuePair<PlayerOption, int> option = Options.ElementAt(i);
            SetOption(option.Key, option.Value);
        }
    }

    public void SetUpDefaultValues()
    {
        Options = new Dictionary<PlayerOption, int>();
        Options.Add(PlayerOption.StickSensitivity, 5);
        Options.Add(PlayerOption.MasterVolume, 5);
        Options.Add(PlayerOption.SFXVolume, 5);
        Options.Add(PlayerOption.MusicVolume, 5);
        Options.Add(PlayerOption.CameraMovement, 1);
        Options.Add(PlayerOption.ScreenResolution, 2);
        Options.Add(PlayerOption.TextSpeed, 1);
        Options.Add(PlayerOption.FullScreen, 0);
        Options.Add(PlayerOption.Vsync, 1);
        Options.Add(PlayerOption.Language, 0);
        Options.Add(PlayerOption.ColourblindMode, 0);
        Options.Add(PlayerOption.SelectedLanguage, 0);
    }

    public void SavePrefs()
    {
        // Each value is stored under the option's enum name, so renaming a PlayerOption member
        // loses its saved value.
        foreach (KeyValuePair<PlayerOption, int> option in Options)
        {
            PlayerPrefs.SetInt(option.Key.ToString(), option.Value);
        }
    }

    public void GetSavedPrefs()
    {
        for (int i = 0; i < Options.Count; i++)
        {
            KeyValuePair<PlayerOption, int> option = Options.ElementAt(i);
            // int.MinValue marks a missing key and leaves the default in place. A stored value of
            // int.MinValue looks the same and also keeps the default.
            int value = PlayerPrefs.GetInt(option.Key.ToString(), int.MinValue);
            if (value != int.MinValue)
            {
                Options[option.Key] = value;
            }
        }
    }

    public void SetOption(PlayerOption option, int value)
    {
        // Stored before applying, so the value is kept even when the switch skips it for the
        // current scene.
        Options[option] = value;

        switch (option)
        {
            case PlayerOption.StickSensitivity:
                if (SceneUtility.currentScene == SceneUtility.Scene.OpeningLogos)
                    break;

                cursorManager.SetCurrentLeftStickMultiplier(value);
                break;

            case PlayerOption.MasterVolume:
                audioManager.SetMasterVolume(value);
                break;

            case PlayerOption.SFXVolume:
                audioManager.SetUnmutedSfxVolume(value);
                audioManager.sfxVolumeToSet = value;
                break;

            case PlayerOption.MusicVolume:
                audioManager.SetMusicVolume(value);
                break;

            case PlayerOption.CameraMovement:
                if (SceneUtility.currentScene == SceneUtility.Scene.OpeningLogos)
                    break;

                cursorManager.SetCameraMovement(value == 1);
                break;

            case PlayerOption.ScreenResolution:
                // ElementAtOrDefault returns null for an index outside the list, e.g. 9 or -1. The
                // value then falls back to index 1 (1280x720), which is written into Options and
                // saved at once.
                List<int> resolution = resolutions.ElementAtOrDefault(value);
                if (resolution == null)
                {
                    value = 1;
                    resolution = resolutions[value];
                    Options[PlayerOption.ScreenResolution] = value;
                    SavePrefs();
                }
                // Full-screen mode comes from the stored FullScreen option: 1 gives
                // FullScreenWindow, anything else gives Windowed.
                Screen.SetResolution(resolution[0], resolution[1], Options[PlayerOption.FullScreen] == 1 ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
                RefreshScreen();
                break;

            case PlayerOption.TextSpeed:
                if (SceneUtility.currentScene != SceneUtility.Scene.CafeBaba && SceneUtility.currentScene != SceneUtility.Scene.Cutscene && SceneUtility.currentScene != SceneUtility.Scene.CardGameIsland)
                    break;

                switch (value)
                {
                    case 0:
                        ManagerUtility.GetManager<Yarn.Unity.DialogueUI>().TextSpeedRegular = 0.025f;
                        break;

                    case 1:
                        ManagerUtility.GetManager<Yarn.Unity.DialogueUI>().TextSpeedRegular = 0.015f;
                        break;

                    case 2:
                        ManagerUtility.GetManager<Yarn.Unity.DialogueUI>().TextSpeedRegular = -1;
                        break;
                }
                break;

            case PlayerOption.FullScreen:
                Screen.SetResolution(resolutions[Options[PlayerOption.ScreenResolution]][0], resolutions[Options[PlayerOption.ScreenResolution]][1], value == 1 ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
                RefreshScreen();
                break;

            case PlayerOption.Vsync:
                // Both branches set a target of 60. Unity ignores targetFrameRate while vSyncCount
                // is above zero, so the cap only takes effect with vsync off.
                if (value == 0)
                {
                    Application.targetFrameRate = 60;
                    QualitySettings.vSyncCount = 0;
                }
                else
                {
                    Application.targetFrameRate = 60;
                    QualitySettings.vSyncCount = 1;
                }
                break;

            case PlayerOption.Language:
                LocalisationUtility.Language lang = (LocalisationUtility.Language)value;
                LocalisationUtility.SetLanguage(lang);
                // LocalisationUtility is updated in every scene, but the dialogue runner's
                // language is switched only in the scenes listed here.
                if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba || SceneUtility.currentScene == SceneUtility.Scene.Cutscene || SceneUtility.currentScene == SceneUtility.Scene.DialogueTest || SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland)
                {
                    ManagerUtility.GetManager<Yarn.Unity.DialogueRunner>().SetLanguage(lang);
                }
                break;

            case PlayerOption.ColourblindMode:
                if (SceneUtility.currentScene == SceneUtility.Scene.OpeningLogos)
                    break;

                ManagerUtility.GetManager<ColourblindManager>().ColourblindMode = (value == 1);
                break;

            case PlayerOption.SelectedLanguage:
                // nothing needs to go in here
                break;

            default:
                // Reached only for a PlayerOption with no case above. A new enum member needs a
                // case here and a default in SetUpDefaultValues.
                throw new System.Exception($"{option.ToString()} Type not handled");
        }
    }

    private static void RefreshScreen()
    {
        ScreenSizeUtility.SetScreenSize();
        Cursor.visible = false;
    }
}
