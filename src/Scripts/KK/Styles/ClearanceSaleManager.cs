/*
 * Books a clearance sale for a future turn and, when that turn comes, sells the player's cheapest
 * cards for fixed money and reputation per card. CreateClearanceSaleForTurn fixes how many cards
 * will go, and PostponeClearanceSaleNight pushes the sale back a turn. DoClearanceSale applies the
 * inventory changes before starting the cutscene that reads the sold cards from
 * SceneCommunicatorUtility.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using static Types;

public class ClearanceSaleManager : MonoBehaviour
{
	private bool clearanceSaleUnlocked;
	public int nCardsSoldAtUpcomingClearanceSale;

	/// <summary>
	/// int.MinValue means no sale is booked, since no current turn can be at or before it.
	/// </summary>
	int upcomingClearanceSaleTurn = int.MinValue;

	public int UpcomingClearanceSaleTurn { get => upcomingClearanceSaleTurn; set => upcomingClearanceSaleTurn = value; }
	public bool ClearanceSaleUnlocked { get => clearanceSaleUnlocked; set => clearanceSaleUnlocked = value; }

	public static readonly decimal moneyPerCard = 0.5M;
	public static readonly float repPerCard = 0.5f;

	/// <summary>
	/// Indexed by how many turns ahead the sale is: two turns ahead sells 5 cards, and seven turns
	/// ahead sells 50.
	/// </summary>
	private static readonly List<int> cardsPerFutureDay = new List<int> { 0, 0, 5, 7, 10, 20, 30, 50 };
	public int GetNCardsSoldForTurn(int turnNumber)
	{
		int indexOffset = turnNumber - ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
		// ElementAtOrDefault returns 0 for offsets below zero or beyond seven, so such sales sell
		// nothing.
		return cardsPerFutureDay.ElementAtOrDefault(indexOffset);
    }

    public bool CanCreateClearanceSale()
    {
		return !UpcomingClearanceBooked();
    }

    public void CreateClearanceSaleForTurn(int turn)
    {
		UpcomingClearanceSaleTurn = turn;
		// The count is fixed at booking, and postponing later does not change it.
		nCardsSoldAtUpcomingClearanceSale = GetNCardsSoldForTurn(turn);

		ManagerUtility.GetManager<OwnedCardsUIManager>().animateClearanceSaleIndicators = true;
		ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(true, false, false, true, false, false);
	}

    public bool IsClearanceSaleNight(int currentTurn)
    {
        return UpcomingClearanceSaleTurn == currentTurn;
    }

    public void PostponeClearanceSaleNight()
    {
        upcomingClearanceSaleTurn++;
    }

    public void DoClearanceSale()
    {
        // Runs first so that SceneCommunicatorUtility holds the sold cards before the cutscene
        // starts.
        ModifyInventoryWithClearanceSaleChanges();

        ManagerUtility.GetManager<CutsceneScheduler>().StartEndOfTurnCutscene(CutsceneManager.Cutscene.ClearanceNight);
    }

	private void ModifyInventoryWithClearanceSaleChanges()
	{
		decimal moneyIncrease = new decimal();
		float repIncrease = 0;

		InventoryManager inventoryManager = ManagerUtility.GetManager<InventoryManager>();
		ReputationManager repManager = ManagerUtility.GetManager<ReputationManager>();

		SceneCommunicatorUtility.cardsForClearanceSale = GetCardsToSellAtClearanceSale();

		if (SceneCommunicatorUtility.cardsForClearanceSale.Count >= 30)
		{
			AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.SellCardsInClearance);
		}

		foreach (PhysicalCard card in SceneCommunicatorUtility.cardsForClearanceSale)
		{
			inventoryManager.RemoveCardFromInventory(card, true);
			moneyIncrease += moneyPerCard;
			repIncrease += repPerCard;
		}

		ManagerUtility.GetManager<InventoryManager>().SetBalance(ManagerUtility.GetManager<InventoryManager>().GetBalance() + moneyIncrease);

		// Reputation is floored before clamping; for example, 7 cards give 3.5 money and +3
		// reputation, while the goal progress below receives the unfloored 3.5.
		int newRep = repManager.GetReputation() + Mathf.FloorToInt(repIncrease);

		if (newRep < repManager.MinReputation)
		{
			newRep = repManager.MinReputation;
		}
		if (newRep > repManager.MaxReputation)
		{
			newRep = repManager.MaxReputation;
		}
		ManagerUtility.GetManager<GoalManager>().ProgressTowardsGoal((decimal)repIncrease, GoalManager.GoalType.Reputation);
		repManager.SetReputation(newRep);
	}

	public List<PhysicalCard> GetCardsToSellAtClearanceSale()
	{
		List<PhysicalCard> cards = ManagerUtility.GetManager<InventoryManager>().GetPlayerCards();
		// Sorted cheapest first, then trimmed from the expensive end; if the player holds fewer
		// cards than the booked count, all of them are sold.
		cards = cards.OrderBy(c => CardPriceManager.GetCardPrice(c)).ToList();


		while (cards.Count > nCardsSoldAtUpcomingClearanceSale)
		{
			cards.Remove(cards.Last());
		}

		return cards;
	}

	public bool UpcomingClearanceBooked()
    {
		// A sale counts as booked while its turn is the current turn or later, so a new one can be
		// created only after it has passed.
		return ManagerUtility.GetManager<GameTurnManager>().CurrentTurn <= UpcomingClearanceSaleTurn;
    }
}
