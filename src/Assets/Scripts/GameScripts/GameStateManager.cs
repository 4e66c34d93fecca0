/*
 * Sets up and runs the shop scene and tracks whether it is loading, playing or paused. Awake
 * initialises the scene, localisation and input, locks every card set and builds the card library
 * from the text accessor. Start looks up the pause and input managers and, only in the CafeBaba
 * scene, calls StartGame. StartGame releases the first sets, prices the released cards and starts
 * the other managers and the turn loop. After that, Update sends the pause button to TogglePause,
 * and EndDemo ends the session by returning to the main menu.
 */
using System.Collections.Generic;
using UnityEngine;
using static CardLibraryManager;
using static Types;

public class GameStateManager : MonoBehaviour
{
    public enum GameState
    {
        Loading,
        Gameplay,
        Paused
    }

    //Scene Objects
    public TextAccessor textAccessor;
    public GameObject utlities;
    public GameObject loadingBlackout;
    public GameObject startScreen;
    public GameObject demoEndBlackout;
    public GameObject blackoutCanvas;
    public List<GameObject> curtains;

    //Other Managers
    PauseManager pauseManager;
    InputManager inputManager;

    //State
    public static GameState gameState = GameState.Loading;

    void Awake()
    {
        SceneUtility.SetCurrentScene();
        BoilerPlate();

        CardLibraryManager.LockAllSets();
        CardLibraryManager.GenerateLibraryFromFile(textAccessor);
    }

    void Start()
    {
        pauseManager = ManagerUtility.GetManager<PauseManager>();
        inputManager = ManagerUtility.GetManager<InputManager>();

        if (SceneUtility.currentScene == SceneUtility.Scene.CafeBaba)
        {
            StartGame();
        }
    }

    void Update()
    {
        if (inputManager.GetPauseButtonDown())
        {
            // The pause button only switches between Gameplay and Paused, so a press while Loading
            // is ignored.
            if (gameState == GameState.Gameplay)
            {
                TogglePause(true);
            }
            else if (gameState == GameState.Paused)
            {
                TogglePause(false);
            }
        }
    }

    public void TogglePause(bool toggle)
    {
        if (toggle)
        {
            gameState = GameState.Paused;
            // Any card or tag being dragged is dropped before the pause menu opens.
            ManagerUtility.GetManager<CursorManager>().StopDraggingPhysicalCard();
            ManagerUtility.GetManager<CursorManager>().StopDraggingTag();
            pauseManager.StartPauseMenu();
        }
        else
        {
            gameState = GameState.Gameplay;
            pauseManager.ClosePauseMenu();
        }

        // Game sound effects are muted while paused. The curtain value is the inverse of the pause
        // flag: 0 while paused and 1 on resume.
        ManagerUtility.GetManager<AudioManager>().MuteGameSfx(toggle);
        ToggleCurtainAnimation(!toggle);
    }

    void ToggleCurtainAnimation(bool toggle)
    {
        int openIndex = toggle ? 1 : 0;
        // This is the float property name on the curtain material, used exactly as it stands.
        var param = "Vector1_d888152f380a48dfb4d9ae665641cce5";

        foreach (var curtain in curtains)
        {
            // Every entry in curtains must have a MeshRenderer. Each renderer's material gets the
            // same value.
            curtain.GetComponent<MeshRenderer>().material.SetFloat(param, openIndex);
        }
    }

    void StartGame()
    {
        AchievementUtility.Initialize();
        // Sets must be released before the price step, because that step prices only the card ids
        // the library reports as released.
        ReleaseInitialCards();
        SetInitialCardPrices(CardLibraryManager.GetReleasedCardIds());

        startScreen.SetActive(false);

        ManagerUtility.GetManager<CardBinderManager>().MapStoreCardsToLibrary();
        ManagerUtility.GetManager<KingOfGamesManager>().CheckForKingOfGamesEnabled();
        ManagerUtility.GetManager<ReputationManager>().Initialize();
        ManagerUtility.GetManager<RadioMusicManager>().StartRadioMusic();

        var gameTurnManager = ManagerUtility.GetManager<GameTurnManager>();
        // The turn manager starts only after the binder, reputation and radio managers have been
        // initialised.
        gameTurnManager.StartGame();


        FixOwnedCards();

    }

    /// <summary>
    /// Turns the owned-cards panel on, off, on and off again on timers at 0.1, 0.15, 0.2 and 0.25
    /// seconds, so it ends hidden. The offset is 0, so those are the actual delays.
    /// </summary>
    static void FixOwnedCards()
    {
        var nextTimeOffset = 0f;

        TimerUtility.AddTimer(nextTimeOffset + 0.1f, () =>
        {
            ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(true, false, false, false, true, true);
        }, false);

        TimerUtility.AddTimer(nextTimeOffset + 0.15f, () =>
        {
            ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(false, false, false, false, true, true);
        }, false);

        TimerUtility.AddTimer(nextTimeOffset + 0.2f, () =>
        {
            ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(true, false, false, false, true, true);
        }, false);

        TimerUtility.AddTimer(nextTimeOffset + 0.25f, () =>
        {
            ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(false, false, false, false, true, true);
        }, false);

    }

    void BoilerPlate()
    {
        LocalisationUtility.Initialize(textAccessor.localisation);

        ControlUtility.SetUpInput();
    }

    void ReleaseInitialCards()
    {
        // Sets 0, 1 and 2 are released through the statically imported ReleaseSet.
        int numberOfSetsToStartWith = 3;
        for (int i = 0; i < numberOfSetsToStartWith; i++)
        {
            ReleaseSet(i);
        }

        ToggleLoading(false);
    }

    void SetInitialCardPrices(List<int> cardIds)
    {
        CardPriceManager.InitializeVariables();

        // The flag alternates per card. For example, ids [4, 7, 9] get true, false, true.
        var startingPriceType = true;
        foreach (var cardId in cardIds)
        {
            CardPriceManager.SetStartingCardPrice(cardId, true, startingPriceType);
            //alternate pricing in a mostly arbitrary way for starting variety
            startingPriceType = !startingPriceType;
        }
    }

    void ToggleLoading(bool toggle)
    {
        if (toggle)
        {
            gameState = GameState.Loading;
        }
        else
        {
            gameState = GameState.Gameplay;
        }

        loadingBlackout.SetActive(toggle);
        // Input and cursor input are re-enabled by looking up components on this same GameObject.
        GetComponent<InputManager>().ToggleInputEnabled(!toggle);
        GetComponent<CursorManager>().ToggleInputEnabled(!toggle);
    }

    public void EndDemo()
    {
        blackoutCanvas.SetActive(false);
        demoEndBlackout.SetActive(true);

        GetComponent<InputManager>().ToggleInputEnabled(false);
        GetComponent<CursorManager>().ToggleInputEnabled(false);

        // Input stays disabled during the 5-second wait, and then the scene switches to the main
        // menu.
        TimerUtility.AddTimer(new TimerUtility.Timer(5f, () =>
        {
            SceneUtility.SwitchScene(SceneUtility.Scene.MainMenu, true);
        }));
    }
}
