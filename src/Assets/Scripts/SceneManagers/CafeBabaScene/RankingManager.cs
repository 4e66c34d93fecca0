/*
 * Scores a turn from a set of weighted measures and plays the result back as a timed reveal.
 * Gameplay code adds to each measure's amount through AddToRank, and StartNewTurn zeroes them.
 * StartRankAnimation totals the scores plus any pending adjustment, then schedules one line per
 * non-zero measure, followed by the rank letter and the passing-streak update. It also records a
 * TurnRank and invokes the caller's callback last. Streak counters persist across turns.
 */
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;
using UnityEngine.UI;

public class RankingManager : MonoBehaviour
{
    /// <summary>
    /// Must be sorted by descending minScore, because GetBracket takes the first bracket whose
    /// minScore is below the score.
    /// </summary>
    public List<RankingBracket> descendingOrderBrackets;
    
    /// <summary>
    /// Needs one entry per RankingMeasureType, since StartRankAnimation and AddToRank use First and
    /// throw when a type is missing.
    /// </summary>
    public List<RankingMeasure> rankingMeasures;

    public GameObject dailyRankParent;
    public GameObject streakParent;

    public TMPro.TextMeshProUGUI descriptionScoreText;
    public TMPro.TextMeshProUGUI currentStreakText;
    public TMPro.TextMeshProUGUI longestStreakText;
    public UIElementAnimate streakIncreaseAnimation;
    public Image rankLetter;


    [System.Serializable]
    public class RankingMeasure
    {
        public RankingMeasureType measureType;
        public float amount;
        public float multiplier;
        public string description;

        /// <summary>
        /// The score is amount times multiplier, truncated toward zero. Money spent is first
        /// divided by the median card price, e.g. amount 30, median 10 and multiplier 2 give 6.
        /// </summary>
        public int GetScore()
        {
            float score = amount;
            if (measureType == RankingMeasureType.MoneySpentAdjustedToMedianCardPrice)
            {
                score = score / (float)CardPriceManager.GetMedianCardPrice();
            }
            return (int)(score * multiplier);
        }
    }

    [System.Serializable]
    public class RankingBracket
    {
        public string rankLetter;
        public float minScore;
        public Sprite rankLetterImage;
    }

    [System.Serializable]
    public class TurnRank
    {
        public int turnNumber;
        public float score;
    }

    [System.Serializable]
    public enum RankingMeasureType
    {
        CustomersUnserved,
        ReputationGained,
        MoneySpentAdjustedToMedianCardPrice,
        RequestsFilled
    }

    private List<TurnRank> turnRanks = new List<TurnRank>();

    public List<TurnRank> TurnRanks { get => turnRanks; set => turnRanks = value; }

    private int currentPassingRankStreak;

    public int CurrentPassingRankStreak { get => currentPassingRankStreak; set => currentPassingRankStreak = value; }
    public int LongestPassingRankStreak { get => longestPassingRankStreak; set => longestPassingRankStreak = value; }

    private int longestPassingRankStreak;

    // If the player has nixed a potential score, we need to go back and fudge with it here in order to keep the game balanced
    // (i.e. cos if they discarded a maxed out rep date you need to fudge the final score upwards)
    private int fudgeTodaysScore;

    public void FudgeScoreForPhantomMask()
    {
        RankingMeasure medianCardPriceMeasure = rankingMeasures.FirstOrDefault(m => m.measureType == RankingMeasureType.MoneySpentAdjustedToMedianCardPrice);

        if (medianCardPriceMeasure == null)
            return;

        // Adds what spending ten median-priced cards would score, e.g. multiplier 0.5 and median 4
        // add 20. Repeated calls accumulate until the next StartRankAnimation clears the total.
        fudgeTodaysScore += (int)(medianCardPriceMeasure.multiplier * (float)CardPriceManager.GetMedianCardPrice() * 10);

    }

