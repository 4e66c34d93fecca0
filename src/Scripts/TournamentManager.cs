/*
 * Runs a four-player card tournament: booking it for a future turn, picking contestants and decks,
 * staging three battles in the room, and settling reputation and card prices at the end.
 * CreateNewTournament books the event and raises prices for the legal cards. StartTournamentInRoom
 * builds the bracket, and each round then cycles through StartNextTournamentDialogue,
 * TournamentScriptFinished, the deck view, SetBattleOutcome and SelectedDeckToWin, the timed intro
 * text in Update, the battle animation, FinishBattleAnimation and SetUpForNextRound. roundNumber
 * is shared by these steps: it picks the dialogue, the pairings, the music and the final-round
 * deck capture, and round 4 ends the tournament.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using static Types;
using UnityEngine;
using UnityEngine.Events;

public class TournamentManager : MonoBehaviour
{
    public GameObject createTournamentButton;
    public GameObject viewDecksCollider;
    public DeckComparisonManager deckComparisonManager;
    public ReputationManager reputationManager;
    public RadioMusicManager radioManager;
    public CursorManager cursorManager;
    public CalendarManager calendarManager;
    public RoomStateManager roomStateManager;
    public ScreenBlackoutManager screenBlackoutManager;
    public TurnSummaryManager turnSummaryManager;
    public NPCUtility npcUtility;

    public TextMeshPro contestant1Name;
    public GameObject battleBackground;
    public GameObject contestant1PickText;
    public GameObject contestant1RepText;
    public TextMeshPro contestant2Name;
    public GameObject contestant2PickText;
    public GameObject contestant2RepText;
    public GameObject vsText;
    /// <summary>
    /// Listeners here fire once at the end of a battle animation, and FinishBattleAnimation then
    /// swaps in an empty event.
    /// </summary>
    private UnityEvent battleEndCallback;


    public UnityEvent BattleEndCallback
    {
        get { return battleEndCallback; }
        set { battleEndCallback = value; }
    }

    public GameObject tournamentCamera;
    public GameObject mainCamera;

    /// <summary>
    /// Null when no tournament is booked; EndTournament clears it again.
    /// </summary>
    private Tournament upcomingTournament;
    private const int nContestantsInTournament = 4;
    private List<NPCUtility.NPC> tournamentContestants;
    private List<NPCUtility.NPC> currentContestants;
    private List<GameObject> currentContestantObjects;
    /// <summary>
    /// Holds indexes into tournamentContestants, not NPCs, so the final round can split winners
    /// from spectators by position.
    /// </summary>
    private List<int> tournamentWinners;
    /// <summary>
    /// Filled once per tournament in StartTournamentInRoom, keyed by contestant, and read for the
    /// deck comparison and the final winner's deck.
    /// </summary>
    private Dictionary<NPCUtility.NPC, DeckValue> npcDecks;
    /// <summary>
    /// Starts at 1 and is raised by SetUpForNextRound after each battle: 1 and 2 are the
    /// semi-finals, 3 is the final, and 4 ends the tournament.
    /// </summary>
    private int roundNumber = 1;

    private DeckBattleOutcome currentOutcome;
    private bool playerCorrectForCurrentPick;
    private DeckValue winningDeck;
    /// <summary>
    /// A price multiplier read from balance data; EndTournament applies its reciprocal to undo the
    /// earlier rise.
    /// </summary>
    private float tempCardPriceBoost;
    private float winningDeckPriceBoost;

    public List<GameObject> objectsToMoveForBattleAnimation;
    public List<GameObject> objectsToEnableForBattleAnimation;
    public List<GameObject> dialogueColliderObjects;

    // values to do with the battle "starting" animation
    public GameObject battleText;
    public GameObject startText;
    private bool battleTextAnimating;
    /// <summary>
    /// Seconds between steps of the battle-start text, so the battle begins about 1.4 seconds after
    /// the first step.
    /// </summary>
    private float battleTextAnimationInterval = .7f;
    private float battleTextAnimationTimer;
    private int battleTextState;

    /// <summary>
    /// World units by which battle props are raised and lowered; raising and lowering must be
    /// paired or the props drift.
    /// </summary>
    private float animationYOffset = 200;

    /// <summary>
    /// A pick of 1 marks the first contestant; any other value marks the second.
    /// </summary>
    private int playersPick;
    private int correctPickRepBonus;

    private bool tournamentsUnlocked;
    public bool TournamentsUnlocked
    {
        get { return tournamentsUnlocked; }
        set { tournamentsUnlocked = value; }
    }

    private ReputationManager.ReputationBracket minBracketForTournament;
    public ReputationManager.ReputationBracket MinBracketForTournament
    {
        get { return minBracketForTournament; }
    }

    /// <summary>
    /// Allowed only when no tournament is booked and the minRep of the player's current bracket is
    /// at least the minRep of the last entry in reputationBrackets. Initialize runs first so the
    /// threshold is set.
    /// </summary>
    public bool CanCreateTournament()
    {
        Initialize();
        minBracketForTournament = ManagerUtility.GetManager<ReputationManager>().reputationBrackets.Last();
        bool isBooked = UpcomingTournamentBooked();
        bool playerHasEnoughReputation = ManagerUtility.GetManager<ReputationManager>().GetCurrentBracket().minRep >= MinBracketForTournament.minRep;

        return !isBooked && playerHasEnoughReputation;
    }

    /// <summary>
    /// Reloads the threshold bracket and the balance values, so each public entry point can run
    /// without relying on an earlier call.
    /// </summary>
    private void Initialize()
    {
        minBracketForTournament = ManagerUtility.GetManager<ReputationManager>().reputationBrackets.Last();
        tempCardPriceBoost = BalanceUtility.GetFloatValue("tempPriceIncreaseForTournament");
        winningDeckPriceBoost = BalanceUtility.GetFloatValue("PriceBoostForWinningDeck");
        correctPickRepBonus = BalanceUtility.GetIntegerValue("tourneyRepPick");
    }

    /// <summary>
    /// The first step runs at once instead of after the interval, and Update advances the rest.
    /// </summary>
    private void StartBattleStartTextAnimation()
    {
        battleTextAnimating = true;
        battleTextAnimationTimer = 0;
        battleTextState = 0;
        vsText.SetActive(false);
        NextBattleStartAnimation();
    }

    /// <summary>
    /// A tournament stays booked through its own turn and lapses after it: with turnNumber 10,
    /// turns 9 and 10 return true and turn 11 returns false.
    /// </summary>
    public bool UpcomingTournamentBooked()
    {
        if (upcomingTournament == null) return false;
        else
        {
            int currentTurn = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn;
            if (currentTurn > upcomingTournament.turnNumber)
                return false;
            else return true;
        }
    }

    /// <summary>
    /// A three-step sequence with the impact sound on every step: step 0 shows the battle text,
    /// step 1 adds the start text, and step 2 hides both and starts the card battle. The timer is
    /// reset first so each step waits a full interval.
    /// </summary>
    private void NextBattleStartAnimation()
    {
        battleTextAnimationTimer = 0;
        ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("Impact");
        switch (battleTextState)
        {
            case 0:
                battleText.SetActive(true);
                TogglePickTexts(false);
                ToggleContestantNames(false);
                break;

            case 1:
                startText.SetActive(true);
                break;

            case 2:
                battleText.SetActive(false);
                startText.SetActive(false);
                SetUpRoomForBattleAnimation();
                // The bool tells the animator whether the first contestant object wins, and the
                // music name carries the round number, for example CardBattleMusic3 in the final.
                ManagerUtility.GetManager<CardBattleAnimator>().StartBattleAnimation(CardBattleAnimator.CardBattleContext.Tournament, currentContestantObjects[0], currentContestantObjects[1], currentOutcome.winningDeck == 0, "CardBattleMusic" + roundNumber.ToString());
                ToggleContestantNames(true);
                TogglePickTexts(true);
                // Clearing the flag stops Update, so the state counter that passes 2 is never used
                // again.
                battleTextAnimating = false;
                break;
        }
        battleTextState++;
    }

    void Update()
    {
        if (battleTextAnimating)
        {
            battleTextAnimationTimer += Time.deltaTime;
            if (battleTextAnimationTimer >= battleTextAnimationInterval) NextBattleStartAnimation();
        }
    }

    public void SetUpRoomForBattleAnimation()
    {
        ToggleObjectsForBattleAnimation(true);
        battleBackground.GetComponents<MaterialAnimator>()[0].StartAnimation();
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.TournamentBattleState);
    }

    /// <summary>
    /// Returns the UI to the room and lowers the battle props again, pairing with
    /// SetUpRoomForBattleAnimation.
    /// </summary>
    public void FinishBattleAnimation()
    {
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        ToggleObjectsForBattleAnimation(false);
        if (battleEndCallback != null)
        {
            battleEndCallback.Invoke();
            // Replacing the event after invoking it makes every registered listener fire only once
            // per battle.
            battleEndCallback = new UnityEvent();
        }
    }

    /// <summary>
    /// Called after a battle, it records the winner and awards any reputation through
    /// ToggleWinnerText, then advances the round so the next dialogue and pairing follow.
    /// </summary>
    public void SetUpForNextRound()
    {
        ToggleContestantNames(false);
        ToggleWinnerText(true);
        roundNumber++;
        ToggleDialogueColliders(true);
    }

    private void ToggleObjectsForBattleAnimation(bool toggle)
    {
        // A positive offset moves the props up when entering the battle and a negative one moves
        // them back when leaving.
        float offsetMultiplyer = toggle ? animationYOffset : -animationYOffset;

        foreach (GameObject g in objectsToMoveForBattleAnimation)
        {
            g.transform.Translate(new Vector3(0, offsetMultiplyer, 0));
        }

        foreach (GameObject g in objectsToEnableForBattleAnimation)
        {
            g.SetActive(toggle);
        }
    }

    private void ToggleContestantNames(bool toggle)
    {
        contestant1Name.gameObject.transform.parent.gameObject.SetActive(toggle);
        contestant2Name.gameObject.transform.parent.gameObject.SetActive(toggle);
        vsText.SetActive(toggle);
    }

    /// <summary>
    /// Only the true branch records results. The winner's position in tournamentContestants is
    /// added to tournamentWinners, and the player earns correctPickRepBonus only when the stored
    /// pick was correct.
    /// </summary>
    private void ToggleWinnerText(bool toggle)
    {
        string winnerString = LocalisationUtility.GetLocalisation("Winner!", false, false);
        if (!toggle)
        {
            ToggleContestantNames(false);
        }
        else
        {
            if (currentOutcome.winningDeck == 0)
            {
                contestant1Name.gameObject.transform.parent.gameObject.SetActive(true);
                contestant1Name.text = winnerString;
                tournamentWinners.Add(tournamentContestants.IndexOf(currentContestants[0]));

                // assess whether player won point for picking correct deck
                if (playerCorrectForCurrentPick)
                {
                    contestant1RepText.SetActive(true);
                    contestant1RepText.transform.GetChild(0).GetComponent<TextMeshPro>().text = "+" + correctPickRepBonus.ToString() + LocalisationUtility.GetLocalisation("Rep", true, false);
                    reputationManager.AddReputation(correctPickRepBonus);
                }
            }

            else
            {
                contestant2Name.gameObject.transform.parent.gameObject.SetActive(true);
                contestant2Name.text = winnerString;
                tournamentWinners.Add(tournamentContestants.IndexOf(currentContestants[1]));

                // assess whether player won point for picking correct deck
                if (playerCorrectForCurrentPick)
                {
                    contestant2RepText.SetActive(true);
                    contestant2RepText.transform.GetChild(0).GetComponent<TextMeshPro>().text = "+" + correctPickRepBonus.ToString() + LocalisationUtility.GetLocalisation("Rep", true, false);
                    reputationManager.AddReputation(correctPickRepBonus);
                }
            }
        }
    }

    private void DisablePickTexts()
    {
        contestant1PickText.SetActive(false);
        contestant2PickText.SetActive(false);
        contestant2RepText.SetActive(false);
        contestant1RepText.SetActive(false);
    }

    /// <summary>
    /// Books the tournament and queues a shop event that raises prices of all non-banned cards in
    /// the legal sets until the tournament turn. It then shows the tournament button and the
    /// calendar.
    /// </summary>
    public void CreateNewTournament(int turn, List<Set> legalSets)
    {
        Initialize();
        upcomingTournament = new Tournament()
        {
            turnNumber = turn,
            legalSets = legalSets
        };

        // generate PE for sets playable through tournament
        List<Card> allCardsFromSet = new List<Card>();
        foreach (Set s in legalSets)
        {
            foreach (int id in s.cards)
            {
                Card c = CardLibraryManager.GetCardById(id);
                if (!BanlistUtility.CardIsOnBanlist(c))
                {
                    allCardsFromSet.Add(c);
                }
            }
        }
        GlobalEvent tournamentEvent = new GlobalEvent
        {
            calendarText = "",
            setsAffected = legalSets,
            category = GlobalEventCategory.ShopTournamentCreated,
            turnNumber = turn,
            priceChanges = GlobalEventManager.GeneratePriceChangesForCards(
                turn - ManagerUtility.GetManager<GameTurnManager>().CurrentTurn,
                tempCardPriceBoost * 0.9f,
                tempCardPriceBoost * 1.1f,
                allCardsFromSet),
        };
        ManagerUtility.GetManager<ChangeCardPriceManager>().OngoingEvents.Add(tournamentEvent);

        createTournamentButton.SetActive(true);
        calendarManager.ToggleFullCalendar(true);
    }


    /// <summary>
    /// Makes every released set legal without a turn, a price event or a calendar entry, so
    /// IsTournamentNight depends on the default turnNumber.
    /// </summary>
    public void SetupDebugTournament()
    {
        upcomingTournament = new Tournament();
        upcomingTournament.legalSets = CardLibraryManager.GetReleasedSets();
    }

    /// <summary>
    /// Prepares the bracket and decks for the booked tournament, so upcomingTournament must be set
    /// before this runs.
    /// </summary>
    public void StartTournamentInRoom()
    {
        Initialize();
        tournamentWinners = new List<int>();
        roundNumber = 1;

        // Works on a copy, so sorting and trimming leave npcUtility.talkingNpcs untouched.
        tournamentContestants = new List<NPCUtility.NPC>(npcUtility.talkingNpcs);
        // select 4, prioritising contestants with the most hearts
        tournamentContestants = tournamentContestants.OrderByDescending(c => c.nHearts).ToList();
        while (tournamentContestants.Count > nContestantsInTournament)
        {
            tournamentContestants.RemoveAt(tournamentContestants.Count - 1);
        }
        while (tournamentContestants.Count < nContestantsInTournament)
        {
            // Randomize NPCs only when it's necessary
            tournamentContestants.Add(npcUtility.RandomlyGenerateNPC());
        }

        // give each contestant a randomized deck
        npcDecks = new Dictionary<NPCUtility.NPC, DeckValue>();
        List<Card> cardsList = new List<Card>();
        foreach (Set s in upcomingTournament.legalSets)
        {
            foreach (int id in s.cards)
            {
                Card c = CardLibraryManager.GetCardById(id);
                if (!BanlistUtility.CardIsOnBanlist(c))
                {
                    cardsList.Add(c);
                }
            }
        }
        // Every contestant draws its deck from the same pool of non-banned legal cards, one deck
        // per NPC.
        foreach (NPCUtility.NPC npc in tournamentContestants)
        {
            DeckValue deckValue = DeckBuilderManager.CreateDeckFromCards(cardsList);
            npcDecks.Add(npc, deckValue);
        }

        roomStateManager.SetUpRoomForTournamentStart(new List<NPCUtility.NPC>(tournamentContestants));
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.RoomState);
        ToggleDialogueColliders(true);
        radioManager.ToggleRadioFade(true);
    }

    /// <summary>
    /// Each round opens with a dialogue picked by roundNumber, and round 4 plays the reveal. The
    /// dialogue colliders are turned off so it cannot be started twice.
    /// </summary>
    public void StartNextTournamentDialogue()
    {
        string dialogueToStart = "";
        switch (roundNumber)
        {
            case 1:
                dialogueToStart = "TournamentStart";
                break;
            case 2:
                dialogueToStart = "TournamentRound2Intro";
                break;
            case 3:
                dialogueToStart = "TournamentRound3Intro";
                break;
            case 4:
                dialogueToStart = "TournamentWinnerRevealed";
                break;
        }

        ManagerUtility.GetManager<HarryManager>().StartDialogue(dialogueToStart);
        ToggleDialogueColliders(false);
    }

    private void ToggleDialogueColliders(bool toggle)
    {
        foreach (GameObject g in dialogueColliderObjects)
        {
            g.SetActive(toggle);
        }
    }

    /// <summary>
    /// Runs when the round's dialogue script ends. It stages the next pairing, or ends the
    /// tournament in round 4.
    /// </summary>
    public void TournamentScriptFinished()
    {
        NextTournamentRound();
        ManagerUtility.GetManager<UIStateManager>().SwitchState(UIStateManager.UIStateType.TournamentState);
    }

    private void NextTournamentRound()
    {
        List<NPCUtility.NPC> spectators = new List<NPCUtility.NPC>();
        switch (roundNumber)
        {
            case 1:
                // start first round - set up first two contestants
                currentContestants = new List<NPCUtility.NPC>()
                {
                    tournamentContestants[0],
                    tournamentContestants[1]
                };
                spectators = new List<NPCUtility.NPC>()
                {
                    tournamentContestants[2],
                    tournamentContestants[3]
                };
                EnsurePicolloIsNearCamera();
                SetRoomForNextRound(spectators);
                break;
            case 2:
                // start second round, set up last two contestants
                currentContestants = new List<NPCUtility.NPC>()
                {
                    tournamentContestants[2],
                    tournamentContestants[3]
                };
                spectators = new List<NPCUtility.NPC>()
                {
                    tournamentContestants[0],
                    tournamentContestants[1]
                };
                EnsurePicolloIsNearCamera();
                SetRoomForNextRound(spectators);
                break;
            // Winners from rounds 1 and 2 become the finalists in bracket order. For example,
            // winners {1, 2} make positions 1 and 2 the finalists and positions 0 and 3 the
            // spectators.
            case 3:
                // start final round, get the contestants that won, populate room
                currentContestants = new List<NPCUtility.NPC>();
                spectators = new List<NPCUtility.NPC>();
                for (int i = 0; i < tournamentContestants.Count; i++)
                {
                    if (tournamentWinners.Contains(i)) currentContestants.Add(tournamentContestants[i]);
                    else spectators.Add(tournamentContestants[i]);
                }
                EnsurePicolloIsNearCamera();
                SetRoomForNextRound(spectators);
                break;
            // In round 4 only the tournament ends and no room is set up; the UI switch in
            // TournamentScriptFinished still follows.
            case 4:
                EndTournament();
                break;
        }
    }

    /// <summary>
    /// If Piccolo is in the first slot, swaps the two contestants so Piccolo takes the second slot.
    /// The swap changes which side Piccolo's name, deck and battle object appear on.
    /// </summary>
    private void EnsurePicolloIsNearCamera()
    {
        if (currentContestants.Any(c => c.name == "Piccolo"))
        {
            if (currentContestants.FindIndex(c => c.name == "Piccolo") == 0)
            {
                NPCUtility.NPC player1 = currentContestants[0];
                NPCUtility.NPC player2 = currentContestants[1];
                currentContestants[1] = player1;
                currentContestants[0] = player2;
            }
        }
    }

    /// <summary>
    /// Needs winningDeck, which SetBattleOutcome stores in round 3. A blackout resets the room
    /// halfway and starts turn 0 in the room at its end.
    /// </summary>
    private void EndTournament()
    {
        Initialize();
        ToggleContestantNames(false);
        DisablePickTexts();

        screenBlackoutManager.StartBlackout();
        screenBlackoutManager.AddHalfwayEvent(roomStateManager.ResetRoomForDay);
        screenBlackoutManager.AddEndEvent(delegate { ManagerUtility.GetManager<GameTurnManager>().StartTurnInRoom(0); });
        screenBlackoutManager.SetPrimaryText("");
        ManagerUtility.GetManager<ScreenBlackoutManager>().trafficIcon.gameObject.SetActive(false);
        screenBlackoutManager.SetSecondaryText("");

        List<Types.Card> winningDeckCards = new List<Types.Card>();
        List<EventPriceChange> priceChanges = new List<EventPriceChange>();
        // Each banned card is left out, and each card id is kept once, so a card repeated in the
        // deck gets only one price change.
        foreach (Card winningCard in winningDeck.cards)
        {
            if (!BanlistUtility.CardIsOnBanlist(winningCard) && !winningDeckCards.Any(i => i.id == winningCard.id))
            {
                winningDeckCards.Add(winningCard);
            }
        }
        // Winning-deck cards get the winning boost for 2 turns, in a range 10% either side of
        // winningDeckPriceBoost.
        priceChanges = GlobalEventManager.GeneratePriceChangesForCards(2, winningDeckPriceBoost * 0.9f, winningDeckPriceBoost * 1.1f, winningDeckCards);

        // get the other cards that were legal in the tournament
        List<Card> cardPool = new List<Card>();
        foreach (Types.Set s in upcomingTournament.legalSets)
        {
            foreach (int id in s.cards)
            {
                Card c = CardLibraryManager.GetCardById(id);
                if (!BanlistUtility.CardIsOnBanlist(c) && !winningDeckCards.Any(i => i.id == id))
                {
                    cardPool.Add(c);
                }
            }
        }
        // The rest of the legal pool gets the reciprocal of the tournament boost, which undoes the
        // earlier rise. With a boost of 1.5 the range is about 0.60 to 0.73, since the division
        // happens before the multiply.
        List<EventPriceChange> mostCardPoolsChanges = GlobalEventManager.GeneratePriceChangesForCards(2, 1 / tempCardPriceBoost * 0.9f, 1 / tempCardPriceBoost * 1.1f, cardPool);
        // The list is extended only after its price changes are generated, so the event lists all
        // affected cards while each group keeps its own multiplier range.
        winningDeckCards.AddRange(cardPool);
        priceChanges.AddRange(mostCardPoolsChanges);

        GlobalEvent tournamentEvent = new GlobalEvent
        {
            calendarText = "",
            specificCardsAffected = winningDeckCards,
            category = GlobalEventCategory.ShopTournamentFinished,
            turnNumber = ManagerUtility.GetManager<GameTurnManager>().CurrentTurn + 2,
            priceChanges = priceChanges
        };
        ManagerUtility.GetManager<ChangeCardPriceManager>().OngoingEvents.Add(tournamentEvent);

        // Clearing the booking lets CanCreateTournament allow a new one.
        upcomingTournament = null;

        turnSummaryManager.NextSummaryState(true);
    }

    private void SetRoomForNextRound(List<NPCUtility.NPC> spectators)
    {
        ToggleContestantNames(true);
        DisablePickTexts();

        // The returned objects are ordered like currentContestants, and index 0 and 1 are later
        // passed to the battle animator as the first and second fighter.
        currentContestantObjects = roomStateManager.SetUpRoomForTournamentGame(new List<NPCUtility.NPC>(currentContestants), new List<NPCUtility.NPC>(spectators), false);
        contestant1Name.text = currentContestants[0].GetLocalisedName();
        contestant2Name.text = currentContestants[1].GetLocalisedName();
        viewDecksCollider.SetActive(true);
        viewDecksCollider.GetComponent<WorldCollider>().StartFocus();
    }

    /// <summary>
    /// Requires currentContestants to be set by NextTournamentRound, since both NPCs are looked up
    /// in npcDecks.
    /// </summary>
    public void ViewCompetitorsDecks()
    {
        viewDecksCollider.SetActive(false);
        deckComparisonManager.SetDecksForComparison(
            npcDecks[currentContestants[0]],
            npcDecks[currentContestants[1]],
            LocalisationUtility.GetLocalisation("{npcName}'s deck", false, false).Replace("{npcName}", currentContestants[0].GetLocalisedName()),
            LocalisationUtility.GetLocalisation("{npcName}'s deck", false, false).Replace("{npcName}", currentContestants[1].GetLocalisedName()));
        deckComparisonManager.SetState(DeckComparisonManager.DeckComparisonState.Tournament);
        transform.parent.gameObject.GetComponent<UIStateManager>().SwitchState(UIStateManager.UIStateType.DeckComparisonState);
    }

    /// <summary>
    /// Returns to the tournament UI and starts the timed intro text, which leads into the battle
    /// animation.
    /// </summary>
    public void SelectedDeckToWin(bool correctSelection)
    {
        transform.parent.gameObject.GetComponent<UIStateManager>().SwitchState(UIStateManager.UIStateType.TournamentState);
        StartBattleStartTextAnimation();
    }

    /// <summary>
    /// Matches only the exact booked turn, while UpcomingTournamentBooked also counts earlier
    /// turns.
    /// </summary>
    public bool IsTournamentNight(int currentTurn)
    {
        if (upcomingTournament != null && upcomingTournament.turnNumber == currentTurn)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves the booking one turn later; does nothing when no tournament is booked.
    /// </summary>
    public void PostponeTournamentNight()
    {
        if (upcomingTournament != null) upcomingTournament.turnNumber++;
    }

    /// <summary>
    /// outcome.winningDeck is used as a 0-based index into currentContestants. In round 3 it also
    /// picks the deck whose cards EndTournament boosts.
    /// </summary>
    public void SetBattleOutcome(DeckBattleOutcome outcome, int _playersPick, bool playersCorrect)
    {
        playerCorrectForCurrentPick = playersCorrect;
        if (roundNumber == 3)
        {
            NPCUtility.NPC winnerNPC = currentContestants[outcome.winningDeck];
            winningDeck = npcDecks[winnerNPC];
        }

        currentOutcome = outcome;
        playersPick = _playersPick;
        TogglePickTexts(true);
    }

    private void TogglePickTexts(bool toggle)
    {
        if (toggle)
        {
            if (playersPick == 1) contestant1PickText.SetActive(true);
            else contestant2PickText.SetActive(true);
        }
        else
        {
            contestant1PickText.SetActive(false);
            contestant2PickText.SetActive(false);
        }
    }

    public Tournament GetUpcomingTournament()
    {
        return upcomingTournament;
    }

    public void SetUpcomingTournament(Tournament tournament)
    {
        upcomingTournament = tournament;
    }
}
