/*
 * Decides on which turn a rush hour happens and plays it out. CheckIfRushHourStarting compares the
 * current turn with NextDayForRushHour. When a rush hour starts, StartRushHour queues a burst of
 * buying customers and switches on sound and particle effects, and the next rush-hour turn is
 * drawn from the reputation bracket's chance. A 15-second timer, counted down in Update only while
 * effects are active, ends the rush hour. Other UI states can pause and resume the effects through
 * ToggleRushHourEffectsForState.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static Types;

public class RushHourManager : MonoBehaviour
{
    public TextMeshProUGUI rushHourChanceUi;
    public ParticleSystem giuseppeFireParticles;
    /// <summary>
    /// Loaded from balance data in Start; StartRushHour tries to add this many customers.
    /// </summary>
    private int nRushHourCustomers = 0;
    private bool rushHourEffectsActive;

    private const float rushHourMaxTimer = 15.0f;
    /// <summary>
    /// Starts at float.MinValue so Update ignores it until StartRushHour sets it to
    /// rushHourMaxTimer.
    /// </summary>
    private float currentRushHourTimer = float.MinValue;
    private bool rushHourOccurring = false;
    /// <summary>
    /// The first rush hour can start on turn 6 or any later turn checked.
    /// </summary>
    private int nextDayForRushHour = 6;

    /// <summary>
    /// Setting this also plays or stops the effects, so assigning it is the only way effects are
    /// switched.
    /// </summary>
    public bool RushHourEffectsActive
    {
        get => this.rushHourEffectsActive;
        set
        {
            this.rushHourEffectsActive = value;
            if (this.rushHourEffectsActive)
                this.EnableRushHourEffects();
            else
                this.DisableRushHourEffects();
        }
    }

    public List<CustomerAnimation> RushedCustomers
    {
        get => rushedCustomers;
        set => rushedCustomers = value;
    }

    public int NextDayForRushHour { get => nextDayForRushHour; set => nextDayForRushHour = value; }

    private List<CustomerAnimation> rushedCustomers;

    void Awake()
    {
        this.RushedCustomers = new List<CustomerAnimation>();
    }

    void Start()
    {
        this.nRushHourCustomers = BalanceUtility.GetIntegerValue("nRushHourCustomers");
    }

    /// <summary>
    /// The timer runs only while effects are active, so time spent with effects paused by another
    /// state does not count toward the 15 seconds.
    /// </summary>
    void Update()
    {
        if (currentRushHourTimer >= 0 && this.RushHourEffectsActive)
        {
            currentRushHourTimer -= Time.deltaTime;
            if (currentRushHourTimer <= 0)
            {
                this.RushHourEffectsActive = false;
                rushHourOccurring = false;
            }
        }
    }

    /// <summary>
    /// Ignored when no rush hour is running, so state changes can never turn on effects outside a
    /// rush hour.
    /// </summary>
    public void ToggleRushHourEffectsForState(bool toggle)
    {
        if (rushHourOccurring)
        {
            if (toggle)
            {
                this.RushHourEffectsActive = true;
            }
            else
            {
                this.RushHourEffectsActive = false;
            }
        }
    }

    /// <summary>
    /// Schedules a potential rush-hour event at the balance value rushHourTime, used as both ends
    /// of the slot range.
    /// </summary>
    public void AddPotentialRushHour()
    {
        int rushHourTime = BalanceUtility.GetIntegerValue("rushHourTime");
        ManagerUtility.GetManager<DayEventManager>().
            SlotInEventToDay(DayEventManager.DayEventType.PotentialRushHour, rushHourTime, rushHourTime, 0.25f);
    }

    /// <summary>
    /// Only a started rush hour draws a new NextDayForRushHour; otherwise Giuseppe's notification
    /// is shown in its negative form.
    /// </summary>
    public void CheckIfRushHourStarting()
    {
        if (this.IsRushHourStarting())
        {
            this.StartRushHour();
            this.DetermineNextRushHourDay();
        }
        else
        {
            this.DontStartRushHour();
        }
    }

    /// <summary>
    /// The average gap in turns is the reciprocal of the chance, floored, and the earliest draw is
    /// half that. A chance of 0.3 gives 1/0.3 = 3.33, floored to 3, so the minimum is 1 and the
    /// current turn gets RandomUtility.Range(1, 4) added.
    /// </summary>
    void DetermineNextRushHourDay()
    {
        float rushHourChance = GetRushHourChance();
        int averageDaysBetweenRushHours = Mathf.FloorToInt(1.0f / rushHourChance);
        int daysAheadMin = averageDaysBetweenRushHours / 2;
        this.NextDayForRushHour = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn + RandomUtility.Range(daysAheadMin, averageDaysBetweenRushHours+1);
    }

    public void SetNextRushHourSoon()
    {
        this.NextDayForRushHour = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn + RandomUtility.Range(1, 4);
    }

    /// <summary>
    /// Shows the chance as a percentage, so 0.25 displays through GetPercentage as 25.
    /// </summary>
    public void UpdateRushHourChance()
    {
        rushHourChanceUi.text = ToTextUtilities.GetPercentage((decimal)this.GetRushHourChance() * 100);
    }

    void DontStartRushHour()
    {
        ManagerUtility.GetManager<GuiseppeManager>().RushHourNotification(false);
    }

    /// <summary>
    /// Each customer whose visit CustomerManager accepts gets an entering event between 0.01 and
    /// 0.5 after the current time. Effects and the 15-second timer then start.
    /// </summary>
    public void StartRushHour()
    {
        DayEventManager dayEventManager = ManagerUtility.GetManager<DayEventManager>();
        CustomerManager customerManager = ManagerUtility.GetManager<CustomerManager>();
        int rushHourExtraTime = BalanceUtility.GetIntegerValue("rushHourTime");
        float currentTime = ManagerUtility.GetManager<GameTurnManager>().GetCurrentTime();

        for (int i = 0; i < this.nRushHourCustomers; i++)
        {
            if (customerManager.AddNpcToVisit(CustomerBehaviour.BuyCard, ManagerUtility.GetManager<GameTurnManager>().CurrentTurn) != null)
            {
                dayEventManager.SlotInEventToDay(DayEventManager.DayEventType.CustomerEntering, currentTime + 0.01f, currentTime + 0.5f, 0.05f);
            }
        }

        ManagerUtility.GetManager<GuiseppeManager>().RushHourNotification(true);
        rushHourOccurring = true;
        this.RushHourEffectsActive = true;
        currentRushHourTimer = rushHourMaxTimer;
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("RushHourStart");
    }

    /// <summary>
    /// Fire particles play only while the human Giuseppe is not active.
    /// </summary>
    void EnableRushHourEffects()
    {
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Stampede");
        if (!ManagerUtility.GetManager<GiuseppeHumanManager>().HumanGiuseppeActive)
        {
            giuseppeFireParticles.Play();
        }
    }

    /// <summary>
    /// Stops the stampede sound and fire particles, plus the foot dust of every customer in
    /// RushedCustomers.
    /// </summary>
    public void DisableRushHourEffects()
    {
        ManagerUtility.GetManager<AudioManager>().StopGlobalSound("Stampede");
        giuseppeFireParticles.Stop();
        foreach (CustomerAnimation rushedCustomer in this.rushedCustomers)
        {
            rushedCustomer.GetComponent<CustomerElements>().footDust.Stop();
        }
    }

    /// <summary>
    /// Uses &gt;= so a turn that passes NextDayForRushHour without a check still starts a rush hour
    /// at the next check.
    /// </summary>
    bool IsRushHourStarting()
    {
        return ManagerUtility.GetManager<GameTurnManager>().CurrentTurn >= this.NextDayForRushHour;
    }

    /// <summary>
    /// Taken from the current reputation bracket, so the chance changes only when the bracket does.
    /// </summary>
    public float GetRushHourChance()
    {
        return ManagerUtility.GetManager<ReputationManager>().GetCurrentBracket().rushHourChance;
    }
}
