/*
 * Builds each day's timetable of in-game events and fires them as the clock reaches them.
 * CreateEventsForDay asks many other managers what happens today (customers, scripted NPCs,
 * Guiseppe dialogue, phone calls, bounties, mail, marketplace listings, global price events) and
 * turns each answer into a timed DayEvent in one shared list. Update then polls that list every
 * few frames and hands each due event to the manager that owns it. An entry holds only a type and
 * a time, so the owning manager decides which NPC, script or call comes next. CreateEventsForDay
 * must run before polling, because it replaces the whole list.
 */
using KkUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;

public class DayEventManager : MonoBehaviour
{
    /// <summary>
    /// Events are checked only once the frame counter exceeds this value. With 10, frames 1 to 10
    /// return early and the 11th frame runs the check, so a check happens every 11 gameplay frames.
    /// </summary>
    int framesToCheckEvent = 10;
    /// <summary>
    /// Pending events for the current day, in insertion order rather than time order. Entries are
    /// removed as soon as they fire.
    /// </summary>
    List<DayEvent> dayEventSchedule = new List<DayEvent>();

    public GameObject marketplaceGo;
    public GameObject binderMesh;
    public GameObject mailManagerGO;
    public GameObject bountyManagersGo;
    public CalendarManager calendarManager;
    public GameObject changedCardPriceManager;
    public WeekManager weekManager;
    public GuiseppeManager guiseppeManager;
    public SetReleaseManagers setReleaseManagers;
    public RoomFocusManager roomManager;
    public PhoneManager phoneManager;
    public ScriptedNpcSchedule phoneCallSchedule;

    /// <summary>
    /// Per-turn fixed entry times for buying customers. These are used instead of random slots when
    /// an entry's turn matches the current turn.
    /// </summary>
    [SerializeField] public List<BuyingCustomerDayOverride> customerDayOverrides;
    /// <summary>
    /// Per-turn speed multipliers that CheckDaySpeedOverride applies outside the Production
    /// environment.
    /// </summary>
    [SerializeField] public List<DaySpeedOverride> daySpeedOverrides;

    public enum DayEventType
    {
        Mail,
        PhoneBounties,
        NewGlobalEvent,
        NewMarketplaceListings,
        GuiseppeGrape,
        CustomerEntering,
        ScriptedNpcEntering,
        GuiseppeDialogue,
        ScriptedEvent,
        PhoneCall,
        PotentialRushHour
    }

    private ScriptedEventManager scriptedEventManager;
    private MarketplaceManager marketplaceManager;
    private GameTurnManager gameTurnManager;

