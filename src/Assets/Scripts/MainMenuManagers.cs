/*
 * Sets up the main menu scene and routes menu button choices. Awake initialises localisation from
 * the TextAccessor, locks all card sets before building the card library from file, shows a
 * version label and clears the island-loss cutscene flag. Start initialises achievements and
 * begins the screen blackout from halfway. HandleButtonSelection opens save slots, settings or
 * credits, or quits, and ignores input while paused. BackToMainMenu re-enables button colliders
 * and restores controller focus.
 */
using System.Collections.Generic;
using UnityEngine;
using ZenneTix;
using TMPro;

public class MainMenuManagers : MonoBehaviour
{
    public TextAccessor textAccessor;
    public PauseManager pauseManager;
    public GameObject loadingBlackout;
    public TextMeshProUGUI versionText;
    public List<GameObject> textButtons;

    void Awake()
    {
        LocalisationUtility.Initialize(textAccessor.localisation);
        SceneUtility.SetCurrentScene();
        CardLibraryManager.LockAllSets();
        CardLibraryManager.GenerateLibraryFromFile(textAccessor);

        // The label reads "Version ", then Application.version, a dash and the environment value.
        string versionTag = string.Format("Version {0} - {1}", Application.version, KkUtilities.EnvironmentUtility.environment);

        versionText.text = versionTag;

        Debug.Log($"Starting Kardboard Kings with {versionTag}");

        AGSingletonMonoBehaviour<AGPlatformManager>.Instance.Input.CanApplyLayout();

        SceneCommunicatorUtility.triggerIslandLossCutscene = false;
    }

    void Start()
    {
        AchievementUtility.Initialize();
        ManagerUtility.GetManager<ScreenBlackoutManager>().StartBlackoutHalfway();
    }

    public void HandleButtonSelection(MenuCollider.MenuButtonType menuButtonType)
    {
        // Selections are ignored while the pause menu is open.
        if (pauseManager.paused) { return; }

        switch (menuButtonType)
        {
            case MenuCollider.MenuButtonType.Continue:
                ManagerUtility.GetManager<SaveSlotManager>().currentSlotState = SaveSlotManager.CurrentSlotState.LoadGame;
                ManagerUtility.GetManager<SaveSlotManager>().ToggleSaveSlotParentUi(true);
                break;
            case MenuCollider.MenuButtonType.NewGame:
                ManagerUtility.GetManager<SaveSlotManager>().currentSlotState = SaveSlotManager.CurrentSlotState.NewGame;
                ManagerUtility.GetManager<SaveSlotManager>().ToggleSaveSlotParentUi(true);

                // In the demo environment, New Game skips the slot choice and starts at once in
                // save slot 0.
                if (KkUtilities.EnvironmentUtility.environment == KkUtilities.EnvironmentUtility.Environment.Demo)
                {
                    SceneCommunicatorUtility.currentSaveIndex = 0;
                    ManagerUtility.GetManager<SaveSlotManager>().StartNewGameInSelectedSlot();
                }

                break;
            case MenuCollider.MenuButtonType.Settings:
                pauseManager.StartPauseMenu();
                break;
            case MenuCollider.MenuButtonType.Quit:
                Application.Quit();
                break;

            case MenuCollider.MenuButtonType.Credits:
                ManagerUtility.GetManager<CreditsManager>().ToggleCredits(true);
                break;
        }
    }

    public void BackToMainMenu()
    {
        bool foundOne = false;

        // Every button's collider is re-enabled, but only the first button active in the hierarchy
        // gets focus.
        foreach (GameObject textButton in textButtons)
        {
            textButton.GetComponent<BoxCollider>().enabled = true;

            if (!foundOne && textButton.activeInHierarchy)
            {
                // Focus is set through a 0.01 s timer rather than immediately; the lambda captures
                // this iteration's textButton.
                TimerUtility.AddTimer(0.01f, () =>
                {
                    ManagerUtility.GetManager<ControllerManager>().SetDefaultFocusForState(textButton.GetComponent<DirectionalSelectableForController>());
                });
                foundOne = true;
            }
        }
    }
}
