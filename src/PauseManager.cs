/*
 * Runs the in-game pause menu as a set of panels, one per menu state, with only one panel active
 * at a time. StartPauseMenu opens the menu on the starting state. Buttons and the back input both
 * go through SelectPauseButton, which either switches to another panel or closes the menu. The
 * scene-specific side effects live in StartPauseMenu and ClosePauseMenu. Start must run first,
 * because it fetches the managers that Update and ClosePauseMenu use and hands this instance to
 * every PauseMenuButton.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

using KkUtilities;

using CardGameIsland;
using UnityEngine.SceneManagement;
using Yarn.Unity;
using System;

#region Other types

public class PauseManager : MonoBehaviour
{
    /// <summary>
    /// One entry per menu panel, matched to a PauseMenuStateType by SwitchState.
    /// </summary>
    [System.Serializable]
    public class PauseMenuState
    {
        public PauseMenuStateType stateType;
        public GameObject stateParentObject;

        /// <summary>
        /// Button type fired both by the shared on-screen back button and by the back input in
        /// Update, so setting it to Resume on a panel makes back close the menu.
        /// </summary>
        public PauseButtonType backButtonType;
        /// <summary>
        /// Localisation key rather than display text; SwitchState passes it through
        /// GetLocalisation.
        /// </summary>
        public string stateTitle;
    }

    //Maintenance: An element representing each state of the pause menu must be here both on the prefab and on the list of states in the inspector.
    [System.Serializable]
    public enum PauseMenuStateType
    {
        Main,
        Options,
        InputOptions,
        AudioOptions,
        VideoOptions,
        GameplayOptions,
        ConfirmQuit,
    }
    public enum PauseButtonType
    {
        Resume,
        Options,
        Main,
        InputOptions,
        AudioOptions,
        QuitToMenu,
        VideoOptions,
        GameplayOptions,
        ReorderSets,
        ResetOptions,
    }
    public TextMeshProUGUI pauseTitle;
    /// <summary>
    /// A single back button shared by every panel; SwitchState rewrites its buttonType on each
    /// switch.
    /// </summary>
    public ZenneTix.PauseMenuButton backButton;
    public List<PauseMenuState> states;
    public PauseMenuStateType startingState;
    public GameObject reorderSetsButton;
    public GameObject pauseScreenParent;
    /// <summary>
    /// Gates Update, so the back input is only read while the menu is open.
    /// </summary>
    public bool paused;


    /// <summary>
    /// Optional; hidden while paused and shown again on close, and skipped when unassigned.
    /// </summary>
    public GameObject anchors;
    /// <summary>
    /// Once true, any SwitchState in the main menu saves prefs and reloads the main menu scene.
    /// </summary>
    public bool needToRestartScene;
    /// <summary>
    /// Only fetched in the CafeBaba scene, and only read on CafeBaba code paths.
    /// </summary>
    GameStateManager gameFlowManager;
    InputManager inputManager;
    /// <summary>
    /// Panel currently shown; set by SwitchState and read by Update for its back button type.
    /// </summary>
    private PauseMenuState currentState;
    private PlayerOptionsManager playerOptionsManager;
    private ControllerManager controllerManager;

    private void Start()
    {
        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
            gameFlowManager = ManagerUtility.GetManager<GameStateManager>();
        playerOptionsManager = ManagerUtility.GetManager<PlayerOptionsManager>();
        inputManager = ManagerUtility.GetManager<InputManager>();
        controllerManager = ManagerUtility.GetManager<ControllerManager>();

        // FindObjectsOfTypeAll also returns inactive objects, so buttons on hidden panels are
        // wired up too.
        var allPauseMenuButtons = Resources.FindObjectsOfTypeAll<ZenneTix.PauseMenuButton>();
        foreach (var button in allPauseMenuButtons)
        {
            button.SetPauseManager(this);
        }
    }

    void Update()
    {
        if (!paused)
            return;

        // When a controller is connected this frame, the scheme is forced back to action-driven so
        // the open menu stays navigable.
        if (controllerManager.controllerEnablingThisFrame)
        {
            controllerManager.SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);
            //dirty- just to force the stuff to update
            pauseScreenParent.SetActive(false);
            pauseScreenParent.SetActive(true);
        }
        if (inputManager.GetPressingBack())
        {
            // Pressing back acts exactly like clicking the current panel's back button.
            SelectPauseButton(currentState.backButtonType);
        }
    }
    public void StartPauseMenu()
    {
        if (anchors != null)
            anchors.SetActive(false);

        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
        {
            // Closes the card and tag menus so they are not left open behind the pause screen.
            ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(toggle: false, fromCollider: false, fromDraggingCard: false);
            ManagerUtility.GetManager<TagManager>().ToggleTagMenu(toggle: false, fromCollider: false, fromDraggingTag: false);
        }

        //force controls to be controller update for pause menu
        ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.FullyActionDriven);

        // The panel is chosen before the parent is shown, so the previous session's panel never
        // flashes on screen.
        SwitchState(startingState);
        pauseScreenParent.SetActive(true);
        paused = true;
        // Stores the focused selectable so ClosePauseMenu can refocus it with
        // RefocusStoredSelectable.
        ManagerUtility.GetManager<ControllerManager>().StoreCurrentSelectable();
    }

    public void ClosePauseMenu()
    {
        if (anchors != null)
            anchors.SetActive(true);
        // Cleared first so Update stops reading the back input during the rest of the close.
        paused = false;

        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
        {
            // Restores the controller setup that matches whatever UI state the cafe was in before
            // pausing.
            ManagerUtility.GetManager<ControllerManager>().UiStateChanged(ManagerUtility.GetManager<UIStateManager>().GetCurrentState());
        }
        else if (SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland)
        {
            ManagerUtility.GetManager<IslandManager>().paused = false;
        }

        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba || SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland || SceneUtility.currentScene == SceneUtility.Scene.Cutscene)
        {
            if (ManagerUtility.GetManager<DialogueUI>().DialogueActive())
            {
                ManagerUtility.GetManager<DialogueUI>().SwitchToActionDriven();
            }
        }
        if (SceneUtility.currentScene == SceneUtility.Scene.CardGameIsland && ManagerUtility.GetManager<IslandManager>().currentState == IslandManager.CardGameIslandState.Map)
        {
            // The island map uses cursor control, so the action-driven scheme set on open is
            // undone here.
            ManagerUtility.GetManager<ControllerManager>().SwitchScheme(ControllerManager.ControllerSchemeType.Cursor);
        }

        // Options changed in any panel are saved on every close.
        playerOptionsManager.SavePrefs();
        pauseScreenParent.SetActive(false);
        if (SceneUtility.currentScene == SceneUtility.Scene.MainMenu)
        {
            ManagerUtility.GetManager<MainMenuManagers>().BackToMainMenu();
        }
        ManagerUtility.GetManager<ControllerManager>().RefocusStoredSelectable(false);
    }

    public void SwitchState(PauseMenuStateType toSwitchTo)
    {
        // Hides every panel first so exactly one stays visible after the switch.
        foreach (var state in states)
        {
            state.stateParentObject.SetActive(false);
        }
        // Find returns null when no entry has this type, so every enum value used here needs an
        // entry in states.
        currentState = states.Find(s => s.stateType == toSwitchTo);
        currentState.stateParentObject.SetActive(true);

        if (SceneUtility.currentScene == SceneUtility.Scene.MainMenu)
        {
            if (needToRestartScene)
            {
                playerOptionsManager.SavePrefs();
                RestartMainMenu();
            }

            


            var data = SaveUtility.GetSavedData();
            // The reorder button shows only outside the Demo environment and when some save slot
            // has a non-empty set order. For example, slots with setOrder null and setOrder of
            // length 3 show it; slots that all have null or empty orders hide it.
            reorderSetsButton.SetActive(KkUtilities.EnvironmentUtility.environment != KkUtilities.EnvironmentUtility.Environment.Demo &&
                data?.saveSlots != null && data.saveSlots.Any(s=>s?.setOrder!=null) && data.saveSlots.Any(s=>s?.setOrder?.Length>0));
        }

        pauseTitle.text = currentState.stateTitle.GetLocalisation();
        backButton.buttonType = currentState.backButtonType;
    }

    /// <summary>
    /// Central dispatcher for every pause button and the back input. Navigation types map
    /// one-to-one onto SwitchState, while Resume, ReorderSets and ResetOptions carry side effects.
    /// </summary>
    public void SelectPauseButton(PauseButtonType buttonType)
    {
        switch (buttonType)
        {
            case PauseButtonType.Resume:
                // CafeBaba and Cutscene resume through their own manager's TogglePause, while
                // MainMenu and CardGameIsland close the menu directly. Any other scene throws.
                switch (SceneUtility.currentScene)
                {
                    case SceneUtility.Scene.CafeBaba:
                        gameFlowManager.TogglePause(false);
                        break;
                    case SceneUtility.Scene.MainMenu:
                        ClosePauseMenu();
                        break;
                    case SceneUtility.Scene.CardGameIsland:
                        ClosePauseMenu();
                        break;
                    case SceneUtility.Scene.Cutscene:
                        ManagerUtility.GetManager<CutsceneManager>().TogglePause(false);
                        break;
                    default:
                        throw new Exception("Scene type not handled " + SceneUtility.currentScene);
                }
                break;

            case PauseButtonType.Options:
                SwitchState(PauseMenuStateType.Options);
                break;
            case PauseButtonType.Main:
                SwitchState(PauseMenuStateType.Main);
                break;
            case PauseButtonType.AudioOptions:
                SwitchState(PauseMenuStateType.AudioOptions);
                break;
            case PauseButtonType.InputOptions:
                SwitchState(PauseMenuStateType.InputOptions);
                break;
            case PauseButtonType.VideoOptions:
                SwitchState(PauseMenuStateType.VideoOptions);
                break;
            case PauseButtonType.GameplayOptions:
                SwitchState(PauseMenuStateType.GameplayOptions);
                break;
            case PauseButtonType.QuitToMenu:
                // QuitToMenu only opens the confirmation panel; the actual scene switch happens in
                // QuitToMenu().
                SwitchState(PauseMenuStateType.ConfirmQuit);
                break;
            case PauseButtonType.ReorderSets:
                // The pause menu is closed first, then the save slot UI is opened in reorder mode.
                ClosePauseMenu();
                ManagerUtility.GetManager<SaveSlotManager>().currentSlotState = SaveSlotManager.CurrentSlotState.ReorderSets;
                ManagerUtility.GetManager<SaveSlotManager>().ToggleSaveSlotParentUi(true, true);
                //switch to  save slot stuff
                break;
            case PauseButtonType.ResetOptions:
                {
                    // The language is read before defaults are applied and written back
                    // afterwards, so a reset keeps the player's language.
                    var language = ManagerUtility.GetManager<PlayerOptionsManager>().Options[PlayerOptionsManager.PlayerOption.Language];
                    ManagerUtility.GetManager<PlayerOptionsManager>().SetUpDefaultValues();
                    ManagerUtility.GetManager<PlayerOptionsManager>().SetOption(PlayerOptionsManager.PlayerOption.Language, language);
                    ManagerUtility.GetManager<PlayerOptionsManager>().SetOption(PlayerOptionsManager.PlayerOption.SelectedLanguage, 1);
                    ManagerUtility.GetManager<PlayerOptionsManager>().SavePrefs();
                    // Prefs are saved before SetAllOptions applies the restored values.
                    ManagerUtility.GetManager<PlayerOptionsManager>().SetAllOptions();

                    if (SceneUtility.currentScene == SceneUtility.Scene.MainMenu)
                    {
                        // Marks the main menu for a restart, so the next SwitchState there also
                        // saves and reloads.
                        needToRestartScene = true;
                        RestartMainMenu();
                    }
                }
                break;
            default:
            throw new Exception(buttonType + " Button Type not handled");
        }
    }

    public void QuitToMenu()
    {
        // In the cafe the game is unpaused through the game state manager before leaving the
        // scene.
        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
            gameFlowManager.TogglePause(false);
        SceneUtility.SwitchScene(SceneUtility.Scene.MainMenu);
    }

    void RestartMainMenu()
    {
        SceneUtility.SwitchScene(SceneUtility.Scene.MainMenu);
    }
}

#endregion
