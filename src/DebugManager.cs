/*
 * Runs developer hotkeys that jump the game into particular states: sending mail, releasing sets,
 * starting tournaments, speeding up time, changing reputation and money, and wiping saved data.
 * Update checks the environment and build flags and then calls HandleDebugInputs. The number keys
 * there form three banks: no modifier, Left Shift and Left Alt. Holding either modifier turns off
 * the unmodified bank. Holding both modifiers runs the Shift and Alt banks together. Most actions
 * reach other managers through ManagerUtility.GetManager or through components on the parent
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;
using static Types;
using TMPro;
using System;
using KkUtilities;

public class DebugManager : MonoBehaviour
{
    List<Card> deck0;
    List<Card> deck1;
    List<DeckTournamentStat> allDecks;

    DeckValue deck0Value;
    DeckValue deck1Value;
    int deckSize = 8;

    public GameObject debugMenu;
    public TextMeshProUGUI turnNumber;
    public WeatherManagers weatherManagers;

    public bool preventCustomersFromSpawning;

    GameTurnManager gameTurnManager;
    CustomerManager customerManager;
    MailManager mailManager;
    MarketplaceManager marketplaceManager;

    static bool allSetsReleased;

    private void Start()
    {
        mailManager = ManagerUtility.GetManager<MailManager>();
        gameTurnManager = ManagerUtility.GetManager<GameTurnManager>();
        customerManager = ManagerUtility.GetManager<CustomerManager>();

        if (EnvironmentUtility.environment != EnvironmentUtility.Environment.Production) return;

        customerManager.SpawnCustomers = !preventCustomersFromSpawning;
    }

    /// <summary>
    /// Creates the season goals, makes the first one the weekly goal, and then reports a completed
    /// season goal to the decoration manager.
    /// </summary>
    private void DebugDecoration()
    {
        var goal = ManagerUtility.GetManager<WeeklyGoalCreator>().CreateSeasonGoals();
        ManagerUtility.GetManager<GoalManager>().SetWeeklyGoal(goal[0]);
        ManagerUtility.GetManager<DecorationManager>().SeasonGoalCompleted();
    }

    /// <summary>
    /// Takes the first six marketplace ads, so it needs at least six listed ads or GetRange throws.
    /// It keeps only the card ads and mails them with a one-turn arrival. It then removes them from
    /// the marketplace and calls NextTurn so the mail arrives at once, and opens the mail screen.
    /// </summary>
    private void DebugMail()
    {
        marketplaceManager = ManagerUtility.GetManager<MarketplaceManager>();
        var listedAdsSample = marketplaceManager.listedAds.GetRange(0, 6);

        listedAdsSample.RemoveAll(l => !l.IsCardAd());

        Types.MailItem mail = new Types.MailItem()
        {
            contents = listedAdsSample,
            maxTurnsToArrive = 1,
            turnsToArrive = 1,
        };
        mailManager.AddMail(mail);

        foreach (var ad in listedAdsSample)
        {
            marketplaceManager.RemoveAd(ad);
        }

        mailManager.NextTurn();
        transform.parent.GetComponent<UIStateManager>().SwitchState(UIStateManager.UIStateType.MailState);
    }

    private void WriteDeckStats(DeckValue deckValue, string deckName)
    {
        string colourCounts = "";
        foreach (var pair in deckValue.colourCounts)
        {
            colourCounts += "\n" + pair.Key.ToString() + " : " + pair.Value.ToString();
        }
        Debug.Log("DECK NAME :" + deckName
                            + "\nDECK RAW POWER : " + deckValue.power
                            + "\nDECK MAJORITY ABILITY : " + deckValue.majorityAbility.name
                            + "\n\n----------------------------- \nCOLOUR COUNTS :" + colourCounts);
    }

    void Update()
    {
        if (EnvironmentUtility.environment != EnvironmentUtility.Environment.Production && !Debug.isDebugBuild && !EnvironmentUtility.DebugFilePresent()) return;

        HandleDebugInputs();
    }

    private void HandleDebugInputs()
    {
        if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftAlt)))
        {
            // The debug menu shows only while 0 is held down, and it shows the current day number.
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                debugMenu.SetActive(true);
                turnNumber.text = $"Day {ManagerUtility.GetManager<GameTurnManager>().CurrentTurn}";
            }
            if (Input.GetKeyUp(KeyCode.Alpha0))
            {
                debugMenu.SetActive(false);
            }
            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                // Flips cursor visibility. The lock state is left unlocked either way.
                if (Cursor.visible)
                {
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.None;
                }
                else
                {
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                }
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                // Holding 2 runs the game at 75 times speed, and releasing it goes back to normal
                // speed.
                Time.timeScale = 75f;
            }
            if (Input.GetKeyUp(KeyCode.Alpha2))
            {
                Time.timeScale = 1f;
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                DebugMail();
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                DebugDecoration();
            }
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                transform.parent.GetComponent<InventoryManager>().AddBalance(8.7m);
            }
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                transform.parent.GetComponent<CustomerManager>().CreateNextCustomerInStore(true);
            }
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                ManagerUtility.GetManager<DecorationManager>().UnlockAllDecorations();
            }
            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                ManagerUtility.GetManager<DeckComparisonManager>().CreateRandomDecks();
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.DeckComparisonState);
                ManagerUtility.GetManager<DeckComparisonManager>().debuggingState = true;
            }
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                transform.parent.GetComponent<CustomerManager>().DismissCustomers();
            }
        }
        if (Input.GetKey(KeyCode.LeftShift))
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                UnityEngine.Object.FindObjectOfType<ScriptedEventManager>().StartNextEvent();
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                transform.parent.GetComponent<UIStateManager>().SwitchState(UIStateManager.UIStateType.TournamentState);
                ManagerUtility.GetManager<TournamentManager>().SetupDebugTournament();
                ManagerUtility.GetManager<TournamentManager>().StartTournamentInRoom();
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                // Runs the dialogue's completion handler and then the runner's completion step,
                // which ends the current Yarn dialogue at once.
                ManagerUtility.GetManager<Yarn.Unity.DialogueRunner>().dialogue.dialogueCompleteHandler();
                ManagerUtility.GetManager<Yarn.Unity.DialogueRunner>().HandleDialogueComplete();
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                weatherManagers.ChangeWeatherState();
            }
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                ManagerUtility.GetManager<ReputationManager>().AddReputation(3);
            }
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                ManagerUtility.GetManager<Yarn.Unity.DialogueRunner>().RefreshCharacterPortrait();
            }
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                var character = ManagerUtility.GetManager<Yarn.Unity.DialogueRunner>().NextCharacterPortrait();
                ManagerUtility.GetManager<DebugTextManager>().SetText($"Now rendering: {character}");
            }
            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                ManagerUtility.GetManager<RushHourManager>().StartRushHour();
            }
            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                // Opens the claim-legendary screen for the first locked legendary card. When every
                // card is unlocked, it uses the fill-all-decoration-slots condition. Closing the
                // screen returns to the room.
                UnityEvent providedAction = new UnityEvent();
                providedAction.AddListener(() => ManagerUtility.GetManager<UIStateManager>().GoToRoom());

                LegendaryCard cardToEvaluateUnlock = ManagerUtility.GetManager<LegendaryCardManager>().legendaryCards.FirstOrDefault(l => l.unlocked == false);

                ManagerUtility.GetManager<LegendaryCardManager>().SetupCardUnlockScreen(
                    cardToEvaluateUnlock == null ? LegendaryCardUnlock.FillAllDecorationSlots : cardToEvaluateUnlock.unlockCondition,
                    providedAction);

                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.ClaimLegendaryState);
            }
        }
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                AchievementUtility.ResetUserStats();
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                // Releases every set, resets each card's starting price, then mails three boosters
                // from random released sets and opens the mail screen. The prices are reset on
                // every press, even after the sets have already been released.
                ReleaseAllSets();

                foreach (var set in CardLibraryManager.GlobalSetList)
                {
                    foreach (var card in CardLibraryManager.GetCardsFromSet(set.id))
                    {
                        CardPriceManager.SetStartingCardPrice(card.id, false, false);
                    }
                }

                var listings = new List<MarketplaceListing>();
                for (int i = 0; i < 3; i++)
                {
                    var set = RandomUtility.SelectRandomElementFromList(CardLibraryManager.GetReleasedSets());
                    listings.Add(new() { booster = BoosterUtility.CreateBooster(set), });
                }
                Types.MailItem mail = new Types.MailItem()
                {
                    contents = listings,
                    maxTurnsToArrive = 1,
                    turnsToArrive = 1,
                };
                mailManager.AddMail(mail);

                mailManager.NextTurn();
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.MailState);
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                ManagerUtility.GetManager<ReputationManager>().SubtractReputation(3, true);
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                ToggleUI();
            }
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                AchievementUtility.DebugUnlockNextAchievement();
            }
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                // Deletes every PlayerPrefs key, not just the debug ones.
                PlayerPrefs.DeleteAll();
            }
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                ManagerUtility.GetManager<TagManager>().AddDebugTags();
            }
        }
    }

    /// <summary>
    /// UI starts visible, so the first Alt+4 press hides every listed object.
    /// </summary>
    private bool uiOn = true;

    public List<GameObject> uiObjectsToToggle;

    private void ToggleUI()
    {
        uiOn = !uiOn;

        foreach (var obj in uiObjectsToToggle)
        {
            obj.SetActive(uiOn);
        }
    }

    #region debug releases

    /// <summary>
    /// Releases each set that is still unreleased. The static flag makes this run at most once per
    /// session, because later calls return straight away.
    /// </summary>
    public static void ReleaseAllSets()
    {
        if (allSetsReleased) return;
        foreach (var set in CardLibraryManager.GlobalSetList)
        {
            if (!set.released)
                CardLibraryManager.ReleaseSet(set.id);
        }
        allSetsReleased = true;
    }

    #endregion
}
