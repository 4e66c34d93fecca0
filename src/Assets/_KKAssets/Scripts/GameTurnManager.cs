/*
 * Runs the card shop's day and the session lifecycle around it. Each frame during gameplay it
 * moves a clock from morning through opening to closing, and it also runs the start-of-game,
 * new-turn, save and load sequences across many scene managers. StartGame must run first, since it
 * fetches the dialogue, lighting and audio managers that StartNewTurn and the per-frame loop use;
 * it then places the player in the room at 7:00. The day passes through turnState Morning,
 * OpenShop and Evening, and the loop halts in Evening until StartTurnInRoom sets Morning again. A
 * shared shopTimer counts scaled real seconds against shopOpenTimeMax and decides both when the
 * clock stops and when the shop may close. SaveGameState copies the state of many managers into
 * one save slot, and LoadGame writes those fields back in a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using KkUtilities;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Yarn.Unity;
using static MarketplaceManager;
using static RankingManager;
using static ReputationManager;
using static SaveUtility;
using static UIStateManager;

/// <summary>
/// Needs a ClockAnimator on the same GameObject, because Awake reads it with GetComponent and every
/// time check reads its m_customTime.
/// </summary>
public class GameTurnManager : MonoBehaviour
{
    /// <summary>
    /// New games start on this turn. Outside debug builds, IncrementGameTime compares against it to
    /// leave that first morning at normal speed.
    /// </summary>
    private int startingTurn = 1;

    #region Components

    /// <summary>
    /// Its m_customTime.Hours is the in-game hour that drives lighting, crickets, opening and
    /// GetCurrentTime.
    /// </summary>
    private ClockAnimator clockAnimator;
    /// <summary>
    /// Assigned only in StartGame, as are lightingManager and dialogueRunner, so they stay null
    /// until StartGame has run.
    /// </summary>
    private AudioManager audioManager;
    private MailManager mailManager;
    /// <summary>
    /// Fetched in Awake and again in StartGame.
    /// </summary>
    private BountyBoard bountyBoard;
    private CardsForSaleManager cardsForSaleManager;
    private InventoryManager inventoryManager;
    private LightingManager lightingManager;
    private DialogueRunner dialogueRunner;
    private DoorClockManager doorClockManager;
    private WeekManager weekManager;

    #endregion

    #region timeConsts

    /// <summary>
    /// Hour a turn begins at. StartTurnInRoom sets the clock to it, and ResetTimeForDay writes the
    /// same value, 7, directly.
    /// </summary>
    const float turnStartHour = 7f;
    /// <summary>
    /// While in Morning, once the frame-start hour reaches this value, the state moves to OpenShop
    /// and the door is opened.
    /// </summary>
    const float shopOpenHour = 9f;
    /// <summary>
    /// Only returned by GetShopCloseHour. Closing here depends on shopTimer, customers and
    /// interruptions, not on this hour.
    /// </summary>
    const float shopCloseHour = 18f;
    /// <summary>
    /// Either pause flag stops IncrementGameTime completely, but GetPausedTime reports only this
    /// one.
    /// </summary>
    bool pauseTimeForStates = false;
    bool pauseTimeForTutorial = false;
    /// <summary>
    /// Real-time budget in seconds, 90 by default, that shopTimer must reach before the clock stops
    /// advancing and the shop may close. SetTodaysSpeed divides the default by the day's speed.
    /// </summary>
    float shopOpenTimeMax = 1.5f * 60f;
    const float defaultShopOpenTimeMax = 1.5f * 60f;
    /// <summary>
    /// Starts far below zero but has no effect until ResetTimeForDay sets it to 0, because
    /// turnState starts as Evening and IncrementGameTime does nothing in Evening.
    /// </summary>
    float shopTimer = -2000;

    #endregion

    /// <summary>
    /// Starts at 0. StartGame's first StartNewTurn raises it to 1, and then StartNewGame or
    /// LoadGame overwrites it.
    /// </summary>
    private int currentTurn;
    public int CurrentTurn
    {
        get { return currentTurn; }
    }

    public enum TurnState
    {
        Morning,
        OpenShop,
        Evening
    }

    /// <summary>
    /// Starts as Evening so the clock stays frozen until StartTurnInRoom switches to Morning.
    /// </summary>
    public TurnState turnState = TurnState.Evening;

    public GameObject marketplaceGO;
    public SetReleaseManagers setReleaseManagers;
    public GameObject mailManagerGO;
    public GameObject bountyManagersGo;
    public GameObject bountyNotiCircle;
    public GameObject roomFocusObject;
    public GameObject roomManager;
    public GameObject phone;
    public SetPreviewManager setPreviewManager;
    public TournamentManager tournamentManager;
    public GoalManager goalManager;
    public HarryManager harryManager;
    public TrashManager trashManager;
    public WeatherManagers weatherManager;
    /// <summary>
    /// Seconds of unscaled frame time since the bounty reminder last passed its 30 s threshold.
    /// </summary>
    float lastBountyNotificationTime = 0;
    /// <summary>
    /// Set once the clock passes hour 17, so the cricket sound starts only once instead of every
    /// frame.
    /// </summary>
    public bool cricketsPlaying = false;
    List<CreateCardForSale> cardStands = new List<CreateCardForSale>();
    /// <summary>
    /// When true, Morning runs at unscaled speed, skipping both the speed-up and the slow-down.
    /// CheckIfNeedingToCloseShop clears it when the shop closes.
    /// </summary>
    bool ignoreSlowMorningTime = false;

    /// <summary>
    /// Triples Morning time while set, and takes precedence over the 0.3 slow-down.
    /// </summary>
    public bool speedUpMorningTime = false;

    /// <summary>
    /// Caches the managers this class needs from the moment the scene loads. The rest are fetched
    /// in StartGame.
    /// </summary>
    private void Awake()
    {
        doorClockManager = ManagerUtility.GetManager<DoorClockManager>();
        weekManager = ManagerUtility.GetManager<WeekManager>();
        inventoryManager = ManagerUtility.GetManager<InventoryManager>();
        cardsForSaleManager = ManagerUtility.GetManager<CardsForSaleManager>();
        bountyBoard = ManagerUtility.GetManager<BountyBoard>();
        mailManager = ManagerUtility.GetManager<MailManager>();
        // Resources.FindObjectsOfTypeAll also returns inactive objects, so stands that are
        // switched off are included.
        cardStands = Resources.FindObjectsOfTypeAll<CreateCardForSale>().ToList();
        clockAnimator = GetComponent<ClockAnimator>();
    }

    public void ToggleIgnoreSlowMorningTime(bool toggle)
    {
        ignoreSlowMorningTime = toggle;
    }

    /// <summary>
    /// Rolls the game into the next day. It resets shopTimer and the clock to 7:00:00, increments
    /// the turn, and then lets each daily system advance with the new turn number. With saveGame
    /// false, as StartGame passes it, the dialogue runner is left as is and nothing is written to
    /// disk.
    /// </summary>
    public void StartNewTurn(bool saveGame = true)
    {
        ResetTimeForDay();
        IncrementTurn();
        UpdateTurnUI();
        goalManager.StartTurn(CurrentTurn);
        ManagerUtility.GetManager<TrendManager>().RemoveAnyFinishedTrends();
        ManagerUtility.GetManager<BeachSceneManager>().ResetForDay();
        ManagerUtility.GetManager<CardsForSaleManager>().StartNewTurn();
        ManagerUtility.GetManager<MagazineManager>().StartNewTurn(CurrentTurn);
        ManagerUtility.GetManager<CgiAirlineManager>().RefreshShopListings();

        if (saveGame)
        {
            // At the starting turn the runner is not cleared, even when saving.
            if (CurrentTurn > startingTurn)
            {
                dialogueRunner.Clear();
            }
        }

        ManagerUtility.GetManager<CalendarManager>().TickDownEventCooldowns();

        ManagerUtility.GetManager<CardsForSaleManager>().ToggleDragTextOnStands(false);
        trashManager.StartNewTurn();
        ManagerUtility.GetManager<TaxManager>().StartNewTurn();
        ManagerUtility.GetManager<RankingManager>().StartNewTurn();

        // Saving comes last, so the slot records the state after every manager above has begun the
        // new turn.
        if (saveGame)
        {
            SaveGameState();
        }
    }

    /// <summary>
    /// Advances the turn counter alone, without StartNewTurn's clock reset, daily manager updates
    /// or save. Goal and price events then adjust for the skipped day.
    /// </summary>
    public void FudgeIncrementTurnForTimeSkip()
    {
        IncrementTurn();
        ManagerUtility.GetManager<GoalManager>().FudgeWeeklyGoalTurnForTimeSkip();
        ManagerUtility.GetManager<ChangeCardPriceManager>().FudgeEventsForTimeSkip();
    }

    public void IncrementTurn()
    {
        currentTurn++;
    }

    /// <summary>
    /// Builds one save slot from this class and every manager listed below, then writes it unless
    /// the build is the demo.
    /// </summary>
    public void SaveGameState()
    {
        List<PhysicalCard> cards = inventoryManager.GetPlayerCards();
        List<PhysicalCard> favouriteCards = ManagerUtility.GetManager<OwnedCardsUIManager>().FavouritedCards;
        List<PhysicalCard> cardsInBinder = inventoryManager.GetBinderCards();
        AttributeBounty[] bounties = bountyBoard.acceptedAttributeBounties.ToArray();
        Types.MailItem[] incomingMail = mailManager.GetIncomingMail().ToArray();
        Types.MailItem[] recievedMail = mailManager.GetRecievedMail().ToArray();

        List<Set> releasedSets = CardLibraryManager.GetReleasedSets();

        var m_Data = SaveUtility.GetSavedData();
        // When GetSavedData returns null, the ?. operator makes saveData null instead of throwing.
        var saveData = m_Data?.saveSlots[SceneCommunicatorUtility.currentSaveIndex];

        // An existing slot object is reused, so fields this method never assigns, such as
        // setOrder, kingOfGamesEnabled and cgiTutorialSeen, keep their stored values. A missing
        // slot, or one without a set order, is rebuilt with set ids taken in GlobalSetList order.
        if (saveData == null || saveData.setOrder == null)
        {
            saveData = new SaveUtility.SaveData();

            var setOrder = CardLibraryManager.GlobalSetList;
            List<int> ids = new List<int>();
            foreach (var set in setOrder)
            {
                ids.Add(set.id);
            }

            saveData.setOrder = ids.ToArray();
        }

        saveData.saveSlotIndex = SceneCommunicatorUtility.currentSaveIndex;
        // LoadGame subtracts the 1 again, so a save made on turn 5 stores 6 and reloads as turn 5.
        saveData.gameTurn = CurrentTurn + 1; //current turn starts at 0
        // Stored as float. LoadGame rounds it back to five cents through decimal, which absorbs
        // float drift.
        saveData.balance = (float)inventoryManager.GetBalance();
        saveData.reputation = ManagerUtility.GetManager<ReputationManager>().GetReputation();
        saveData.reputationBracket = ManagerUtility.GetManager<ReputationManager>().GetCurrentBracket().bracketName;
        // These arrays are only sized here. The loops further down fill them in the same order as
        // the source lists.
        saveData.ownedCards = new SavedPhysicalCard[cards.Count];
        saveData.favouriteCards = new SavedPhysicalCard[favouriteCards.Count];
        saveData.binderCards = new SavedPhysicalCard[cardsInBinder.Count];
        saveData.requests = bounties;
        saveData.incomingMail = incomingMail;
        saveData.recievedMail = recievedMail;
        saveData.cardPrices = CardPriceManager.GetCardPrices();
        // Filled below from releasedSets; LoadGame re-releases each id in this order.
        saveData.releasedSetIds = new int[releasedSets.Count];
        saveData.upcomingTournament = tournamentManager.GetUpcomingTournament();
        saveData.upcomingBoosterDraftTurn = ManagerUtility.GetManager<BoosterDraftManager>().UpcomingBoosterDraftTurn;
        saveData.upcomingBoosterDraftSet = ManagerUtility.GetManager<BoosterDraftManager>().UpcomingBoosterDraftSet;
        saveData.lastBoosterDraftSetId = ManagerUtility.GetManager<BoosterDraftManager>().lastBoosterDraftSetId;
        saveData.upcomingClearanceSaleTurn = ManagerUtility.GetManager<ClearanceSaleManager>().UpcomingClearanceSaleTurn;
        saveData.upcomingClearanceSaleNCards = ManagerUtility.GetManager<ClearanceSaleManager>().nCardsSoldAtUpcomingClearanceSale;
        saveData.nextSetReleaseIndex = setReleaseManagers.NextSetReleaseIndex;
        saveData.currentWeeklyGoal = goalManager.GetWeeklyGoalDto();
        saveData.cardPriceChanges = ManagerUtility.GetManager<ChangeCardPriceManager>().GetCardPriceChangesForSaveFile();
        saveData.cardPriceEvents = CardPriceManager.GetOrderedPriceEvents().ToArray();
        saveData.ownedDecorations = ManagerUtility.GetManager<DecorationManager>().GetOwnedDecorations();
        saveData.decorationsUnlocked = ManagerUtility.GetManager<DecorationManager>().GetDecorationsUnlocked();
        saveData.requestsUnlocked = ManagerUtility.GetManager<BountyBoard>().RequestsUnlocked;
        saveData.bargainBinUnlocked = ManagerUtility.GetManager<BargainBinManager>().BargainBinUnlocked;
        saveData.magazineUnlocked = ManagerUtility.GetManager<MagazineManager>().MagazineUnlocked;
        saveData.showMagazineStack = ManagerUtility.GetManager<MagazineManager>().ShowMagazineStack;
        saveData.birdInStore = ManagerUtility.GetManager<GuiseppeManager>().BirdInStore;
        saveData.giuseppeServingOnWeekends = ManagerUtility.GetManager<GiuseppeHumanManager>().HumanGiuseppeActive;
        saveData.tagsUnlocked = ManagerUtility.GetManager<TagManager>().TagsUnlocked;
        saveData.binderUnlocked = ManagerUtility.GetManager<CardBinderManager>().BinderUnlocked;
        saveData.allCardsCollected = ManagerUtility.GetManager<CardBinderManager>().AllCardsCollected;
        saveData.collectionUnlocked = ManagerUtility.GetManager<OwnedCardsUIManager>().CollectionUnlocked;
        saveData.trendingUnlocked = ManagerUtility.GetManager<TrendManager>().TrendingUnlocked;
        saveData.twitterUnlocked = ManagerUtility.GetManager<NewsManager>().TwitterUnlocked;
        saveData.twitterTournamentEventsUnlocked = ManagerUtility.GetManager<NewsManager>().TwitterTournamentEventsUnlocked;
        saveData.boosterDraftUnlocked = ManagerUtility.GetManager<BoosterDraftManager>().BoosterDraftUnlocked;
        saveData.boosterDraftOccurred = ManagerUtility.GetManager<BoosterDraftManager>().BoosterDraftOccurred;
        saveData.clearanceSaleUnlocked = ManagerUtility.GetManager<ClearanceSaleManager>().ClearanceSaleUnlocked;
        saveData.tournamentsUnlocked = ManagerUtility.GetManager<TournamentManager>().TournamentsUnlocked;
        saveData.calendarUnlocked = ManagerUtility.GetManager<CalendarManager>().CalendarUnlocked;
        saveData.setReleasesUnlocked = ManagerUtility.GetManager<SetReleaseManagers>().SetReleasesUnlocked;
        saveData.savedNpcs = ManagerUtility.GetManager<NPCUtility>().GetSavedNpcs();
        saveData.legendaryCards = ManagerUtility.GetManager<LegendaryCardManager>().legendaryCards.ToArray();
        saveData.declanDayIndex = ManagerUtility.GetManager<GoalManager>().DeclanDayIndex;
        saveData.nextDayForRushHour = ManagerUtility.GetManager<RushHourManager>().NextDayForRushHour;
        saveData.NTipsSeen = ManagerUtility.GetManager<GameTipsManager>().NTipsSeen;
        saveData.nNewsEventsSeen = ManagerUtility.GetManager<ChangeCardPriceManager>().NSeenEvents;
        saveData.nTradesCompleted = ManagerUtility.GetManager<LegendaryCardManager>().TradesCompleted;
        saveData.currentTrends = ManagerUtility.GetManager<TrendManager>().CurrentTrends.ToArray();
        saveData.currentBanlist = BanlistUtility.Banlist.ToArray();
        saveData.trendingEventOccurred = ManagerUtility.GetManager<TrendManager>().TrendingEventOccurred;
        saveData.generouslyFilledRequest = ManagerUtility.GetManager<BountyBoard>().generouslyFilledRequest;
        saveData.beachSceneCount = ManagerUtility.GetManager<BeachSceneManager>().beachSceneCount;
        saveData.currentPassingRankStreak = ManagerUtility.GetManager<RankingManager>().CurrentPassingRankStreak;
        saveData.longestPassingRankStreak = ManagerUtility.GetManager<RankingManager>().LongestPassingRankStreak;
        saveData.daysSinceBeachScene = ManagerUtility.GetManager<BeachSceneManager>().daysSinceBeachScene;
        // Each save replaces this with a fresh, empty object, whatever the reused slot held
        // before.
        saveData.cardGameIslandSavedState = new CardGameIslandSavedState();
        saveData.currentTaxPeriod = ManagerUtility.GetManager<TaxManager>().CurrentTaxPeriod;
        saveData.turnRanks = ManagerUtility.GetManager<RankingManager>().TurnRanks.ToArray();

        // Only cards currently in the sale listings get a displayIndex. LoadGame puts a card back
        // on display only when that index is above -1.
        for (int i = 0; i < cards.Count; i++)
        {
            saveData.ownedCards[i] = new SavedPhysicalCard(cards[i]);
            if (cardsForSaleManager.CardInListings(cards[i]))
            {
                saveData.ownedCards[i].displayIndex = cardsForSaleManager.GetCardDisplayIndex(cards[i]);
            }
        }
        for (int i = 0; i < favouriteCards.Count; i++)
        {
            saveData.favouriteCards[i] = new SavedPhysicalCard(favouriteCards[i]);
        }
        for (int i = 0; i < cardsInBinder.Count; i++)
        {
            saveData.binderCards[i] = new SavedPhysicalCard(cardsInBinder[i]);
        }
        for (int i = 0; i < releasedSets.Count; i++)
        {
            saveData.releasedSetIds[i] = releasedSets[i].id;
        }

        saveData.ownedTags = ManagerUtility.GetManager<TagManager>().GetOwnedTags().ToArray();
        saveData.cardsOnStands = ManagerUtility.GetManager<CardsForSaleManager>().GetSavedCardStands();

        // Card and booster ads from the marketplace are merged with the decoration listings into
        // one array. LoadGame sorts them back apart by ad type.
        saveData.marketplaceListings = ManagerUtility.GetManager<MarketplaceManager>().listedAds.Where(l => l.IsCardAd() || l.IsBoosterAd())
            .Concat(ManagerUtility.GetManager<DecorationManager>().MarketplaceDecorations).ToArray();

        // In the demo build the slot is fully assembled but never written.
        if (EnvironmentUtility.environment != EnvironmentUtility.Environment.Demo)
        {
            SaveUtility.SaveGame(saveData);
        }
    }

    /// <summary>
    /// The clock only ticks while the global game state is Gameplay, so other game states freeze
    /// the day without touching the pause flags.
    /// </summary>
    private void Update()
    {
        if (GameStateManager.gameState != GameStateManager.GameState.Gameplay)
        {
            return;
        }

        IncrementGameTime();
    }

    /// <summary>
    /// Per-frame day driver. The clock, lighting, crickets and bounty reminders only move while
    /// shopTimer is below its budget. The Morning-to-OpenShop switch and the close check, however,
    /// keep running every frame until the state becomes Evening.
    /// </summary>
    public void IncrementGameTime()
    {
        if (!pauseTimeForStates && !pauseTimeForTutorial && turnState != TurnState.Evening)
        {
            // Read before this frame's increment, so lighting, crickets and the opening check all
            // see the hour the frame started at.
            var currentHour = clockAnimator.m_customTime.Hours;

            if (shopTimer < shopOpenTimeMax)
            {
                var deltaTime = Time.deltaTime;

                // Sets the Morning pace. Outside debug, turn 1 runs at normal speed, while later
                // turns and every debug turn run at 0.3. At 60 fps that adds about 0.005 s per
                // frame instead of 0.0167. speedUpMorningTime triples the pace instead.
                if (turnState == TurnState.Morning && !ignoreSlowMorningTime)
                {
                    if (speedUpMorningTime)
                    {
                        float multiplier = 3f;

                        deltaTime *= multiplier;
                    }
                    else if (EnvironmentUtility.environment == EnvironmentUtility.Environment.Debug ||
                             CurrentTurn != startingTurn)
                    {
                        float multiplier = 0.3f;

                        deltaTime *= multiplier;
                    }
                }
                
                // shopTimer takes the scaled delta, so a slowed morning also uses up the day's
                // budget more slowly.
                shopTimer += deltaTime;

                clockAnimator.IncrementGameTime(deltaTime);

                HandleShopLighting(currentHour);

                if(!cricketsPlaying && currentHour > 17)
                {
                    audioManager.PlayGlobalSound("Crickets");
                    cricketsPlaying = true;
                }

                // Runs only while the budget lasts, and counts unscaled Time.deltaTime.
                CheckIfNeedingToTriggerBountyNotification();
            }
            
            // If shopTimer runs out before 9:00, the clock stops below this hour. The close check
            // can then move the day straight from Morning to Evening without passing through
            // OpenShop.
            if (turnState == TurnState.Morning &&
                currentHour >= shopOpenHour)
            {
                if (!doorClockManager.doorOpen)
                {
                    doorClockManager.OpenDoor();
                }

                turnState = TurnState.OpenShop;
            }

            CheckIfNeedingToCloseShop();
        }
    }

    /// <summary>
    /// The counter resets whenever it passes 30 s, even with no accepted bounties, so an empty
    /// board waits a full interval again before the next check. The comparison is strict, so
    /// exactly 30 s does not fire.
    /// </summary>
    private void CheckIfNeedingToTriggerBountyNotification()
    {
        const float notificationTime = 30;
        
        lastBountyNotificationTime += Time.deltaTime;

        if (lastBountyNotificationTime > notificationTime)
        {
            ResetBountyNotificationTime();

            if (bountyBoard.acceptedAttributeBounties.Count == 0)
            {
                return;
            }
            
            bountyBoard.TriggerBountyNotification();
        }
    }

    /// <summary>
    /// Public, so other code can restart the 30 s wait.
    /// </summary>
    public void ResetBountyNotificationTime()
    {
        lastBountyNotificationTime = 0;
    }

    /// <summary>
    /// Receives the frame-start hour as a float, because the clock's Hours field holds float values
    /// such as turnStartHour.
    /// </summary>
    private void HandleShopLighting(float dayHours)
    {
        lightingManager.AnimateLight(dayHours);
    }

    public TurnState GetTurnState()
    {
        return turnState;
    }

    /// <summary>
    /// Entry sequence for a session, and the order matters. LockMechanics sets every unlock flag to
    /// the debug default before LoadGame overwrites them from the save. StartNewTurn(false) runs
    /// before the load or new-game step, which then replaces the turn it produced. The UI switch at
    /// the end replaces the RoomState switch made inside StartTurnInRoom.
    /// </summary>
    public void StartGame()
    {
        dialogueRunner = ManagerUtility.GetManager<DialogueRunner>();
        bountyBoard = ManagerUtility.GetManager<BountyBoard>();
        lightingManager = ManagerUtility.GetManager<LightingManager>();
        audioManager = ManagerUtility.GetManager<AudioManager>();
        var uiStateManager = ManagerUtility.GetManager<UIStateManager>();

        // The blackout starts halfway with both texts empty and the traffic icon hidden.
        ManagerUtility.GetManager<ScreenBlackoutManager>().StartBlackoutHalfway();
        ManagerUtility.GetManager<ScreenBlackoutManager>().SetPrimaryText("");
        ManagerUtility.GetManager<ScreenBlackoutManager>().trafficIcon.gameObject.SetActive(false);
        ManagerUtility.GetManager<ScreenBlackoutManager>().SetSecondaryText("");


        // Clears the notification for every UIStateType value, so no badge carries over into the
        // new session.
        foreach (UIStateManager.UIStateType state in System.Enum.GetValues(typeof(UIStateManager.UIStateType)))
        {
            uiStateManager.ToggleNotificationForState(state, false);
        }

        mailManagerGO.GetComponent<MailManager>().TriggerMailEvent(false);

        bountyBoard.TogglePhoneNotification(false);

        LockMechanics();

        // Moves currentTurn from 0 to 1 and resets the clock. No save is written, and the load or
        // new-game step below sets the turn afterwards.
        StartNewTurn(false);

        if (SceneCommunicatorUtility.continueGame)
        {
            LoadGame();
        }
        else
        {
            StartNewGame();
        }

        // Day events and weather are built only after loading, so they use the turn restored from
        // the save.
        ManagerUtility.GetManager<DayEventManager>().CreateEventsForDay(CurrentTurn);

        weatherManager.SetUpWeatherForDay(CurrentTurn, true);

        StartTurnInRoom();

        if (EnvironmentUtility.environment == EnvironmentUtility.Environment.Debug)
        {
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        }
        else
        {
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.MorningShopExteriorState);
        }
    }
    
    /// <summary>
    /// Scales one day's length. shopOpenTimeMax becomes 90 / speed, and the clock's timeAmplifier
    /// becomes 39600 / shopOpenTimeMax. Speed 1 gives 90 s and 440, and speed 2 gives 45 s and 880.
    /// A speed of 0 makes shopOpenTimeMax positive infinity, so shopTimer never reaches it, and
    /// sets timeAmplifier to 0.
    /// </summary>
    public void SetTodaysSpeed(float speed)
    {
        shopOpenTimeMax = defaultShopOpenTimeMax / speed;
        clockAnimator.timeAmplifier = 39600 / shopOpenTimeMax;
    }

    /// <summary>
    /// Gives every flag listed the same value: true in debug builds, false otherwise. LoadGame
    /// later replaces these values for continued games.
    /// </summary>
    private void LockMechanics()
    {
        bool unlockMechanics = UnlockAllMechanics();

        ManagerUtility.GetManager<TagManager>().ToggleTagsUnlocked(unlockMechanics);

        ManagerUtility.GetManager<DecorationManager>().SetDecorationsUnlocked(unlockMechanics);

        ManagerUtility.GetManager<NewsManager>().TwitterUnlocked = unlockMechanics;

        ManagerUtility.GetManager<NewsManager>().TwitterTournamentEventsUnlocked = unlockMechanics;

        ManagerUtility.GetManager<MagazineManager>().MagazineUnlocked = unlockMechanics;

        ManagerUtility.GetManager<CardBinderManager>().BinderUnlocked = unlockMechanics;

        ManagerUtility.GetManager<BountyBoard>().RequestsUnlocked = unlockMechanics;

        ManagerUtility.GetManager<SetReleaseManagers>().SetReleasesUnlocked = unlockMechanics;

        ManagerUtility.GetManager<BoosterDraftManager>().BoosterDraftUnlocked = unlockMechanics;

        ManagerUtility.GetManager<ClearanceSaleManager>().ClearanceSaleUnlocked = unlockMechanics;

        ManagerUtility.GetManager<TournamentManager>().TournamentsUnlocked = unlockMechanics;

        ManagerUtility.GetManager<OwnedCardsUIManager>().CollectionUnlocked = unlockMechanics;

        ManagerUtility.GetManager<CalendarManager>().CalendarUnlocked = unlockMechanics;

        ManagerUtility.GetManager<TrendManager>().TrendingUnlocked = unlockMechanics;
    }

    /// <summary>
    /// True only in the Debug environment.
    /// </summary>
    public static bool UnlockAllMechanics()
    {
        return EnvironmentUtility.environment == EnvironmentUtility.Environment.Debug;
    }
    
    /// <summary>
    /// Sets up a fresh game: the turn goes back to startingTurn, and the starting inventory,
    /// reputation, tags and trash are created. The set release order is the id order of
    /// GlobalSetList.
    /// </summary>
    private void StartNewGame()
    {
        currentTurn = startingTurn;

        inventoryManager.StartNewGame();

        ManagerUtility.GetManager<ReputationManager>().SetStartingReputation();

        ManagerUtility.GetManager<TagManager>().AddStartingTags();

        ManagerUtility.GetManager<TrashManager>().StartGame();

        List<int> setOrder = new List<int>();
        foreach(var set in CardLibraryManager.GlobalSetList)
        {
            setOrder.Add(set.id);
        }
        ManagerUtility.GetManager<SetReleaseManagers>().SetSetOrder(setOrder);

        if (EnvironmentUtility.environment == EnvironmentUtility.Environment.Debug)
        {
            // Debug builds force a Declan visit on the first day.
            ManagerUtility.GetManager<WeekManager>().ForceDeclanToday();
        }

        // King of Games is started only when the scene communicator enabled it for this session.
        if (SceneCommunicatorUtility.kingOfGamesEnabled)
        {
            ManagerUtility.GetManager<KingOfGamesManager>().StartKingOfGamesForTheFirstTime();
        }
    }

    /// <summary>
    /// Restores a slot written by SaveGameState, reading the same slot index. Most fields are
    /// applied directly. setOrder, the two legendary island lists and turnRanks are checked for
    /// null: a null set order falls back to global order, and the other three leave the manager's
    /// current value.
    /// </summary>
    private void LoadGame()
    {
        var saveData = GetSavedData().saveSlots[SceneCommunicatorUtility.currentSaveIndex];

        // Keeps the saved order and appends any set ids the save lacks. For example, saved [3,1]
        // with global [1,2,3] becomes [3,1,2]. A null order becomes plain global order.
        List<int> sets = new List<int>(saveData.setOrder ?? new int[0]);
        foreach (var set in CardLibraryManager.GlobalSetList)
        {
            if (!sets.Contains(set.id))
            {
                sets.Add(set.id);
            }
        }
        setReleaseManagers.SetSetOrder(sets.ToList());

        // Reverses the +1 applied when saving.
        currentTurn = saveData.gameTurn-1;
        inventoryManager.SetBalance(MathUtilities.RoundToFiveCents((decimal)saveData.balance));
        ManagerUtility.GetManager<ReputationManager>().SetReputation(saveData.reputation);

        var uiManager = ManagerUtility.GetManager<OwnedCardsUIManager>();

        // Each owned card is rebuilt and added to inventory, placed on its stand when displayIndex
        // is above -1, and then passed to FocussedCard with the UI manager.
        foreach (var savedCard in saveData.ownedCards)
        {
            PhysicalCard card = LoadCard(savedCard);
            inventoryManager.AddCardToInventory(card, false, true);
            if (savedCard.displayIndex > -1)
            {
                cardsForSaleManager.AddCardToDisplay(card, savedCard.displayIndex);
            }
            uiManager.FocussedCard(card, true);

        }

        // Favourites are rebuilt with their own LoadCard calls rather than matched against the
        // owned cards loaded above.
        foreach (var savedCard in saveData.favouriteCards)
        {
            PhysicalCard card = LoadCard(savedCard);
            uiManager.FavouritedCards.Add(card);
        }

        foreach (var setId in saveData.releasedSetIds)
        {
            CardLibraryManager.ReleaseSet(setId);
        }

        // The binder contents are replaced in one call with the full rebuilt list.
        List<PhysicalCard> cardsInBinder = new List<PhysicalCard>();
        foreach (var savedCard in saveData.binderCards)
        {
            cardsInBinder.Add(LoadCard(savedCard));
        }
        inventoryManager.SetBinderCards(cardsInBinder);

        foreach (var mail in saveData.incomingMail)
        {
            mailManager.AddMail(mail);
        }

        foreach (var mail in saveData.recievedMail)
        {
            mailManager.AddToRecievedMail(mail);
        }

        for (int i = 0; i < saveData.requests.Length; i++)
        {
            bountyBoard.AddBounty(saveData.requests[i]);
        }

        // Both listing collections are replaced with empty lists first, so the loop below fills
        // them only with saved listings.
        ManagerUtility.GetManager<MarketplaceManager>().listedAds = new List<MarketplaceListing>();
        ManagerUtility.GetManager<DecorationManager>().MarketplaceDecorations = new List<MarketplaceListing>();

        for (int i = 0; i < saveData.marketplaceListings.Length; i++)
        {
            var listing = saveData.marketplaceListings[i];

            if (listing.IsCardAd() || listing.IsBoosterAd())
            {
                ManagerUtility.GetManager<MarketplaceManager>().listedAds.Add(listing);
            }
            else if (listing.IsDecorationAd())
            {
                ManagerUtility.GetManager<DecorationManager>().MarketplaceDecorations.Add(listing);
            }
            else
            {
                // A listing that is neither a card, booster nor decoration ad is logged and
                // dropped.
                Debug.LogError("Marketplace listing loading incorrectly");
            }
        }

        ManagerUtility.GetManager<LegendaryCardManager>().legendaryCards =
            saveData.legendaryCards.ToList();
        // Runs after the legendary list is assigned, so the shop reflects the loaded cards.
        ManagerUtility.GetManager<LegendaryCardManager>().UpdateLegendariesInShop();

        if (saveData.legendariesUsedToCompleteIsland != null)
        {
            ManagerUtility.GetManager<LegendaryCardManager>().LegendariesUsedToCompleteCgi =
                saveData.legendariesUsedToCompleteIsland.ToList();
        }

        if (saveData.legendariesBroughtToIsland != null)
        {
            ManagerUtility.GetManager<CgiLegendaryCardManager>().legendariesBroughtToCgi =
                saveData.legendariesBroughtToIsland.ToList();
        }

        ManagerUtility.GetManager<TrendManager>().CurrentTrends =
            saveData.currentTrends.ToList();

        BanlistUtility.LoadBanlist(saveData.currentBanlist);

        ManagerUtility.GetManager<NPCUtility>().LoadSavedNpcs(saveData.savedNpcs);
            
        ManagerUtility.GetManager<DecorationManager>().LoadOwnedDecorations(saveData.ownedDecorations);

        ManagerUtility.GetManager<DecorationManager>().SetDecorationsUnlocked(saveData.decorationsUnlocked);

        ManagerUtility.GetManager<BountyBoard>().RequestsUnlocked = saveData.requestsUnlocked;

        ManagerUtility.GetManager<BargainBinManager>().BargainBinUnlocked = saveData.bargainBinUnlocked;

        ManagerUtility.GetManager<GuiseppeManager>().BirdInStore = saveData.birdInStore;

        ManagerUtility.GetManager<RushHourManager>().NextDayForRushHour = saveData.nextDayForRushHour;

        ManagerUtility.GetManager<BountyBoard>().generouslyFilledRequest = saveData.generouslyFilledRequest;

        ManagerUtility.GetManager<LegendaryCardManager>().TradesCompleted = saveData.nTradesCompleted;
            
        ManagerUtility.GetManager<GameTipsManager>().NTipsSeen = saveData.NTipsSeen;

        ManagerUtility.GetManager<ChangeCardPriceManager>().NSeenEvents = saveData.nNewsEventsSeen;

        ManagerUtility.GetManager<GiuseppeHumanManager>().HumanGiuseppeActive = saveData.giuseppeServingOnWeekends;

        ManagerUtility.GetManager<CgiLegendaryCardManager>().showLegendarySelectorScreen =
            saveData.cgiTutorialSeen;

        ManagerUtility.GetManager<TagManager>().ToggleTagsUnlocked(saveData.tagsUnlocked);

        ManagerUtility.GetManager<CardBinderManager>().BinderUnlocked = saveData.binderUnlocked;

        ManagerUtility.GetManager<CardBinderManager>().AllCardsCollected = saveData.allCardsCollected;

        ManagerUtility.GetManager<OwnedCardsUIManager>().CollectionUnlocked = saveData.collectionUnlocked;

        ManagerUtility.GetManager<CalendarManager>().CalendarUnlocked = saveData.calendarUnlocked;

        ManagerUtility.GetManager<TrendManager>().TrendingUnlocked = saveData.trendingUnlocked;

        ManagerUtility.GetManager<TrendManager>().TrendingEventOccurred = saveData.trendingEventOccurred;

        ManagerUtility.GetManager<NewsManager>().TwitterUnlocked = saveData.twitterUnlocked;

        ManagerUtility.GetManager<NewsManager>().TwitterTournamentEventsUnlocked = saveData.twitterTournamentEventsUnlocked;

        ManagerUtility.GetManager<SetReleaseManagers>().SetReleasesUnlocked = saveData.setReleasesUnlocked;

        ManagerUtility.GetManager<MagazineManager>().MagazineUnlocked = saveData.magazineUnlocked;

        ManagerUtility.GetManager<MagazineManager>().ShowMagazineStack = saveData.showMagazineStack;

        ManagerUtility.GetManager<BoosterDraftManager>().BoosterDraftUnlocked = saveData.boosterDraftUnlocked;

        ManagerUtility.GetManager<BoosterDraftManager>().BoosterDraftOccurred = saveData.boosterDraftOccurred;

        ManagerUtility.GetManager<ClearanceSaleManager>().ClearanceSaleUnlocked = saveData.clearanceSaleUnlocked;

        ManagerUtility.GetManager<TournamentManager>().TournamentsUnlocked = saveData.tournamentsUnlocked;

        tournamentManager.SetUpcomingTournament(saveData.upcomingTournament);

        ManagerUtility.GetManager<BoosterDraftManager>().UpcomingBoosterDraftTurn = saveData.upcomingBoosterDraftTurn;

        ManagerUtility.GetManager<BoosterDraftManager>().UpcomingBoosterDraftSet = saveData.upcomingBoosterDraftSet;

        ManagerUtility.GetManager<BoosterDraftManager>().lastBoosterDraftSetId = saveData.lastBoosterDraftSetId;

        ManagerUtility.GetManager<ClearanceSaleManager>().UpcomingClearanceSaleTurn = saveData.upcomingClearanceSaleTurn;

        ManagerUtility.GetManager<ClearanceSaleManager>().nCardsSoldAtUpcomingClearanceSale = saveData.upcomingClearanceSaleNCards;

        ManagerUtility.GetManager<BeachSceneManager>().beachSceneCount = saveData.beachSceneCount;

        ManagerUtility.GetManager<BeachSceneManager>().daysSinceBeachScene = saveData.daysSinceBeachScene;

        if (saveData.turnRanks != null)
        {
            ManagerUtility.GetManager<RankingManager>().TurnRanks = saveData.turnRanks.ToList();
        }

        CardPriceManager.LoadCardPrices(saveData.cardPrices);

        CardPriceManager.SetCardPriceEvents(saveData.cardPriceEvents.ToList());

        setReleaseManagers.NextSetReleaseIndex = saveData.nextSetReleaseIndex;

        ManagerUtility.GetManager<ChangeCardPriceManager>().LoadCardPriceChanges(saveData.cardPriceChanges);

        // Tax period and rank streaks are restored only if the save had King of Games on.
        // Otherwise those saved fields are ignored.
        if (saveData.kingOfGamesEnabled)
        {
            ManagerUtility.GetManager<TaxManager>().LoadTaxPeriod(saveData.currentTaxPeriod);
            ManagerUtility.GetManager<RankingManager>().CurrentPassingRankStreak = saveData.currentPassingRankStreak;
            ManagerUtility.GetManager<RankingManager>().LongestPassingRankStreak = saveData.longestPassingRankStreak;
        }
        else
        {
            if (SceneCommunicatorUtility.kingOfGamesEnabled)
            {
                // turn king of games on if it was off (allows toggling from main menu)
                ManagerUtility.GetManager<KingOfGamesManager>().StartKingOfGamesForTheFirstTime();
            }
        }

        // Tags are re-added one at a time through ModifyOwnedTags with true.
        for (int i = 0; i < saveData.ownedTags.Length; i++)
        {
            ManagerUtility.GetManager<TagManager>()
                .ModifyOwnedTags(saveData.ownedTags[i], true);
        }

        ManagerUtility.GetManager<CardsForSaleManager>().LoadSavedCardStands(saveData.cardsOnStands);
        
        goalManager.LoadWeeklyGoal(saveData.currentWeeklyGoal);

        ManagerUtility.GetManager<GoalManager>().DeclanDayIndex = saveData.declanDayIndex;
        // Marks only the day whose index equals declanDayIndex. An index outside 0 to
        // days.Count-1, such as -1, leaves every day unmarked.
        for (int i = 0; i < ManagerUtility.GetManager<WeekManager>().days.Count; i++)
        {
            ManagerUtility.GetManager<WeekManager>().days[i].declanVisitDay = (saveData.declanDayIndex == i);
        }

        // Called with the loaded turn. The StartNewTurn in StartGame had already called it with
        // turn 1.
        ManagerUtility.GetManager<MagazineManager>().StartNewTurn(currentTurn);
    }

    /// <summary>
    /// Locks the clock as a focus target, then triples the pace of the rest of the morning through
    /// speedUpMorningTime.
    /// </summary>
    public void SpeedUpMorningTime()
    {
        ManagerUtility.GetManager<RoomFocusManager>().ToggleFocussableObject(false, RoomFocusManager.FocussableObjectType.Clock);
        speedUpMorningTime = true;
    }

    /// <summary>
    /// Puts the player in the room at the start of a day. It sets the clock to 7:00, applies any
    /// day speed override, restarts goals for the turn, and switches to RoomState either at once or
    /// after uiStateChangeDelay seconds. Setting turnState to Morning is what lets
    /// IncrementGameTime run again. shopTimer is not reset here; ResetTimeForDay in StartNewTurn
    /// does that.
    /// </summary>
    public void StartTurnInRoom(float uiStateChangeDelay = 0)
    {
        clockAnimator.m_customTime.Hours = turnStartHour;
        clockAnimator.m_customTime.Minutes = 0;
        // A zero increment pushes the new 7:00 to the clock without moving time.
        clockAnimator.IncrementGameTime(0);

        ManagerUtility.GetManager<DayEventManager>().CheckDaySpeedOverride(CurrentTurn);

        goalManager.StartTurn(CurrentTurn);

        ManagerUtility.GetManager<RadioMusicManager>().SwitchStation();

        ManagerUtility.GetManager<RadioMusicManager>().ToggleRadioFade(true);

        if (uiStateChangeDelay == 0)
        {
            ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        }
        else
        {
            TimerUtility.AddTimer(uiStateChangeDelay, () =>
            {
                ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
            });
        }

        UpdateTurnUI();

        turnState = TurnState.Morning;

        lightingManager.StartDay();

        // The clock is focusable on every turn except turn 1 outside debug builds. The door starts
        // locked as a focus target.
        bool unlockClock = true;
        if (EnvironmentUtility.environment != EnvironmentUtility.Environment.Debug)
        {
            if (ManagerUtility.GetManager<GameTurnManager>().CurrentTurn == 1)
            {
                unlockClock = false;
            }
        }

        ManagerUtility.GetManager<RoomFocusManager>().ToggleFocussableObject(unlockClock, RoomFocusManager.FocussableObjectType.Clock);
        ManagerUtility.GetManager<RoomFocusManager>().ToggleFocussableObject(false, RoomFocusManager.FocussableObjectType.Door);

        // On turn 1 outside debug, time stands still until TogglePauseTimeForTutorial(false) is
        // called.
        if (CurrentTurn == 1 && EnvironmentUtility.environment != EnvironmentUtility.Environment.Debug)
        {
            TogglePauseTimeForTutorial(true);
        }

        ManagerUtility.GetManager<GiuseppeHumanManager>().CheckIfGiuseppeServing();

        // Once the switch to RoomState completes, a 1.5 s timer checks for start-of-turn letters.
        // CurrentTurn is read when that timer fires, not when the callback is built.
        UnityEvent finishedCB = new UnityEvent();
        finishedCB.AddListener(() =>
        {
            TimerUtility.AddTimer(new TimerUtility.Timer(1.5f, () =>
            {
                ManagerUtility.GetManager<LetterManager>().CheckForStartOfTurnLetters(CurrentTurn);
            }));
        });

        ManagerUtility.GetManager<UIStateManager>().SetStateChangeCallback(new List<UnityEvent>
            {finishedCB}, UIStateManager.UIStateType.RoomState);
        
        ManagerUtility.GetManager<KingOfGamesManager>().AdjustDailyRepForKingOfGames();
    }

    /// <summary>
    /// Closing needs all of the following: shopTimer at its budget, an empty store, and, outside
    /// debug, no Giuseppe dialogue ready and no ringing phone. It checks neither turnState nor the
    /// clock hour. Reaching Evening stops IncrementGameTime and clears ignoreSlowMorningTime for
    /// the next day.
    /// </summary>
    public void CheckIfNeedingToCloseShop()
    {
        if (shopTimer >= shopOpenTimeMax &&
            ManagerUtility.GetManager<CustomerManager>().GetCustomersInStore().Count == 0)
        {
            if (EnvironmentUtility.environment == EnvironmentUtility.Environment.Debug||
                (!ManagerUtility.GetManager<GuiseppeManager>().DialogueReady &&
                 !ManagerUtility.GetManager<BountyBoard>().phoneRinging))
            {
                turnState = TurnState.Evening;
                ignoreSlowMorningTime = false;
                doorClockManager.CloseDoor();
            }
        }
    }

    /// <summary>
    /// Returns only the Hours part of the clock, without minutes.
    /// </summary>
    public float GetCurrentTime()
    {
        return clockAnimator.m_customTime.Hours;
    }

    public float GetShopCloseHour()
    {
        return shopCloseHour;
    }

    public float GetShopOpenHour()
    {
        return shopOpenHour;
    }

    public float GetTurnStartHour()
    {
        return turnStartHour;
    }

    public void TogglePauseTimeForStates(bool toggle)
    {
        pauseTimeForStates = toggle;
    }

    public void TogglePauseTimeForTutorial(bool toggle)
    {
        pauseTimeForTutorial = toggle;
    }

    /// <summary>
    /// Reports only the states pause; the tutorial pause is not included.
    /// </summary>
    public bool GetPausedTime()
    {
        return pauseTimeForStates;
    }

    /// <summary>
    /// Gives the day a fresh budget and sets the clock to 7:00:00, the same hour as turnStartHour.
    /// Unlike StartTurnInRoom, it also zeroes the seconds.
    /// </summary>
    public void ResetTimeForDay()
    {
        shopTimer = 0;

        clockAnimator.m_customTime.Hours = 7;
        clockAnimator.m_customTime.Minutes = 0;
        clockAnimator.m_customTime.Seconds = 0;
    }

    public void UpdateTurnUI()
    {
    }
}
