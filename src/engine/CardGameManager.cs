/*
 * Runs one card battle between the player and an NPC opponent, keeping each side's deck, hand,
 * discard, board areas and trophies in two PlayerCardGameState objects and sending every change to
 * CardGameUiManager for display. StartNewCardGame clears the field and either plays a
 * first-meeting dialogue or calls SetupCardGame, which builds both decks, deals five cards each
 * and hands the first turn to the opponent. Turns cycle MainPhase, Battle and EndPhase through
 * NextGameState, and the CurrentGameState setter passes opponent phases to the AI and starts the
 * player's end-phase draw. When a deck runs dry, a timed board wipe moves both discard piles back
 * into the decks before drawing goes on. Trophies added after battles decide when FinishGame
 * reports the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CardGameIsland
{
    public class CardGameManager : MonoBehaviour
    {
        public List<GameObject> toToggleForState; //list of items to toggle off and toggle on depending on if there's a customer or a cardgame ongoing
        public List<GameObject> toDisableForState; //list of items to toggle off and toggle on depending on if there's a customer or a cardgame ongoing

        public PlayerCardGameState playerGameState;
        public PlayerCardGameState opponentGameState;

        /// <summary>
        /// Set through SetGameModifier; GetCardPower applies currentModifierAmount only to cards
        /// whose ability id matches this ability.
        /// </summary>
        private Types.CardAbility currentModifierAbility; //current ability to modify battle by
        public int currentModifierAmount; //current amount to modify battle by

        /// <summary>
        /// PerformBoardWipe sets this at once and clears it two seconds later, just before it draws
        /// the rest of the cards.
        /// </summary>
        public bool currentlyPerformingBoardWipe; //whether the board is currently being wiped, so logic can be halted until animations/delays are finished

        public static bool debugCardGame = false;
        /// <summary>
        /// Static, so one trophy target is shared by every game; IsGameFinished ends the game once
        /// either side reaches it.
        /// </summary>
        public static int scoreToWin = 20;

        /// <summary>
        /// Most cards one side may hold in its creature area, and separately in its support area;
        /// CanPlayCardToArea checks against it.
        /// </summary>
        public static readonly int playAreaLimit = 5;

        /// <summary>
        /// NextGameState steps through these in declared order, and after EndPhase the turn passes
        /// to the other side.
        /// </summary>
        public enum CardGameState
        {
            MainPhase,
            Battle,
            EndPhase
        }

        private CardGameState currentGameState;

        public CardGameState CurrentGameState
        {
            get => currentGameState;
            // Order matters: the UI switches first, then an opponent phase goes to the AI, or the
            // player's EndPhase starts the draw unless the game is over, and the tutorial check
            // runs last against the new state.
            set
            {
                currentGameState = value;
                uiManager.SwitchCardGameState(currentGameState);

                if (!PlayersTurn)
                {
                    ManagerUtility.GetManager<CardGameAiManager>().HandleCardGamePhase(currentGameState);
                }
                else
                {
                    if (currentGameState == CardGameManager.CardGameState.EndPhase && !GameFinished)
                    {
                        DrawCardsForEndPhase();
                    }
                }
                ManagerUtility.GetManager<CardGameTutorialManager>().CheckForMessageUpdate();
            }
        }

        private CardGameUiManager uiManager;

        private bool playersTurn;
        private bool gameFinished;
        private int currentTurn;

        private NPCUtility.NPC currentOpponent;

        private bool debugWinGame;

        public bool PlayersTurn
        {
            get => playersTurn;
            // Also switches the UI, so uiManager has to be set (in Awake) before the first
            // assignment.
            set
            {
                playersTurn = value;
                uiManager.SwitchPlayer(playersTurn);
            }
        }

        public NPCUtility.NPC CurrentOpponent
        {
            get => currentOpponent;
            set
            {
                currentOpponent = value;
                uiManager.SetOpponent(CurrentOpponent);
            }
        }

        public int CurrentTurn
        {
            get => currentTurn;
            set => currentTurn = value;
        }

        public bool GameFinished
        {
            get => gameFinished;
            set => gameFinished = value;
        }

        public Types.CardAbility CurrentModifierAbility
        {
            get => currentModifierAbility;
            set => currentModifierAbility = value;
        }

        private void Awake()
        {
            uiManager = ManagerUtility.GetManager<CardGameUiManager>();
        }

        public bool CanUseMango()
        {
            // Mango discards cards from hand for a single new draw, so it is only offered when the
            // hand holds two or more cards.
            return (playerGameState.hand.Count >= 2);
        }

        private bool IsGameFinished()
        {
            // In a development build the debug win flag ends the game at once, whatever the score.
            if (KkUtilities.EnvironmentUtility.environment == KkUtilities.EnvironmentUtility.Environment.Development) //if in development and win game toggled, return true
            {
                if (debugWinGame)
                {
                    return true;
                }
            }

            return playerGameState.trophies >= scoreToWin || opponentGameState.trophies >= scoreToWin;
        }

        public void DrawCardsForEndPhase()
        {
            // The side whose turn it is draws one card for each distinct colour among its
            // creatures, plus one: creatures red, red and blue give 2 + 1 = 3 cards, and an empty
            // board gives 1.
            int numberOfColoursOnBoard = (PlayersTurn ? playerGameState : opponentGameState).creatures.Select(t => t.card.colour).Distinct().Count() + 1;

            if (playersTurn)
            {
                // The player's draw runs as a UI coroutine with an animation, while the opponent's
                // cards go into its hand at once.
                StartCoroutine(uiManager.StartPlayerDrawAnimation(numberOfColoursOnBoard));
            }
            else
            {
                DrawCardsFromDeck(PlayersTurn, numberOfColoursOnBoard);
            }
        }

        public void SetGameModifier(Types.CardAbility ability, int amount, float delay = 1.5f)
        {
            // Turning the modifier display off before it is set again makes the UI redraw it every
            // time, even when the same modifier is set twice.
            uiManager.modifierParent.SetActive(false);//set inactive so that sure ui refreshes properly everytime

            CurrentModifierAbility = ability;
            currentModifierAmount = amount;
            uiManager.SetBattleModifier(ability, amount);

            // A null ability clears the modifier: the UI is updated but the sign is not animated.
            if (ability != null)
            {
                TimerUtility.AddTimer(delay, () => { uiManager.AnimateBattleModifierSign(); });
            }
        }

        /// <summary>
        /// A matching card gets power plus the modifier, with a floor of 1: power 3 with modifier
        /// -4 gives -1, which becomes 1, and power 2 with modifier +2 gives 4.
        /// </summary>
        public int GetCardPower(Types.Card card)
        {
            if (CardPowerModified(card))
            {
                int finalAmount = card.power + currentModifierAmount;

                return finalAmount <= 1 ? 1 : finalAmount;
            }

            return card.power;
        }

        public bool CardPowerModified(Types.Card card)
        {
            // The null-conditional stops an unset modifier from being dereferenced; otherwise a
            // card counts as modified when its ability id equals the modifier's.
            return CurrentModifierAbility?.id == card.ability.id;
        }

        public void NextGameState()
        {
            switch (CurrentGameState)
            {
                case CardGameState.MainPhase:
                    CurrentGameState = CardGameState.Battle;
                    break;
                case CardGameState.Battle:
                    CurrentGameState = CardGameState.EndPhase;
                    break;
                case CardGameState.EndPhase:
                    // The turn counter goes up only when the player's end phase ends. The opponent
                    // moves first, so turn 1 covers the opponent's turn and then the player's.
                    if (PlayersTurn)
                    {
                        CurrentTurn++;
                    }

                    // Flipping the turn before setting MainPhase means the setter already sees the
                    // new side, so the AI gets the phase when it is the opponent's turn.
                    PlayersTurn = !PlayersTurn;
                    CurrentGameState = CardGameState.MainPhase;
                    break;
                default:
                    Debug.LogError($"Unhandled next game state for state {CurrentGameState}");
                    break;
            }
        }

        #region Gameflow

        [Serializable]
        public class PlayerCardGameState
        {
            public int trophies;

            public List<Types.PhysicalCard> deck = new List<Types.PhysicalCard>();
            public List<Types.PhysicalCard> hand = new List<Types.PhysicalCard>();
            public List<Types.PhysicalCard> discard = new List<Types.PhysicalCard>();

            public List<Types.PhysicalCard> creatures = new List<Types.PhysicalCard>();
            public List<Types.PhysicalCard> supports = new List<Types.PhysicalCard>();

            public void DiscardWholeBoard(bool player)
            {
                //the below loops go in reverse order that the cards were played, so the latest cards played get the first choice of events/abilities to happen if conditionals and costs are limited

                for (int i = creatures.Count - 1; i >= 0; i--)
                {
                    // Going backwards keeps the index valid, because DiscardFromBoard removes each
                    // card from the list being walked.
                    DiscardFromBoard(creatures[i], player);
                }
                for (int i = supports.Count - 1; i >= 0; i--)
                {
                    DiscardFromBoard(supports[i], player);
                }

                // The lists are already empty after the loops; new lists are assigned afterwards
                // anyway.
                creatures = new List<Types.PhysicalCard>();
                supports = new List<Types.PhysicalCard>();
            }

            public void DiscardFromBoard(Types.PhysicalCard card, bool player = true)
            {
                // A card can sit in either area, so both removes run; Remove on a list that lacks
                // the card changes nothing.
                creatures.Remove(card);
                supports.Remove(card);
                discard.Add(card);
                ManagerUtility.GetManager<CardGameUiManager>().DiscardCardFromBoard(card, player);
            }

            public void DiscardFromHand(Types.PhysicalCard card, bool player)
            {
                hand.Remove(card);
                discard.Add(card);
                ManagerUtility.GetManager<CardGameUiManager>().DiscardCardFromHand(card, player);
            }
        }

        private void ClearField()
        {
            // The board is discarded before the discard and trophy piles are cleared in the UI, so
            // the cards just discarded do not stay on display.
            uiManager.ResetTrophyUi();

            ClearPlayedCards();

            uiManager.ClearDiscard(true);
            uiManager.ClearDiscard(false);
            uiManager.ClearTrophies(true);
            uiManager.ClearTrophies(false);
            uiManager.DisableDropAreas();
        }

        /// <summary>
        /// Makes the first nStartingCards of the deck the opening hand: any Rare in it is swapped
        /// for the first Common left in the deck, and Uncommons are then swapped out until the hand
        /// holds at least three Commons. Each card swapped out goes to the bottom. For example R,
        /// U, U, C, C first becomes U, U, C, C, C and then stops, since it has three Commons. The
        /// deck needs at least nStartingCards cards or RemoveRange throws.
        /// </summary>
        private List<Types.PhysicalCard> OrderOpponentStartingDeck(List<Types.PhysicalCard> deck, int nStartingCards)
        {
            List<Types.PhysicalCard> temp = deck.Take(nStartingCards).ToList();
            deck.RemoveRange(0, nStartingCards);

            while (temp.Any(c => c.card.rarity == Types.CardRarity.Rare))
            {
                Types.PhysicalCard rarePokemon = temp.FirstOrDefault(c => c.card.rarity == Types.CardRarity.Rare);
                Types.PhysicalCard commonPokemon = deck.FirstOrDefault(c => c.card.rarity == Types.CardRarity.Common);
                temp.Remove(rarePokemon);
                temp.Add(commonPokemon);
                deck.Remove(commonPokemon);
                deck.Add(rarePokemon);
            }

            while (temp.Count(c => c.card.rarity == Types.CardRarity.Common) < 3)
            {
                Types.PhysicalCard rarePokemon = temp.FirstOrDefault(c => c.card.rarity == Types.CardRarity.Uncommon);
                Types.PhysicalCard commonPokemon = deck.FirstOrDefault(c => c.card.rarity == Types.CardRarity.Common);
                temp.Remove(rarePokemon);
                temp.Add(commonPokemon);
                deck.Remove(commonPokemon);
                deck.Add(rarePokemon);
            }

            // The rest of the deck goes after the opening hand, so the next five draws take
            // exactly these cards.
            temp.AddRange(deck);

            return temp;
        }

        private void GenerateOpponentDeck()
        {
            opponentGameState = new PlayerCardGameState();
            opponentGameState.deck = new List<Types.PhysicalCard>();

            List<int> cardIdsToUse = new List<int>();

            // Names are matched by substring in this fixed order and the first match wins; a name
            // that matches none leaves the list empty, and the opponent starts with no cards.
            if (currentOpponent.name.Contains("Kevin"))
            {
                cardIdsToUse = kevinDeck; //trainer deck
            }
            else if (currentOpponent.name.Contains("Kei"))
            {
                cardIdsToUse = keiDeck;
            }
            else if (currentOpponent.name.Contains("Ghoastman"))
            {
                cardIdsToUse = ghostDeck;
            }
            else if (currentOpponent.name.Contains("Sea"))
            {
                cardIdsToUse = seamanDeck;
            }
            else if (currentOpponent.name.Contains("Declan"))
            {
                cardIdsToUse = declanDeck;
            }

            foreach (int id in cardIdsToUse)
            {
                // Every listed id becomes its own Mint physical card, so a repeated id gives
                // several copies.
                opponentGameState.deck.Add(CardLibraryManager.GeneratePhysicalCard(CardLibraryManager.GetCardById(id), Types.CardCondition.Mint));
            }

            // This shuffle is random; SetupCardGame then reorders the result with
            // OrderOpponentStartingDeck.
            ListUtility.Shuffle(opponentGameState.deck);
        }

        private void ClearPlayedCards()
        {
            playerGameState.DiscardWholeBoard(true);
            opponentGameState.DiscardWholeBoard(false);
        }

        #endregion

        #region Public functions for gameflow
        public void StartNewCardGame()
        {
            // Clearing the field uses the game states from the last game, so cards left over from
            // it go to the discard piles before new states replace them.
            ToggleUi(false);
            ClearField();

            ManagerUtility.GetManager<DroneManager>().ResetDronePosition();

            if (NeedToPlayIntroDialogue())
            {
                // Only the first time an opponent is met does its intro dialogue play, and the
                // meeting is recorded so the next game skips straight to setup.
                ToggleUi(false);

                var dialogueData = uiManager.opponentUiElements.npcSpawnPosition.GetComponentInChildren<CustomerDialogue>().GetCgiPreBattleDialogue();

                ManagerUtility.GetManager<IslandDialogueManager>().PlayDialogue(dialogueData.potentialYarnScripts.First(), dialogueData.startingNode, currentOpponent.name, IslandDialogueManager.IslandDialogueType.BattleIntroDialogue);

                ManagerUtility.GetManager<IslandManager>().EncounteredOpponent(currentOpponent.name);
            }
            else
            {
                SetupCardGame();
            }
        }

        private bool NeedToPlayIntroDialogue()
        {
            // True when the opponent's name is not yet in the island's list of characters met.
            return !ManagerUtility.GetManager<IslandManager>().CharactersEncountered.Contains(currentOpponent.name);
        }

        public void PlayOutroDialogue()
        {
            ToggleUi(false);

            var dialogueData = uiManager.opponentUiElements.npcSpawnPosition.GetComponentInChildren<CustomerDialogue>().GetCgiBattleVictoryDialogue();

            ManagerUtility.GetManager<IslandDialogueManager>().PlayDialogue(dialogueData.potentialYarnScripts.First(), dialogueData.startingNode, currentOpponent.name, IslandDialogueManager.IslandDialogueType.BattleOutroDialogue);
        }

        /// <summary>
        /// Order matters: the player deck is copied into a new list so changes here leave the
        /// inventory's list alone, the tutorial may reorder it with five starting cards, and the
        /// player's first draw waits one second. The opponent deck is shown before it is reordered
        /// and its five cards are drawn at once. The opponent takes the first turn, and the
        /// MainPhase set five seconds later sends that phase to the AI through the CurrentGameState
        /// setter.
        /// </summary>
        public void SetupCardGame()
        {
            ToggleUi(true);
            GameFinished = false;
            CurrentTurn = 1;
            uiManager.StartNewCardGame();
            ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().UpdateLegendaryButtonStatus();

            playerGameState = new PlayerCardGameState();
            playerGameState.deck = new List<Types.PhysicalCard>(ManagerUtility.GetManager<IslandInventoryManager>().GetPlayerDeck());
            playerGameState.deck = ManagerUtility.GetManager<CardGameTutorialManager>().GetStartingDeckOrder(playerGameState.deck, 5);
            uiManager.CreateDeck(true, playerGameState.deck);

            TimerUtility.AddTimer(1,
                () =>
                {
                    DrawCardsFromDeck(true, 5);
                }
            );

            GenerateOpponentDeck();
            uiManager.CreateDeck(false, opponentGameState.deck);

            opponentGameState.deck = OrderOpponentStartingDeck(opponentGameState.deck, 5);
            DrawCardsFromDeck(false, 5);

            uiManager.CheckForTriggerFocusIcon();

            PlayersTurn = false;

            TimerUtility.AddTimer(5,
                () =>
                {
                    CurrentGameState = CardGameState.MainPhase;
                }
            );
        }

        public void DrawCardsFromDeck(bool player, int number, bool continuingToDrawFromBoardWipe = false)
        {
            var gameStateToUse = player ? playerGameState : opponentGameState;

            List<Types.PhysicalCard> drawnCards = new List<Types.PhysicalCard>();

            // An empty deck first starts a board wipe, which later calls this again with
            // continuingToDrawFromBoardWipe set, so the discards are used instead of a second
            // wipe.
            if (gameStateToUse.deck.Count == 0)
            {
                if (!continuingToDrawFromBoardWipe)
                {
                    PerformBoardWipe(player, number, 0);
                    return;
                }
                else
                {
                    // Both sides' discards go back into their decks and are shuffled, not only the
                    // side that is drawing, and both UI decks are rebuilt to match.
                    List<Types.PhysicalCard> toPutBack = new List<Types.PhysicalCard>(playerGameState.discard);
                    List<Types.PhysicalCard> toPutBackOpponent = new List<Types.PhysicalCard>(opponentGameState.discard);

                    playerGameState.deck.AddRange(toPutBack);
                    opponentGameState.deck.AddRange(toPutBackOpponent);

                    playerGameState.discard = new List<Types.PhysicalCard>();
                    opponentGameState.discard = new List<Types.PhysicalCard>();

                    ListUtility.Shuffle(playerGameState.deck);
                    ListUtility.Shuffle(opponentGameState.deck);

                    uiManager.ClearDiscard(true);
                    uiManager.ClearDiscard(false);

                    uiManager.CreateDeck(true, playerGameState.deck);
                    uiManager.CreateDeck(false, opponentGameState.deck);

                    // If there are still no cards after the refill, the draw stops and no cards go
                    // to the hand.
                    if (player && playerGameState.deck.Count == 0)
                    {
                        return;
                    }

                    if (!player && opponentGameState.deck.Count == 0)
                    {
                        return;
                    }
                }
            }

            for (int i = 0; i < number; i++)
            {
                // Cards come off the top of the deck, so the order set by the tutorial or by
                // OrderOpponentStartingDeck decides the opening hand.
                var card = gameStateToUse.deck.FirstOrDefault();

                if (card == null)
                {
                    // If the deck runs out partway, a wipe is scheduled for the cards still owed:
                    // asking for 3 from a 1-card deck draws one, then calls
                    // PerformBoardWipe(player, 3, 1), which draws the other 2 later.
                    PerformBoardWipe(player, number, i);
                    break;
                }

                drawnCards.Add(card);

                gameStateToUse.deck.Remove(card);
                gameStateToUse.hand.Add(card);
            }

            // Cards drawn before a mid-draw wipe are still shown, so the UI gets each part of the
            // draw separately.
            uiManager.DrawCards(player, drawnCards);
        }

        /// <summary>
        /// i is how many cards were drawn before the deck ran out, so number - i is what is still
        /// owed.
        /// </summary>
        private void PerformBoardWipe(bool player, int number, int i)
        {
            currentlyPerformingBoardWipe = true;
            uiManager.ShowReshuffleIndicator();

            // The board is discarded after one second, so the played cards reach the discard piles
            // before the two-second draw puts the discards back into the decks.
            TimerUtility.AddTimer(1.0f,
                () =>
                {
                    ClearPlayedCards();
                }
                );

            TimerUtility.AddTimer(2.0f,
                () =>
                {
                    currentlyPerformingBoardWipe = false;

                    DrawCardsFromDeck(player, number - i, continuingToDrawFromBoardWipe: true);
                }
                );
        }

        public void AddCardToHand(bool player, Types.PhysicalCard card)
        {
            var gameStateToUse = player ? playerGameState : opponentGameState;

            gameStateToUse.hand.Add(card);

            uiManager.AddCardToHand(player, card);
        }

        public void RemoveCardFromHand(bool player, Types.PhysicalCard card)
        {
            var gameStateToUse = player ? playerGameState : opponentGameState;

            gameStateToUse.hand.Remove(card);

            uiManager.RemoveCardFromHand(player, card);
        }

        public void PlayCardToCreatures(bool player, Types.PhysicalCard card)
        {
            var gameStateToUse = player ? playerGameState : opponentGameState;

            // The capacity check runs before the phase and turn check, so a full area also stops a
            // controller drag outside the main phase.
            if (!CanPlayCardToArea(gameStateToUse.creatures, player, card))
            {
                return;
            }

            // Only the player is held to their own turn; opponent cards need only MainPhase.
            if (CurrentGameState != CardGameState.MainPhase || (player && !playersTurn))
            {
                return;
            }

            // The card joins the area before it leaves the hand, in CardPlayedToArea.
            gameStateToUse.creatures.Add(card);
            uiManager.PlayCardToCreatures(player, card);

            CardPlayedToArea(player, card, gameStateToUse);
        }

        public void PlayCardToSupport(bool player, Types.PhysicalCard card)
        {
            var gameStateToUse = player ? playerGameState : opponentGameState;

            if (!CanPlayCardToArea(gameStateToUse.supports, player, card))
            {
                return;
            }

            if (CurrentGameState != CardGameState.MainPhase || (player && !playersTurn))
            {
                return;
            }

            gameStateToUse.supports.Add(card);
            uiManager.PlayCardToSupports(player, card);

            CardPlayedToArea(player, card, gameStateToUse);
        }

        /// <summary>
        /// Checks if a card can be played to a card area (creature/support).
        /// </summary>
        /// <param name="cardsInArea">Cards already in the area to check.</param>
        /// <param name="player">Whether you checking for player or opponent.</param>
        /// <returns>Whether there is available space for the card to be played in the specified area.</returns>
        private bool CanPlayCardToArea(List<Types.PhysicalCard> cardsInArea, bool player, Types.PhysicalCard card)
        {
            // A full area refuses the card, and with a controller active the dragged card is
            // dropped so the cursor is not left holding it.
            if (cardsInArea.Count >= playAreaLimit)
            {
                if (ManagerUtility.GetManager<ControllerManager>().controllerActive)
                {
                    uiManager.StopDraggingCard();
                }

                return false;
            }

            return true;
        }

        private void CardPlayedToArea(bool player, Types.PhysicalCard card, PlayerCardGameState gameStateToUse)
        {
            // Only removed from the hand if it is there, so cards placed from elsewhere do not
            // disturb the hand.
            if (gameStateToUse.hand.Contains(card))
            {
                gameStateToUse.hand.Remove(card);
                uiManager.RemoveCardFromHand(player, card);
            }

            if (player && ManagerUtility.GetManager<ControllerManager>().controllerActive)
            {
                uiManager.StopDraggingCard();
                // After a controller play, focus goes back to a default card after 0.1 seconds.
                uiManager.ControllerFocusDefaultCard(0.1f);
            }

            uiManager.CheckForTriggerFocusIcon();
        }

        public void PerformMango(List<Types.PhysicalCard> toDiscard, bool player)
        {
            var gameStateToUse = player ? playerGameState : opponentGameState;


            // Each card is handled on its own: if the animation call throws, that card is logged
            // and not added to the discard, and the loop goes on with the rest.
            foreach (Types.PhysicalCard card in toDiscard)
            {
                try
                {
                    uiManager.AnimateCardFromHandToDiscard(card, player);
                    gameStateToUse.discard.Add(card);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error during mango for card {card.card.name} {e}");
                }
            }

            // The mango swap is the chosen cards for one new card; an empty deck here goes through
            // the board-wipe path in DrawCardsFromDeck.
            DrawCardsFromDeck(player, 1);

            uiManager.PerformMango();
        }

        public void ToggleScenery(bool toggle)
        {
            // The two lists are always set to opposite states, so one group shows while the other
            // hides.
            toToggleForState.ForEach(g => g.SetActive(toggle));
            toDisableForState.ForEach(g => g.SetActive(!toggle));
        }

        public void ToggleUi(bool toggle)
        {
            uiManager.gameResultsParent.SetActive(toggle);
            uiManager.gameUiParent.SetActive(toggle);
        }

        /// <summary>
        /// player is the side that won the battle: the cards in toAdd are taken off the loser's
        /// board, and the winner gains trophies equal to the loser's current battle power from
        /// CardBattleManager. Returns true when that ends the game.
        /// </summary>
        public bool AddTrophiesAndCheckForGameEnd(bool player, List<Types.PhysicalCard> toAdd)
        {
            #region logic for adding trophies and checking for game end

            if (player)
            {
                foreach (var card in toAdd)
                {
                    opponentGameState.creatures.Remove(card);
                    opponentGameState.supports.Remove(card);
                }

                playerGameState.trophies += ManagerUtility.GetManager<CardBattleManager>().OpponentBattleState.GetCurrentPower();
            }
            else
            {
                foreach (var card in toAdd)
                {
                    playerGameState.creatures.Remove(card);
                    playerGameState.supports.Remove(card);
                }

                opponentGameState.trophies += ManagerUtility.GetManager<CardBattleManager>().PlayerBattleState.GetCurrentPower();
            }

            if (IsGameFinished())
            {
                // On the winning blow the result is set at once, but the trophy animation waits
                // for the UI's final-blow delay plus 0.3 seconds, and the board is discarded two
                // seconds after that.
                FinishGame();

                TimerUtility.AddTimer(CardGameUiManager.FinalBlowDelay + 0.3f,
                    () =>
                    {
                        uiManager.AnimateCardsToTrophy(player, toAdd);

                        TimerUtility.AddTimer(2.0f, ClearPlayedCards);
                    }
                );

                return true;
            }
            else
            {
                uiManager.AnimateCardsToTrophy(player, toAdd);

                return false;
            }
            #endregion
        }

        public void FinishGame(bool playerLossFromNoCreatures = false, bool opponentLossFromNoCreatures = false)
        {
            GameFinished = true;

            // Only strictly more trophies count as a player win, so a tie counts as a loss unless
            // the debug win flag is on in development.
            bool playerWon = playerGameState.trophies > opponentGameState.trophies;

            if (KkUtilities.EnvironmentUtility.environment == KkUtilities.EnvironmentUtility.Environment.Development) //if in development and win game toggled, player wins
            {
                if (debugWinGame)
                {
                    playerWon = true;
                }
            }

            // A loss from having no creatures overrides the trophy result, and the player's loss
            // is checked before the opponent's.
            if (playerLossFromNoCreatures)
            {
                uiManager.GameFinished(false);
            }
            else if (opponentLossFromNoCreatures)
            {
                uiManager.GameFinished(true);
            }
            else
            {
                uiManager.GameFinished(playerWon);
            }
        }
        #endregion

        #region Card legitamacy checks
        public bool SupportIsLegitimateForCreature(Types.PhysicalCard creature, Types.PhysicalCard support)
        {
            // A support may only join a creature of the same colour.
            return support.card.colour == creature.card.colour;
        }
        #endregion

        #region decklists
        /// <summary>
        /// Card ids read by GenerateOpponentDeck for the fourth name match, 22 entries; a repeated
        /// id gives that many copies.
        /// </summary>
        List<int> seamanDeck = new List<int>() {
            8,
            8,
            27,
            27,
            53,
            53,
            56,
            119,
            109,
            87,
            95,
            95,
            95,
            94,
            94,
            94,
            48,
            73,
            73,
            54,
            111,
            6
        };
        /// <summary>
        /// Card ids for the first name match in GenerateOpponentDeck, 22 entries.
        /// </summary>
        List<int> kevinDeck = new List<int>() {
            0,
            0,
            0,
            19,
            19,
            19,
            20,
            26,
            16,
            77,
            72,
            93,
            96,
            107,
            105,
            146,
            5,
            5,
            117,
            102,
            152,
            131
        };
        /// <summary>
        /// Card ids for the second name match, 22 entries, with several ids repeated three or four
        /// times.
        /// </summary>
        List<int> keiDeck = new List<int>() {
            36,
            36,
            36,
            36,
            30,
            30,
            30,
            30,
            60,
            60,
            60,
            115,
            115,
            42,
            12,
            62,
            62,
            63,
            63,
            88,
            43,
            66
        };
        /// <summary>
        /// Card ids for the third name match, 25 entries, the longest list.
        /// </summary>
        List<int> ghostDeck = new List<int>() {
            79,
            79,
            79,
            79,
            11,
            11,
            11,
            47,
            47,
            64,
            64,
            64,
            126,
            121,
            44,
            39,
            116,
            89,
            138,
            125,
            125,
            120,
            80,
            80,
            108
        };
        /// <summary>
        /// Card ids for the fifth and last name match, 24 entries.
        /// </summary>
        List<int> declanDeck = new List<int>() {
            78,
            142,
            28,
            29,
            46,
            110,
            144,
            128,
            71,
            82,
            82,
            82,
            103,
            103,
            103,
            32,
            32,
            32,
            31,
            31,
            140,
            140,
            84,
            84
        };
        #endregion
    }
}
