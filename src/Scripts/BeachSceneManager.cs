/*
 * Counts what happened during the day (reputation gained, cards sold, whether a legendary was
 * gained) and decides if a beach scene plays. ResetForDay clears the counters and advances the
 * days-since count. The event methods add to the counters during the day, and
 * BeachSceneTriggeredToday reads them.
 */
using UnityEngine;

public class BeachSceneManager : MonoBehaviour
{
    public enum BeachSceneType { SoldCards, GainLegendary, GainRep }

    private int repGainedThisTurn;
    private const int repToTriggerScene = 10;
    private int cardsSoldThisTurn;
    private const int cardsSoldToTriggerScene = 7;
    private bool legendaryGainedThisTurn;

    public int beachSceneCount;

    private const int minDaysBetweenBeachScenes = 4;
    public int daysSinceBeachScene;

    public void ResetForDay()
    {
        daysSinceBeachScene++;
        
        repGainedThisTurn = 0;
        cardsSoldThisTurn = 0;
        legendaryGainedThisTurn = false;
    }

    public void GainedLegendary()
    {
        legendaryGainedThisTurn = true;
    }

    public void CardsSold(int amount)
    {
        cardsSoldThisTurn += amount;
    }

    public void RepGained(int amount)
    {
        repGainedThisTurn += amount;
    }

    /// <summary>
    /// The checks run in priority order. A legendary triggers even inside the cooldown. Otherwise
    /// at least four days must have passed, then 10 or more rep wins over 7 or more cards sold. For
    /// example, 3 days with 12 rep returns null.
    /// </summary>
    public BeachSceneType? BeachSceneTriggeredToday()
    {
        if (legendaryGainedThisTurn)
        {
            return BeachSceneType.GainLegendary;
        }

        if (daysSinceBeachScene < minDaysBetweenBeachScenes)
        {
            return null;
        }
        
        if (repGainedThisTurn >= repToTriggerScene)
        {
            return BeachSceneType.GainRep;
        }

        if (cardsSoldThisTurn >= cardsSoldToTriggerScene)
        {
            return BeachSceneType.SoldCards;
        }

        return null;
    }
}
