/*
 * Generates the two candidate goals offered at the start of a week, fills the matching UI slots
 * with each goal's text and reward, and commits whichever goal the player picks. CreateSeasonGoals
 * must run before SelectGoal, because SelectGoal indexes the potentialSeasonGoals list that
 * CreateSeasonGoals rebuilds. SetCustomer must also have been called first, so that SelectGoal can
 * resume that customer's dialogue. Goal deadlines use the week length cached in Awake from
 * WeekManager, and targets scale with the completion streak read from GoalManager through
 * weeklyGoalStreakModifierCurve.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyGoalCreator : MonoBehaviour
{
    /// <summary>
    /// Per-slot UI lists, indexed by goal slot; each one needs an entry for every slot
    /// CreateSeasonGoals fills, which is two.
    /// </summary>
    public List<GameObject> goalDescriptions;
    public List<GameObject> declanIcons;
    public List<GameObject> seasonRewardImages;
    public List<BoosterUIElementHandler> seasonBoosterRewards;
    public List<GameObject> seasonRewardTitles;
    public Sprite wallDecorSprite;
    /// <summary>
    /// Maps the streak count (1 for a fresh streak) to the multiplier applied to every goal target.
    /// </summary>
    public AnimationCurve weeklyGoalStreakModifierCurve;

    private CustomerDialogue customerToReturnTo;

    /// <summary>
    /// Rebuilt on each CreateSeasonGoals call; SelectGoal picks from it by slot index.
    /// </summary>
    public List<GoalManager.WeeklyGoal> potentialSeasonGoals;

    public GameObject decorationManager;
    private int seasonLength;
    private void Awake()
    {
        // Number of turns in a week, used as the turn window for every generated goal.
        seasonLength = ManagerUtility.GetManager<WeekManager>().GetWeekLength();
    }

    public List<GoalManager.WeeklyGoal> CreateSeasonGoals()
    {
        // Candidate types start as every GoalType value. Decoration spending is dropped when
        // nothing is left to unlock, and BuyBoosters is always dropped. The remainder is then
        // shuffled, so the first two entries become the week's picks.
        var allGoalTypes = Enum.GetValues(typeof(GoalManager.GoalType)).Cast<GoalManager.GoalType>().ToList();

        if (!ManagerUtility.GetManager<DecorationManager>().DecorationsLeftToUnlock())
        {
            allGoalTypes.Remove(GoalManager.GoalType.SpendMoneyOnDecorations);
        }

        allGoalTypes.Remove(GoalManager.GoalType.BuyBoosters);
        allGoalTypes.Shuffle();

        potentialSeasonGoals = new List<GoalManager.WeeklyGoal>();

        // Read from the GameTurnManager on the parent object, so this component must sit under an
        // object that has one.
        int currentTurn = (transform.parent.gameObject.GetComponent<GameTurnManager>()).CurrentTurn;


        var goalList = new List<GoalManager.WeeklyGoal>();
        var maxGoalsPerWeek = 2;

        while (allGoalTypes.Count < maxGoalsPerWeek)
        {
            allGoalTypes.PopRandomElementFromList();
        }

        // Up to two decorations are requested and island-only ones are then discarded, so fewer
        // than two may remain; slots without a decoration get a booster instead.
        List<Types.Decoration> decorationsToUnlock = decorationManager.GetComponent<DecorationManager>().RandomlyGetDecorationsToUnlock(maxGoalsPerWeek, true);
        decorationsToUnlock.RemoveAll(d => d.islandOnly);
        List<Types.Set> releasedSets = CardLibraryManager.GetReleasedSets();

        for (int i = 0; i < maxGoalsPerWeek; i++)
        {
            var goal = new GoalManager.WeeklyGoal();
            goal.turnLimit = currentTurn + seasonLength;
            goal.type = allGoalTypes[i];

            // ElementAtOrDefault yields null past the end of the list, which sends that slot to
            // the booster branch.
            var rewardDecoration = decorationsToUnlock.ElementAtOrDefault(i);
            if (rewardDecoration != null)
            {
                seasonRewardImages[i].SetActive(true); 
                seasonBoosterRewards[i].gameObject.SetActive(false);
                declanIcons[i].SetActive(rewardDecoration.declanOnly);
                goal.decorationReward = decorationsToUnlock[i];
                seasonRewardTitles[i].GetComponent<TextMeshProUGUI>().text = goal.decorationReward.LocalisedName;

                // Wall decorations show their wall texture; other categories show their regular
                // image.
                if (goal.decorationReward.category == Types.DecorationCategory.Wall) {
                    seasonRewardImages[i].GetComponent<Image>().sprite = goal.decorationReward.wallTexture;
                } else {
                    seasonRewardImages[i].GetComponent<Image>().sprite = goal.decorationReward.image;
                }
                
            } else
            {
                seasonRewardImages[i].SetActive(false);
                seasonBoosterRewards[i].gameObject.SetActive(true);
                declanIcons[i].SetActive(false);

                // Each booster slot pops a random set from releasedSets, which is fetched once
                // before the loop.
                Types.Set poppedSet = releasedSets.PopRandomElementFromList();
                goal.boosterReward = BoosterUtility.CreateBooster(poppedSet);
                seasonRewardTitles[i].GetComponent<TextMeshProUGUI>().text = goal.boosterReward.GetLocalisedName();
                seasonBoosterRewards[i].SetBooster(goal.boosterReward);
            }
            

            // The streak continues only if a current weekly goal exists and is complete. A
            // completed goal with streak 2 makes both new goals streak 3; otherwise the streak
            // restarts at 1.
            int currentWeeklyGoalStreak = ManagerUtility.GetManager<GoalManager>().currentWeeklyGoal == null || !ManagerUtility.GetManager<GoalManager>().currentWeeklyGoal.complete ? 1 : ManagerUtility.GetManager<GoalManager>().currentWeeklyGoal.currentStreak + 1;
            goal.currentStreak = currentWeeklyGoalStreak;

            float weeklyGoalBonus = weeklyGoalStreakModifierCurve.Evaluate(currentWeeklyGoalStreak);
            // The mint price of the median-priced card anchors the money targets.
            float medianPrice = (float)(float)CardPriceManager.GetCardPrice(CardLibraryManager.GetMedianCardByPrice().id, CardCondition.Mint);

            switch (goal.type)
            {
                case GoalManager.GoalType.Balance:
                    float minBalanceModifier = 12;
                    float maxBalanceModifier = 18;
                    // Example: median price 2.00, a roll of 15 and a bonus of 1.0 give 30.00 after
                    // rounding to five cents.
                    goal.goalAmount = MathUtilities.RoundToFiveCents((decimal)(RandomUtility.Range(minBalanceModifier, maxBalanceModifier) * medianPrice * weeklyGoalBonus));
                    break;
                case GoalManager.GoalType.Reputation:
                    float minReputation = 7;
                    float maxReputation = 15;
                    goal.goalAmount = (int)(RandomUtility.Range(minReputation, maxReputation) * weeklyGoalBonus);
                    break;
                case GoalManager.GoalType.CollectCards:
                    // The bounds are scaled by the bonus and truncated before rolling; with a
                    // bonus of 1.2 they become 18 and 30.
                    int minCards = (int)(15 * weeklyGoalBonus);
                    int maxCards = (int)(25 * weeklyGoalBonus);
                    goal.goalAmount = RandomUtility.Range(minCards, maxCards);
                    break;
                case GoalManager.GoalType.SellCardForX:
                    float minCardPrice = 4;
                    float maxCardPrice = 6;
                    goal.goalAmount = MathUtilities.RoundToFiveCents((decimal)(medianPrice * RandomUtility.Range(minCardPrice, maxCardPrice) * weeklyGoalBonus));
                    break;
                case GoalManager.GoalType.SpendMoneyOnDecorations:
                    float minDecorationsSpend = 9;
                    float maxDecorationsSpend = 20;
                    // Unlike the other money goals, the decoration spend is not scaled by the
                    // median card price.
                    goal.goalAmount = MathUtilities.RoundToFiveCents((decimal)(RandomUtility.Range(minDecorationsSpend, maxDecorationsSpend) * weeklyGoalBonus));
                    break;
                case GoalManager.GoalType.BuyBoosters:
                    int minBoosters = (int)(2 * weeklyGoalBonus);
                    int maxBoosters = (int)(4 * weeklyGoalBonus);
                    goal.goalAmount = RandomUtility.Range(minBoosters, maxBoosters + 1);
                    break;
                default:
                    Debug.LogError($"Weekly goal type not implemented {goal.type}") ;
                    break;
            }

            goal.description = GetGoalDescription(goal.type, goal.goalAmount);
            // The shown text appends the localised deadline phrase, using the plural turn unit
            // unless the week is exactly one turn long.
            goalDescriptions[i].GetComponent<TextMeshProUGUI>().text = goal.description + LocalisationUtility.GetLocalisation("within {n} {dayUnit}", true, false)
                .Replace("{n}", seasonLength.ToString())
                .Replace("{dayUnit}", ToTextUtilities.GetTurnUnit(seasonLength != 1));

            goalList.Add(goal);
        }

        potentialSeasonGoals.AddRange(goalList);

        return goalList;
    }

    /// <summary>
    /// Builds the localised sentence for a goal. Money types are formatted as currency, while
    /// reputation and card counts are truncated to whole numbers; an unhandled type logs an error
    /// and returns an empty string.
    /// </summary>
    public string GetGoalDescription(GoalManager.GoalType goalType, decimal goalAmount)
    {
        switch (goalType)
        {
            case GoalManager.GoalType.Balance:
                return LocalisationUtility.GetLocalisation("Make {moneyAmount}").Replace("{moneyAmount}", ToTextUtilities.GetMoneyToString(goalAmount));
            case GoalManager.GoalType.Reputation:
                return LocalisationUtility.GetLocalisation("Gain {reputationAmount} Reputation").Replace("{reputationAmount}", ((int)goalAmount).ToString());
            case GoalManager.GoalType.CollectCards:
                return LocalisationUtility.GetLocalisation("Gain {n} cards").Replace("{n}", ((int)goalAmount).ToString());
            case GoalManager.GoalType.SellCardForX:
                return LocalisationUtility.GetLocalisation("Sell a card for at least {moneyAmount}").Replace("{moneyAmount}", ToTextUtilities.GetMoneyToString(goalAmount));
            case GoalManager.GoalType.SpendMoneyOnDecorations:
                return LocalisationUtility.GetLocalisation("Spend at least {moneyAmount} on decorations").Replace("{moneyAmount}", ToTextUtilities.GetMoneyToString(goalAmount));
            case GoalManager.GoalType.BuyBoosters:
                return LocalisationUtility.GetLocalisation("Buy {n} boosters").Replace("{n}", goalAmount.ToString());
            default:
                Debug.LogError($"Weekly goal type not implemented {goalType}");
                return "";
        }
    }

    public void SetCustomer(CustomerDialogue _customer)
    {
        customerToReturnTo = _customer;
    }

    /// <summary>
    /// Commits the goal at the given slot to GoalManager and resumes the stored customer's dialogue
    /// at the DeclanTags event; CreateSeasonGoals and SetCustomer must have run first.
    /// </summary>
    public void SelectGoal(int index)
    {
        ManagerUtility.GetManager<GoalManager>().SetWeeklyGoal(potentialSeasonGoals[index]);        
        customerToReturnTo.StartSpecificEvent("DeclanTags");
    }
}