    public void StartRankAnimation(UnityEngine.Events.UnityAction endingEvent)
    {
        dailyRankParent.SetActive(true);

        descriptionScoreText.gameObject.SetActive(false);
        streakParent.SetActive(false);
        rankLetter.transform.parent.gameObject.SetActive(false);

        float timer = 0.6f;
        float currentScore = 0;
        // The total is fixed here, before any timer fires, and the adjustment is consumed so it
        // counts for one turn only.
        int finalScore = rankingMeasures.Select(m => m.GetScore()).Sum() + fudgeTodaysScore;
        fudgeTodaysScore = 0;

        string currentDescriptionText = "";

        ColorUtility.TryParseHtmlString(ToTextUtilities.neutralColourHex, out Color color);

        foreach (RankingMeasureType measureType in EnumHelper.GetListOfEnumValues<RankingMeasureType>())
        {
            // Measures with a zero amount get no line and no delay, so shown lines stay 0.6 s
            // apart. With two non-zero measures, the lines appear at 0.6 and 1.2, the rank at 1.8
            // and the callback at 3.6.
            RankingMeasure measure = rankingMeasures.First(m => m.measureType == measureType);
            if (measure.amount != 0)
            {
                TimerUtility.AddTimer(timer, () => {
                    descriptionScoreText.gameObject.SetActive(true);
                    // Recomputed when the timer fires, so the displayed line follows the amount at
                    // that moment, while finalScore was fixed earlier.
                    int score = measure.GetScore();
                    currentScore += score;
                    currentDescriptionText += (score > 0 ? "<color=" + ToTextUtilities.positiveColourHex + ">" : "<color=" + ToTextUtilities.negativeColourHex + ">") + 
                        LocalisationUtility.GetLocalisation(measure.description) + "\n";
                    descriptionScoreText.text = currentDescriptionText;
                    ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("PauseButtonClick");
                });
                timer += 0.6f;
            }

        }

        TimerUtility.AddTimer(timer, () => {
            int finalRank = finalScore;
            Debug.Log("FINAL SCORE : " + finalScore);
            RankingBracket bracket = GetBracket(finalRank);
            rankLetter.sprite = bracket.rankLetterImage;
            rankLetter.transform.parent.gameObject.SetActive(true);
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("BrushFinish");

            // Only an F bracket resets the streak; every other letter extends it by one.
            if (bracket.rankLetter == "F")
            {
                CurrentPassingRankStreak = 0;
            }
            else
            {
                CurrentPassingRankStreak++;
            }

            TimerUtility.AddTimer(0.4f, () =>
            {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("PauseButtonClick");
                streakParent.SetActive(true);
                currentStreakText.text = "{n} {dayUnit}".Replace("{n}", CurrentPassingRankStreak.ToString()).Replace("{dayUnit}",ToTextUtilities.GetTurnUnit(CurrentPassingRankStreak != 1));
                longestStreakText.text = "{n} {dayUnit}".Replace("{n}", LongestPassingRankStreak.ToString()).Replace("{dayUnit}", ToTextUtilities.GetTurnUnit(LongestPassingRankStreak != 1));
            });
            TimerUtility.AddTimer(1f, () =>
            {
                // The longest streak is raised only after the current one is shown, and the
                // achievement fires whenever the new longest streak is at least 7.
                if (LongestPassingRankStreak < CurrentPassingRankStreak)
                {
                    ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("BrushFinish", 1.083f);
                    LongestPassingRankStreak = CurrentPassingRankStreak;
                    longestStreakText.text = "{n} {dayUnit}".Replace("{n}", LongestPassingRankStreak.ToString()).Replace("{dayUnit}", ToTextUtilities.GetTurnUnit(LongestPassingRankStreak != 1));
                    streakIncreaseAnimation.StartAnimation();
                    if(LongestPassingRankStreak >= 7)
                    {
                        AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.RankStreak);
                    }
                }
            });

        });

        // Recorded straight away with the precomputed score, not when the reveal finishes.
        TurnRanks.Add(new TurnRank() {
            score = finalScore,
            turnNumber = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn,
        });

        timer += 1.8f;

        TimerUtility.AddTimer(timer, () => endingEvent.Invoke());
    }

    public RankingBracket GetBracket(float score)
    {
        // The comparison is strict, so a score equal to a bracket's minScore falls to the next
        // bracket. With minimums 80, 40 and -1000, a score of 80 gives the second bracket. A score
        // that no bracket is below makes First throw.
        return descendingOrderBrackets.First(b => score > b.minScore);
    }

    public void StartNewTurn()
    {
        // Only amounts are reset; the score adjustment and the streaks carry over.
        foreach(RankingMeasure measure in rankingMeasures)
        {
            measure.amount = 0;
        }
    }

    public void AddToRank(RankingMeasureType measureType, decimal amount)
    {
        RankingMeasure measure = rankingMeasures.First(m => m.measureType == measureType);

        measure.amount += (float)amount;
    }
}
