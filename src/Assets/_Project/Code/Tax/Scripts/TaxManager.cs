/*
 * Collects a tax on incoming money and charges it on a due turn. While tax is active, AddToTax
 * adds 10% of each amount to the current TaxPeriod. StartNewTurn either creates the first period
 * or checks whether the current one is due. A due period is charged through two delayed
 * TimerUtility callbacks, and the second one opens the next period, so the old period stays
 * current for 14 seconds of unpaused time.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnitySlider = UnityEngine.UI.Slider;

public class TaxManager : MonoBehaviour
{
    [Serializable]
    public class TaxPeriod
    {
        public decimal amount;
        /// <summary>
        /// The turn on which amount is charged.
        /// </summary>
        public int turnDue;
    }

    const int taxDayIndex = 0;
    public TextMeshProUGUI taxAmountUi;
    public TextMeshProUGUI taxTimelimitUi;
    public Transform taxUiParent;
    public Transform taxTimeUiParent;
    public Transform taxTomorrowUiParent;
    public GameObject bargainBinTaxIndicator;

    public RectTransform balanceDeltaParent;
    public RectTransform balanceDeltaAltPosition;

    static readonly decimal taxRate = 0.1m;

    bool taxActive;
    public bool TaxActive { get => taxActive; private set => taxActive = value; }
    public TaxPeriod CurrentTaxPeriod { get => currentTaxPeriod; }

    TaxPeriod currentTaxPeriod = null;

    public void AddToTax(decimal originalAmount)
    {
        if (!TaxActive) return;

        // Example: receiving 20 adds 2.0, passed through RoundToFiveCents.
        CurrentTaxPeriod.amount += MathUtilities.RoundToFiveCents(originalAmount * taxRate);
        UpdateUi();
    }

    public void ToggleTax(bool toggle)
    {
        TaxActive = toggle;
        taxUiParent.gameObject.SetActive(toggle);
        bargainBinTaxIndicator.SetActive(toggle);

        if(toggle)
        {
            // Enabling moves the balance delta display to the alternate position; disabling does
            // not move it back.
            balanceDeltaParent.anchoredPosition = balanceDeltaAltPosition.anchoredPosition;
        }
    }

    public void StartNewTurn()
    {

        if (TaxActive)
        {
            if (currentTaxPeriod == null)
            {
                CreateNewTaxPeriod();
            }
            else
            {
                UpdateUiAndCheckForDue();
            }
        }
    }

    private void UpdateUiAndCheckForDue()
    {
        // Due once the current turn has reached or passed turnDue.
        if (CurrentTaxPeriod.turnDue <= ManagerUtility.GetManager<GameTurnManager>().CurrentTurn)
        {
            SubtractMoneyForTaxTime();
        }
        UpdateUi();
        CheckForTaxTomorrowIndicator();
    }

    void SubtractMoneyForTaxTime()
    {
        // Callbacks fire after 11 and 14 seconds of unpaused time. If the balance is below the
        // tax, half the reputation is also removed, and the full amount is subtracted either way.
        TimerUtility.AddTimer(11f, () =>
        {
            if (ManagerUtility.GetManager<InventoryManager>().GetBalance() < currentTaxPeriod.amount)
            {
                var reputationToRemove = ManagerUtility.GetManager<ReputationManager>().GetReputation() / 2;
                ManagerUtility.GetManager<ReputationManager>().SubtractReputation(reputationToRemove, true);
            }

            ManagerUtility.GetManager<InventoryManager>().SubtractBalance(currentTaxPeriod.amount, true, false, true);
            taxTimeUiParent.gameObject.SetActive(true);
        });
        TimerUtility.AddTimer(14f, () =>
        {
            taxTimeUiParent.gameObject.SetActive(false);
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("CardBattlePlay");
            // The next period starts only here, after the tax-time display is hidden.
            CreateNewTaxPeriod();
        });
    }

    public void LoadTaxPeriod(TaxPeriod loadedTaxPeriod)
    {
        if (loadedTaxPeriod == null)
            return;

        // A loaded period that is already due is charged at once.
        currentTaxPeriod = loadedTaxPeriod;
        UpdateUiAndCheckForDue();
    }

    public void CreateNewTaxPeriod()
    {
        var currentTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        // The offset to the due turn is the negated day index, plus 7 when it is 1 or less.
        // Example: day index 3 gives -3, then 4, so tax falls four turns on; day index 0 gives 0,
        // then 7.
        var upcomingDayIndex = 0 - (ManagerUtility.GetManager<WeekManager>().GetDayIndex(currentTurn));

        if (upcomingDayIndex <= 1)
        {
            upcomingDayIndex += 7;
        }

        currentTaxPeriod = new TaxPeriod
        {
            amount = 0,
            turnDue = currentTurn + upcomingDayIndex
        };

        UpdateUi();
        CheckForTaxTomorrowIndicator();
    }

    void CheckForTaxTomorrowIndicator()
    {
        var turnsRemaining = CurrentTaxPeriod.turnDue - ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        // Shown only when exactly one turn remains.
        taxTomorrowUiParent.gameObject.SetActive(turnsRemaining == 1);
    }

    void UpdateUi()
    {
        if (!TaxActive || CurrentTaxPeriod == null) return;

        taxAmountUi.text = CurrentTaxPeriod.amount.ToString();
        var turnsRemaining = CurrentTaxPeriod.turnDue - ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
        // Clamped so an overdue period shows 0 turns.
        if(turnsRemaining <= 0)
        {
            turnsRemaining = 0;
        }
        // GetTurnUnit receives false only when exactly one turn remains.
        taxTimelimitUi.text = $"{turnsRemaining} {ToTextUtilities.GetTurnUnit(turnsRemaining == 1 ? false : true)}";
    }
}
