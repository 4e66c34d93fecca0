/*
 * Drives the store calendar screen: it renders one 28-day month of day tiles and marks upcoming
 * store events, mail, taxes, visits, set releases, newspaper events and daily rank symbols on
 * them. It also runs the flow for booking a tournament, booster draft or clearance night. Game
 * managers store their turns in game-turn space, and this class converts them to calendar space by
 * adding calendarTurnOffset. Booking runs in order: a Start…DaySelection method chooses the event
 * type and highlights the allowed days. HandleDayClicked then records the clicked day and opens a
 * dialogue or books at once, and TryCreateNewEvent charges, books and refreshes the view. The
 * seenDayEvents record persists across renders, so markers drawn again are flagged as already
 * seen.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using System.Linq;
using UnityEngine.Events;
using static Types;
using ZenneTix;
using Kalagaan;
using CsvHelper;

public class CalendarManager : MonoBehaviour
{   
    /// <summary>
    /// Starts at -1, is set to eventCooldownMax whenever an event is booked here, and drops by one
    /// on each TickDownEventCooldowns call.
    /// </summary>
    private int currentEventCooldown = -1;

    /// <summary>
    /// Picks which branch runs in the notification text, HandleDayClicked, TryCreateNewEvent and
    /// the clearance-specific day setup.
    /// </summary>
    [System.Serializable]
    public enum DayEventType
    {
        Tournament,
        BoosterDraft,
        ClearanceSale
    }
    /// <summary>
    /// Written by the Start…DaySelection methods and read through the rest of the booking flow, so
    /// it must be set before days are highlighted or clicked.
    /// </summary>
    private DayEventType currentlySelectedDayEventType;
    public DayEventType CurrentlySelectedDayEventType {get{return currentlySelectedDayEventType;} set{currentlySelectedDayEventType = value;}}

    private bool previewOpen;
    public GameObject fullCalendar;
    public GameObject fullCalendarDaysParent;
    public GameObject calendarDayPrefab;
    /// <summary>
    /// A value of 1 makes ToggleSetForTournament act as a single choice: picking a set clears every
    /// other selection.
    /// </summary>
    private int nRequiredSetsForBoosterDraft = 1;

    public GameObject eventButtonsParent;
    public GameObject createTournamentButton;
    public GameObject clearanceSaleButton;
    public GameObject boosterDraftButton;
    public TextMeshProUGUI lockedTournamentMessage;
    public TextMeshProUGUI lockedClearanceSaleMessage;
    public TextMeshProUGUI lockedBoosterDraftMessage;

    public GameObject calendarHighlightDot;
    public BoxCollider calendarCollider;
    
    public GameObject tournamentDialogueParent;
    public GameObject boosterDraftDialogueParent;
    public GameObject boosterDraftDialogueDiscount;
    public TextMeshProUGUI boosterDraftNonDiscountPrice;
    public TextMeshProUGUI boosterDraftDiscountPrice;
    public TextMeshProUGUI boosterDraftSetName;
    public GameObject setNameSelectionPrefab;
    public GameObject setNameScrollingSection;
    public TextMeshProUGUI monthName;

    public SetReleaseManagers setReleaseManagers;
    public WeekManager weekManager;
    public GameTurnManager gameTurnManager;
    public MailManager mailManager;
    public TournamentManager tournamentManager;

    public TextMeshProUGUI tournamentFeeText;
    public TextMeshProUGUI setSelectionDialogTitle;
    public TextMeshProUGUI setSelectionDialogSubTitle;
    public TextMeshProUGUI nSetsSelectedText;
    public GameObject nSetsSelectedHighlight;

    public TextMeshProUGUI notificationText;
    public GameObject previousMonthButton;
    public GameObject nextMonthButton;

    /// <summary>
    /// Exposed for other code; nothing in this class reads it.
    /// </summary>
    private const int nFutureDaysForEventSelection = 7;
    public static int NFutureDaysForEventSelection {get{return nFutureDaysForEventSelection;}}
    /// <summary>
    /// Written into currentEventCooldown after each booking.
    /// </summary>
    private const int eventCooldownMax = 10;   // in turns
    /// <summary>
    /// Every month is treated as exactly this many days, so month m covers calendar turns
    /// (m-1)*28+1 through m*28.
    /// </summary>
    private int daysInMonth = 28;

    /// <summary>
    /// True while the player is choosing a day, so that month navigation re-applies the day
    /// highlights to the newly rendered month.
    /// </summary>
    private bool selectingEventDay;
    private bool tournamentsUnlocked;
    private bool calendarUnlocked;
    /// <summary>
    /// The setter also shows the highlight dot and enables the click collider, so both follow the
    /// unlock state.
    /// </summary>
    public bool CalendarUnlocked{get{return calendarUnlocked;} set{calendarUnlocked = value; calendarHighlightDot.SetActive(calendarUnlocked); calendarCollider.enabled = calendarUnlocked;}}
    

    /// <summary>
    /// Added to a game turn to get the calendar turn used for rendering and tile matching, and
    /// subtracted from a clicked calendar turn before the turn is handed to a manager.
    /// </summary>
    private int calendarTurnOffset;
    void Awake() {
        // Read in Awake, so weekManager must be assigned before this component wakes.
        calendarTurnOffset = weekManager.GetStartingDay() +1;
        fullCalendar.GetComponent<BasicTranslation>().SetFinalPosition();

        // Holds 40 lists of 6 random tilt values in the range -8 to 8. RenderToCalendar indexes
        // the outer list by the day's number in the month and passes the inner list to the day
        // tile.
        zRotations = new List<List<float>>();
        float maxZRot = 8f;
        for (int i = 0; i < 40; i++) {
            // for each month, add a list for days
            zRotations.Add(new List<float>());
            for (int j = 0; j < 6; j++) {
                // for each day in month, add an offset for that day
                zRotations[i].Add(RandomUtility.Range(-maxZRot, maxZRot));
            }
        }
        
    }

    /// <summary>
    /// Each time the object is enabled, the current month is rendered again with fresh event
    /// markers.
    /// </summary>
    private void OnEnable() {
        ToggleFullCalendar(true);
    }

    private void Start()
    {
        // These balance values are loaded in Start, so the tournament requirement and fee are
        // unset until Start has run.
        nRequiredSetsForTournament = BalanceUtility.GetIntegerValue("nSetsForTournament");
        tournamentFee = BalanceUtility.GetFloatValue("tournamentFee");
    }

    /// <summary>
    /// Lowers the cooldown by one per call and has no lower bound.
    /// </summary>
    public void TickDownEventCooldowns() {

        currentEventCooldown--;
    }

    /// <summary>
    /// If the manager refuses a new tournament, a notice gives the reason and hides itself after a
    /// short timer, and day selection never starts. Otherwise the valid days are highlighted and
    /// the current month is forced into view.
    /// </summary>
    public void StartTournamentDaySelection() {

        if (!ManagerUtility.GetManager<TournamentManager>().CanCreateTournament()) {
            ToggleNotification(true, GetTournamentLockedMessage(), true);
            return;
        }

        CurrentlySelectedDayEventType = DayEventType.Tournament;
        ToggleEventCreation(true, GetListOfDaysForEventType(DayEventType.Tournament), true);
    }

    public void StartBoosterDraftDaySelection() {

        if (!ManagerUtility.GetManager<BoosterDraftManager>().CanCreateBoosterDraft()) {
            ToggleNotification(true, GetBoosterDraftLockedMessage(), true);
            return;
        }
        CurrentlySelectedDayEventType = DayEventType.BoosterDraft;
        ToggleEventCreation(true, GetListOfDaysForEventType(DayEventType.BoosterDraft), true);
    }

    public void StartClearanceDaySelection() {

        if (!ManagerUtility.GetManager<ClearanceSaleManager>().CanCreateClearanceSale()) {
            ToggleNotification(true, GetClearanceSaleLockedMesage(), true);
            return;
        }

        CurrentlySelectedDayEventType = DayEventType.ClearanceSale;
        ToggleEventCreation(true, GetListOfDaysForEventType(DayEventType.ClearanceSale), true);
    }

    private string GetClearanceSaleLockedMesage() {

        return LocalisationUtility.GetLocalisation("Clearance night already booked in");

    }

    /// <summary>
    /// The checks run in a fixed order, and the first match decides the text. With no upcoming set
    /// release, the message says so. Next comes an existing booking, for either the upcoming draft
    /// or the set. In any other case the refusal is treated as a lack of money, and the draft price
    /// is shown.
    /// </summary>
    private string GetBoosterDraftLockedMessage() {

        if (ManagerUtility.GetManager<SetReleaseManagers>().GetNextSetToRelease() == null) {
            return LocalisationUtility.GetLocalisation("No upcoming set releases");
        }
        if (ManagerUtility.GetManager<BoosterDraftManager>().UpcomingBoosterDraftBooked() ||  ManagerUtility.GetManager<BoosterDraftManager>().AlreadyBookedDraftForSet()) {
            return LocalisationUtility.GetLocalisation("Booster draft already booked in");
        }
        string boosterDraftPrice = ToTextUtilities.GetMoneyToString(ManagerUtility.GetManager<BoosterDraftManager>().BoosterDraftPrice, true);
        return LocalisationUtility.GetLocalisation("Need {boosterDraftPrice} for Booster Draft").Replace("{boosterDraftPrice}", boosterDraftPrice);
    }

    private string GetTournamentLockedMessage() {

        if (ManagerUtility.GetManager<TournamentManager>().UpcomingTournamentBooked()) {
            return LocalisationUtility.GetLocalisation("Tournament already booked in");
        }
        
        // Reached only when no tournament is booked, so the refusal is explained as missing
        // reputation and the minimum bracket name is shown.
        string tournamentRankLetterSymbol =  ManagerUtility.GetManager<TournamentManager>().MinBracketForTournament.LocalisedBracketName;

        return LocalisationUtility.GetLocalisation("{reputationAmount} Reputation required to host Tournament").Replace("{reputationAmount}", tournamentRankLetterSymbol);

    }

    /// <summary>
    /// Rebuilds the day grid for the inclusive range of calendar turns, with one tile per turn
    /// added in order. Child k of gridParent is therefore calendar turn firstTurnToRender + k, and
    /// EnableDaySelectionForEvent relies on this order. The source data is gathered once before the
    /// loop. Days before today get only newspaper markers and rank symbols.
    /// </summary>
    private void RenderToCalendar(int firstTurnToRender, int lastTurnToRender, Transform gridParent) {
        monthName.text = weekManager.GetMonth(firstTurnToRender).LongNameLocalised;
        // The right side is today in calendar space. A first day after today means the next month
        // is shown, so only the back button is offered. The other case offers only the forward
        // button, which limits navigation to the current month and the next one.
        if (firstTurnToRender > gameTurnManager.CurrentTurn + weekManager.GetStartingDay()+1) {
            nextMonthButton.SetActive(false);
            previousMonthButton.SetActive(true);
        } else {
            nextMonthButton.SetActive(true);
            previousMonthButton.SetActive(false);
        }
        // Clearing first leaves the tile indices matching the new range.
        ClearCalendar(gridParent);
        
        // Today's turn in calendar space, used to split past days from upcoming ones and to place
        // mail.
        int currentTurn = gameTurnManager.CurrentTurn + calendarTurnOffset;
        weekManager.GetCurrentWeekNumber();
        List<WeekManager.Day> days = weekManager.days;

        // Seen and past phone events are bucketed under turnNumber+2, and AddNewspaperEvents looks
        // up the buckets with the calendar turn being drawn. Several events on one turn share a
        // list.
        Dictionary<int, List<Types.GlobalEvent>> newspaperEventsByDay = new Dictionary<int, List<Types.GlobalEvent>>();

        List<Types.GlobalEvent> newspaperEvents = ManagerUtility.GetManager<ChangeCardPriceManager>().GetSeenPhoneEventsEvents();
        List<Types.GlobalEvent> pastPhoneEventsEvents = ManagerUtility.GetManager<ChangeCardPriceManager>().GetPastPhoneEventsEvents();
        newspaperEvents.ForEach(newspaperEvent =>
        {
            int printInNewspaperTurn = newspaperEvent.turnNumber+2; // Events appear 2 turns after they are created
            if (newspaperEventsByDay.ContainsKey(printInNewspaperTurn)) {
                newspaperEventsByDay[printInNewspaperTurn].Add(newspaperEvent);
            } else {
                newspaperEventsByDay.Add(printInNewspaperTurn, new List<Types.GlobalEvent>{newspaperEvent});
            }
        });

        pastPhoneEventsEvents.ForEach(newspaperEvent =>
        {
            int printInNewspaperTurn = newspaperEvent.turnNumber+2; // Events appear 2 turns after they are created
            if (newspaperEventsByDay.ContainsKey(printInNewspaperTurn)) {
                newspaperEventsByDay[printInNewspaperTurn].Add(newspaperEvent);
            } else {
                newspaperEventsByDay.Add(printInNewspaperTurn, new List<Types.GlobalEvent>{newspaperEvent});
            }
        });

        Dictionary<int, List<Types.MailItem>> incomingMailByDay = new Dictionary<int, List<Types.MailItem>>();

        // Received mail is bucketed together with incoming mail, each by the day it lands. For
        // example, turnsToArrive 3 with today at calendar turn 12 lands on turn 15.
        List<Types.MailItem> incomingMail = mailManager.GetIncomingMail();
        incomingMail.AddRange(mailManager.GetRecievedMail());
        foreach (Types.MailItem mailItem in incomingMail)
        {
            int mailLandsDay = mailItem.turnsToArrive + currentTurn;
            if (incomingMailByDay.ContainsKey(mailLandsDay)) {
                incomingMailByDay[mailLandsDay].Add(mailItem);
            } else {
                incomingMailByDay.Add(mailLandsDay, new List<Types.MailItem>{mailItem});
            }
        }


        // The next set release turn is moved into calendar space.
        int nextSetReleaseDay = ManagerUtility.GetManager<SetReleaseManagers>().GetNextSetReleaseDay() + calendarTurnOffset;

        Tournament upcomingTournament = tournamentManager.GetUpcomingTournament();
        // int.MinValue means that no tournament is booked. It never equals a rendered turn, so no
        // tournament marker is drawn.
        int tournamentDay = upcomingTournament == null ? int.MinValue : upcomingTournament.turnNumber + calendarTurnOffset;

        int boosterDraftDay = ManagerUtility.GetManager<BoosterDraftManager>().UpcomingBoosterDraftTurn;
        // The offset is skipped for the int.MinValue sentinel so that the "not booked" value stays
        // exact. The clearance sale below uses the same rule.
        boosterDraftDay += boosterDraftDay == int.MinValue ? 0 : calendarTurnOffset;

        int clearanceSaleDay = ManagerUtility.GetManager<ClearanceSaleManager>().UpcomingClearanceSaleTurn;
        clearanceSaleDay += clearanceSaleDay == int.MinValue ? 0 : calendarTurnOffset;

        int taxDueDay = int.MinValue;

        if (ManagerUtility.GetManager<TaxManager>().TaxActive) {
            taxDueDay = ManagerUtility.GetManager<TaxManager>().CurrentTaxPeriod.turnDue;
        }
        // When tax is inactive, this leaves int.MinValue plus the offset. AddTaxDueDay is only
        // called while TaxActive is true, so that value is never compared.
        taxDueDay += calendarTurnOffset;



        // Set release markers need both an upcoming set and set releases being unlocked.
        bool showSetReleases = ManagerUtility.GetManager<SetReleaseManagers>().GetNextSetToRelease() != null && ManagerUtility.GetManager<SetReleaseManagers>().SetReleasesUnlocked;

        List<RankingManager.TurnRank> turnRanks = ManagerUtility.GetManager<RankingManager>().TurnRanks;

        // Each flag allows only the first matching day in the rendered range to get its visit
        // marker.
        bool declanVisited = false;
        bool cgiVisited = false;
        // Both ends are inclusive, so month 2 renders turns 29 through 56, which makes 28 tiles.
        for (int turn = firstTurnToRender; turn <= lastTurnToRender; turn++) {
            CalendarDay calendarDay = new CalendarDay();
            calendarDay.dayNumber = weekManager.GetDayNumberInMonth(turn);
            calendarDay.dayEvents = new List<CalendarDayEvent>();
            int dayIndex = weekManager.GetDayIndex(turn - calendarTurnOffset);
            WeekManager.Day day = days[dayIndex];
            int dayNumber = weekManager.GetWeekNumber(turn);
            // Bookings, mail, tax, visits and set releases are drawn only from today onward.
            if (turn >= currentTurn) {
                // do not display events that have passed
                AddTournamentDay(calendarDay, turn, tournamentDay);
                AddClearanceSaleDay(calendarDay, turn, clearanceSaleDay);
                AddBoosterDraftDay(calendarDay, turn, boosterDraftDay);
                AddMailEvents(incomingMailByDay, turn, calendarDay);

                if (ManagerUtility.GetManager<TaxManager>().TaxActive) {
                    AddTaxDueDay(calendarDay, turn, taxDueDay);
                }
               
                // WeekManager and CgiAirlineManager take game turns, so the offset is removed
                // first. The Declan tooltip shows the weekly goal only when one exists.
                if (!declanVisited && ManagerUtility.GetManager<WeekManager>().CheckIfDeclanVisiting(turn - calendarTurnOffset)) {
                    string tooltipText = "";
                    if (ManagerUtility.GetManager<GoalManager>().GetWeeklyGoal() != null) {
                        tooltipText = LocalisationUtility.GetLocalisation("Weekly goal due") + " : " + ManagerUtility.GetManager<GoalManager>().GetWeeklyGoal().description;
                    }
                    
                    AddEventToDay(calendarDay, turn, CalendarDayEventType.Declan, tooltipText);
                    declanVisited = true;
                }
                
                if (!cgiVisited && ManagerUtility.GetManager<CgiAirlineManager>().AirlineShopOpeningOnTurn(turn - calendarTurnOffset)) {
                    AddEventToDay(calendarDay, turn, CalendarDayEventType.CgiAirlines, "");
                    cgiVisited = true;
                }

                if (showSetReleases) {
                    AddSetReleaseEvents(calendarDay, turn, nextSetReleaseDay);
                }
            }

           
            AddNewspaperEvents(newspaperEventsByDay, turn, calendarDay);

            Sprite rankSymbol = null;
            bool hasRank = false;
            // Ranks are stored by game turn. When a turn has a rank, its score chooses the
            // bracket, and the bracket's letter image goes on the tile.
            RankingManager.TurnRank rankTomarrow = turnRanks.FirstOrDefault(t => t.turnNumber == turn - calendarTurnOffset);
            if (rankTomarrow != null) {
                hasRank = true;
                rankSymbol = ManagerUtility.GetManager<RankingManager>().GetBracket(rankTomarrow.score).rankLetterImage;
            }

            GameObject calendarDayObject = Instantiate(calendarDayPrefab);
            // The tile receives whether the turn is past, whether it is today, the event mapping,
            // its tilt list, this manager (for click callbacks) and the calendar turn it stands
            // for.
            calendarDayObject.GetComponent<CalendarDayHandler>().SetCalendarDay(calendarDay, turn < currentTurn, turn == currentTurn, eventMapping, zRotations[weekManager.GetDayNumberInMonth(turn)], this, turn, hasRank, rankSymbol);
            calendarDayObject.transform.SetParent(gridParent, false);
        }
    }

    /// <summary>
    /// Draws one marker for each event in the turn's bucket. An event is drawn as negative only
    /// when it is a price change or ban-list event and also reports itself as negative. Every other
    /// event is drawn as positive.
    /// </summary>
    private void AddNewspaperEvents(Dictionary<int, List<Types.GlobalEvent>> newspaperEventsByDay, int turn, CalendarDay calendarDay)
    {
        if (newspaperEventsByDay.ContainsKey(turn))
        {
            foreach (Types.GlobalEvent newspaperEvent in newspaperEventsByDay[turn])
            {
                string calendarText = newspaperEvent.calendarText;
                if (newspaperEvent.category == Types.GlobalEventCategory.PriceChanges || newspaperEvent.category == Types.GlobalEventCategory.BanList)
                {
                    if (newspaperEvent.IsNegativeEvent())
                    {
                        AddEventToDay(calendarDay, turn, CalendarDayEventType.NewspaperEventNegative, calendarText);
                        continue;
                    }
                }
                AddEventToDay(calendarDay, turn, CalendarDayEventType.NewspaperEventPositive, calendarText);
            }
        }
    }

    /// <summary>
    /// Destroy only takes effect later in the frame. DetachChildren empties the parent at once, so
    /// childCount and GetChild refer only to the tiles added next.
    /// </summary>
    private static void ClearCalendar(Transform gridParent)
    {
        foreach (Transform child in gridParent)
        {
            Destroy(child.gameObject);
        }

        gridParent.DetachChildren();
    }

    /// <summary>
    /// Shows the following month. For example, going from month 1 to month 2 renders turns 29
    /// through 56. During day selection, the highlights are recalculated for the new tiles.
    /// </summary>
    public void NextMonth() {
        currentlyRenderedMonthNumber += 1;
        int firstDayInMonth = ((currentlyRenderedMonthNumber -1 )  * daysInMonth) + 1;
        int lastDayInMonth = currentlyRenderedMonthNumber * daysInMonth;
        RenderToCalendar(firstDayInMonth, lastDayInMonth, fullCalendarDaysParent.transform);

        if (selectingEventDay) {
            int dayNumber = weekManager.GetDayNumberInMonth(gameTurnManager.CurrentTurn + calendarTurnOffset);
            int daysRemainingInMonth =  daysInMonth;
            ToggleEventCreation(true, GetListOfDaysForEventType(CurrentlySelectedDayEventType), false);
        }
    }

    /// <summary>
    /// Steps back one month, with the same re-highlighting as NextMonth. ToggleEventCreation also
    /// uses this to bring the current month back into view.
    /// </summary>
    public void PreviousMonth() {
        currentlyRenderedMonthNumber -= 1;
        int firstDayInMonth = ((currentlyRenderedMonthNumber -1 )  * daysInMonth) + 1;
        int lastDayInMonth = currentlyRenderedMonthNumber * daysInMonth;
        RenderToCalendar(firstDayInMonth, lastDayInMonth, fullCalendarDaysParent.transform);

        if (selectingEventDay) {
            ToggleEventCreation(true, GetListOfDaysForEventType(CurrentlySelectedDayEventType), false);

        }
 
    }

    /// <summary>
    /// The amount is read at render time from the current tax period and placed into the localised
    /// text.
    /// </summary>
    private void AddTaxDueDay(CalendarDay calendarDay, int turn, int taxDueDay)
    {
        if (turn == taxDueDay) {
            string taxDueMessage = LocalisationUtility.GetLocalisation("{amount} Tax due").Replace("{amount}", ToTextUtilities.GetMoneyToString(ManagerUtility.GetManager<TaxManager>().CurrentTaxPeriod.amount));
            AddEventToDay(calendarDay, turn, CalendarDayEventType.TaxDue, taxDueMessage);
        }
    }

    private void AddTournamentDay(CalendarDay calendarDay, int turn, int tournamentDay)
    {
        if (turn == tournamentDay) {
            AddEventToDay(calendarDay, turn, CalendarDayEventType.Tournament);
        }
    }

    private void AddClearanceSaleDay(CalendarDay calendarDay, int turn, int clearanceSaleDay)
    {
        if (turn == clearanceSaleDay) {
            AddEventToDay(calendarDay, turn, CalendarDayEventType.ClearanceSale);
        }
    }

    private void AddBoosterDraftDay(CalendarDay calendarDay, int turn, int boosterDraftDay)
    {
        if (turn == boosterDraftDay) {
            AddEventToDay(calendarDay, turn, CalendarDayEventType.BoosterDraft);
        }
    }

    /// <summary>
    /// Records every event type added for each calendar turn in seenDayEvents, which outlives
    /// single renders. The first time a type appears on a turn it is marked not seen, and from then
    /// on it is marked seen. For example, a tournament on turn 30 is unseen on the first render and
    /// seen when the calendar is opened again. The type is appended again on each render, so the
    /// list keeps growing.
    /// </summary>
    private void AddEventToDay(CalendarDay calendarDay, int turn, CalendarDayEventType eventType, string overrideTooltipText = "")
    {
        bool unseen = false;

        List<CalendarDayEventType> seenDayEventTypes = new List<CalendarDayEventType>();
        if (seenDayEvents.TryGetValue(turn, out seenDayEventTypes)) {
            if (seenDayEventTypes.Contains(eventType)) {
                unseen = true;
            }
            seenDayEvents[turn].Add(eventType);
        } else {
            seenDayEvents[turn] = new List<CalendarDayEventType>(){eventType};
        }

        calendarDay.dayEvents.Add(new CalendarDayEvent {
            type = eventType,
            seen = unseen,
            overrideTooltipText = overrideTooltipText
        });
    }

    /// <summary>
    /// Draws a single mail marker however many items land that day.
    /// </summary>
    private void AddMailEvents(Dictionary<int, List<Types.MailItem>> incomingMailByDay, int turn, CalendarDay calendarDay) {
        if (incomingMailByDay.ContainsKey(turn)) {
            AddEventToDay(calendarDay, turn, CalendarDayEventType.Mail);
        }
    }

    private void AddSetReleaseEvents(CalendarDay calendarDay, int turn, int nextSetReleaseDay) {
        if (turn == nextSetReleaseDay) {
            AddEventToDay(calendarDay, turn, CalendarDayEventType.SetRelease);
        }
    }

    /// <summary>
    /// Always plays the sound, hides both booking dialogues, starts the slide animation and ends
    /// day selection. With toggle true, it also renders the month that holds today. It then
    /// refreshes the event buttons and their lock overlays from the current manager state. This is
    /// why it is also called after a booking to redraw everything.
    /// </summary>
    public void ToggleFullCalendar(bool toggle) {
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CalendarAppear");
        tournamentDialogueParent.SetActive(false);
        boosterDraftDialogueParent.SetActive(false);
        fullCalendar.GetComponent<BasicTranslation>().StartForwardAnimation();
        selectingEventDay = false;
        ToggleNotification(false, "");


        if (toggle) {
            // The month is found from the game turn plus the starting day and then made 1-based.
            // The result is stored so that NextMonth, PreviousMonth and the selection check can
            // compare against it.
            currentlyRenderedMonthNumber = weekManager.GetMonthIndex(gameTurnManager.CurrentTurn + weekManager.GetStartingDay()) + 1;
            int firstDayInMonth = ((currentlyRenderedMonthNumber -1 )  * daysInMonth) + 1;
            int lastDayInMonth = currentlyRenderedMonthNumber * daysInMonth;
            RenderToCalendar(firstDayInMonth, lastDayInMonth, fullCalendarDaysParent.transform);

            createTournamentButton.SetActive(ManagerUtility.GetManager<TournamentManager>().TournamentsUnlocked);
            boosterDraftButton.SetActive(ManagerUtility.GetManager<BoosterDraftManager>().BoosterDraftUnlocked);
            clearanceSaleButton.SetActive(ManagerUtility.GetManager<ClearanceSaleManager>().ClearanceSaleUnlocked);
            eventButtonsParent.SetActive(true);
            
            // The lock messages are built on each open, so they explain the refusal reason that
            // applies right now.
            ToggleLockStateForButton(!ManagerUtility.GetManager<TournamentManager>().CanCreateTournament(), lockedTournamentMessage, GetTournamentLockedMessage());
            ToggleLockStateForButton(!ManagerUtility.GetManager<BoosterDraftManager>().CanCreateBoosterDraft(), lockedBoosterDraftMessage, GetBoosterDraftLockedMessage());
            ToggleLockStateForButton(!ManagerUtility.GetManager<ClearanceSaleManager>().CanCreateClearanceSale(), lockedClearanceSaleMessage, GetClearanceSaleLockedMesage());
            
            clearanceNightPlanText.text = LocalisationUtility.GetLocalisation("plan a {storeEvent}").Replace("{storeEvent}", "\n" + LocalisationUtility.GetLocalisation("Clearance Night"));
            boosterDraftPlanText.text = LocalisationUtility.GetLocalisation("plan a {storeEvent}").Replace("{storeEvent}", "\n" + LocalisationUtility.GetLocalisation("Booster Draft"));
            tournamentPlanText.text = LocalisationUtility.GetLocalisation("plan a {storeEvent}").Replace("{storeEvent}", "\n" + LocalisationUtility.GetLocalisation("Tournament"));
        } 
        // Runs for both toggle values, so the precise cursor collider follows the calendar's open
        // state.
        ManagerUtility.GetManager<CursorManager>().TogglePreciseControllerCollider(toggle);
    }

    /// <summary>
    /// The message's parent acts as the lock overlay. While the button is locked, its grandparent's
    /// UIElementAnimate is disabled, so only unlocked buttons animate.
    /// </summary>
    private void ToggleLockStateForButton(bool stateLocked, TextMeshProUGUI eventLockedMessageObject, string eventLockedText)
    {
        if (stateLocked) {
            eventLockedMessageObject.transform.parent.gameObject.SetActive(true);
            eventLockedMessageObject.transform.parent.parent.gameObject.GetComponent<UIElementAnimate>().enabled = false;
            eventLockedMessageObject.text = eventLockedText;
        } else {
            eventLockedMessageObject.transform.parent.gameObject.SetActive(false);
            eventLockedMessageObject.transform.parent.parent.gameObject.GetComponent<UIElementAnimate>().enabled = true;
        }
    }

    /// <summary>
    /// Turning the selection on shows a "select day" notice naming the event type. Turning it off
    /// clears that notice. possibleDaysForEvent holds game turns from GetListOfDaysForEventType.
    /// </summary>
    public void ToggleEventCreation(bool toggle, List<int> possibleDaysForEvent, bool forceCurrentMonth) {

        selectingEventDay = toggle;
        if (toggle) {

            string notificationMessage = LocalisationUtility.GetLocalisation("Select day for {storeEvent}");
            switch (CurrentlySelectedDayEventType)
            {
                case DayEventType.Tournament:
                    notificationMessage = notificationMessage.Replace("{storeEvent}", LocalisationUtility.GetLocalisation("Tournament"));
                    break;
                case DayEventType.BoosterDraft:
                    notificationMessage = notificationMessage.Replace("{storeEvent}", LocalisationUtility.GetLocalisation("Booster Draft"));

                    break;
                case DayEventType.ClearanceSale:
                    notificationMessage = notificationMessage.Replace("{storeEvent}", LocalisationUtility.GetLocalisation("Clearance Night"));
                    break;
                default:
                    break;
            }

            ToggleNotification(toggle, notificationMessage);
        } else {
            ToggleNotification(toggle, "");
        }

        // Navigation only reaches the current month and the next one, so a single PreviousMonth
        // step gets back to the current month. That call re-enters here while selectingEventDay is
        // true. The lines below then clear and rebuild the highlights once more.
        if (forceCurrentMonth && currentlyRenderedMonthNumber != weekManager.GetMonthIndex(gameTurnManager.CurrentTurn + weekManager.GetStartingDay()) +1) {
            PreviousMonth();
        }

        // Old highlights are always cleared, so turning the selection off also disables every
        // tile's day collider.
        RemoveHighlightForCalendarDays();
        if (toggle) {
            EnableDaySelectionForEvent(possibleDaysForEvent);
        }
    }

    /// <summary>
    /// The parent panel is toggled together with the text. A temporary message hides itself through
    /// a timer that calls this method again with false.
    /// </summary>
    private void ToggleNotification(bool toggle, string message, bool temporaryMessage = false)
    {
        notificationText.text = message;
        notificationText.gameObject.SetActive(toggle);
        notificationText.transform.parent.gameObject.SetActive(toggle);
        
        if (toggle & temporaryMessage) {
            // Clears message after a certain amount of time
            TimerUtility.AddTimer(new TimerUtility.Timer(2, () => {
                ToggleNotification(false, "");
            }));  
        }
    }

    /// <summary>
    /// Maps each allowed game turn d to the tile at child index (d % 28) + 1. A tile is enabled
    /// only when that child exists, d is not in the past, the tile is not a set release night, and
    /// firstDayInMonth + index - 2 equals d. For example, in month 2 (first day 29), d = 30 gives
    /// index 3, and 29 + 3 - 2 = 30 passes. d = 58 also gives index 3, but 30 is not 58, so it
    /// stays off in that month.
    /// </summary>
    private void EnableDaySelectionForEvent(List<int> possibleDaysForEvent)
    {
        int firstDayInMonth = ((currentlyRenderedMonthNumber -1 )  * daysInMonth) + 1;
        currentlyHighlightedDays = new List<CalendarDayHandler>();
        for (int i = 0; i < possibleDaysForEvent.Count; i++)
        {
            int dayToHighlight = possibleDaysForEvent[i];
            int dayToSelectOnCalendar = (dayToHighlight % daysInMonth) + 1;
            if (fullCalendarDaysParent.transform.childCount > dayToSelectOnCalendar && dayToHighlight >= ManagerUtility.GetManager<GameTurnManager>().CurrentTurn) {
                CalendarDayHandler day = fullCalendarDaysParent.transform.GetChild(dayToSelectOnCalendar).GetComponent<CalendarDayHandler>();
                if (!day.IsSetReleaseNight() && firstDayInMonth + dayToSelectOnCalendar - 2 == dayToHighlight) {
                    currentlyHighlightedDays.Add(day);
                    day.dayCollider.SetActive(true);
                    // For clearance nights, the tile's collider is also given the number of cards
                    // expected to sell on that turn.
                    if (currentlySelectedDayEventType == DayEventType.ClearanceSale) {
                        day.GetComponentInChildren<CalendarDayCollider>().SetUpForClearanceSale(ManagerUtility.GetManager<ClearanceSaleManager>().GetNCardsSoldForTurn(dayToHighlight));
                    }
                }
            } 
        }
    }

    /// <summary>
    /// Holds the tiles whose day collider is currently enabled, so they can be switched off again.
    /// </summary>
    private List<CalendarDayHandler> currentlyHighlightedDays = new List<CalendarDayHandler>();
    /// <summary>
    /// Stored in calendar space. The offset is subtracted only when the event is handed to a
    /// manager.
    /// </summary>
    private int turnSelectedForEvent;
    private int currentlyRenderedMonthNumber;
    private int nRequiredSetsForTournament;
    private int currentRequiredSetsForEvent;
    /// <summary>
    /// A cached count of the true entries in setsSelectedForTournament. UpdateSetsSelectedUi
    /// recalculates it and OpenSetSelectionDialogue resets it.
    /// </summary>
    private int nSelectedSetsForTournament;
    private float tournamentFee;

    /// <summary>
    /// Called from a day tile with its calendar turn. Tournaments and booster drafts open a
    /// dialogue that replaces the grid, and TryCreateNewEvent later finishes the booking. A
    /// clearance night is booked immediately, and the calendar is reopened to show it.
    /// </summary>
    public void HandleDayClicked(int turnClicked) {

        RemoveHighlightForCalendarDays();
        turnSelectedForEvent = turnClicked;
        switch (CurrentlySelectedDayEventType)
        {
            case DayEventType.Tournament:
                // The required set count comes from the balance data. UpdateSetsSelectedUi then
                // shows it as 0 of N right after the dialogue rebuilds the selection.
                currentRequiredSetsForEvent = nRequiredSetsForTournament;
                OpenSetSelectionDialogue();
                tournamentFeeText.text = ToTextUtilities.GetMoneyToString((decimal)tournamentFee, false);
                setSelectionDialogTitle.text = LocalisationUtility.GetLocalisation("Select sets for tournament");
                setSelectionDialogSubTitle.gameObject.SetActive(true);
                UpdateSetsSelectedUi();
                nSetsSelectedText.gameObject.SetActive(true);

                break;
            case DayEventType.BoosterDraft:
                // Requires a single set. The set list is not built on this path, because the
                // booster draft dialogue shows the set that BoosterDraftManager picks.
                currentRequiredSetsForEvent = nRequiredSetsForBoosterDraft;
                OpenBoosterDraftDialog();
                tournamentFeeText.text = ToTextUtilities.GetMoneyToString(ManagerUtility.GetManager<BoosterDraftManager>().BoosterDraftPrice, false);
                setSelectionDialogTitle.text = LocalisationUtility.GetLocalisation("Select set for booster draft");
                setSelectionDialogSubTitle.gameObject.SetActive(false);
                nSetsSelectedText.gameObject.SetActive(false);
                break;
            case DayEventType.ClearanceSale:
                ManagerUtility.GetManager<ClearanceSaleManager>().CreateClearanceSaleForTurn(turnClicked - calendarTurnOffset);
                ToggleEventCreation(false, GetListOfDaysForEventType(DayEventType.ClearanceSale), false);
                currentEventCooldown = eventCooldownMax;
                ToggleFullCalendar(true);
                
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Books the draft at the chosen game turn and stores the manager's chosen set as the upcoming
    /// draft set. It then ends day selection, starts the cooldown and redraws the calendar.
    /// </summary>
    private void CreateBoosterDraft()
    {
        ManagerUtility.GetManager<BoosterDraftManager>().CreateBoosterDraftForTurn(turnSelectedForEvent - calendarTurnOffset);
        ManagerUtility.GetManager<BoosterDraftManager>().UpcomingBoosterDraftSet = ManagerUtility.GetManager<BoosterDraftManager>().GetBoosterDraftSet();
        ToggleEventCreation(false, GetListOfDaysForEventType(DayEventType.BoosterDraft), false);
        currentEventCooldown = eventCooldownMax;
        ToggleFullCalendar(true);
    }

    /// <summary>
    /// Returns candidate days as game turns, starting from today's turn without the calendar
    /// offset. Each event type follows its own rule, and days blocked by cutscenes or by events
    /// already booked are then removed.
    /// </summary>
    private List<int> GetListOfDaysForEventType(DayEventType eventType) {
        int turnToday = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        List<int> possibleDaysForEvent = new List<int>();
        
        switch (eventType)
        {
            case DayEventType.Tournament:
                // Scans forward one turn at a time and keeps the first three turns whose weekday
                // index is 1, 2 or 3. The filters below can leave fewer than three.
                int nextCheckedTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
                while (possibleDaysForEvent.Count < 3) {
                    int weekDay = weekManager.GetDayIndex(nextCheckedTurn);
                    if (weekDay == 1 || weekDay == 2 || weekDay == 3) {
                        possibleDaysForEvent.Add(nextCheckedTurn);
                    }
                    nextCheckedTurn += 1;
                }
                break;
            case DayEventType.BoosterDraft:
                // Without a discount, the two days after the previous set release are offered.
                // With a discount, the two days after the next release are offered.
                if (!ManagerUtility.GetManager<BoosterDraftManager>().CanGetBoosterDraftDiscount()) {
                    int previousSetReleaseDay = ManagerUtility.GetManager<SetReleaseManagers>().GetPreviousSetReleaseDay();
                    possibleDaysForEvent = new List<int>() {previousSetReleaseDay + 1, previousSetReleaseDay + 2};
                } else {
                    int nextSetReleaseDay = ManagerUtility.GetManager<SetReleaseManagers>().GetNextSetReleaseDay();
                    possibleDaysForEvent = new List<int>() {nextSetReleaseDay + 1, nextSetReleaseDay + 2};
                }

                break;

            case DayEventType.ClearanceSale:

                // With i running from 2 to 6, five days are offered. For example, today = 10 gives
                // 12, 13, 14, 15 and 16.
                int nextNDays = 7;
                for (int i = 2; i < nextNDays; i++) {
                    possibleDaysForEvent.Add(turnToday + i);
                }
                
                break;
            default:
                break;
        }
    
        FilterTurnsForScheduledCutscenes(possibleDaysForEvent);
        FilterTurnsForOrganizedEvents(possibleDaysForEvent);
        return possibleDaysForEvent;
    }

    /// <summary>
    /// Drops any day that already holds the upcoming booster draft, clearance sale or tournament. A
    /// missing tournament yields null through ?., and null never equals a day.
    /// </summary>
    private void FilterTurnsForOrganizedEvents(List<int> toFilter)
    {
        List<int> toRemove = new List<int>();
        foreach (int day in toFilter)
        {
            if (ManagerUtility.GetManager<BoosterDraftManager>().UpcomingBoosterDraftTurn == day) {
                toRemove.Add(day);
            }

            if (ManagerUtility.GetManager<ClearanceSaleManager>().UpcomingClearanceSaleTurn == day) {
                toRemove.Add(day);
            }

            if (ManagerUtility.GetManager<TournamentManager>().GetUpcomingTournament()?.turnNumber == day) {
                toRemove.Add(day);
            }

        }

        // The days are removed after the loop, because changing a List while foreach walks it
        // throws an InvalidOperationException.
        toFilter.RemoveAll(t => toRemove.Contains(t));
    }

    /// <summary>
    /// Drops days on which the cutscene scheduler reports a scheduled cutscene after that turn. The
    /// removals again wait until after the loop.
    /// </summary>
    private void FilterTurnsForScheduledCutscenes(List<int> toFilter)
    {
        List<int> toRemove = new List<int>();
        CutsceneScheduler cScheduler = ManagerUtility.GetManager<CutsceneScheduler>();
        foreach (int day in toFilter)
        {
            if (cScheduler.IsScheduledCutsceneAfterTurn(day)) {
                toRemove.Add(day);
            }
        }

        toFilter.RemoveAll(t => toRemove.Contains(t));
    }

    /// <summary>
    /// Tiles may have been destroyed by ClearCalendar in the meantime. Unity's null check catches
    /// them, so only live tiles get their collider turned off.
    /// </summary>
    private void RemoveHighlightForCalendarDays()
    {
        if (currentlyHighlightedDays == null) {
            return;
        }
        foreach (CalendarDayHandler calenderDayHandler in currentlyHighlightedDays)
        {
            if (calenderDayHandler != null) {
                calenderDayHandler.dayCollider.SetActive(false);
            }
        }
        currentlyHighlightedDays = new List<CalendarDayHandler>();
    }




    /// <summary>
    /// Replaces the grid with the booster draft dialogue, showing both the normal price and the
    /// discount price. The discount badge appears only when a discount is available.
    /// </summary>
    private void OpenBoosterDraftDialog()
    {
        ClearCalendar(fullCalendarDaysParent.transform);

        boosterDraftNonDiscountPrice.text = ToTextUtilities.GetMoneyToString(ManagerUtility.GetManager<BoosterDraftManager>().DefaultBoosterDraftPrice, false);
        boosterDraftDiscountPrice.text = ToTextUtilities.GetMoneyToString(ManagerUtility.GetManager<BoosterDraftManager>().DiscountBoosterDraftPrice, false);
        boosterDraftDialogueParent.SetActive(true);
        boosterDraftDialogueDiscount.SetActive(ManagerUtility.GetManager<BoosterDraftManager>().CanGetBoosterDraftDiscount());

        boosterDraftSetName.text = LocalisationUtility.GetLocalisation("Set") + ": " + ManagerUtility.GetManager<BoosterDraftManager>().GetBoosterDraftSet().LocalisedName;
    }

    /// <summary>
    /// Builds one selector button for each released set and fills two parallel dictionaries keyed
    /// by set, with every set starting unselected. ToggleSetForTournament expects only sets
    /// registered here.
    /// </summary>
    private void OpenSetSelectionDialogue()
    {
        ClearCalendar(fullCalendarDaysParent.transform);
        tournamentDialogueParent.SetActive(true);
        nSelectedSetsForTournament = 0;
        foreach (Transform child in setNameScrollingSection.transform)
        {
            Destroy(child.gameObject);
        }

        setsSelectedForTournament = new Dictionary<Set, bool>();
        setButtonsForTournament = new Dictionary<Set, GameObject>();
        
        foreach (Set set in CardLibraryManager.GetReleasedSets())
        {
            GameObject setButton = Instantiate(setNameSelectionPrefab);
            setButton.GetComponent<SetNameSelector>().SetSet(set, this);
            setButton.transform.SetParent(setNameScrollingSection.transform, false);

            setsSelectedForTournament.Add(set, false);
            setButtonsForTournament.Add(set, setButton);
        }

        // The scroll container recalculates its grid after the new buttons are parented.
        setNameScrollingSection.transform.parent.transform.parent.GetComponent<ScrollContainerLogic>().DetermineGridValues(true);
        
    }

    private Dictionary<Set, bool> setsSelectedForTournament;
    private Dictionary<Set, GameObject> setButtonsForTournament;

    /// <summary>
    /// Recounts the selected sets and fills both placeholders, for example "2/3 Sets selected".
    /// </summary>
    private void UpdateSetsSelectedUi()
    {
        nSelectedSetsForTournament = setsSelectedForTournament.Count(kvp => kvp.Value == true);
        nSetsSelectedText.text = LocalisationUtility.GetLocalisation("{nSetsSelected}/{nSetsRequired} Sets selected").Replace("{nSetsSelected}", nSelectedSetsForTournament.ToString()).Replace("{nSetsRequired}", currentRequiredSetsForEvent.ToString());
    }

    /// <summary>
    /// Returns the set's new selected state. Deselecting always succeeds. When more than one set is
    /// required, selecting is refused once the limit is reached: with 3 required and 3 selected, a
    /// fourth click returns false. When at most one is required, every other selection and its
    /// highlight ring is cleared first.
    /// </summary>
    public bool ToggleSetForTournament(Set selected)
    {
        bool currentState = setsSelectedForTournament[selected];

        if (!currentState) {

            if (currentRequiredSetsForEvent > 1) {
                if (nSelectedSetsForTournament == currentRequiredSetsForEvent) {
                    return false;
                }
            } else {
                // The keys are copied to a list so that values can be written while looping over
                // them.
                foreach(Set key in setsSelectedForTournament.Keys.ToList()) {
                    setsSelectedForTournament[key] = false;
                    setButtonsForTournament[key].GetComponent<SetNameSelector>().highlightRing.SetActive(false);
                }
            }
        }

        setsSelectedForTournament[selected] = !currentState;
        UpdateSetsSelectedUi();
        return setsSelectedForTournament[selected];
    }

    /// <summary>
    /// For a tournament, the booking needs exactly the required number of sets and a balance at
    /// least as large as the fee. Each failing check gives its own feedback, and both can show at
    /// once. A booster draft is booked straight away through CreateBoosterDraft.
    /// </summary>
    public void TryCreateNewEvent() {

        switch (CurrentlySelectedDayEventType)
        {
            case DayEventType.Tournament:
                

                //1. Check selected Sets
                //2. Check if enough money
                //3. Create tournament

                if (nSelectedSetsForTournament != currentRequiredSetsForEvent || ManagerUtility.GetManager<InventoryManager>().GetBalance() < (decimal)tournamentFee) {
                    //Sets not selected
                    if (nSelectedSetsForTournament != currentRequiredSetsForEvent) {
                        nSetsSelectedHighlight.SetActive(true);
                    }

                    //Not enough money show message
                    if (ManagerUtility.GetManager<InventoryManager>().GetBalance() < (decimal)tournamentFee) {
                        tournamentFeeText.GetComponent<UIElementAnimate>().StartAnimation();
                        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("emotion_surprised");
                    }
                } else {
                    // The selected sets are gathered before the fee is taken and the tournament is
                    // created at the game turn.
                    List<Set> selected = new List<Set>();
                    foreach (KeyValuePair<Set, bool> kvp in setsSelectedForTournament)
                    {
                        if (kvp.Value) {
                            selected.Add(kvp.Key);
                        }
                    }

                    //Fee
                    ManagerUtility.GetManager<InventoryManager>().SubtractBalance((decimal)tournamentFee, false, true);

                    //Tournament Created
                    tournamentManager.CreateNewTournament(turnSelectedForEvent - calendarTurnOffset, selected);
                    // Ends day selection and clears the highlights and notice.
                    ToggleEventCreation(false, GetListOfDaysForEventType(DayEventType.Tournament), false);
                    currentEventCooldown = eventCooldownMax;
                }
                break;

            case DayEventType.BoosterDraft:
                CreateBoosterDraft();



                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Passed to every day tile when it is created.
    /// </summary>
    public List<CalendaryDayEventMapping> eventMapping; 
    private List<List<float>> zRotations;
    /// <summary>
    /// Maps a calendar turn to every event type ever drawn on it, and is used by AddEventToDay to
    /// set the seen flag.
    /// </summary>
    private Dictionary<int, List<CalendarDayEventType>> seenDayEvents = new Dictionary<int, List<CalendarDayEventType>>();

    /// <summary>
    /// Filled from the "plan a {storeEvent}" text each time the full calendar opens.
    /// </summary>
    public TextMeshProUGUI clearanceNightPlanText;
    public TextMeshProUGUI tournamentPlanText;
    public TextMeshProUGUI boosterDraftPlanText;

    /// <summary>
    /// Turns on the notification indicator for the calendar UI state.
    /// </summary>
    public void StartCalendarNotiBurst()
    {
        ManagerUtility.GetManager<UIStateManager>().ToggleNotificationForState(UIStateManager.UIStateType.CalendarState, true);
    }
}
