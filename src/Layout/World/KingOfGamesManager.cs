/*
 * Holds whether King of Games mode is on and supplies the multipliers that apply only while it is;
 * with the mode off, each getter returns the baseline or a neutral 1. CheckForKingOfGamesEnabled
 * copies the flag from SceneCommunicatorUtility and switches the crown image and taxes to match.
 * AdjustDailyRepForKingOfGames runs a timed sequence that shows the daily drain, subtracts it from
 * reputation and then hides the amount again.
 */
using static Types;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class KingOfGamesManager : MonoBehaviour
{
    public static readonly int firstTurnForKoG = 33;

    public GameObject crownImage;
    public GameObject kogTooltip;
    public UIElementAnimate kogCrownNudge;
    public TextMeshProUGUI kogRepDrainAmount;

    /// <summary>
    /// Reputation lost each day while the mode is on.
    /// </summary>
    private static int dailyRepDrain = 4;
    private static decimal adjustedTrendFactor = 1.5m;
    private static float weeklyGoalDifficultyFactor = 1.3f;
    private static float banlistFactor = 0.75f;

    private bool kingOfGamesEnabled;
    public bool KingOfGamesEnabled { get { return kingOfGamesEnabled; } private set { kingOfGamesEnabled = value; } }

    /// <summary>
    /// A new tax period starts at once, while the tooltip opens after five seconds.
    /// </summary>
    public void StartKingOfGamesForTheFirstTime()
    {
        TimerUtility.AddTimer(5, () => ShowKingOfGamesTooltip());
        ManagerUtility.GetManager<TaxManager>().CreateNewTaxPeriod();
    }

    public void CheckForKingOfGamesEnabled()
    {
        KingOfGamesEnabled = SceneCommunicatorUtility.kingOfGamesEnabled;
        crownImage.SetActive(KingOfGamesEnabled);
        ManagerUtility.GetManager<TaxManager>().ToggleTax(KingOfGamesEnabled);
    }

    public void AdjustDailyRepForKingOfGames()
    {
        if (!KingOfGamesEnabled)
        {
            return;
        }

        // The label appears at 4 seconds, reputation drops at 4.5 and the label hides at 6, so the
        // amount shows for two seconds with the subtraction half a second in.
        TimerUtility.AddTimer(4.0f, () =>
        {
            NudgeKogCrown();
            kogRepDrainAmount.gameObject.SetActive(true);
            kogRepDrainAmount.text = $"-{dailyRepDrain}";
        });
        TimerUtility.AddTimer(4.5f, () => ManagerUtility.GetManager<ReputationManager>().SubtractReputation(dailyRepDrain, false));
        TimerUtility.AddTimer(6.0f, () => kogRepDrainAmount.gameObject.SetActive(false));
    }



    /// <summary>
    /// For example, a baseline of 2.0 becomes 3.0 with the mode on.
    /// </summary>
    public decimal GetAdjustedTrendFactor(decimal baselineTrendFactor)
    {
        if (!KingOfGamesEnabled)
        {
            return baselineTrendFactor;
        }

        return KingOfGamesManager.adjustedTrendFactor * baselineTrendFactor;
    }

    /// <summary>
    /// The goal factor is 1.3 with the mode on.
    /// </summary>
    public float GetWeeklyGoalDifficultyFactor()
    {
        if (!KingOfGamesEnabled)
        {
            return 1f;
        }

        return KingOfGamesManager.weeklyGoalDifficultyFactor;
    }

    /// <summary>
    /// The banlist factor is 0.75 with the mode on.
    /// </summary>
    public float GetBanlistFactor()
    {
        if (!KingOfGamesEnabled)
        {
            return 1f;
        }

        return KingOfGamesManager.banlistFactor;
    }

    private void ShowKingOfGamesTooltip()
    {
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.KoGTooltip);
    }

    private void NudgeKogCrown()
    {
        kogCrownNudge.ResetState();
        kogCrownNudge.StartAnimation();
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("KogCrownNudge");
    }
}