    /// <summary>
    /// Resets the schedule, then fills it in a set order. Fixed-time events go in first: Guiseppe
    /// dialogue, scripted NPCs, scripted events, and then customers. Random slots are picked later
    /// by SlotInEventToDay, which avoids times already taken, so the order in which events are
    /// added decides what later events must dodge.
    /// </summary>
    public void CreateEventsForDay(int currentTurn)
    {
        dayEventSchedule = new List<DayEvent>();
        float openTime = gameTurnManager.GetShopOpenHour();
        float closeTime = gameTurnManager.GetShopCloseHour();
        float startTime = gameTurnManager.GetTurnStartHour();

        var rushHourManager = ManagerUtility.GetManager<RushHourManager>();
        rushHourManager.AddPotentialRushHour();

        List<NpcScript> todaysGuiseppeScripts = guiseppeManager.GetGuiseppeDialogueForDay(currentTurn);
        guiseppeManager.ToggleBirdForDay();
        foreach (NpcScript script in todaysGuiseppeScripts)
        {
            AddEventToDaySchedule(script.timeToVisit, DayEventType.GuiseppeDialogue);
        }

        ManagerUtility.GetManager<CardBinderManager>().CheckForQueenLetter();
        ManagerUtility.GetManager<CustomerManager>().ResetCustomers();

        // Scripted NPCs must be set up after ResetCustomers, or the reset would clear them.
        var scriptedNpcsVisiting = ManagerUtility.GetManager<CustomerManager>().SetUpScriptedNpcs(currentTurn);
        foreach (var scriptedNpc in scriptedNpcsVisiting)
        {
            AddEventToDaySchedule(scriptedNpc.timeVisiting, DayEventType.ScriptedNpcEntering);
        }

        var daysScriptEvents = scriptedEventManager.PopulateEventsForDay(currentTurn);
        foreach (var scriptEvent in daysScriptEvents)
        {
            AddEventToDaySchedule(scriptEvent.time, DayEventType.ScriptedEvent);
        }

        List<CustomerToVisit> customersToSlot = SetVisitingCustomersForDay(currentTurn, openTime, closeTime);

        // The island-loss visit is appended to the scripted NPC queue after the regular scripted
        // NPCs, at a fixed hour of 11.
        if (SceneCommunicatorUtility.triggerIslandLossCutscene)
        {
            var islandAdventurer = ManagerUtility.GetManager<NPCUtility>().GetNpcFromName("Giuseppe Facing Right");
            ScriptedNpcToVisit islandAdventurerToVisit = new ScriptedNpcToVisit()
            {
                behaviour = CustomerBehaviour.TalkToPlayer,
                dialogueEvent = islandAdventurer.prefab.GetComponent<CustomerDialogue>().specificEvents.FirstOrDefault(s => s.startingNode == "IslandFailStart"),
                npc = islandAdventurer,
                timeVisiting = 11f
            };
            ManagerUtility.GetManager<CustomerManager>().ScriptedNpcsToVisit.Add(islandAdventurerToVisit);
            AddEventToDaySchedule(islandAdventurerToVisit.timeVisiting, DayEventType.ScriptedNpcEntering);
        }

        UpdateBounties(currentTurn);

        List<NpcScript> todaysPhoneCallScripts = phoneCallSchedule.GetScriptsForDay(currentTurn);
        // While the game is in a fail state, the fail-state script is added to the day's phone
        // calls, so it gets its own PhoneCall event and reaches the phone manager with the others.
        if (ManagerUtility.GetManager<FailStateManager>().IsInFailState())
        {
            todaysPhoneCallScripts.Add(ManagerUtility.GetManager<FailStateManager>().GetFailStateEvent());
        }
        foreach (NpcScript script in todaysPhoneCallScripts)
        {
            AddEventToDaySchedule(script.timeToVisit, DayEventType.PhoneCall);
        }
        phoneManager.SetPhoneScriptsForDay(todaysPhoneCallScripts);


        UpdateGlobalEvents();

        // Listings are scheduled 0.1 hours before the turn starts, so they are already due on the
        // first check of the day.
        CreateNewListingsEvent(ManagerUtility.GetManager<GameTurnManager>().GetTurnStartHour() - 0.1f);

        // The postie only visits on days when mail arrives. The delivery is shown by a scripted
        // NPC entering, not by a Mail event.
        if (UpdateMail())
        {
            var postie = ManagerUtility.GetManager<CustomerManager>().SetUpPostie();

            int postieRandomDelayMinTurn = 7;
            float postieRandomChance = RandomUtility.Range(0f, 10f);
            // From turn 8 onward, a roll below 1 in the range 0 to 10 sends the postie late, 2 to
            // 4 hours after its set time. Otherwise the postie arrives between 1 hour before and
            // 1.5 hours after that time.
            if (postieRandomChance < 1 && currentTurn > postieRandomDelayMinTurn)
            {
                SlotInEventToDay(DayEventType.ScriptedNpcEntering, postie.timeVisiting + 2, postie.timeVisiting + 4, 0.25f);
            }
            else
            {
                SlotInEventToDay(DayEventType.ScriptedNpcEntering, postie.timeVisiting - 1, postie.timeVisiting + 1.5f, 0.25f);
            }
        }

        bool todayIsDeclanVisitDay = ManagerUtility.GetManager<WeekManager>().CheckIfDeclanVisiting(currentTurn);
        int bargainBinUnlockTurn = ManagerUtility.GetManager<BargainBinManager>().minTurnForBargainBin;

        // Once the bargain-bin unlock turn has passed and the bin is still locked, Declan comes
        // every day to offer it. If today was also his regular visit day, that visit moves to
        // tomorrow so he does not come twice.
        if (bargainBinUnlockTurn < currentTurn && !ManagerUtility.GetManager<BargainBinManager>().BargainBinUnlocked)
        {
            var declan = ManagerUtility.GetManager<CustomerManager>().SetUpDeclan(true);
            SlotInEventToDay(DayEventType.ScriptedNpcEntering, declan.timeVisiting, declan.timeVisiting + 1, 0.25f);
            if (todayIsDeclanVisitDay)
            {
                // Reschedules the day off
                ManagerUtility.GetManager<WeekManager>().SetDeclanVisitTurn(currentTurn + 1);
            }
        }
        else if (todayIsDeclanVisitDay)
        {
            var declan = ManagerUtility.GetManager<CustomerManager>().SetUpDeclan(false);
            SlotInEventToDay(DayEventType.ScriptedNpcEntering, declan.timeVisiting, declan.timeVisiting + 1, 0.25f);
        }

        ManagerUtility.GetManager<LegendaryCardManager>().CheckForNewlyUnlockedLegendaries();
    }

