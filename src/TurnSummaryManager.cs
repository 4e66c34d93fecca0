/*
 * Runs the end-of-day summary screen and then moves the game into the next day or into a night
 * event. OnEnable closes other panels, starts the night exterior animation and sets a 2.5 second
 * timer for the first NextSummaryState call, which is made with state DynamicStats. That first
 * call shows the card price panel or hands off to ShowNextSummaryType. ShowNextSummaryType chains
 * weekly goal, daily tip and optional rank steps on timers until the next button appears. A later
 * NextSummaryState call, in state StartNextTurn, picks a PostDayState, starts the screen blackout
 * and queues the halfway and end events that rebuild the room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneTix;
using KkUtilities;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.UI;

public class TurnSummaryManager : MonoBehaviour {
    public GameObject cardsForSaleManager;
    public BasicTranslation shopExteriorTranslation;
    public BasicTranslation skyTranslation;
    /// <summary>
    /// Each entry gets a starting colour opposite to its final alpha on the first run, so it always
    /// animates between visible and hidden.
    /// </summary>
    public List<UIElementAnimate> nightAnimations;
    public GameObject reputationCardParent;
    public GameObject reputationCardSecondRotationParent;
    public GameObject reputationCardFirstSide;
    public GameObject reputationCardSecondSide;
    public GameObject nextButton;
    public GameObject dailyRankParent;
    public GameObject rainParent;
    /// <summary>
    /// Reputation slots: the first bonusCustomers icons get fullPersonIcon and the rest get
    /// emptyPersonIcon in SetPostDayMessage.
    /// </summary>
    public List<Image> potentialPeopleForReputation;
    public Sprite emptyPersonIcon;
    public Sprite fullPersonIcon;

    public TextMeshProUGUI reputationCardTextFirstSide;
    public TextMeshProUGUI reputationCardTextSecondSide;
    /// <summary>
    /// Only NextSummaryState moves this forward, and it never sets it back to DynamicStats;
    /// OnEnable is what resets it for each new night.
    /// </summary>
    public StartOfTurnState state;
    public GameObject shopExterior;
    public GameObject priceChangesGo;
    public GameObject weeklyGoalGo;
    public GameObject dailyTipGo;

    //Managers
    public NotificationManager notificationManager;
    public WeatherManagers weatherManagers;
    public HarryManager harryManager;
    public BountyBoard bountyBoard;
    public ScreenBlackoutManager screenBlackoutManager;
    public DecorationSelector weeklyGoalDecoration;
    /// <summary>
    /// Localised once in Awake and reused by SetLaterThatNightMessage on every night event.
    /// </summary>
    private string laterThatNightMessage;
    /// <summary>
    /// Cursor for ShowNextSummaryType; NextSummaryState sets it to CardPriceChanges so the chain
    /// always begins with the weekly goal check.
    /// </summary>
    private TurnSummaryType lastSummaryStep;
    private ClockAnimator clockAnimator;
    private WeekManager weekManager;
    private LightingManager lightingManager;
    private SetReleaseManagers setReleaseManagers;
    private RoomStateManager roomStateManager;
    private TournamentManager tournamentManager;

    private GameTurnManager gameTurnManager;
    private PostDayState postDayState;
    public ParticleSystem fireflies;


    /// <summary>
    /// Running totals fed by the Add methods during the day and zeroed in OnDisable.
    /// </summary>
    private int cardsCollected;
    private int decorationsCollected;
    private int reputationGained;
    private decimal moneyGained;
    private float animationTimer;
    /// <summary>
    /// Set when a booster draft, set release or tournament night is queued; the next room
    /// transition then also queues ResetRoomAfterNightEvent.
    /// </summary>
    private bool nightEventOccurred;

    /// <summary>
    /// Caches the managers used across several methods; other managers are looked up through
    /// ManagerUtility at each use.
    /// </summary>
    private void Awake() {
        clockAnimator = ManagerUtility.GetManager<ClockAnimator>();
        gameTurnManager = ManagerUtility.GetManager<GameTurnManager>();
        setReleaseManagers = ManagerUtility.GetManager<SetReleaseManagers>();
        weekManager = ManagerUtility.GetManager<WeekManager>();
        lightingManager = ManagerUtility.GetManager<LightingManager>();
        tournamentManager = ManagerUtility.GetManager<TournamentManager>();
        roomStateManager = ManagerUtility.GetManager<RoomStateManager>();
        laterThatNightMessage = LocalisationUtility.GetLocalisation("Later that night...");
    }

    /// <summary>
    /// Runs each time the summary is shown, so every piece of per-night setup lives here rather
    /// than in Awake.
    /// </summary>
    private void OnEnable() {
        ManagerUtility.GetManager<ChangeCardPriceManager>().GlobalEventPriceChanges();
        ManagerUtility.GetManager<AcceptedBountiesUiManager>().ToggleBounties(false, true, true);
        ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(false, true, false, true, true);
        ManagerUtility.GetManager<TagManager>().ToggleTagMenu(false, true);
        ManagerUtility.GetManager<RoomFocusManager>().canFocusRoom = false;
        ManagerUtility.GetManager<NewsManager>().CloseTwitter(true, true);
        bountyBoard.EndDay();

        ShopExteriorAnimateStart();
        // Must be set before the 2.5 second timer fires, because that first NextSummaryState call
        // takes the DynamicStats branch.
        state = StartOfTurnState.DynamicStats;
        shopExterior.SetActive(true);
        nextButton.SetActive(false);
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Waves");

        //Destroy the old rain napkins
        foreach (Transform child in rainParent.transform) {
            Destroy(child.gameObject);
        }

        // Hides every summary panel so none from the previous night shows during the opening 2.5
        // seconds.
        DisableUiElements();
        TimerUtility.AddTimer(new(2.5f, () => {
            NextSummaryState(false);
        }));
        
        // The clearance ambience is checked against the turn that is ending, the same turn
        // DeterminePostDayState later uses.
        if (ManagerUtility.GetManager<ClearanceSaleManager>().IsClearanceSaleNight(ManagerUtility.GetManager<GameTurnManager>().CurrentTurn)) {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("ClearanceCrowdAmbienceLowPass");
        }
    }

    /// <summary>
    /// True only until the first ShopExteriorAnimateStart call, which runs the one-time animation
    /// setup.
    /// </summary>
    private bool firstInstance = true;

    private void ShopExteriorAnimateStart() {
        //In here so the animations are sorted if game is opened while the shop exterior screen is open: pretty much only a dev scenario
        if (firstInstance) {
            foreach (var animation in nightAnimations) {
                animation.Initialize();
                // A final alpha of 0 means the element fades out, so it starts opaque white; any
                // other final alpha starts it fully transparent.
                if (animation.finalColour.a == 0) {
                    animation.SetStartingColour(new(1, 1, 1, 1));
                } else {
                    animation.SetStartingColour(new(1, 1, 1, 0));
                }
            }
            // Stopping before playing restarts the firefly particles from the beginning rather
            // than leaving them running.
            fireflies.Stop();
            fireflies.Play();
            // Both translations are put at their final position once before any forward animation
            // starts from 0.
            shopExteriorTranslation.SetFinalPosition();
            skyTranslation.SetFinalPosition();
            firstInstance = false;
        }

        foreach (var animation in nightAnimations) {
            animation.StartAnimation();
        }
        shopExteriorTranslation.StartForwardAnimation(0);
        skyTranslation.StartForwardAnimation(0);
    }

    /// <summary>
    /// Adds to a running total; the four counters live only until the component is disabled.
    /// </summary>
    public void AddReputationGained(int amount) {
        reputationGained += amount;
    }

    public void AddDecorationGained() {
        decorationsCollected++;
    }

    public void AddCardCollected() {
        cardsCollected++;
    }

    public void AddMoneyGained(decimal amount) {
        moneyGained += amount;
    }

    /// <summary>
    /// Clears the day's counters so the next day starts counting from zero.
    /// </summary>
    private void OnDisable() {
        cardsCollected = 0;
        moneyGained = 0;
        reputationGained = 0;
        decorationsCollected = 0;
    }

    /// <summary>
    /// Queued as a blackout halfway event by AddRoomTransitionCallback. It runs after
    /// gameTurnManager.StartNewTurn has been called, so the weather is set up for the new day's
    /// turn.
    /// </summary>
    public void StartNewTurnHalfwayEvent() {
        harryManager.SelectHarryCostumeForDay();

        roomStateManager.ResetRoomForDay();
        lightingManager.StartDay();
        shopExterior.SetActive(false);
        gameTurnManager.ResetTimeForDay();
        weatherManagers.SetUpWeatherForDay(gameTurnManager.CurrentTurn);
        clockAnimator.IncrementGameTime(.001f);
        // Calls StartTurnInRoom on the GameTurnManager component of the parent object, not through
        // the cached reference.
        transform.parent.GetComponent<GameTurnManager>().StartTurnInRoom();
    }

    /// <summary>
    /// Queued as a blackout end event. The save notification is skipped in the Demo environment.
    /// </summary>
    public void StartOfDayEvents() {
        if (EnvironmentUtility.environment != EnvironmentUtility.Environment.Demo) {
            notificationManager.ShowMiniNotification(LocalisationUtility.GetLocalisation("Game saved..."));
        }
    }


    /// <summary>
    /// Queued after StartNewTurnHalfwayEvent only when the previous night had an event: it makes
    /// room objects focusable again but keeps the door unfocusable.
    /// </summary>
    public void ResetRoomAfterNightEvent() {
        ManagerUtility.GetManager<RoomStateManager>().ToggleRoomFocussables(true);
        ManagerUtility.GetManager<RoomFocusManager>().ToggleFocussableObject(false, RoomFocusManager.FocussableObjectType.Door);
    }

    /// <summary>
    /// Halfway event for tournament nights; the shop exterior is hidden before the UI switches to
    /// the tournament state.
    /// </summary>
    public void StartTournamentHalfway() {
        shopExterior.SetActive(false);
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.TournamentState);
        tournamentManager.StartTournamentInRoom();
    }

    /// <summary>
    /// Set release only hides the exterior here; the room is prepared in NextSummaryState and the
    /// release starts as a blackout end event.
    /// </summary>
    public void StartSetReleaseHalfway() {
        shopExterior.SetActive(false);
    }

    public void StartBoosterDraftHalfway() {
        shopExterior.SetActive(false);
        ManagerUtility.GetManager<BoosterDraftManager>().StartBoosterDraft();
    }

    /// <summary>
    /// Advances the two-step summary; it returns true only from the StartNextTurn step, and
    /// forceTurnEnd skips every night event and starts the next day.
    /// </summary>
    public bool NextSummaryState(bool forceTurnEnd) {
        var finishedSequence = false;
        DisableUiElements();

        switch (state) {
            case StartOfTurnState.DynamicStats:
                state = StartOfTurnState.StartNextTurn;
                ClearEndOfDayMessage();

                var cardsWithPriceChange = CardPriceManager.GetTodaysChangedEvents();
                var playerCards = ManagerUtility.GetManager<InventoryManager>().GetPlayerCards();
                // Reset here so that ShowNextSummaryType, called directly or later, starts from
                // the weekly goal check.
                lastSummaryStep = TurnSummaryType.CardPriceChanges;
                // The panel opens only if some changed price refers to a card the player owns; for
                // example, a change to card id 7 shows it only when the inventory holds id 7,
                // otherwise the summary goes straight to ShowNextSummaryType.
                if (cardsWithPriceChange.Any(e => e.priceChanges.Any(c => playerCards.Any(card => card.card.id == c.card.id)))) {
                    ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("PauseButtonClick");
                    StartCoroutine(ManagerUtility.GetManager<ChangeCardPriceManager>().RenderChangedCards());
                    priceChangesGo.SetActive(true);
                } else {
                    ShowNextSummaryType();
                }
                break;

            case StartOfTurnState.StartNextTurn:
                //Start next turn
                finishedSequence = true;
                priceChangesGo.SetActive(false);

                // Scaling to zero hides the summary while leaving the component enabled, so
                // OnDisable does not run and the counters are kept.
                transform.localScale = new Vector3(0, 0, 0);
                // Called exactly once per night here, because DeterminePostDayState can postpone
                // events and increment the beach scene count as side effects.
                postDayState = DeterminePostDayState();


                // The blackout starts first; each branch then adds the halfway and end events it
                // needs.
                screenBlackoutManager.StartBlackout();
                if (forceTurnEnd || postDayState == PostDayState.NextTurn) {
                    // Only the normal next-day path shows tomorrow's name, its traffic and the
                    // reputation card.
                    SetPostDayMessage();
                    AddRoomTransitionCallback();
                    ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Waves");
                    ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Crickets");
                    ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Magpies");
                    gameTurnManager.StartNewTurn();
                    ManagerUtility.GetManager<DayEventManager>().CreateEventsForDay(gameTurnManager.CurrentTurn);
                    // Cleared only after AddRoomTransitionCallback has read it, so this transition
                    // still resets room focus after a night event.
                    nightEventOccurred = false;
                } else {
                    if(postDayState == PostDayState.ScheduledCutscene){
                        screenBlackoutManager.AddHalfwayEvent(ManagerUtility.GetManager<CutsceneScheduler>().StartScheduledCutscene);
                    } else if (postDayState == PostDayState.ClearanceSale) {
                        // With an empty inventory the sale is replaced by a plain day transition
                        // with a cancellation message, and the traffic text and sound changes of
                        // the normal path are left out.
                        if(ManagerUtility.GetManager<InventoryManager>().GetPlayerCards().Count == 0) {
                            //Don't actually do the clearance sale
                            screenBlackoutManager.SetPrimaryText(LocalisationUtility.GetLocalisation("Clearance Night cancelled because you have no cards to sell"));
                            AddRoomTransitionCallback();
                            gameTurnManager.StartNewTurn();
                            ManagerUtility.GetManager<DayEventManager>().CreateEventsForDay(gameTurnManager.CurrentTurn);
                            nightEventOccurred = false;
                        } else {
                            screenBlackoutManager.AddHalfwayEvent(ManagerUtility.GetManager<ClearanceSaleManager>().DoClearanceSale);
                        }
                    } else if (postDayState == PostDayState.BoosterDraft) {
                        ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Waves");
                        ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Crickets");
                        SetLaterThatNightMessage();
                        screenBlackoutManager.AddHalfwayEvent(StartBoosterDraftHalfway);
                        // Marks that a night event happened, so the next day transition also
                        // queues ResetRoomAfterNightEvent.
                        postDayState = PostDayState.NextTurn;
                        nightEventOccurred = true;
                    } else if (postDayState == PostDayState.SetRelease) {
                        ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Waves");
                        ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Crickets");
                        SetLaterThatNightMessage();
                        screenBlackoutManager.AddHalfwayEvent(StartSetReleaseHalfway);
                        // The room is set up for the release right away, before the blackout
                        // reaches its halfway point, and the release itself starts only at the
                        // blackout's end.
                        roomStateManager.SetUpRoomForSetRelease(setReleaseManagers.GetNextSetRelease());
                        screenBlackoutManager.AddEndEvent(setReleaseManagers.StartSetReleaseInRoom);
                        postDayState = PostDayState.NextTurn;
                        nightEventOccurred = true;
                    } else if (postDayState == PostDayState.Tournament) {
                        ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Waves");
                        ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Crickets");
                        SetLaterThatNightMessage();
                        screenBlackoutManager.AddHalfwayEvent(StartTournamentHalfway);
                        postDayState = PostDayState.NextTurn;
                        nightEventOccurred = true;
                    } else if(postDayState == PostDayState.BeachScene){
                        ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Waves");
                        ManagerUtility.GetManager<AudioManager>().FadeOutGlobalSound("Crickets");
                        // Resets the beach scene day counter as soon as the scene is queued.
                        ManagerUtility.GetManager<BeachSceneManager>().daysSinceBeachScene = 0;
                        screenBlackoutManager.AddHalfwayEvent(() => ManagerUtility.GetManager<CutsceneScheduler>().StartEndOfTurnCutscene(CutsceneManager.Cutscene.BeachScene));
                    } else if (postDayState == PostDayState.GoToCgi) {
                        // Either opens the legendary card selector or, at the halfway point,
                        // directly picks the first legendary card whose unlock condition is
                        // GivenByPhantomMask.
                        if (ManagerUtility.GetManager<CgiLegendaryCardManager>().showLegendarySelectorScreen) {
                            ManagerUtility.GetManager<CgiLegendaryCardManager>().SetupCardsForSelection();
                            screenBlackoutManager.AddHalfwayEvent(() => ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.LegendaryCardForCgiState));
                        } else {
                            screenBlackoutManager.AddHalfwayEvent(() => ManagerUtility.GetManager<CgiLegendaryCardManager>().SelectLegendaryCardForCgi(ManagerUtility.GetManager<LegendaryCardManager>().legendaryCards.FirstOrDefault(l => l.unlockCondition == LegendaryCardUnlock.GivenByPhantomMask)));
                        }
                    }
                }


                break;
        }

        return finishedSequence;
    }


    /// <summary>
    /// Each call shows one step and sets a 0.4 second timer (or the rank animation callback) to
    /// call itself again. If there is no weekly goal, the step becomes WeeklyGoal without returning
    /// and the tip shows in the same call. The chain ends by turning on the next button.
    /// </summary>
    public void ShowNextSummaryType() {
        if (lastSummaryStep == TurnSummaryType.CardPriceChanges) {
            lastSummaryStep = TurnSummaryType.WeeklyGoal;
            if (ManagerUtility.GetManager<GoalManager>().currentWeeklyGoal != null) {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("PauseButtonClick");
                ((Behaviour)weeklyGoalDecoration).enabled = false;
                weeklyGoalGo.SetActive(true);
                TimerUtility.AddTimer(.4f, ShowNextSummaryType);
                return;
            }
        }

        if (lastSummaryStep == TurnSummaryType.WeeklyGoal) {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("PauseButtonClick");
            lastSummaryStep = TurnSummaryType.DailyTip;
            dailyTipGo.SetActive(true);
            ManagerUtility.GetManager<GameTipsManager>().RenderEndOfDayTip();
            TimerUtility.AddTimer(.4f, ShowNextSummaryType);
            return;
        }

        if (lastSummaryStep == TurnSummaryType.DailyTip) {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("PauseButtonClick");
            // Without King of Games the daily rank step is skipped and the next button appears
            // right after the tip.
            if (ManagerUtility.GetManager<KingOfGamesManager>().KingOfGamesEnabled) {
                lastSummaryStep = TurnSummaryType.DailyRank;
                // The rank animation calls ShowNextSummaryType back when it finishes, which
                // reaches the DailyRank step.
                ManagerUtility.GetManager<RankingManager>().StartRankAnimation(ShowNextSummaryType);
            } else {
                nextButton.SetActive(true);
            }

            return;
        }

        if (lastSummaryStep == TurnSummaryType.DailyRank) {
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("PauseButtonClick");
            nextButton.SetActive(true);
        }
    }

    /// <summary>
    /// Clears both blackout texts and hides the traffic icon, so a night event screen shows no
    /// leftover day details.
    /// </summary>
    private void ClearEndOfDayMessage() {
        screenBlackoutManager.SetPrimaryText("");
        ManagerUtility.GetManager<ScreenBlackoutManager>().trafficIcon.gameObject.SetActive(false);
        screenBlackoutManager.SetSecondaryText("");
    }
    
    /// <summary>
    /// Clears first so that only the localised later-that-night text shows, with no traffic line or
    /// icon.
    /// </summary>
    private void SetLaterThatNightMessage() {
        ClearEndOfDayMessage();
        screenBlackoutManager.SetPrimaryText(laterThatNightMessage);
    }

    /// <summary>
    /// Called at the start of OnEnable and of every NextSummaryState step, so at most the panel
    /// chosen in that step is visible.
    /// </summary>
    private void DisableUiElements() {
        priceChangesGo.SetActive(false);
        weeklyGoalGo.SetActive(false);
        dailyTipGo.SetActive(false);
        dailyRankParent.SetActive(false);
    }

    /// <summary>
    /// Fills the blackout screen with tomorrow's name, its usual traffic and the reputation card,
    /// and restarts their animations.
    /// </summary>
    private void SetPostDayMessage() {
        var tomorrow = weekManager.GetTomorrow();
        screenBlackoutManager.SetPrimaryText(tomorrow.LocalisedName);
        var trafficText = "";
        // A traffic value outside Low, Medium and High leaves the secondary text empty.
        switch (tomorrow.traffic) {
            case WeekManager.DayTraffic.Low:
                trafficText += LocalisationUtility.GetLocalisation("Usually Quiet");
                break;

            case WeekManager.DayTraffic.Medium:
                trafficText += LocalisationUtility.GetLocalisation("Usually Average");
                break;

            case WeekManager.DayTraffic.High:
                trafficText += LocalisationUtility.GetLocalisation("Usually Busy");
                break;
        }

        screenBlackoutManager.SetSecondaryText(trafficText);
        screenBlackoutManager.trafficIcon.gameObject.SetActive(true);
        screenBlackoutManager.trafficIcon.sprite =
            tomorrow.traffic == WeekManager.DayTraffic.High ? weekManager.highTrafficSprite : weekManager.lowTrafficSprite;
        screenBlackoutManager.blackoutSecondaryTextGo.GetComponent<UIElementAnimate>().ResetState();
        screenBlackoutManager.blackoutSecondaryTextGo.GetComponent<UIElementAnimate>().StartAnimation();
        reputationCardParent.SetActive(true);
        // Resets every animation under the card's parent, not just the card, before the card
        // animation starts again.
        reputationCardParent.transform.parent.GetComponentsInChildren<UIElementAnimate>().ToList().ForEach(animation => animation.ResetState());
        reputationCardParent.GetComponent<UIElementAnimate>().ResetState();
        reputationCardParent.GetComponent<UIElementAnimate>().StartAnimation();
        reputationCardFirstSide.SetActive(true);
        reputationCardSecondSide.SetActive(false);
        // The first side is reset to face forward; ReputationCardHalfwayRotation later shows the
        // second side turned 180 degrees.
        reputationCardFirstSide.transform.localEulerAngles = Vector3.zero;
        reputationCardTextFirstSide.text = LocalisationUtility.GetLocalisation("Reputation") + ":\n" + 
           LocalisationUtility.GetLocalisation(ManagerUtility.GetManager<ReputationManager>().GetCurrentBracket().bracketName);
        var amountOfCustomers = ManagerUtility.GetManager<ReputationManager>().GetCurrentBracket().bonusCustomers;
        // For example, with bonusCustomers of 2 and four icons, slots 0 and 1 are full and slots 2
        // and 3 are empty.
        for (var i = 0; i < potentialPeopleForReputation.Count; i++) {
            if (i < amountOfCustomers) {
                potentialPeopleForReputation[i].sprite = fullPersonIcon;
            } else {
                potentialPeopleForReputation[i].sprite = emptyPersonIcon;
            }
        }

        // The two whoosh sounds are timed at 3 and 6.7 seconds after the message is set.
        TimerUtility.AddTimer(new(3, () => { ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Whoosh"); }));
        TimerUtility.AddTimer(new(6.7f, () => { ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Whoosh"); }));
    }

    /// <summary>
    /// Queues the day-start events in order: room reset, then the night event cleanup if needed,
    /// and StartOfDayEvents at the end.
    /// </summary>
    private void AddRoomTransitionCallback() {
        screenBlackoutManager.AddHalfwayEvent(StartNewTurnHalfwayEvent);
        if (nightEventOccurred) {
            screenBlackoutManager.AddHalfwayEvent(ResetRoomAfterNightEvent);
        }

        // The turn checked is the day that just ended, because every caller runs this before
        // gameTurnManager.StartNewTurn.
        if (EnvironmentUtility.environment == EnvironmentUtility.Environment.Demo && ManagerUtility.GetManager<GameTurnManager>().CurrentTurn >= 12) {
            //Round 12 is the last round of the demo
            ManagerUtility.GetManager<GameStateManager>().EndDemo();
        }

        // The press build ends the same way as the demo, once 35 turns have passed.
        if (EnvironmentUtility.environment == EnvironmentUtility.Environment.PressBuild && ManagerUtility.GetManager<GameTurnManager>().CurrentTurn >= 35) {
            ManagerUtility.GetManager<GameStateManager>().EndDemo();
        }

        screenBlackoutManager.AddEndEvent(StartOfDayEvents);
    }

    /// <summary>
    /// Swaps the card to its back face at the midpoint of the flip and shows the rush hour chance.
    /// </summary>
    public void ReputationCardHalfwayRotation() {
        reputationCardFirstSide.SetActive(false);
        reputationCardSecondSide.SetActive(true);
        reputationCardSecondRotationParent.GetComponent<UIElementAnimate>().StartAnimation();
        reputationCardSecondSide.transform.localEulerAngles = new(0, 180, 0);
        // The chance is converted to decimal and multiplied by 100 before formatting; a chance of
        // 0.25 becomes 25.
        reputationCardTextSecondSide.text = LocalisationUtility.GetLocalisation("Rush hour chance:") + "\n" +
                                            ToTextUtilities.GetPercentage((decimal)ManagerUtility.GetManager<RushHourManager>().GetRushHourChance() * 100);
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardAppear2");
    }

    //This method determines the intended state after a day has ended: do we have a tournament/setrelease/go to CGI etc. 
    //If we have something queued up we specify it here to get to that event rather than starting the next day straight away
    public PostDayState DeterminePostDayState() {
        var currentTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        //Make sure we don't have a tournament the same night as a release
        if (ManagerUtility.GetManager<SetReleaseManagers>().GetNextSetReleaseDay() == currentTurn &&
            ManagerUtility.GetManager<SetReleaseManagers>().GetNextSetToRelease() != null) {
            return PostDayState.SetRelease;
        }

        // The airline ticket takes priority over all events except a set release, and it moves
        // that night's tournament and clearance sale to later.
        if (ManagerUtility.GetManager<CgiAirlineManager>().hasAirlineTicket) {
            //Make sure to push tournament and Clearance sale to the next day
            if (tournamentManager.IsTournamentNight(currentTurn)) {
                tournamentManager.PostponeTournamentNight();
            }

            if (ManagerUtility.GetManager<ClearanceSaleManager>().IsClearanceSaleNight(currentTurn)) {
                ManagerUtility.GetManager<ClearanceSaleManager>().PostponeClearanceSaleNight();
            }
            
            return PostDayState.GoToCgi;
        }

        if (tournamentManager.IsTournamentNight(currentTurn)) {
            return PostDayState.Tournament;
        }

        if (ManagerUtility.GetManager<BoosterDraftManager>().IsBoosterDraftNight(currentTurn)) {
            return PostDayState.BoosterDraft;
        }

        if (ManagerUtility.GetManager<ClearanceSaleManager>().IsClearanceSaleNight(currentTurn)) {
            return PostDayState.ClearanceSale;
        }

        if (ManagerUtility.GetManager<CutsceneScheduler>().IsScheduledCutsceneAfterTurn(currentTurn)) {
            return PostDayState.ScheduledCutscene;
        }

        // Beach scenes never happen in the Demo environment. The scene details are written to
        // SceneCommunicatorUtility here, as a side effect of deciding the state.
        if (ManagerUtility.GetManager<BeachSceneManager>().BeachSceneTriggeredToday() != null && EnvironmentUtility.environment!=EnvironmentUtility.Environment.Demo) {
            SceneCommunicatorUtility.beachSceneType = ManagerUtility.GetManager<BeachSceneManager>().BeachSceneTriggeredToday().Value;
            // The post-increment passes the count before the increase, so with beachSceneCount of
            // 2 the scene gets 2 and the manager now holds 3.
            SceneCommunicatorUtility.beachSceneCount = ManagerUtility.GetManager<BeachSceneManager>().beachSceneCount++;
            SceneCommunicatorUtility.npcForBeachScene = ManagerUtility.GetManager<NPCUtility>().GetNpcForBeachScene();
            SceneCommunicatorUtility.birdForBeachScene = !ManagerUtility.GetManager<GiuseppeHumanManager>().HumanGiuseppeActive;
            return PostDayState.BeachScene;
        }

        return PostDayState.NextTurn;
    }
    /// <summary>
    /// The two steps of NextSummaryState: showing the day's changes, then starting the blackout.
    /// </summary>
    public enum StartOfTurnState {
        DynamicStats,
        StartNextTurn
    }

    /// <summary>
    /// What follows the end of a day; every value except NextTurn leads to a night event or a
    /// special scene.
    /// </summary>
    public enum PostDayState {
        NextTurn,
        SetRelease,
        Tournament,
        BoosterDraft,
        ClearanceSale,
        ScheduledCutscene,
        BeachScene,
        GoToCgi
    }

    /// <summary>
    /// The order of ShowNextSummaryType steps; WeeklyGoal and DailyRank are each skipped when their
    /// condition is not met.
    /// </summary>
    public enum TurnSummaryType {
        CardPriceChanges,
        WeeklyGoal,
        DailyTip,
        DailyRank
    }
}
