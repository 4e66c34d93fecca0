/*
 * Shows two decks side by side, lets the player pick which one will win, resolves the battle,
 * shows the result, and then hands control back to a customer event or the tournament. Callers
 * store the decks with SetDecksForComparison, or with CreateRandomDecks, and choose a state before
 * the object is enabled, because OnEnable renders whatever deck1 and deck2 currently hold.
 * SelectDeckToWin resolves the battle once and sets deckWinnerDecided. From then on, Update waits
 * for an unpaused select input and calls ExitState, which branches on currentState. OnDisable
 * undoes what OnEnable and rendering changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using static Types;
using KkUtilities;

using ZenneTix;

/// <summary>
/// Static, writable deck-building limits; the rarity counts 1 + 2 + 5 add up to the 8 unique cards.
/// </summary>
public static class DeckStats
{
    public static int nUniqueCardsInDeck = 8;
    public static int nRaresInDeck = 1;
    public static int nUncommonsInDeck = 2;
    public static int nCommonsInDeck = 5;
    public static int minPower = 0;
    public static int maxPower = 10;
    public static int maxCopiesOfEachCard = 3;
}

public class DeckComparisonManager : MonoBehaviour
{
    public TextAccessor textAccessor;

    public enum DeckComparisonState
    {
        CustomerEvent,
        Tournament
    }

    public List<GameObject> objectsToDisable;
    public GameObject physicalCardPrefab;
    DeckValue deck1;
    DeckValue deck2;

    public List<GameObject> cardColourSpotsDeck1;
    public GameObject deck1Name;
    public GameObject deck1Power;
    public GameObject deck1Type;
    public GameObject deck1WinningBanner;
    public GameObject deck1WinningText;
    public GameObject deck1Explanation;
    public GameObject deck1YourPick;

    public List<GameObject> cardColourSpotsDeck2;
    public GameObject deck2Name;
    public GameObject deck2Power;
    public GameObject deck2Type;
    public GameObject deck2WinningBanner;
    public GameObject deck2WinningText;
    public GameObject deck2Explanation;
    public GameObject deck2YourPick;

    public bool debuggingState;

    /// <summary>
    /// World-space step between stacked cards in one colour spot; SplitDeckIntoColours moves each
    /// later card this far along x and back along z.
    /// </summary>
    float cardSpotDistance = 0.04f;

    public TournamentManager tournamentManager;

    DeckComparisonState currentState;

    /// <summary>
    /// Gates two things: SelectDeckToWin ignores further picks once it is true, and Update only
    /// lets the player leave after it is true. OnEnable resets it for each comparison.
    /// </summary>
    bool deckWinnerDecided;

    InputManager inputManager;
    PauseManager pauseManager;

    /// <summary>
    /// Must be set through SetCustomer before ExitState runs in the CustomerEvent state, because it
    /// is dereferenced there without a check.
    /// </summary>
    CustomerDialogue customerToReturnTo;

    /// <summary>
    /// The list is kept across enables and is translated in place, so localised makes sure each
    /// entry is translated only once.
    /// </summary>
    List<string> deckNames;

    bool playerCorrect;

    bool localised = false;

    /// <summary>
    /// Clears the previous result and hides the scene objects this view replaces. The decks must
    /// already be assigned here, since RenderDecks reads both of them straight away.
    /// </summary>
    void OnEnable()
    {
        inputManager = ManagerUtility.GetManager<InputManager>();
        pauseManager = ManagerUtility.GetManager<PauseManager>();

        deckWinnerDecided = false;
        deck1WinningBanner.SetActive(false);
        deck2WinningBanner.SetActive(false);
        deck1YourPick.SetActive(false);
        deck2YourPick.SetActive(false);
        foreach (GameObject obj in objectsToDisable)
        {
            obj.SetActive(false);
        }

        playerCorrect = false;
        RenderDecks();
    }

    /// <summary>
    /// Restores the hidden objects and destroys the card instances that SplitDeckIntoColours
    /// created, so the next render does not pile new cards on top of old ones.
    /// </summary>
    void OnDisable()
    {
        foreach (GameObject obj in objectsToDisable)
        {
            obj.SetActive(true);
        }

        foreach (GameObject spot in cardColourSpotsDeck1)
        {
            foreach (Transform child in spot.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
        foreach (GameObject spot in cardColourSpotsDeck2)
        {
            foreach (Transform child in spot.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }

    public void SetCustomer(CustomerDialogue _customer)
    {
        customerToReturnTo = _customer;
    }

    /// <summary>
    /// Leaving is only possible after a pick has been resolved, and not while the game is paused.
    /// </summary>
    void Update()
    {
        if (deckWinnerDecided && !pauseManager.paused)
        {
            if (inputManager.IsSelecting())
            {
                ExitState();
            }
        }
    }

    /// <summary>
    /// In a Debug build with debuggingState on, this jumps straight back to the room and clears the
    /// flag, so the shortcut is taken only once.
    /// </summary>
    void ExitState()
    {
        if (EnvironmentUtility.environment == EnvironmentUtility.Environment.Debug && debuggingState)
        {
            UIStateManager stateManager = ManagerUtility.GetManager<UIStateManager>();
            stateManager.SwitchState(UIStateManager.UIStateType.RoomState);
            debuggingState = false;
            return;
        }

        // Otherwise the outcome goes back to whoever opened the comparison: the customer starts
        // the event that matches playerCorrect, or the tournament is told the result.
        switch (currentState)
        {
            case DeckComparisonState.CustomerEvent:
                string customerName = customerToReturnTo.Customer.npc.GetLocalisedName().Replace(" ", "");
                if (playerCorrect)
                {
                    customerToReturnTo.StartSpecificEvent("DeckCompareCorrect");
                } else {
                    customerToReturnTo.StartSpecificEvent("DeckCompareIncorrect");
                }
                break;
            case DeckComparisonState.Tournament:
                tournamentManager.SelectedDeckToWin(playerCorrect);
                break;
        }
    }

    /// <summary>
    /// playersPick is 1-based (1 or 2), while outcome.winningDeck is 0-based, so it is shifted by
    /// one. For example, winningDeck 0 means the player was correct only if they picked 1. Repeated
    /// calls are ignored once a winner is decided.
    /// </summary>
    public void SelectDeckToWin(int playersPick)
    {
        if (deckWinnerDecided)
        {
            return;
        }
        DeckBattleOutcome outcome = DeckBattleManager.ResolveCardBattle(deck1, deck2);

        if (playersPick == outcome.winningDeck + 1)
        {
            playerCorrect = true;
        } else {
            playerCorrect = false;
        }

        deckWinnerDecided = true;

        // Only the tournament shows the "your pick" marker, and it notifies the tournament manager
        // right away. The customer path shows banners and waits for ExitState instead.
        switch (currentState)
        {
            case DeckComparisonState.CustomerEvent:
                HandleOutcomeForCustomerEvent(playerCorrect, outcome);
                break;
            case DeckComparisonState.Tournament:
                HandleOutcomeForTournament(playerCorrect, outcome, playersPick);
                if (playersPick == 1)
                {
                    deck1YourPick.SetActive(true);
                }
                if (playersPick == 2)
                {
                    deck2YourPick.SetActive(true);
                }
                tournamentManager.SelectedDeckToWin(playerCorrect);
                break;
        }
    }

    void HandleOutcomeForTournament(bool playerCorrect, DeckBattleOutcome outcome, int playersPick)
    {
        tournamentManager.SetBattleOutcome(outcome, playersPick, playerCorrect);
    }

    /// <summary>
    /// Fills in the winner's banner. The margin sets the headline: 5 or less is narrow, more than
    /// 10 is a demolition, and 6 to 10 keeps the default, so a margin of 7 reads "In a well-fought
    /// battle". The explanation then lists each reason that favours the winner.
    /// </summary>
    void HandleOutcomeForCustomerEvent(bool playerCorrect, DeckBattleOutcome outcome)
    {
        string winningMessage = LocalisationUtility.GetLocalisation("In a well-fought battle", false, false);
        if (outcome.winningMargin <= 5)
        {
            winningMessage = LocalisationUtility.GetLocalisation("By a very narrow margin!", false, false);
        }
        else if (outcome.winningMargin > 10)
        {
            winningMessage = LocalisationUtility.GetLocalisation("By absolutely demolishing the opponent!", false, false);
        }

        bool isDeck1 = ((outcome.winningDeck + 1) == 1);

        // The deck with the smaller result from SubtractColourPenalties is the one credited with a
        // more diverse set of colours.
        int adjustDeck1 = DeckBattleManager.SubtractColourPenalties(deck1);
        int adjustDeck2 = DeckBattleManager.SubtractColourPenalties(deck2);

        string WhyHappened = LocalisationUtility.GetLocalisation("By:", false, false);

        // The powers are read back from the labels that RenderDecks wrote from deck.power, so this
        // relies on RenderDecks having run first.
        int originalDeck1 = int.Parse(deck1Power.GetComponent<TextMeshProUGUI>().text);
        int originalDeck2 = int.Parse(deck2Power.GetComponent<TextMeshProUGUI>().text);

        string reasonHigherPower = "\n- " + LocalisationUtility.GetLocalisation("Having a higher power", false, false);
        string reasonLowerPenalty = "\n- " + LocalisationUtility.GetLocalisation("Having a more diverse set of colours", false, false);
        string reasonCounter = "\n- " + LocalisationUtility.GetLocalisation("Countering the other deck's ability", false, false);

        // Each reason is checked on its own, so the list can hold none, some or all of them. If
        // none applies, the explanation is just "By:" followed by Continue.
        if (isDeck1)
        {
            if (originalDeck1 > originalDeck2)
            {
                WhyHappened += reasonHigherPower;
            }
            if (adjustDeck1 < adjustDeck2)
            {
                WhyHappened += reasonLowerPenalty;
            }
            // The counter reason counts only when the winner's counterableId equals the loser's
            // majority ability id.
            if (deck1.majorityAbility.counterableId == deck2.majorityAbility.id)
            {
                WhyHappened += reasonCounter;
            }
            
        } else {
            if (originalDeck1 < originalDeck2)
            {
                WhyHappened += reasonHigherPower;
            }
            if (adjustDeck1 > adjustDeck2)
            {
                WhyHappened += reasonLowerPenalty;
            }
            if (deck2.majorityAbility.counterableId == deck1.majorityAbility.id)
            {
                WhyHappened += reasonCounter;
            }
        }

        // The bold tags are TextMeshPro rich text; they format the prompt telling the player that
        // a select input moves on.
        WhyHappened += "\n\n<b>" + LocalisationUtility.GetLocalisation("Continue", false, false) + "...</b>";


        if ((outcome.winningDeck + 1) == 1)
        {
            deck1WinningBanner.SetActive(true);
            deck1WinningText.GetComponent<TextMeshProUGUI>().text = winningMessage;
            deck1Explanation.GetComponent<TextMeshProUGUI>().text = WhyHappened;
        } else {
            deck2WinningBanner.SetActive(true);
            deck2WinningText.GetComponent<TextMeshProUGUI>().text = winningMessage;
            deck2Explanation.GetComponent<TextMeshProUGUI>().text = WhyHappened;
        }
    }

    public bool GetDeckWinnerDecided()
    {
        return deckWinnerDecided;
    }

    /// <summary>
    /// The names are shown right away, but the decks are only stored; the cards and powers are
    /// drawn later by OnEnable.
    /// </summary>
    public void SetDecksForComparison(DeckValue _deck1, DeckValue _deck2, string _deck1Name, string _deck2Name)
    {
        deck1Name.GetComponent<TextMeshProUGUI>().text = _deck1Name;
        deck2Name.GetComponent<TextMeshProUGUI>().text = _deck2Name;

        deck1 = _deck1;
        deck2 = _deck2;
    }

    public void SetState(DeckComparisonState state)
    {
        currentState = state;
    }

    /// <summary>
    /// Forces the CustomerEvent state and deals two random decks from the legal card pool. Only
    /// deck1 is re-dealt, at most 20 times, until the winning margin is at least 2, so a close
    /// matchup can still come out if every try fails. The names are then picked at random.
    /// </summary>
    public void CreateRandomDecks()
    {
        currentState = DeckComparisonState.CustomerEvent;

        List<Card> cardLibrary = CardLibraryManager.GetLegalCardsForDecks();

        deck1 = DeckBuilderManager.CreateDeckFromCards(cardLibrary);
        deck2 = DeckBuilderManager.CreateDeckFromCards(cardLibrary);

        DeckBattleOutcome outcome = DeckBattleManager.ResolveCardBattle(deck1, deck2);

        int maxIters = 20;
        int i = 0;
        while (outcome.winningMargin < 2 && i < maxIters)
        {
            deck1 = DeckBuilderManager.CreateDeckFromCards(cardLibrary);
            i++;
            outcome = DeckBattleManager.ResolveCardBattle(deck1, deck2);
        }

        SetRandomDeckNames();
    }

    /// <summary>
    /// Draws both decks and colours each ability label. If deck2's ability counters deck1's, deck1
    /// turns negative and deck2 positive; if deck1 counters deck2, the colours swap; otherwise both
    /// stay white. The tooltips look up the counter abilities by id, so each id needs a matching
    /// entry in allAbilities for Find to return an ability.
    /// </summary>
    void RenderDecks()
    {
        List<CardAbility> allAbilities = CardLibraryManager.GetAllAbilities();

        SplitDeckIntoColours(deck1, cardColourSpotsDeck1);

        deck1Power.GetComponent<TextMeshProUGUI>().text = deck1.power.ToString();
        bool counterableBy1 = deck1.majorityAbility.counteredById == deck2.majorityAbility.id;
        bool counters1 = deck1.majorityAbility.counterableId == deck2.majorityAbility.id;

        deck1Type.GetComponent<TextMeshProUGUI>().text = deck1.majorityAbility.LocalisedName;
        deck1Type.GetComponent<TextMeshProUGUI>().color = counterableBy1 ? ToTextUtilities.GetNegativeColour() : counters1 ? ToTextUtilities.GetPositiveColour() : Color.white;
        deck1Type.GetComponent<GenericUIButton>().tooltipText = LocalisationUtility.GetLocalisation("Counters {ability2}", false, false).Replace("{ability2}", allAbilities.Find(a => a.id == deck1.majorityAbility.counterableId).LocalisedName) + ".\n\n" + LocalisationUtility.GetLocalisation("Countered By {ability2}", false, false).Replace("{ability2}", allAbilities.Find(a => a.id == deck1.majorityAbility.counteredById).LocalisedName) + ".";
        SplitDeckIntoColours(deck2, cardColourSpotsDeck2);

        deck2Power.GetComponent<TextMeshProUGUI>().text = deck2.power.ToString();
        deck2Type.GetComponent<TextMeshProUGUI>().text = deck2.majorityAbility.LocalisedName;
        // Deck2's colour is worked out from deck1's two flags seen from the other side, not from
        // deck2's own counter fields.
        deck2Type.GetComponent<TextMeshProUGUI>().color = counters1 ? ToTextUtilities.GetNegativeColour() : counterableBy1 ? ToTextUtilities.GetPositiveColour() : Color.white;
        deck2Type.GetComponent<GenericUIButton>().tooltipText = LocalisationUtility.GetLocalisation("Counters {ability2}", false, false).Replace("{ability2}", allAbilities.Find(a => a.id == deck2.majorityAbility.counterableId).LocalisedName) + ".\n\n" + LocalisationUtility.GetLocalisation("Countered By {ability2}", false, false).Replace("{ability2}", allAbilities.Find(a => a.id == deck2.majorityAbility.counteredById).LocalisedName) + ".";
    }

    /// <summary>
    /// The two names are drawn independently, so both decks can end up with the same name.
    /// </summary>
    void SetRandomDeckNames()
    {
        List<string> names = GetLocalisedDeckNames();
        deck1Name.GetComponent<TextMeshProUGUI>().text = RandomUtility.SelectRandomElementFromList(names);
        deck2Name.GetComponent<TextMeshProUGUI>().text = RandomUtility.SelectRandomElementFromList(names);
    }

    /// <summary>
    /// Parses the JSON name array from the text asset the first time it is needed, or again if the
    /// list is empty, and keeps it for later calls.
    /// </summary>
    List<string> GetLocalisedDeckNames()
    {
        if (deckNames == null || deckNames.Count == 0)
        {
            string[] names = JsonHelper.FromJson<string>(textAccessor.deckNames.text);
            deckNames = new List<string>(names);
        }

        if (!localised)
        {
            for (int i = 0; i < deckNames.Count; i++)
            {
                deckNames[i] = LocalisationUtility.GetLocalisation(deckNames[i], false, false);
            }
            localised = true;
        }

        return deckNames;
    }

    /// <summary>
    /// Groups the cards by colour and gives each group the next spot in cardColourSpots. That list
    /// must therefore have at least as many entries as the deck has distinct colours, or indexing
    /// it fails.
    /// </summary>
    void SplitDeckIntoColours(DeckValue deck, List<GameObject> cardColourSpots)
    {
        Dictionary<CardColour, List<Card>> cardsInColours = new Dictionary<CardColour, List<Card>>();

        foreach (Card card in deck.cards)
        {
            if (!cardsInColours.ContainsKey(card.colour))
            {
                cardsInColours.Add(card.colour, new List<Card>());
            }

            cardsInColours[card.colour].Add(card);
        }

        int i = 0;

        foreach (List<Card> cards in cardsInColours.Values)
        {
            GameObject cardSpot = cardColourSpots[i];
            int v = 0;

            foreach (Card card in cards)
            {
                PhysicalCard physicalCard = new PhysicalCard();
            physicalCard.card = card;
            physicalCard.condition = CardCondition.Mint;

            GameObject cardObject = Object.Instantiate(physicalCardPrefab);
            cardObject.GetComponent<WorldCardHandler>().SetCard(physicalCard);
            cardObject.GetComponent<WorldCardHandler>().cardSide.SetActive(false);
            cardObject.transform.localScale = new Vector3(0.035f, 0.035f, 0.035f);
            // Passing false keeps the local values, so the card snaps to the spot's origin. It is
            // placed at local zero before the offset is applied.
            cardObject.transform.SetParent(cardSpot.transform, false);
            cardObject.transform.localPosition = new Vector3(0, 0, 0);

            // The offset is applied in world space. For the third card (v = 2), x grows by 0.08, z
            // shrinks by 0.08 and y rises by 0.01, so the stack fans out diagonally.
            Vector3 pos = cardObject.transform.position;

            pos.z -= cardSpotDistance * v;

            pos.x += cardSpotDistance * v;
            pos.y += 0.005f * v;

            cardObject.transform.position = pos;

            // Resetting the local rotation makes each card face the same way as its spot.
            cardObject.transform.localEulerAngles = new Vector3(0, 0, 0);

            v += 1;
            }
            i++;
        }
    }
}