    /// <summary>
    /// Appends the event at exactly the given time, with no clash check. Times are hours on the
    /// same scale as GameTurnManager's open and close hours.
    /// </summary>
    public void AddEventToDaySchedule(float timeToTrigger, DayEventType eventType)
    {
        dayEventSchedule.Add(new DayEvent()
        {
            timeOccurring = timeToTrigger,
            type = eventType
        });
    }

    /// <summary>
    /// Queues buying customers and talking customers, shuffles the queue, and gives each queued
    /// visitor a CustomerEntering slot. Without an override, slots are random between 30 minutes
    /// after opening and 2.5 hours before closing. For example, opening at 9 and closing at 18
    /// gives a window from 9.5 to 15.5.
    /// </summary>
    private List<CustomerToVisit> SetVisitingCustomersForDay(int currentTurn, float shopOpenTime, float shopCloseTime)
    {
        float latestEntryForCustomers = shopCloseTime - 2.5f;
        List<CustomerToVisit> customersVisiting = ManagerUtility.GetManager<CustomerManager>().SetUpBuyingCustomers(currentTurn);
        customersVisiting.AddRange(ManagerUtility.GetManager<CustomerManager>().SetUpTalkingCustomers(currentTurn));
        ManagerUtility.GetManager<CustomerManager>().ShuffleCustomersForDay();

        var customersOverride = customerDayOverrides.Find(d => d.turn == currentTurn);

        int enteringTimeIndex = 0;
        foreach (var customer in customersVisiting)
        {
            // With an override, only the first enteringTimes.Count customers get an event, each
            // within 0.1 hours of its listed time. Any customers beyond that get no entering event
            // today.
            if (customersOverride != null)
            {
                if (customersOverride.enteringTimes.Count > enteringTimeIndex)
                {
                    ManagerUtility.GetManager<CustomerManager>().AddNpcToVisit(CustomerBehaviour.BuyCard, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn);
                    SlotInEventToDay(DayEventType.CustomerEntering, customersOverride.enteringTimes[enteringTimeIndex] - 0.1f, customersOverride.enteringTimes[enteringTimeIndex] + 0.1f, 0.25f);
                    enteringTimeIndex += 1;
                }
            }
            else
            {
                ManagerUtility.GetManager<CustomerManager>().AddNpcToVisit(CustomerBehaviour.BuyCard, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn);
                SlotInEventToDay(DayEventType.CustomerEntering, shopOpenTime + 0.5f, latestEntryForCustomers, 0.25f);
            }
        }

        return customersVisiting;
    }

    private int framesSinceLastEventCheck;

    private void Awake()
    {
        scriptedEventManager = ManagerUtility.GetManager<ScriptedEventManager>();
        gameTurnManager = ManagerUtility.GetManager<GameTurnManager>();
    }

    private void Update()
    {
        // Events are only checked while the game is in its Gameplay state, so paused or menu time
        // never fires them.
        if (GameStateManager.gameState != GameStateManager.GameState.Gameplay) return;
        CheckEventsToTrigger();
    }

