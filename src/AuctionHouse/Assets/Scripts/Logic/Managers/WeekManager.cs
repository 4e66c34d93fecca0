/*
 * Maps turn numbers onto a repeating list of weekdays and onto a calendar of fixed-length months,
 * and tracks which weekday carries the flag read by CheckIfDeclanVisiting. Day lookups offset the
 * turn by startingDay before wrapping by the number of days, and month lookups wrap by the number
 * of months. Turns at or below zero are first shifted forward by one full calendar cycle. The
 * current turn comes from the GameTurnManager on the same object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeekManager : MonoBehaviour
{
    public int daysInMonth = 28;

    private int startingDay = 1;

    private GameTurnManager gameTurnManager;

    public List<Day> days;
    public List<Month> months;

    public Sprite lowTrafficSprite;
    public Sprite highTrafficSprite;

    private void Awake()
    {
        gameTurnManager = GetComponent<GameTurnManager>();
    }

    public void ForceDeclanToday()
    {
        // Flags every day whose name matches today's name and clears the flag on the rest.
        days.ForEach(day => day.declanVisitDay = GetToday().name == day.name);
    }

    public bool CheckIfNewWeekStarted(int currentTurn)
    {
        int dayIndex = GetDayIndex(currentTurn);
        return days[dayIndex].weekStartDay;
    }

    public bool CheckIfDeclanVisiting(int turnToCheck)
    {
        int dayIndex = GetDayIndex(turnToCheck);
        return days[dayIndex].declanVisitDay;
    }

    /// <summary>
    /// Moves the visit flag to the weekday of the given turn, clearing it on all other days, and
    /// returns that day's index.
    /// </summary>
    public int SetDeclanVisitTurn(int turnToSet)
    {
        int dayIndex = ManagerUtility.GetManager<WeekManager>().GetDayIndex(turnToSet);
        
        for (int i = 0; i < days.Count; i++)
        {
            days[i].declanVisitDay = i == dayIndex;
        }

        return dayIndex;
    }

    [Serializable]
    public enum DayTraffic
    {
        Low,
        Medium,
        High,
    }

    [Serializable]
    public class Day
    {
        public string name;
        public string shortName;
        public DayTraffic traffic;
        public bool weekStartDay;
        public bool declanVisitDay;

        public string LocalisedName
        {
            get
            {
                return LocalisationUtility.GetLocalisation(name, false, false);
            }
        }
    }

    [Serializable]
    public class Month
    {
        public string longName;
        public string shortName;
        public float chanceOfRain;

        public string LongNameLocalised {
            get
            {
                return LocalisationUtility.GetLocalisation(longName, false, false);
            }
        }
    }

    public int GetStartingDay()
    {
        return startingDay;
    }

    /// <summary>
    /// Example with seven days and startingDay 1: turn 0 gives index 1, and turn 6 gives 7 % 7 = 0.
    /// </summary>
    public int GetDayIndex(int turnNumber)
    {
        int trueTurn = (turnNumber) + startingDay;
        trueTurn = AdjustNegativeTurnNumbers(trueTurn);
        return (trueTurn) % days.Count;
    }

    public Day GetDay(int turnNumber)
    {
        return days[GetDayIndex(turnNumber)];
    }

    /// <summary>
    /// Returns a 1-based day of the month: with 28 days, turn 29 gives 1 and turn 28 gives 28
    /// instead of 0.
    /// </summary>
    public int GetDayNumberInMonth(int turn) {
        turn = AdjustNegativeTurnNumbers(turn);

        var result = turn % daysInMonth;
        if (result == 0)
        {
            result = daysInMonth;
        }
        return result;
    }

    public int GetMonthIndex(int turn)
    {
        turn = AdjustNegativeTurnNumbers(turn);
        return turn / daysInMonth;
    }

    /// <summary>
    /// The month index wraps around the months list, so the calendar repeats once every month has
    /// been used.
    /// </summary>
    public Month GetMonth(int turn)
    {
        int monthNumber = GetMonthIndex(turn);
        return months[monthNumber % months.Count];        
    }

    public int GetCurrentWeekNumber()
    {
        // Week numbers are 1-based; with seven days and startingDay 1, turn 5 falls in week 1 and
        // turn 6 in week 2.
        return (gameTurnManager.CurrentTurn + startingDay) / days.Count + 1;
    }

    public int GetWeekNumber(int turn)
    {
        return (turn) / days.Count + 1;
    }

    public int GetWeekLength()
    {
        return days.Count;
    }

    public string GetTurnString(int turnNumber)
    {
        string monthName = GetMonth(turnNumber).LongNameLocalised;

        int dayNumber = GetDayNumberInMonth(turnNumber + startingDay);

        return LocalisationUtility.GetLocalisation("{dayNumber} of {monthName}")
            .Replace("{dayNumber}", ToTextUtilities.GetOrdinal(dayNumber))
            .Replace("{monthName}", monthName);
    }

    public string GetTurnsAgoString(int turnNumber)
    {
        int daysAgo = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn - turnNumber;

        if (daysAgo == 0)
        {
            return LocalisationUtility.GetLocalisation("Today");
        }

        // "Today" is localised. Other results put the count and turn unit into an unlocalised
        // pattern, using the plural unit unless the gap is exactly one.
        return "{days}{unit} ago"
            .Replace("{days}", daysAgo.ToString())
            .Replace("{unit}", ToTextUtilities.GetTurnUnit(daysAgo != 1));
    }

    public Day GetToday()
    {
        int dayIndex = GetDayIndex(gameTurnManager.CurrentTurn);
        return days[dayIndex];
    }

    public Day GetTomorrow()
    {
        int dayIndex = GetDayIndex(gameTurnManager.CurrentTurn + 1);
        return days[dayIndex];
    }

    /// <summary>
    /// Adds one full calendar cycle (daysInMonth times the number of months) to values at or below
    /// zero. Zero therefore maps to the cycle length, and only values within one cycle of zero
    /// become positive.
    /// </summary>
    private int AdjustNegativeTurnNumbers(int turn)
    {
        if (turn <= 0)
        {            
            turn = (daysInMonth * months.Count) + turn;
        }

        return turn;
    }
}
