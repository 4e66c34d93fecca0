/*
 * Chooses the tutorial text shown during a card battle and arranges the player's opening hand.
 * CheckForMessageUpdate reads game and UI state from the managers cached in Awake. It first asks
 * CheckForUniqueTutorialMessageState for a special condition, which may also switch on an arrow
 * indicator. Otherwise it filters the inspector-set message list by game state, battle state, turn
 * owner and first-turn flag. GetStartingDeckOrder shuffles and deals a hand, then calls
 * FudgeStartingHandColours to swap cards between hand and deck until the hand holds enough of the
 * most common colours.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using static Types;

namespace CardGameIsland {
    public class CardGameTutorialManager : MonoBehaviour {
        /// <summary>
        /// Order matters: both branches of CheckForMessageUpdate take the first matching entry, so
        /// earlier entries win over later ones.
        /// </summary>
        public List<CardGameTutorialMessage> tutorialMessages;
        public List<GameObject> tutorialObjects;
        public TMP_Text mainTutorialText;

        public WorldObjectAnimate tutorialMessageAnimate;
        public GameObject creatureArrowIndicator;
        public GameObject supportArrowIndicator;
        

        [Serializable]
        public enum UniqueTutorialCondition {
            None,
            PlayFirstSupports,
            TrophyExplanation,
            MangoExplanation,
            WarlockAbilityExplanation,
            OpponentsTurn,
            PlayFirstCreature,
            GoToBattlePhase,
            EndBattlePhase,
            DraggingCard,
        }

        /// <summary>
        /// Last message shown, possibly null; compared by reference so the entry animation replays
        /// only when the message changes.
        /// </summary>
        private CardGameTutorialMessage currentMessage;

        /// <summary>
        /// One inspector-set rule. An entry whose uniqueCondition is not None is matched only
        /// through that condition; an entry with None is matched by gameState, by battleState (only
        /// during Battle), by playerTurnOnly and by veryFirstTurn.
        /// </summary>
        [Serializable]
        public class CardGameTutorialMessage {
            public UniqueTutorialCondition uniqueCondition;
            public CardGameManager.CardGameState gameState;
            public CardGameUiManager.CardBattleUiState battleState;
            public bool playerTurnOnly;
            /// <summary>
            /// Entries with this flag are shown only on turn 1 of the island's first battle;
            /// entries without it can appear on any turn.
            /// </summary>
            public bool veryFirstTurn;
            [TextArea] public string message;
        }
        
        private bool showingTips = true;

        private CardGameManager cardGameManager;
        private CardGameUiManager cardGameUiManager;
        private InputManager inputManager;
        private CardBattleManager cardBattleManager;


        private void Awake() {
            cardGameManager = ManagerUtility.GetManager<CardGameManager>();
            cardGameUiManager = ManagerUtility.GetManager<CardGameUiManager>();
            cardBattleManager = ManagerUtility.GetManager<CardBattleManager>();
            inputManager = ManagerUtility.GetManager<InputManager>();
        }

        private void Update() {
            if (inputManager.GetLeftTriggerDown()) {
                ToggleTips();
            }
        }

        /// <summary>
        /// Both must hold: the current map node is a first-battle node and this is the first visit
        /// to the island.
        /// </summary>
        public bool IsFirstBattleOnIsland() { // Returns true if the user is in the very first battle on the island
            return ManagerUtility.GetManager<IslandMapManager>().CurrentNode.FirstBattle && ManagerUtility.GetManager<IslandManager>().firstIslandVisit;
        }

        public void ToggleTips() {
        }

        public void CheckForMessageUpdate() {

            var gameState = cardGameManager.CurrentGameState;
            var battleState = cardGameUiManager.CurrentBattleState;
            var playersTurn = cardGameManager.PlayersTurn;
            var turnNumber = cardGameManager.CurrentTurn;
            // Both arrows are cleared on every call; CheckForUniqueTutorialMessageState switches
            // at most one back on, so an arrow stays visible only while its condition holds.
            creatureArrowIndicator.SetActive(false);
            supportArrowIndicator.SetActive(false);

            var uniqueCondition = CheckForUniqueTutorialMessageState(gameState, battleState, playersTurn, turnNumber);

            var applicableMessages = new List<CardGameTutorialMessage>(tutorialMessages);
            CardGameTutorialMessage messageToShow =null;
            // When a unique condition applies, only an entry with that exact condition can show;
            // if none is configured, messageToShow stays null and the text is cleared rather than
            // falling back to the general rules.
            if (uniqueCondition != null) {
                messageToShow = applicableMessages.FirstOrDefault(m => m.uniqueCondition == uniqueCondition);
            } else {
                var veryFirstTurn = IsFirstBattleOnIsland() && turnNumber == 1;
                // On turn 1 of the island's first battle every entry passes; on any other turn
                // entries flagged veryFirstTurn are dropped.
                applicableMessages = applicableMessages.Where(m => veryFirstTurn || !m.veryFirstTurn).ToList();
                applicableMessages = applicableMessages.Where(m => m.uniqueCondition == UniqueTutorialCondition.None && m.gameState == gameState && (!m.playerTurnOnly || playersTurn)).ToList();
                // Battle UI state is compared only in the Battle game state; in other states an
                // entry's battleState is ignored.
                if (gameState == CardGameManager.CardGameState.Battle) {
                    applicableMessages = applicableMessages.Where(m => m.battleState == battleState).ToList();
                }
                messageToShow = applicableMessages.FirstOrDefault();
            }

            
            

            if (messageToShow != null) {
                // The text is rewritten on every call, but the animation restarts only when a
                // different message is chosen, so repeated checks in the same state do not replay
                // it.
                mainTutorialText.text = LocalisationUtility.GetLocalisation(messageToShow.message);
                if (currentMessage != messageToShow) {
                    tutorialMessageAnimate.ResetAnimation();
                    tutorialMessageAnimate.StartForwardAnimation();
                }
            } else {
                mainTutorialText.text = "";
            }

            // Also stores null, so after a gap with no message, the same message animates again
            // when it returns.
            currentMessage = messageToShow;
            
        }

        /// <summary>
        /// The if/else chain sets priority: the three first-turn prompts, then mango mode, the
        /// ability confirm button, the opponent's turn, the no-available-attacker case, then card
        /// dragging. Returns null when none apply.
        /// </summary>
        private UniqueTutorialCondition? CheckForUniqueTutorialMessageState(CardGameManager.CardGameState gameState, CardGameUiManager.CardBattleUiState battleState, bool playerTurn, int turnNumber) {
            UniqueTutorialCondition? condition =  null;
            bool veryFirstTurn = IsFirstBattleOnIsland() && turnNumber == 1;
            var playersGameState = cardGameManager.playerGameState;

            // Starts true only in the attack-picking state and is cleared as soon as one creature
            // slot holds a card that is not exhausted, so it stays true only when no creature can
            // still attack.
            var creaturePlayedAndNotExhausted = false;
            if(cardGameManager.CurrentGameState == CardGameManager.CardGameState.Battle && cardGameUiManager.CurrentBattleState == CardGameUiManager.CardBattleUiState.WaitingForPlayerToPickAttackingCreature) {
                creaturePlayedAndNotExhausted = true;
                foreach (var creatureCard in cardGameUiManager.playerUiElements.creatureCards.Select(s=>s.GetComponent<PlayingCardHandler>()) ) {
                    if (creatureCard.cardInSpot && creatureCard.exhausted == false) {
                        creaturePlayedAndNotExhausted = false;
                        break;
                    }
                }
            }
            
            // First-turn steps in sequence: no creatures gives PlayFirstCreature, one or more
            // creatures with no supports gives PlayFirstSupports, and any support gives
            // GoToBattlePhase.
            if (veryFirstTurn && playerTurn && gameState == CardGameManager.CardGameState.MainPhase && playersGameState.creatures.Count == 0) {
                condition = UniqueTutorialCondition.PlayFirstCreature;
                creatureArrowIndicator.SetActive(true);
            } else if (veryFirstTurn && playerTurn && gameState == CardGameManager.CardGameState.MainPhase && playersGameState.creatures.Count >= 1 && playersGameState.supports.Count<1) {
                condition = UniqueTutorialCondition.PlayFirstSupports;
                supportArrowIndicator.SetActive(true);
            } else if (veryFirstTurn && playerTurn && gameState == CardGameManager.CardGameState.MainPhase && playersGameState.supports.Count >= 1 ) {
                condition = UniqueTutorialCondition.GoToBattlePhase;
            } else if (ManagerUtility.GetManager<CardGameUiManager>().InMangoMode) {
                condition = UniqueTutorialCondition.MangoExplanation;
            } else if (ManagerUtility.GetManager<CardGameLegendaryAbilityiesManager>().confirmUseAbilityButton.gameObject.activeInHierarchy) {
                condition = UniqueTutorialCondition.WarlockAbilityExplanation;
            } else if (!cardGameManager.PlayersTurn && !cardGameUiManager.PlayerCanInteract) {
                condition = UniqueTutorialCondition.OpponentsTurn;
            } else if (creaturePlayedAndNotExhausted) {
                condition = UniqueTutorialCondition.EndBattlePhase;
            } else if (cardGameUiManager.IsCurrentlyDraggingCard) {
                condition = UniqueTutorialCondition.DraggingCard;
            }

            return condition;
        }

        /// <summary>
        /// Returns the whole deck in draw order, hand first and then the remaining cards. The
        /// passed list is shuffled and emptied of the hand in place, and handSize must not exceed
        /// its count or RemoveRange throws.
        /// </summary>
        public List<PhysicalCard> GetStartingDeckOrder(List<PhysicalCard> deck, int handSize) {
            deck.Shuffle();

            // Every colour is seeded with 0 so the indexing below cannot miss, and ranking
            // includes colours with no cards; such a colour may rank second, and its fudge then
            // finds nothing to swap.
            var colourCounts = new Dictionary<CardColour, int>();
            foreach (var colour in EnumHelper.GetListOfEnumValues<CardColour>()) {
                colourCounts.Add(colour, 0);
            }

            foreach (var card in deck) {
                colourCounts[card.card.colour] += 1;
            }

            var descendingCountOrderedColours = colourCounts.OrderByDescending(c => c.Value);
            var startingHand = deck.Take(handSize).ToList();

            deck.RemoveRange(0, handSize);


            //If first battle on island, fudge the starting hand to hold 3 of the most common colour and 2 of the second most common
            if (IsFirstBattleOnIsland()) {
                var startingColour = descendingCountOrderedColours.First().Key;
                FudgeStartingHandColours(deck, startingColour, startingHand, 3);

                var secondColour = descendingCountOrderedColours.ElementAt(1).Key;
                // The three main-colour cards are set aside so the second fudge cannot swap them
                // out. Example with hand size 5: after the first fudge there are 3 red and 2
                // others; the red are removed, the 2 others become blue where the deck allows, and
                // the red are appended, giving 2 blue and 3 red.
                var mainColourCards = startingHand.Where(c => c.card.colour == startingColour).Take(3).ToList();
                mainColourCards.ForEach(c => startingHand.Remove(c));
                FudgeStartingHandColours(deck, secondColour, startingHand, 2);
                startingHand.AddRange(mainColourCards);
            } else { //If not first battle, fudge so it holds 2 of the most common colour
                var startingColour = descendingCountOrderedColours.First().Key;
                FudgeStartingHandColours(deck, startingColour, startingHand, 2);
            }

            // The deck now holds only the cards not in the hand, so appending it gives the full
            // draw order.
            startingHand.AddRange(deck);
            
            // Compares every ordered pair, so each duplicate pair logs the error twice; the list
            // is still returned.
            for (int i = 0; i < startingHand.Count; i++) {
                for (int j = 0; j < startingHand.Count; j++) {
                    if (j != i && startingHand[i].Equals(startingHand[j])) {
                        Debug.LogError("Duplicate cards in deck!");
                    }
                }
            }
            
            return startingHand;
        }

        /// <summary>
        /// Each outer pass swaps the first non-goal card in the hand with the first goal-colour
        /// card in the deck, putting each at the end of its new list. It stops once the count is
        /// reached or a pass swaps nothing. Example: goal 2, no red in the hand and one red in the
        /// deck: one swap, then the next pass finds no red and the hand ends with 1.
        /// </summary>
        private static void FudgeStartingHandColours(List<PhysicalCard> deck, CardColour goalColour,
            List<PhysicalCard> startingHand, int goalColourCount) {
            while (startingHand.Count(c => c.card.colour == goalColour) < goalColourCount) {
                var swapped = false;
                for (int i = 0; i < startingHand.Count; i++) {
                    var cardInStartingHand = startingHand[i];
                    if (cardInStartingHand.card.colour != goalColour) {
                        
                        PhysicalCard chosenCardInDeck = null;
                        for (int j = 0; j < deck.Count; j ++) {
                            var cardInDeck = deck[j];
                            if (cardInDeck.card.colour == goalColour) {
                                chosenCardInDeck = cardInDeck;
                                break;
                            }
                        }
                        if (chosenCardInDeck != null) {
                            // Adding and removing one card each keeps both list sizes unchanged,
                            // and the break right after the swap keeps the loop from indexing the
                            // changed hand.
                            startingHand.Add(chosenCardInDeck);
                            startingHand.Remove(cardInStartingHand);
                            deck.Add(cardInStartingHand);
                            deck.Remove(chosenCardInDeck);
                            swapped = true;
                            break;
                        }
                        
                    }
                }
                if (!swapped) {
                    break;
                }
            }
        }


        
    }
}