    /// <summary>
    /// Tries up to 100 random times in the range and keeps the first one that is not within
    /// freeTimeEitherSideOfEvent of any scheduled event. If every try clashes, the last time tried
    /// is used anyway, so the event is always added. For example, with an event at 12.0 and a gap
    /// of 0.25, 11.9 clashes but 11.7 does not.
    /// </summary>
    public void SlotInEventToDay(DayEventType eventType, float minTime, float maxTime, float freeTimeEitherSideOfEvent = 0.25f)
    {
        int attempts = 100;
        int currentAttempt = 0;
        bool foundGoodTime = false;
        float checkedTime = 0f;
        while (!foundGoodTime && currentAttempt < attempts)
        {
            currentAttempt++;
            checkedTime = RandomUtility.Range(minTime, maxTime);
            foundGoodTime = true;
            foreach (DayEvent dayEvent in dayEventSchedule)
            {
                // The comparisons are strict, so a time exactly equal to an existing event's time
                // never counts as a clash. This is why several events with minTime equal to
                // maxTime can share one time.
                if ((checkedTime < dayEvent.timeOccurring && checkedTime + freeTimeEitherSideOfEvent > dayEvent.timeOccurring) ||
                    (checkedTime > dayEvent.timeOccurring && (checkedTime - freeTimeEitherSideOfEvent) < dayEvent.timeOccurring))
                {
                    foundGoodTime = false;
                    break;
                }
            }
        }
        AddEventToDaySchedule(checkedTime, eventType);
    }

    private void UpdateGlobalEvents()
    {
        float startTime = ManagerUtility.GetManager<GameTurnManager>().GetTurnStartHour();
        // Every new global price event lands exactly on the turn start hour, so all of them fire
        // on the first check of the day.
        for (int i = 0; i < ManagerUtility.GetManager<ChangeCardPriceManager>().CheckHowManyNewEvents(); i++)
        {
            SlotInEventToDay(DayEventType.NewGlobalEvent, startTime, startTime, 0.25f);
        }
    }

    private bool UpdateMail()
    {
        // Calling NextTurn advances the mail state as a side effect. The method therefore advances
        // mail once per call, not just reports on it.
        var mailEvent = ManagerUtility.GetManager<MailManager>().NextTurn();
        if (mailEvent.arrivingMail != 0)
        {
            return true;
        }

        return false;
    }

    private void UpdateBounties(int currentTurn)
    {
        int bountiesToSlotInCurrentTurn = ManagerUtility.GetManager<BountyBoard>().GetBountiesForTurn();

        for (int i = 0; i < bountiesToSlotInCurrentTurn; i++)
        {
            AddBountyToDay();
        }
    }

    public void AddBountyToDay()
    {
        float shopCloseTime = gameTurnManager.GetShopCloseHour();
        // Bounty calls only go into the afternoon window, from 14.5 to half an hour before
        // closing.
        SlotInEventToDay(DayEventType.PhoneBounties, 14.5f, shopCloseTime - 0.5f, 0.25f);
    }

    private void CreateNewListingsEvent(float timeOfEvent)
    {
        // The marketplace object is switched on while the manager is looked up, then switched off
        // again. The lookup happens only on the first call, and the reference is cached.
        marketplaceGo.SetActive(true);
        if (marketplaceManager == null)
        {
            marketplaceManager = ManagerUtility.GetManager<MarketplaceManager>();
        }
        marketplaceGo.SetActive(false);

        marketplaceManager.ClearCart();
        SlotInEventToDay(DayEventType.NewMarketplaceListings, timeOfEvent, timeOfEvent, 0.25f);

        ManagerUtility.GetManager<DecorationManager>().RestockMarketplaceDecorations();
    }

