/*
 * Holds the player's money and card collection, split into an inventory list and a binder list,
 * and drives the on-screen balance display. Gains go through AddBalance and losses through
 * SubtractBalance. Both change the stored balance first and then pass the signed amount to
 * UpdateBalanceUI. That method shows a loss at once, but plays a gain as a series of increments
 * that Update advances frame by frame. StartNewGame sets the starting balance, deals the starting
 * cards and raises the price of one uncommon as card of the month. Adding, removing and selling
 * cards also report to goal, achievement, tax, reputation and UI managers fetched through
 * ManagerUtility.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Types;
using System.Linq;
using System;

public class InventoryManager : MonoBehaviour
{

    public GameObject cardsForSaleManager;
    /// <summary>
    /// Alpha of the balance delta text over time; the time of its last key sets how long the fade
    /// runs.
    /// </summary>
    public AnimationCurve deltaFadeCurve;
    public GameObject balanceUiGo;
    public GameObject balanceDeltaUiGo;
    public Color deltaPositiveColour;
    public Color deltaNegativeColour;
    public List<GameObject> endParticles;
    public TextMeshProUGUI nCardsNumber;
    /// <summary>
    /// Maps the time since a gain began to the wait before the next increment step.
    /// </summary>
    public AnimationCurve balanceDeltaTimerCurve;
    public GameObject balanceBlip;

    private List<PhysicalCard> playerCards;
    private List<PhysicalCard> binderCards;
    /// <summary>
    /// Indexed by card id and only ever set to true, so a flag stays set after the card leaves the
    /// inventory; Awake sizes it to 2000 entries, so ids must fall in 0 to 1999.
    /// </summary>
    private List<bool> previouslyOwnedCards;
    private decimal balance;
    private TextMeshProUGUI balanceDeltaUiText;
    private TurnSummaryManager cardsSoldUIManager;
    private float deltaFadeTimer;
    private float deltaFadeTimerMax;
    private AudioManager audioManager;

    private float balanceCurveTimer;
    /// <summary>
    /// Running figure shown during a gain, the full gain, and the part not yet shown, which halves
    /// each step.
    /// </summary>
    private decimal deltaBalance;
    private decimal deltaBalanceTotal;
    private decimal deltaBalanceRemaining;

    /// <summary>
    /// Cap for the step count of one gain; the floor is 3, set in StartBalanceIncrements.
    /// </summary>
    private const int maxBalanceIncrements = 13;
    private int currentMaxBalanceIncrements = 8;
    /// <summary>
    /// Starting at int.MaxValue keeps UpdateBalanceIncrements idle until the first gain calls
    /// StartBalanceIncrements.
    /// </summary>
    private int balanceIncrementsAdded = int.MaxValue;
    private float balanceDeltaTimer = float.MaxValue;
    private float balanceDeltaTimerMax = -float.MaxValue;

    void Awake()
    {
        balanceDeltaUiText = balanceDeltaUiGo.GetComponent<TextMeshProUGUI>();
        audioManager = ManagerUtility.GetManager<AudioManager>();
        cardsSoldUIManager = ManagerUtility.GetManager<TurnSummaryManager>();

        deltaFadeTimerMax = deltaFadeCurve.keys[deltaFadeCurve.keys.Length - 1].time;
        // Starting 0.1 s short of the end makes Update play only the tail of the fade at load,
        // applying the curve's final alpha to the delta text.
        deltaFadeTimer = deltaFadeTimerMax - 0.1f;
        playerCards = new List<PhysicalCard>();
        binderCards = new List<PhysicalCard>();
        previouslyOwnedCards = new List<bool>();

        for (int i = 0; i < 20 * 100; i++)
        {
            previouslyOwnedCards.Add(false);
        }
    }

    /// <summary>
    /// Positive amounts start the stepped gain display. Zero and negative amounts take the loss
    /// branch, which writes the full balance at once and restarts the fade.
    /// </summary>
    void UpdateBalanceUI(decimal amount, bool playSfx = true)
    {
        if (amount > 0)
        {
            // Resetting here means a gain that arrives mid-animation restarts the count from zero
            // rather than adding to the figure already shown.
            deltaBalance = 0;
            deltaBalanceTotal = amount;
            deltaBalanceRemaining = amount;
            StartBalanceIncrements(amount);
        }
        else
        {
            balanceDeltaUiText.color = deltaNegativeColour;
            // amount is negative on this branch, so it is negated for display behind an explicit
            // minus sign.
            balanceDeltaUiText.text = "- " + ToTextUtilities.GetMoneyToString(-amount, false, true);

            balanceUiGo.transform.parent.GetComponent<UIElementAnimate>().SetStartingColour(deltaNegativeColour);
            balanceUiGo.transform.parent.GetComponent<UIElementAnimate>().StartAnimation();

            deltaFadeTimer = 0;
            if (playSfx) audioManager.PlayGlobalSound("CoinsLong", .8f);

            balanceUiGo.GetComponent<TextMeshProUGUI>().text = ToTextUtilities.GetMoneyToString(balance);
        }
    }

    /// <summary>
    /// The step count is the whole-number part of the gain, clamped to 3 to 13: 0.40 gives 3 steps,
    /// 5.75 gives 5 and 100 gives 13. The first step runs immediately rather than waiting a frame.
    /// </summary>
    void StartBalanceIncrements(decimal balanceToGain)
    {
        balanceIncrementsAdded = 0;
        balanceCurveTimer = 0;
        currentMaxBalanceIncrements = (int)(balanceToGain);
        currentMaxBalanceIncrements = Mathf.Clamp(currentMaxBalanceIncrements, 3, maxBalanceIncrements);

        HandleNextBalanceIncrement();

    }

    /// <summary>
    /// Each non-final step adds half of what is left, so the shown figure approaches the total
    /// without reaching it; the last step jumps to the exact total. For a gain of 8 in 8 steps, the
    /// text reads 4, 6, 7, 7.5, 7.75, 7.875, 7.9375, then 8.
    /// </summary>
    void HandleNextBalanceIncrement()
    {
        // Resets the wait so that UpdateBalanceIncrements measures from this step.
        balanceDeltaTimer = 0;
        balanceIncrementsAdded++;


        balanceDeltaUiText.color = deltaPositiveColour;
        float sfxOffset = .02f;
        float sfxStart = .8f;


        if (balanceIncrementsAdded == currentMaxBalanceIncrements)
        {
            AddFinalBalanceIncrement();
            audioManager.PlayGlobalSound("CoinsLongCollect");
        }
        else
        {
            deltaBalance = deltaBalance + (deltaBalanceRemaining / 2m);
            deltaBalanceRemaining = deltaBalanceRemaining / 2m;
            balanceDeltaUiText.text = "+ " + ToTextUtilities.GetMoneyToString(deltaBalance, false, true);
            // The wait before the next step is read from the curve at the time elapsed since the
            // gain began, so the pacing can change across the sequence.
            balanceDeltaTimerMax = balanceDeltaTimerCurve.Evaluate(balanceCurveTimer);

            // The value passed with the sound rises by 0.02 each step, starting at 0.82 on the
            // first step.
            audioManager.PlayGlobalSound("CoinsShort", sfxStart + (sfxOffset * balanceIncrementsAdded));

        }

    }

    /// <summary>
    /// Shows the exact total, restarts the fade and replays the blip, balance pulse and particles.
    /// The balance text is written only here on the gain path, so it keeps the old figure while the
    /// steps run.
    /// </summary>
    void AddFinalBalanceIncrement()
    {
        balanceDeltaUiText.text = "+ " + ToTextUtilities.GetMoneyToString(deltaBalanceTotal, false, true);
        deltaFadeTimer = 0;

        balanceBlip.SetActive(true);
        balanceBlip.GetComponent<UIElementAnimate>().StartAnimation();

        balanceUiGo.transform.parent.GetComponent<UIElementAnimate>().SetStartingColour(deltaPositiveColour);
        balanceUiGo.transform.parent.GetComponent<UIElementAnimate>().StartAnimation();

        balanceUiGo.GetComponent<TextMeshProUGUI>().text = ToTextUtilities.GetMoneyToString(balance);
        foreach (GameObject go in endParticles)
        {
            go.SetActive(true);
            // Stopping before playing restarts each system even if an earlier burst is still
            // running.
            go.GetComponent<ParticleSystem>().Stop();
            go.GetComponent<ParticleSystem>().Play();
        }
    }

    /// <summary>
    /// Runs every frame. It advances both timers only while steps remain and fires the next step
    /// once the current wait is exceeded, so at most one step fires per frame.
    /// </summary>
    void UpdateBalanceIncrements()
    {
        if (balanceIncrementsAdded < currentMaxBalanceIncrements)
        {
            balanceCurveTimer += Time.deltaTime;
            balanceDeltaTimer += Time.deltaTime;
            if (balanceDeltaTimer > balanceDeltaTimerMax)
            {
                HandleNextBalanceIncrement();
            }
        }
    }

    public void StartNewGame()
    {
        // Starting balance comes from the balance config and is rounded to five cents before it is
        // stored.
        SetBalance(MathUtilities.RoundToFiveCents((decimal)BalanceUtility.GetFloatValue("startingBalance")));
        AddStartingCards();
        // Generate the uncommon of the month
        bool doubledSalePriceOfCardOfTheMonth = false;
        // Prefers an uncommon held as a single copy; Find returns the first such card in inventory
        // order, or null if every uncommon is duplicated or none exist.
        PhysicalCard cardOfTheMonth = playerCards.Find(c =>
        {
            return c.card.rarity == CardRarity.Uncommon && playerCards.FindAll(cc => cc.card.Equals(c.card)).Count == 1;
        });

        if (playerCards.Any(c => c.card.rarity == CardRarity.Uncommon))
        {
            // When every uncommon is duplicated, the first uncommon is used and its price is
            // scaled by 1.5 instead of 2.
            if (cardOfTheMonth == null)
            {
                cardOfTheMonth = playerCards.Where(c => c.card.rarity == CardRarity.Uncommon).First();
                doubledSalePriceOfCardOfTheMonth = true;
            }
            CardPriceManager.ChangeCardPriceByProportion(doubledSalePriceOfCardOfTheMonth ? 1.5m : 2m, cardOfTheMonth.card, false, LocalisationUtility.GetLocalisation("Card of the month", false), true, false, true);
        }
    }

    /// <summary>
    /// Commons are all Mint, only the last one is shiny, and all of them ask for an inflated card.
    /// Uncommons and then rares alternate that request starting with true, and the rare loop
    /// carries on from where the uncommons stopped: with 3 uncommons, the rares start with false.
    /// Each source list loses the card drawn and is refetched once empty, so repeats appear only
    /// after a rarity's pool is used up.
    /// </summary>
    void AddStartingCards()
    {
        int nCommons = BalanceUtility.GetIntegerValue("nStartingCommons");
        int nUncommons = BalanceUtility.GetIntegerValue("nStartingUncommons");
        int nRares = BalanceUtility.GetIntegerValue("nStartingRares");
        var commonList = CardLibraryManager.GetReleasedCardsByRarity(CardRarity.Common);
        var uncommonList = CardLibraryManager.GetReleasedCardsByRarity(CardRarity.Uncommon);
        var rareList = CardLibraryManager.GetReleasedCardsByRarity(CardRarity.Rare);
        var inflatedCommonCards = new List<PhysicalCard>();
        var inflatedUncommonCards = new List<PhysicalCard>();
        bool getInflatedCard = true;
        for (int i = 0; i < nCommons; i++)
        {
            bool shiny = i == nCommons - 1;
            inflatedCommonCards.Add(AddStartingCardFromList(commonList, shiny, getInflatedCard, CardCondition.Mint));

            if (commonList.Count == 0) commonList = CardLibraryManager.GetReleasedCardsByRarity(CardRarity.Common);
        }
        for (int i = 0; i < nUncommons; i++)
        {
            inflatedUncommonCards.Add(AddStartingCardFromList(uncommonList, false, getInflatedCard, CardLibraryManager.RandomlySelectCardCondition()));

            if (uncommonList.Count == 0) uncommonList = CardLibraryManager.GetReleasedCardsByRarity(CardRarity.Uncommon);
            getInflatedCard = !getInflatedCard;

        }
        for (int i = 0; i < nRares; i++)
        {
            AddStartingCardFromList(rareList, false, getInflatedCard, CardLibraryManager.RandomlySelectCardCondition());

            if (rareList.Count == 0) rareList = CardLibraryManager.GetReleasedCardsByRarity(CardRarity.Rare);
            getInflatedCard = !getInflatedCard;
        }
        // Adds a second copy of one random starting common, with the same card, condition, price
        // and shine but with purchase turn -27. This only runs when nCommons is positive.
        if (inflatedCommonCards.Count > 0)
        {
            var inflatedCardToAdd = RandomUtility.SelectRandomElementFromList(inflatedCommonCards);

            var generatedCard = CardLibraryManager.GeneratePhysicalCard(inflatedCardToAdd.card, inflatedCardToAdd.condition, inflatedCardToAdd.purchasedAt, false, inflatedCardToAdd.shiny, -27);

            AddCardToInventory(generatedCard, false, true);
        }
    }

    /// <summary>
    /// Draws one card and removes it from startingList, so the caller's list shrinks. With
    /// getInflatedCard set, it first narrows to cards whose Mint price at the purchase turn is
    /// below their current Mint price and picks one of those at random. If none qualify, or the
    /// flag is off, any card is popped at random.
    /// </summary>
    PhysicalCard AddStartingCardFromList(List<Card> startingList, bool shiny, bool getInflatedCard, CardCondition condition)
    {
        Card card = null;
        // Backdates the purchase to the earliest rendered turn: with turnsToRender at 30, this is
        // -29.
        int turnPurchased = -CardDisplayManager.turnsToRender + 1;
        if (getInflatedCard)
        {
            List<Card> inflatedCards = new List<Card>();
            startingList.ForEach(iCard =>
            {
                if (CardPriceManager.GetCardPriceAtTurn(new PhysicalCard { card = iCard, condition = CardCondition.Mint, shiny = false }, turnPurchased) <
                CardPriceManager.GetCardPrice(iCard.id, CardCondition.Mint))
                {
                    inflatedCards.Add(iCard);

                }
            });
            if (inflatedCards != null && inflatedCards.Count > 0)
            {
                card = RandomUtility.PopRandomElementFromList(inflatedCards);

            }
            if (card != null)
            {
                startingList.Remove(card);
            }
        }
        if (card == null)
        {
            card = RandomUtility.PopRandomElementFromList(startingList);
        }
        // The price paid uses the card's real condition and shine at that turn, while the
        // inflation test above compares only Mint, non-shiny prices.
        decimal cardPurchasePrice = MathUtilities.RoundToFiveCents((decimal)CardPriceManager.GetCardPriceAtTurn(new PhysicalCard { card = card, condition = condition, shiny = shiny }, turnPurchased));
        PhysicalCard physicalCard = CardLibraryManager.GeneratePhysicalCard(card, condition, cardPurchasePrice, false, shiny, turnPurchased);
        // Muted and kept off the end-of-day count.
        AddCardToInventory(physicalCard, false, true);
        return physicalCard;
    }

    void Update()
    {
        UpdateBalanceIncrements();
        // A loss or the final gain step resets deltaFadeTimer to 0; it then runs up to the end of
        // the curve and changes only the alpha of the delta text.
        if (deltaFadeTimer < deltaFadeTimerMax)
        {
            deltaFadeTimer += Time.deltaTime;

            Color c = balanceDeltaUiText.color;
            c.a = deltaFadeCurve.Evaluate(deltaFadeTimer);
            balanceDeltaUiText.color = c;
        }
    }


    /// <summary>
    /// The achievement check runs only once all sets are released. It needs every released card id
    /// to be present in the binder and every binder card to be shiny, so a single non-shiny card
    /// blocks it.
    /// </summary>
    public void AddCardToBinder(PhysicalCard card)
    {
        LoggingUtility.WriteToLog("Card added to binder " + card.card.name);
        binderCards.Add(card);

        if (CardLibraryManager.GetAllSetsReleased())
        {
            var binderCardsContainTheseCards = true;
            foreach (var releasedCard in CardLibraryManager.GetReleasedCards())
            {
                if (!binderCards.Any(c => c.card.id == releasedCard.id))
                {
                    binderCardsContainTheseCards = false;
                    break;
                }
            }
            foreach (var bc in binderCards)
            {
                if (!bc.shiny)
                {
                    binderCardsContainTheseCards = false;
                    break;
                }
            }
            if (binderCardsContainTheseCards)
            {
                AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.BinderShinies);
            }

        }
    }

    /// <summary>
    /// List.Remove drops the first element equal to card and does nothing if none matches.
    /// </summary>
    public void RemoveCardFromBinder(PhysicalCard card)
    {
        binderCards.Remove(card);
    }

    public void AddCardToInventory(PhysicalCard card, bool addToEndOfDayScreen = true, bool mute = false)
    {
        LoggingUtility.WriteToLog("Card added to inventory " + card.card.name);

        playerCards.Add(card);
        if (!mute) audioManager.PlayGlobalSound("CardCollect");
        if (addToEndOfDayScreen) cardsSoldUIManager.AddCardCollected();

        // When the owned-cards view is open, it is closed and reopened on a 0.001 s timer so that
        // it re-renders with the new card.
        if (ManagerUtility.GetManager<OwnedCardsUIManager>().GetOwnedCardsOpen())
        {
            ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(false, false, false, true, false, false);
            TimerUtility.AddTimer(.001f, () => ManagerUtility.GetManager<OwnedCardsUIManager>().ToggleOwnedCards(true, false, false, true, false, false));
        }
        // Throws if the id lies outside the 2000 entries created in Awake.
        previouslyOwnedCards[card.card.id] = true;

        // An exact comparison, so the achievement fires on the add that reaches 50, not on later
        // adds while above it.
        if (playerCards.Count == 50)
        {
            AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.CardsInInventory);
        }

        UpdateNCardsUi();

        ManagerUtility.GetManager<GoalManager>().ProgressTowardsGoal(1m, GoalManager.GoalType.CollectCards);
    }

    /// <summary>
    /// True for any card id added through AddCardToInventory since Awake, even if the card was
    /// removed later.
    /// </summary>
    public bool CheckIfPreviouslyOwnedCard(Card card)
    {
        return previouslyOwnedCards[card.id];
    }

    /// <summary>
    /// Matches by serialNumber rather than by reference and removes the first stored entry with
    /// that number. CardsForSaleManager receives the object that was passed in. The count text is
    /// refreshed even when nothing matched.
    /// </summary>
    public bool RemoveCardFromInventory(PhysicalCard cardToRemove, bool reRenderCards = true)
    {

        var success = playerCards.Any(p => p.serialNumber == cardToRemove.serialNumber);

        if (success)
        {
            playerCards.Remove(playerCards.First(p => p.serialNumber == cardToRemove.serialNumber));
            ManagerUtility.GetManager<CardsForSaleManager>().CardRemovedFromInventory(cardToRemove);

            if (reRenderCards && ManagerUtility.GetManager<OwnedCardsUIManager>().GetOwnedCardsOpen())
            {
                ManagerUtility.GetManager<OwnedCardsUIManager>().RenderCards(GetPlayerCardsInCollectionTab(), true);
            }

            LoggingUtility.WriteToLog("Card removed from inventory " + cardToRemove.card.name);
        }
        else
        {
            Debug.LogError("Error: failed to remove card from player's inventory");
        }

        UpdateNCardsUi();
        return success;
    }


    void UpdateNCardsUi()
    {
        nCardsNumber.text = GetPlayerCards().Count.ToString();
    }

    /// <summary>
    /// Works on a copy that leaves out cards listed for sale and, during a drag, the card being
    /// dragged.
    /// </summary>
    public List<PhysicalCard> GetPlayerCardsInCollectionTab()
    {
        var cardsCopy = GetPlayerCards();
        cardsCopy.RemoveAll(c => ManagerUtility.GetManager<CardsForSaleManager>().CardInListings(c));
        if (ManagerUtility.GetManager<CursorManager>().draggingPhysicalCard)
        {
            cardsCopy.RemoveAll(c => c.Equals(ManagerUtility.GetManager<CursorManager>().currentlyDraggingCard));
        }
        return cardsCopy;
    }

    /// <summary>
    /// Builds a new list on every call, so callers can reorder or remove from it without changing
    /// the inventory.
    /// </summary>
    public List<PhysicalCard> GetPlayerCards()
    {
        List<PhysicalCard> newPlayerCards = new List<PhysicalCard>();
        foreach (PhysicalCard card in playerCards)
        {
            newPlayerCards.Add(card);
        }
        return newPlayerCards;
    }

    public List<PhysicalCard> GetBinderCards()
    {
        List<PhysicalCard> newBinderCards = new List<PhysicalCard>();
        foreach (PhysicalCard card in binderCards)
        {
            newBinderCards.Add(card);
        }
        return newBinderCards;
    }


    /// <summary>
    /// Stores input itself rather than a copy, so later AddCardToBinder and RemoveCardFromBinder
    /// calls also change the caller's list.
    /// </summary>
    public void SetBinderCards(List<PhysicalCard> input)
    {
        binderCards = input;
        foreach (PhysicalCard card in input)
        {
            ManagerUtility.GetManager<CardBinderManager>().EnableStoreCard(card, false);
        }
    }

    /// <summary>
    /// Returns the number of unique cards (each id gets counted once) in the players inventory
    /// </summary>
    public int GetNumberOfUniqueCardsInInventory()
    {
        // A linear check per card keeps only the first occurrence of each id; an empty inventory
        // gives 0.
        List<PhysicalCard> cards = GetPlayerCards();
        List<int> ids = new List<int>();

        foreach (PhysicalCard card in cards)
        {
            if (!ids.Any(i => i == card.card.id))
            {
                ids.Add(card.card.id);
            }
        }

        return ids.Count();
    }

    /// <summary>
    /// Counts copies that share cardId, whatever their condition or shine; the result is 0 when
    /// none are held.
    /// </summary>
    public int GetNumberOfCardsInInventory(int cardId)
    {
        int count = 0;
        foreach (PhysicalCard card in playerCards)
        {
            if (card.card.id == cardId)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Sets the balance directly, with no animation, sound, goal progress or end-of-day total,
    /// unlike AddBalance.
    /// </summary>
    public void SetBalance(decimal amount)
    {
        balance = amount;
        balanceUiGo.GetComponent<TextMeshProUGUI>().text = ToTextUtilities.GetMoneyToString(balance);
    }

    public decimal GetBalance()
    {
        return balance;
    }

    public void SellCard(CardStoreListing listingToSell)
    {
        // Only non-Mint sales add their price to tax.
        if (listingToSell.card.condition != CardCondition.Mint)
        {
            ManagerUtility.GetManager<TaxManager>().AddToTax(listingToSell.price);
        }
        AddBalance(listingToSell.price);
        ModifyReputationFromSale(listingToSell);

        ManagerUtility.GetManager<BeachSceneManager>().CardsSold(1);
        ManagerUtility.GetManager<GoalManager>().ProgressTowardsGoal(listingToSell.price, GoalManager.GoalType.SellCardForX);

        decimal initialPrice = listingToSell.card.purchasedAt;
        // A zero purchase price is treated as 0.05 so the ratio below can be computed: selling
        // such a card for 0.20 gives 4 and earns the achievement. The ratio must exceed 3, so
        // buying at 2.00 and selling at 6.00 does not qualify.
        if (initialPrice == 0)
        {
            initialPrice = 0.05m;
        }

        if (listingToSell.price / initialPrice > 3)
        {
            AchievementUtility.CompleteAchievement(AchievementUtility.AchievementCondition.BigProfits);
        }
    }

    /// <summary>
    /// The change is the tag amount times half the sale price, truncated toward zero, then forced
    /// to at least 1 in size and capped at 15. Tag 2 at price 3.40 gives 3; tag 1 at 1.50 gives
    /// 0.75, which becomes 1; tag -4 at 10 gives -20, which becomes -15. It is applied after a 0.7
    /// s timer.
    /// </summary>
    private void ModifyReputationFromSale(CardStoreListing listingToSell)
    {
        Tag tag = listingToSell.GetTag();
        if (tag != null && tag.reputationAmount != 0)
        {
            int reputationAmount = (int)(tag.reputationAmount * (((float)listingToSell.price / 2f)));
            if (reputationAmount == 0)
            {
                reputationAmount = tag.reputationAmount > 0 ? 1 : -1;
            }

            if (Mathf.Abs(reputationAmount) > 15)
            {
                reputationAmount = reputationAmount > 0 ? 15 : -15;
            }

            if (reputationAmount != 0)
            {
                TimerUtility.AddTimer(.7f, () =>
                {
                    if (reputationAmount > 0)
                    {
                        ManagerUtility.GetManager<ReputationManager>().AddReputation(reputationAmount);
                    }
                    else
                    {
                        ManagerUtility.GetManager<ReputationManager>().SubtractReputation(reputationAmount, true);
                    }
                });
            }
        }
    }


    /// <summary>
    /// The balance changes before UpdateBalanceUI because both of its display paths print the
    /// stored balance.
    /// </summary>
    public void AddBalance(decimal amount)
    {
        balance += amount;
        UpdateBalanceUI(amount);

        ManagerUtility.GetManager<GoalManager>().ProgressTowardsGoal(amount, GoalManager.GoalType.Balance);
        cardsSoldUIManager.AddMoneyGained(amount);
    }

    /// <summary>
    /// Holding exactly the amount counts as enough.
    /// </summary>
    public bool CheckIfHaveEnoughBalance(decimal amount)
    {
        if (balance - amount >= 0)
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// With clampAtZero, amount shrinks to what the balance could cover: balance 3 and amount 5
    /// leave balance at -2, so amount becomes 3 and balance becomes 0, and both rank and display
    /// use 3.
    /// </summary>
    public void SubtractBalance(decimal amount, bool clampAtZero = false, bool addToRank = true, bool playSfx = true)
    {
        balance -= amount;
        if (clampAtZero && balance < 0)
        {
            amount = amount + balance;
            balance = 0;
        }

        if (addToRank)
        {
            ManagerUtility.GetManager<RankingManager>().AddToRank(RankingManager.RankingMeasureType.MoneySpentAdjustedToMedianCardPrice, amount);
        }
        // Negated so that UpdateBalanceUI takes its loss branch for any positive amount.
        UpdateBalanceUI(-amount, playSfx);
    }
}
