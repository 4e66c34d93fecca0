/*
 * Holds one weekly goal at a time, tracks its progress and drives its UI. A goal arrives through
 * SetWeeklyGoal, or through LoadWeeklyGoal from a saved WeeklyGoalDto. ProgressTowardsGoal adds
 * progress for a matching goal type, and two seconds later RenderGoalProgress sets the target that
 * the progress bars animate towards. Update then advances animateTimer each frame and ticks all
 * bars together, with sound and shake, until the target is reached. When progress reaches the goal
 * amount it calls CompleteWeeklyGoal, which can also move the visit turn through
 * WeekManager.SetDeclanVisitTurn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Types;
using UnityEngine;
using UnityEngine.UI;

public class GoalManager : MonoBehaviour
{
    /// <summary>
    /// Starts at float.MaxValue so CurrentlyAnimating is false until ResetWeeklyGoalUi sets it to
    /// 0.
    /// </summary>
    private float animateTimer = float.MaxValue;
    /// <summary>
    /// Full-bar length in animation time: a bar's width is its max width times animateTimer / 7, so
    /// 100% progress maps to 7.
    /// </summary>
    private readonly float animateTimerMax = 7f;
    /// <summary>
    /// Minimum rise of animateTimer between ticks, so a full bar takes about 35 ticks.
    /// </summary>
    private float tickIncrements = 0.2f;

    [Serializable]
    public enum GoalType
    {
        Reputation,
        Balance,
        CollectCards,
        SellCardForX,
        SpendMoneyOnDecorations,
        BuyBoosters,
    }
    
    /// <summary>
    /// Index into WeekManager.days; Awake sets it to -1 when no day has declanVisitDay set, because
    /// that is what FindIndex returns.
    /// </summary>
    public int DeclanDayIndex
    {
        get { return declanDayIndex; }
        set { declanDayIndex = value; }
    }

    /// <summary>
    /// Null until a goal is set; most public entry points check for this.
    /// </summary>
    public GoalManager.WeeklyGoal currentWeeklyGoal;

    public DecorationManager decorationManager;
    public GameObject noGoalBlocker;
    public GameObject seasonGoalUIParent;
    public GameObject seasonGoalTick;
    public GameObject seasonGoalTickAnimate;
    public List<GameObject> seasonGoalDescriptions;
    public List<GoalStreakUiHandler> goalStreakUis;
    public List<GameObject> seasonGoalTimes;
    public List<GameObject> seasonGoalTimeIcons;
    public List<RectTransform> progressBars;
    public List<RectTransform> progressBarMaxWidths;
    public List<ZenneTix.DecorationSelector> goalDecorations;
    public List<BoosterUIElementHandler> goalBoosters;

    private int declanDayIndex;
    public GameObject decorationTitle;
    public GameObject decorationImage;
    public GameObject boosterImage;
    public ZenneTix.ClaimDecorationButton claimDecorationButton;

    /// <summary>
    /// Evaluated against time since the animation began, giving a speed multiplier; once the time
    /// passes the curve's last key, the animation jumps to its end.
    /// </summary>
    public AnimationCurve timerMultiplierCurve;
    private float timerMultiplierTimer;
    
    /// <summary>
    /// Animation target, equal to progress fraction times animateTimerMax; for example, progress 30
    /// of 100 gives 0.3 × 7 = 2.1.
    /// </summary>
    private float animateTimerCurrentMax;
    /// <summary>
    /// Value of animateTimer at the most recent tick, used to space ticks tickIncrements apart.
    /// </summary>
    private float lastTickValue;

    public UIElementAnimate goalShake;
    
    /// <summary>
    /// Runtime goal; once complete is set by CompleteWeeklyGoal, ProgressTowardsGoal ignores
    /// further gains.
    /// </summary>
    public class WeeklyGoal
    {
        public GoalType type;
        public decimal goalAmount;
        public decimal goalProgress;
        public int turnLimit;
        public string description;
        public Decoration decorationReward;
        public Booster boosterReward;
        public bool complete;
        public int currentStreak;
    }
    
    [System.Serializable]
    public class WeeklyGoalDto
    {
        public GoalType type;
        public decimal goalAmount;
        public decimal goalProgress;
        public int turnLimit;
        public string title;
        public string description;
        public string decorationName;
        public int decorationId;
        public bool complete;
        public Booster boosterReward;
        public int currentStreak;
    }

    #region Initialisation
    private void Awake()
    {
        // Needs WeekManager to be reachable during Awake; the first day flagged declanVisitDay
        // wins.
        DeclanDayIndex = ManagerUtility.GetManager<WeekManager>().days.FindIndex((WeekManager.Day d) =>
        {
            return d.declanVisitDay;
        });
        
        seasonGoalUIParent.SetActive(false);
        noGoalBlocker.SetActive(false);
    }

    private void Update()
    {
        if (CurrentlyAnimating())
            AnimateProgressBar();
    }

    private bool CurrentlyAnimating()
    {
        return animateTimer < animateTimerCurrentMax;
    }
    
    private void AnimateProgressBar()
    {
        // The multiplier clock runs on real time, while animateTimer advances by deltaTime ×
        // multiplier.
        timerMultiplierTimer += Time.deltaTime;
        float currentMultiplier = timerMultiplierCurve.Evaluate(timerMultiplierTimer);

        // Snaps to the target, so the finish branch below runs in this same frame.
        if (timerMultiplierTimer >= timerMultiplierCurve.keys.Last().time)
        {
            animateTimer = animateTimerCurrentMax;
        }

        animateTimer += Time.deltaTime * currentMultiplier;
        
        bool animationFinished = false;
        bool goalComplete = false;
        int index = 0;

        // TickUp moves lastTickValue up to animateTimer, so the time test would fail for every
        // later bar; this flag carries the first bar's tick to all bars in the list.
        bool tickForAllBars = false;
        progressBars.ForEach(progressBar =>
        {
            if (tickForAllBars || animateTimer > lastTickValue + tickIncrements)
            {
                tickForAllBars = true;
                TickUp(progressBar, index);
                // The value passed is the reciprocal of the multiplier; for example, a multiplier
                // of 2 passes 0.5.
                var checkThing = 1.0f/ currentMultiplier;
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("WeeklyGoalTickSingle", checkThing);
                goalShake.ResetState();
                goalShake.StartAnimation();
            }

            // Finishes at the current target, or at full length when the target is above 7 because
            // progress went past the goal amount.
            if (animateTimer >= animateTimerCurrentMax || animateTimer >= animateTimerMax)
            {
                animationFinished = true;
                TickUp(progressBar, index);

                // Once the goal is met the bar is forced to its full width, and animateTimer is
                // pinned to the target so CurrentlyAnimating is false from the next frame.
                if (currentWeeklyGoal.goalProgress >= currentWeeklyGoal.goalAmount)
                {
                    goalComplete = true;
                    animateTimer = animateTimerCurrentMax;
                    var s = progressBar.sizeDelta;
                    s.x = progressBarMaxWidths[index].sizeDelta.x;
                    progressBar.sizeDelta = s;
                }
            }

            index++;
        });

        // Handled after the loop so the sound and the completion run once per frame rather than
        // once per bar.
        if (animationFinished)
        {
            ManagerUtility.GetManager<AudioManager>().StopGlobalSound("WeeklyGoalTicking");
            
            if (goalComplete)
            {
                CompleteWeeklyGoal(true);
            }
            else
            {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("WeeklyGoalTickFinish");
            }
        }
    }

    /// <summary>
    /// Width is max width × animateTimer / 7; for example, a max of 500 at timer 3.5 gives 250.
    /// </summary>
    private void TickUp(RectTransform progressBar, int index)
    {
        lastTickValue = animateTimer;
        
        Vector2 s = progressBar.sizeDelta;
        s.x = progressBarMaxWidths[index].sizeDelta.x * (animateTimer / animateTimerMax);
        progressBar.sizeDelta = s;
    }
    #endregion

    #region New Weekly Goal
    /// <summary>
    /// Only refreshes the turns-left text; it does nothing when no goal is set.
    /// </summary>
    public void StartTurn(int currentTurn)
    {
        if (currentWeeklyGoal != null)
        {
            UpdateGoalTime(currentTurn);
        }
    }

    public GoalManager.WeeklyGoal GetWeeklyGoal()
    {
        return currentWeeklyGoal;
    }

    #endregion
    #region Progress
    /// <summary>
    /// Ignored when there is no goal, the goal type differs, or the goal is already complete.
    /// </summary>
    public void ProgressTowardsGoal(decimal amountGained, GoalManager.GoalType goalTypeToProgress)
    {
        if (currentWeeklyGoal == null || currentWeeklyGoal.type != goalTypeToProgress || currentWeeklyGoal.complete)
            return;

        // For SellCardForX a single sale at or above goalAmount fills the goal at once, and
        // smaller sales add nothing; other types add up and can exceed goalAmount.
        if ((goalTypeToProgress == GoalManager.GoalType.SellCardForX))
        {
            if (amountGained >= currentWeeklyGoal.goalAmount)
                currentWeeklyGoal.goalProgress = currentWeeklyGoal.goalAmount;
        }
        else
        {
            currentWeeklyGoal.goalProgress += amountGained;
        }

        //running goal animation after a delay, so update things can happen first
        TimerUtility.AddTimer(2.0f, (() =>
        {
            RenderGoalProgress(true);
        }));
    }

    /// <summary>
    /// Overwrites progress, even on a completed goal, and renders it without animation.
    /// </summary>
    private void SetGoalProgress(decimal amountToSet, GoalManager.GoalType goalTypeToProgress)
    {
        if (currentWeeklyGoal == null || currentWeeklyGoal.type != goalTypeToProgress)
            return;
        
        currentWeeklyGoal.goalProgress = amountToSet;
        RenderGoalProgress(false);
    }

    private void RenderGoalProgress(bool animate)
    {
        // The multiplier clock and the tick baseline reset only when no animation is running, so a
        // gain during an animation extends the current run instead of restarting it.
        if (!CurrentlyAnimating())
        {
            timerMultiplierTimer = 0;
            lastTickValue = 0;
        }

        // A goalAmount of 0 makes this decimal division throw.
        animateTimerCurrentMax = (float)((currentWeeklyGoal.goalProgress / currentWeeklyGoal.goalAmount)) * animateTimerMax;

        if (!animate)
        {
            // Places the timer just short of the target, so within a frame or so Update snaps the
            // bars and runs the finish handling, including completion.
            animateTimer = animateTimerCurrentMax - 0.05f;
        }
    }
    #endregion

    #region Completion
    /// <summary>
    /// Always updates the completion UI; the visit turn is rescheduled only the first time a goal
    /// completes.
    /// </summary>
    private void CompleteWeeklyGoal(bool animate)
    {
        //complete Ui
        seasonGoalTick.SetActive(true);
        //change horizontal separator colours
        progressBars.ForEach((RectTransform p) => { p.GetComponent<Image>().color = ToTextUtilities.GetPositiveColour(); });

        //turn off timer things (not deleting so the components dont have to be recreated later)
        seasonGoalTimes.ForEach((GameObject s) =>
        {
            s.SetActive(false);
        });
        
        seasonGoalTimeIcons.ForEach((GameObject s) =>
        {
            s.SetActive(false);
        });

        if (animate)
        {
            seasonGoalTickAnimate.SetActive(true);
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("WeeklyGoalComplete");
        }

        // A loaded goal that is already complete passes through here again but keeps its visit
        // turn.
        if (!currentWeeklyGoal.complete)
        {
            int currentTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
            bool todayIsDeclanDay = DeclanDayIndex == ManagerUtility.GetManager<WeekManager>().GetDayIndex(currentTurn);
            bool moreThanTwoTurnsLeft = GetTurnsLeftForGoal(currentTurn) > 2;
            
            // The single | evaluates both sides. The visit is kept only when today is the visit
            // day and 2 or fewer turns are left (for example, turnLimit 10 on turn 9); otherwise
            // it moves to the next turn.
            if (!todayIsDeclanDay | moreThanTwoTurnsLeft)
                DeclanDayIndex = ManagerUtility.GetManager<WeekManager>().SetDeclanVisitTurn(ManagerUtility.GetManager<GameTurnManager>().CurrentTurn+1);
        }
        
        currentWeeklyGoal.complete = true;
    }
    #endregion

    #region Load/Save

    /// <summary>
    /// Returns null when there is no goal; title is not filled in.
    /// </summary>
    public WeeklyGoalDto GetWeeklyGoalDto()
    {
        if (currentWeeklyGoal == null)
            return null;
        
        return new WeeklyGoalDto
        {
            goalAmount = currentWeeklyGoal.goalAmount,
            goalProgress = currentWeeklyGoal.goalProgress,
            decorationName = currentWeeklyGoal.decorationReward?.LocalisedName,
            decorationId = currentWeeklyGoal.decorationReward != null ? currentWeeklyGoal.decorationReward.Id : -1,
            description = currentWeeklyGoal.description,
            turnLimit = currentWeeklyGoal.turnLimit,
            type = currentWeeklyGoal.type,
            complete = currentWeeklyGoal.complete,
            boosterReward = currentWeeklyGoal.boosterReward,
            currentStreak = currentWeeklyGoal.currentStreak
        };
    }

    /// <summary>
    /// currentWeeklyGoal must be assigned before ResetWeeklyGoalUi, which reads it. The visit turn
    /// is set to the goal's turnLimit.
    /// </summary>
    public void SetWeeklyGoal(GoalManager.WeeklyGoal goal)
    {
        currentWeeklyGoal = goal;
        DeclanDayIndex = ManagerUtility.GetManager<WeekManager>().SetDeclanVisitTurn(currentWeeklyGoal.turnLimit);
        ResetWeeklyGoalUi();
        seasonGoalUIParent.SetActive(true);
        noGoalBlocker.SetActive(true);
        // Each decoration selector and booster element is shown only when the goal has that
        // reward.
        goalDecorations.ForEach((ZenneTix.DecorationSelector d) =>
        {
            if (goal.decorationReward != null)
            {
                d.gameObject.SetActive(true);
                d.SetDecoration(goal.decorationReward);
            }
            else
                d.gameObject.SetActive(false);
        });

        goalBoosters.ForEach((BoosterUIElementHandler b) =>
        {
            if (goal.boosterReward != null)
            {
                b.gameObject.SetActive(true);
                b.SetBooster(goal.boosterReward);
            }
            else
                b.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Shows the panel only when asked to and a goal exists; any other call hides it.
    /// </summary>
    public void ToggleWeeklyGoalUi(bool toggle)
    {
        if (toggle && currentWeeklyGoal != null)
        {
            seasonGoalUIParent.SetActive(true);
        }
        else
        {
            seasonGoalUIParent.SetActive(false);
        }
    }

    /// <summary>
    /// A null DTO is ignored. The description is regenerated by WeeklyGoalCreator from the type and
    /// amount.
    /// </summary>
    public void LoadWeeklyGoal(WeeklyGoalDto goalDto)
    {
        if (goalDto == null)
            return;
        
        WeeklyGoal newGoal = new WeeklyGoal
        {
            type = goalDto.type,
            turnLimit = goalDto.turnLimit,
            description = ManagerUtility.GetManager<WeeklyGoalCreator>().GetGoalDescription(goalDto.type, goalDto.goalAmount),
            goalAmount = goalDto.goalAmount,
            goalProgress = goalDto.goalProgress,
            complete = goalDto.complete,
            currentStreak =  goalDto.currentStreak
        };

        // Looks the decoration up by id, so an id of -1 or an unknown id leaves the goal without a
        // decoration reward.
        Decoration decoration = decorationManager.decorations.FirstOrDefault<Decoration>((Decoration d) => { return d.Id == goalDto.decorationId; });
        if (decoration != null)
        {
            newGoal.decorationReward = decoration;
        }

        if (goalDto.boosterReward != null)
        {
            newGoal.boosterReward = goalDto.boosterReward;
        }

        // SetWeeklyGoal resets the bars to zero first, then SetGoalProgress restores the saved
        // progress without animation.
        SetWeeklyGoal(newGoal);
        SetGoalProgress(currentWeeklyGoal.goalProgress, currentWeeklyGoal.type);
    }
    #endregion

    #region Ui
    /// <summary>
    /// Also zeroes animateTimer and its target, so CurrentlyAnimating stays false until new
    /// progress is rendered.
    /// </summary>
    private void ResetWeeklyGoalUi()
    {
        //turn on timer things 
        seasonGoalTimes.ForEach((GameObject s) =>
        {
            s.SetActive(true);
        });

        seasonGoalTimeIcons.ForEach((GameObject s) =>
        {
            s.SetActive(true);
        });

        //main UI parent
        seasonGoalUIParent.SetActive(true);

        //set description text
        seasonGoalDescriptions.ForEach((GameObject s) =>
        {
            s.GetComponent<TMPro.TextMeshProUGUI>().text = currentWeeklyGoal.description;
        });
        
        goalStreakUis.ForEach((GoalStreakUiHandler s) => { s.RenderStreak(currentWeeklyGoal.currentStreak); });

        //turn off completion tick
        seasonGoalTick.SetActive(false);

        //change and reset progress bars to selected colours
        progressBars.ForEach((RectTransform progressBar) =>
        {
            var sizeDelta = progressBar.sizeDelta;
            sizeDelta.x = 0;
            progressBar.sizeDelta = sizeDelta;

            progressBar.GetComponent<Image>().color = ToTextUtilities.GetPositiveColour();
        });

        animateTimer = 0;
        animateTimerCurrentMax = 0;
        
        //updating time display for when reset happens during a turn
        int currentTurn = transform.parent.GetComponent<GameTurnManager>().CurrentTurn;
        UpdateGoalTime(currentTurn);
    }

    /// <summary>
    /// Turns left = turnLimit − currentTurn. The unit is plural unless exactly 1 turn is left, so 0
    /// also uses the plural.
    /// </summary>
    private void UpdateGoalTime(int currentTurn)
    {
        int turnsLeft = GetTurnsLeftForGoal(currentTurn);
        seasonGoalTimes.ForEach((GameObject s) =>
        {
            s.GetComponent<TMPro.TextMeshProUGUI>().text = turnsLeft.ToString() + " " + ToTextUtilities.GetTurnUnit(turnsLeft != 1);
        });
    }
    #endregion

    /// <summary>
    /// Extends the deadline by one turn and moves DeclanDayIndex one day on, wrapping 6 to 0; an
    /// index of -1 becomes 0.
    /// </summary>
    public void FudgeWeeklyGoalTurnForTimeSkip()
    {
        //for time skip, once:
        if (currentWeeklyGoal != null)
        {
            currentWeeklyGoal.turnLimit++;
            UpdateGoalTime(ManagerUtility.GetManager<GameTurnManager>().CurrentTurn);
        }

        DeclanDayIndex = ((DeclanDayIndex + 1) % 7);
    }

    private int GetTurnsLeftForGoal(int currentTurn)
    {
        return currentWeeklyGoal.turnLimit - currentTurn;
    }

    /// <summary>
    /// Switches the collection panel to show the decoration, and counts it as gained in the turn
    /// summary.
    /// </summary>
    public void SetDecorationUIForCollection(Decoration decoration)
    {
        boosterImage.SetActive(false);
        decorationImage.SetActive(true);
        claimDecorationButton.SetDecoration(decoration);
        
        decorationTitle.GetComponent<TMPro.TextMeshProUGUI>().text = decoration.LocalisedName;
        ManagerUtility.GetManager<DecorationManager>().SetImageForDecoration(decoration, decorationImage.GetComponent<Image>(), true);
        
        ManagerUtility.GetManager<TurnSummaryManager>().AddDecorationGained();
    }

    /// <summary>
    /// Booster counterpart of SetDecorationUIForCollection; it adds nothing to the turn summary.
    /// </summary>
    public void SetBoosterUIForCollection(Booster booster)
    {
        boosterImage.SetActive(true);
        decorationImage.SetActive(false);
        
        claimDecorationButton.SetBooster(booster);
        
        boosterImage.GetComponent<BoosterUIElementHandler>().SetBooster(booster);
        decorationTitle.GetComponent<TMPro.TextMeshProUGUI>().text = booster.GetLocalisedName();
    }
}