    private void CheckEventsToTrigger()
    {
        framesSinceLastEventCheck += 1;
        // The counter is reset before the Evening check. In the evening, the due events stay in
        // the list until the next check that is not in the evening.
        if (framesSinceLastEventCheck <= framesToCheckEvent) return;

        framesSinceLastEventCheck = 0;
        if (gameTurnManager.GetTurnState() == GameTurnManager.TurnState.Evening) return;
        float currentTime = gameTurnManager.GetCurrentTime();

        List<int> indicesToRemove = new List<int>();
        // Collects the indices of every event whose time has passed, so several events can fire in
        // one check.
        for (int i = 0; i < dayEventSchedule.Count; i++)
        {
            if (currentTime >= dayEventSchedule[i].timeOccurring)
            {
                indicesToRemove.Add(i);
            }
        }
        // The indices are handled from highest to lowest, so each RemoveAt leaves the lower
        // indices still to be handled unchanged. Events that a handler appends go to the end of
        // the list and do not shift those indices either.
        for (int i = indicesToRemove.Count - 1; i > -1; i--)
        {
            switch (dayEventSchedule[indicesToRemove[i]].type)
            {
                case DayEventType.Mail:
                    ManagerUtility.GetManager<MailManager>().TriggerMailEvent(true);
                    break;
                case DayEventType.PhoneBounties:
                    phoneManager.SetBountyNotification();
                    break;
                case DayEventType.NewGlobalEvent:
                    ManagerUtility.GetManager<ChangeCardPriceManager>().CreateNewGlobalEvent(ManagerUtility.GetManager<GameTurnManager>().CurrentTurn);
                    ManagerUtility.GetManager<UIStateManager>().ToggleNotificationForState(UIStateManager.UIStateType.RadioState, true);
                    break;
                case DayEventType.NewMarketplaceListings:
                    ManagerUtility.GetManager<UIStateManager>().ToggleNotificationForState(UIStateManager.UIStateType.LaptopState, true);
                    marketplaceManager.GenerateNewListings();
                    marketplaceManager.ReleaseListingsForDay();
                    marketplaceManager.CheckForListingPriceConsistency();

                    // Refresh cart to get updated listing data from new release
                    if(ManagerUtility.GetManager<UIStateManager>().GetCurrentState() == UIStateManager.UIStateType.LaptopState)
                    {
                        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
                        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.LaptopState);
                    }
                    break;
                case DayEventType.CustomerEntering:
                    ManagerUtility.GetManager<CustomerManager>().CreateNextCustomerInStore(false);
                    break;
                case DayEventType.ScriptedNpcEntering:
                    ManagerUtility.GetManager<CustomerManager>().CreateNextScriptedNpcInStore();
                    break;
                case DayEventType.GuiseppeDialogue:
                    guiseppeManager.QueueNextDialogue();
                    break;
                case DayEventType.ScriptedEvent:
                    scriptedEventManager.StartNextEvent();
                    break;
                case DayEventType.PhoneCall:
                    phoneManager.SetPhoneCallNotification();
                    break;
                case DayEventType.PotentialRushHour:
                    ManagerUtility.GetManager<RushHourManager>().CheckIfRushHourStarting();
                    break;
                default:
                    // Any event type without a case here stops the check with an exception.
                    throw new System.Exception("unhandled event type encountered");
            }
            dayEventSchedule.RemoveAt(indicesToRemove[i]);
        }
    }

    public void CheckDaySpeedOverride(int currentTurn)
    {
        var overrideDay = daySpeedOverrides.Find(ds => ds.turn == currentTurn);
        // Speed overrides never apply in Production. On any turn without an override, the speed
        // goes back to 1.
        if (overrideDay != null && EnvironmentUtility.environment != EnvironmentUtility.Environment.Production)
        {
            ManagerUtility.GetManager<GameTurnManager>().SetTodaysSpeed(overrideDay.daySpeedMultiplier);
        }
        else
        {
            ManagerUtility.GetManager<GameTurnManager>().SetTodaysSpeed(1f);
        }
    }

    private class DayEvent
    {
        public DayEventType type;
        public float timeOccurring;
    }

    /// <summary>
    /// A serializable per-turn record with a turn number, a last hour for new customers and a
    /// description.
    /// </summary>
    [Serializable]
    public class DayOverrideForCustomers
    {
        [SerializeField] public int turnNumber;
        [SerializeField] public float lastHourForNewCustomers;
        [SerializeField] public string description;
    }
}
