/*
 * Holds one integer reputation from 0 to 100, finds its bracket in the inspector list, and drives
 * the HUD that shows the bracket name, its bonus figures and a bar filled within that bracket.
 * SetReputation applies a value and redraws everything at once. AddReputation and
 * SubtractReputation change the value immediately, then AnimateRepParticles walks the bar one
 * point at a time on timers, using the shared repLeftToIncrease and maxRepToIncrease counters.
 * Initialize must run before any gain or loss, because those paths use the managers it caches.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;

public class ReputationManager : MonoBehaviour
{
    public int MaxReputation => maxReputation;
    public int MinReputation => 0;
    /// <summary>
    /// GetBracketForRep treats a band as running from minRep up to, but not including, maxRep. The
    /// band whose maxRep is exactly 100 also takes 100, and the band with minRep 0 takes 0 and
    /// below.
    /// </summary>
    [Serializable]
    public class ReputationBracket
    {
        public float minRep;
        public float maxRep;
        public string bracketName;
        public float rushHourChance;
        public int bonusCustomers;
        public int bonusRequestsPerTwoDays;

        public string LocalisedBracketName => LocalisationUtility.GetLocalisation(bracketName);

        /// <summary>
        /// 0 gives 0, 1 gives 3, and any other value, including 2 or a negative number, gives 6.
        /// </summary>
        public int GetBonusBountiesPerWeek()
        {
            if (bonusRequestsPerTwoDays == 0)
            {
                return 0;
            } else if(bonusRequestsPerTwoDays == 1)
            {
                return 3;
            } else
            {
                return 6;
            }
        }
    }
    private int reputation;
    private const int maxReputation = 100;
    private const int minReputation = 0;
    public GameObject reputationUiGo;
    public GameObject reputationUiParent;
    public List<ReputationBracket> reputationBrackets;
    public GameObject repBlip;
    public AnimationCurve deltaFadeCurve;
    public GameObject repParticles;
    public GameObject repParticlesUi;
    public UIElementAnimate reputationBoostGreenAnimation;
    public UIElementAnimate reputationLossRedAnimation;
    public TextMeshProUGUI bonusRequests;
    public TextMeshProUGUI bonusCustomers;
    public GameObject repInfoParent;
    public GameObject progressBarParent;
    public RectTransform progressBar;
    public RectTransform progressBarMaxSize;
    public BoxCollider2D rushHourCollider;
    public UIElementAnimate rushHourValueAnimate;

    private TurnSummaryManager cardsSoldUIManager;
    private float deltaFadeTimer;
    private float deltaFadeTimerMax;
    private AudioManager audioManager;

    /// <summary>
    /// Both start at the signed change. repLeftToIncrease moves one point toward zero per step,
    /// while maxRepToIncrease keeps the full change until the last step clears both.
    /// </summary>
    private int repLeftToIncrease;
    private int maxRepToIncrease;

    public void Initialize()
    {
        cardsSoldUIManager = ManagerUtility.GetManager<TurnSummaryManager>();
        audioManager = ManagerUtility.GetManager<AudioManager>();
        // Reads the time of the curve's last key, so the curve needs at least one key; the timer
        // starts 0.1 short of that time.
        deltaFadeTimerMax = deltaFadeCurve.keys[deltaFadeCurve.keys.Length-1].time;
        deltaFadeTimer = deltaFadeTimerMax - .1f;
    }

    private void Update()
    {
        
    }

    public int GetReputation() => reputation;
    /// <summary>
    /// Decimal division gives the fraction of the maximum, e.g. reputation 25 gives 0.25.
    /// </summary>
    public decimal GetReputationFactor() => (decimal)reputation / (decimal)MaxReputation;

    public ReputationBracket GetCurrentBracket() => GetBracketForRep(reputation);

    /// <summary>
    /// A value of 40 with bands 0-40 and 40-70 lands in the second band. Values at or past either
    /// limit take the band touching that limit, and List.Find gives null when nothing matches.
    /// </summary>
    private ReputationBracket GetBracketForRep(float rep)
    {
        if (rep >= MaxReputation)
        {
            return reputationBrackets.Find(b => b.maxRep == MaxReputation);
        }
        if (rep <= 0f)
        {
            return reputationBrackets.Find(b => b.minRep == 0f);
        }
        return reputationBrackets.Find(b => b.minRep <= rep && b.maxRep > rep);
    }

    public void SetStartingReputation()
    {
        SetReputation(BalanceUtility.GetIntegerValue("startingReputation"));
    }
    
    public void PlayReputationIndicatorSfx()
    {
    }

    /// <summary>
    /// Clamps first (130 becomes 100, -5 becomes 0), then redraws the name, bonus figures, rush
    /// hour chance and bar with no animation.
    /// </summary>
    public void SetReputation(int amount)
    {
        if(amount > MaxReputation)
        {
            amount = MaxReputation;
        }
        if (amount < 0)
        {
            amount = 0;
        }
        reputation = amount;

        reputationUiGo.GetComponent<TextMeshProUGUI>().text = GetCurrentBracket().LocalisedBracketName;

        bonusCustomers.text = GetCurrentBracket().bonusCustomers.ToString();
        bonusRequests.text = GetCurrentBracket().GetBonusBountiesPerWeek().ToString();

        ManagerUtility.GetManager<RushHourManager>().UpdateRushHourChance();

        SetBarLength(reputation);
    }
    /// <summary>
    /// Only the top is clamped, and hitting it completes the max reputation achievement. The
    /// animation, goal, summary, beach scene and ranking all receive the requested amount, not the
    /// clamped change.
    /// </summary>
    public void AddReputation(int amount)
    {
        reputation += amount;

        if (reputation > MaxReputation)
        {
            reputation = MaxReputation;

            AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.MaxReputation);
        }

        repLeftToIncrease = amount;
        maxRepToIncrease = amount;

        AnimateRepParticles();

        ManagerUtility.GetManager<GoalManager>().ProgressTowardsGoal(amount, GoalManager.GoalType.Reputation);

        cardsSoldUIManager.AddReputationGained(amount);
        reputationBoostGreenAnimation.StartAnimation();

        ManagerUtility.GetManager<BeachSceneManager>().RepGained(amount);

        ManagerUtility.GetManager<RankingManager>().AddToRank(RankingManager.RankingMeasureType.ReputationGained, amount);
    }

    /// <summary>
    /// The sign is ignored, so 5 and -5 both remove 5 points; zero returns before any work. The
    /// bracket name is not redrawn here but waits for the animation's bracket check.
    /// </summary>
    public void SubtractReputation(int amount, bool playSfx=true)
    {
        if(amount == 0)
        {
            return;
        }
        amount = -Math.Abs(amount);
        reputation += amount;
        if(reputation < MinReputation)
        {
            reputation = MinReputation;
        }
        bonusCustomers.text = GetCurrentBracket().bonusCustomers.ToString();
        bonusRequests.text = GetCurrentBracket().GetBonusBountiesPerWeek().ToString();
        ManagerUtility.GetManager<RushHourManager>().UpdateRushHourChance();

        reputationLossRedAnimation.StartAnimation();

        repLeftToIncrease = amount;
        maxRepToIncrease = amount;

        AnimateRepParticles(playSfx);
    }

    private void UpdateReputationUI()
    {
        reputationUiGo.GetComponent<TextMeshProUGUI>().text = GetCurrentBracket().LocalisedBracketName;
        deltaFadeTimer = 0f;

        repBlip.SetActive(true);
        repBlip.GetComponent<UIElementAnimate>().StartAnimation();
    }

    /// <summary>
    /// Since reputation already holds the final value, each step draws the final value minus the
    /// points still to come. For +3 from 40 the steps draw 41, 42 and 43, waiting 1/2/1.8 ≈ 0.28 s
    /// and then 1/1/1.8 ≈ 0.56 s between them; losses wait a fixed 0.6 s. The rush hour collider
    /// stays off until 4.5 s after the last step.
    /// </summary>
    private void AnimateRepParticles(bool playSfx=true)
    {
        if(maxRepToIncrease == 0)
        {
            return;
        }

        rushHourCollider.enabled = false;

        bool increasingRep = maxRepToIncrease > 0;

        progressBarParent.SetActive(true);

        // Read before the counter moves, so a remaining count of ±1, including a one-point change,
        // makes this the last step.
        bool isLastIteration = Mathf.Abs(repLeftToIncrease) == 1;
        if (increasingRep)
        {
            repLeftToIncrease--;
            // The last step bursts ten particles per point gained, e.g. 30 for +3.
            repParticles.GetComponent<ParticleSystem>().Emit(isLastIteration? maxRepToIncrease * 10 : 5);
            if (playSfx) audioManager.PlayGlobalSound("repIncrease");
            if(reputation == MaxReputation || reputation == MinReputation)
            {
                SetBarLength(reputation);
            } else
            {
                SetBarLength(reputation - repLeftToIncrease);
            }
        }
        else
        {
            if (playSfx) ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("RepImpact", RandomUtility.Range(1.2f, 1.5f));
            repLeftToIncrease++;
            SetBarLength(reputation + Mathf.Abs(repLeftToIncrease));
        }

        if (!isLastIteration)
        {
            float incrementTime = .6f;
            if (increasingRep)
            {
                incrementTime = 1f/Mathf.Abs(repLeftToIncrease)/1.8f;
            }
            TimerUtility.AddTimer(new TimerUtility.Timer(incrementTime, () => AnimateRepParticles(playSfx)));
        }
        else
        {
            // reputation - maxRepToIncrease is the starting value for either sign (48 - (-2) = 50
            // after losing 2), so this compares the bracket before and after the whole change.
            if(GetBracketForRep(reputation).bracketName != GetBracketForRep(reputation - maxRepToIncrease).bracketName)
            {
                TimerUtility.AddTimer(.5f, () => ChangeRepBracketUi());

                if (increasingRep)
                {
                    if (playSfx) TimerUtility.AddTimer(.5f, () => ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("RepRelease"));
                    ManagerUtility.GetManager<RushHourManager>().SetNextRushHourSoon();
                }
                else
                {
                    if (playSfx) TimerUtility.AddTimer(.5f, () => ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("LoseRep"));
                }
            } else
            {
                // Without a bracket change only the bar is hidden, 3 s later.
                TimerUtility.AddTimer(3f, () => progressBarParent.SetActive(false));
            }
            maxRepToIncrease = 0;
            repLeftToIncrease = 0;

            if (reputation == MaxReputation || reputation == MinReputation)
            {
                SetBarLength(reputation);
            }
            else
            {
                SetBarLength(reputation);
            }

            TimerUtility.AddTimer(new TimerUtility.Timer(4.5f, () => rushHourCollider.enabled = true));
        }
    }

    /// <summary>
    /// The bar shows the share of the containing bracket already covered: 55 in a 40-70 bracket
    /// gives 15/30 = 0.5 of the full width. Any exception, such as no bracket matching, is logged
    /// and leaves the bar unchanged.
    /// </summary>
    private void SetBarLength(int reputationToSet)
    {
        try
        {
            ReputationBracket bracket = GetBracketForRep(reputationToSet);
            
            float proportion = (reputationToSet - bracket.minRep) / (bracket.maxRep - bracket.minRep);

            proportion = Mathf.Clamp(proportion, 0f, 1f);
            Vector2 result = progressBar.sizeDelta;
            result.x = progressBarMaxSize.sizeDelta.x * proportion;
            progressBar.sizeDelta = result;
        }
        catch(Exception)
        {
            Debug.Log("HUH");
        }
    }

    /// <summary>
    /// Runs 0.5 s after a step that crossed brackets. The info panel and the bar are both hidden 5
    /// s later.
    /// </summary>
    private void ChangeRepBracketUi()
    {
        UpdateReputationUI();

        ShowUpdatedRushHourChance();

        repInfoParent.SetActive(true);
        TimerUtility.AddTimer(5f, () => progressBarParent.SetActive(false));
        TimerUtility.AddTimer(5f, () => repInfoParent.SetActive(false));
    }

    private void ShowUpdatedRushHourChance()
    {
        ManagerUtility.GetManager<RushHourManager>().UpdateRushHourChance();
        bonusCustomers.text = GetCurrentBracket().bonusCustomers.ToString();
        bonusRequests.text = GetCurrentBracket().GetBonusBountiesPerWeek().ToString();
    }
}
