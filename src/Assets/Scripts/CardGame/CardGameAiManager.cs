/*
 * Plays the computer opponent's turn in the card game, mostly on timers so that its actions appear
 * paced. HandleCardGamePhase is the entry point for each phase. In the main phase it scores hand
 * cards with PossibleCreatureToPlay and PossibleSupportToPlay, plans which cards to place, then
 * schedules the plays and the phase change. In the battle phase it scores every pairing of an
 * unexhausted AI creature with a human creature using BattleMatchUp, and picks a pairing through
 * the UI. SelectSupportToReveal simulates battle states to decide which support to reveal. The
 * manager references cached in Awake are shared by all of these, and the thinking indicator is
 * shown while delayed actions are pending.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CardGameIsland
{
    public class CardGameAiManager : MonoBehaviour
    {
        /// <summary>
        /// Shown while the opponent deliberates or has timed plays pending; it is switched only
        /// through ToggleThinkingIndicator.
        /// </summary>
        public GameObject opponentThinkingIndicator;
        private CardGameManager manager;
        private CardBattleManager battleManager;

        /// <summary>
        /// Every handler below uses these cached references, so they need Awake to have run before
        /// any phase is handed over.
        /// </summary>
        private void Awake()
        {
            manager = ManagerUtility.GetManager<CardGameManager>();
            battleManager = ManagerUtility.GetManager<CardBattleManager>();
        }
        
        public void HandleCardGamePhase(CardGameManager.CardGameState toHandle)
        {
            // Each phase reaction starts after a random 0.4 to 0.7 second pause. States other than
            // the three cases are ignored, so nothing here advances the game for them.
            TimerUtility.AddTimer(
                RandomUtility.Range(0.4f, 0.7f),
                () =>
                {
                    switch (toHandle)
                    {
                        case CardGameManager.CardGameState.MainPhase:
                            HandleMainPhase();
                            break;
                        case CardGameManager.CardGameState.Battle:
                            HandleBattlePhase();
                            break;
                        case CardGameManager.CardGameState.EndPhase:
                            HandleEndPhase();
                            break;
                    }
                });
        }

        private void HandleMainPhase()
        {
            // Works on copies, so planning can remove cards from the hand and add planned cards to
            // the rows without touching the live state. The real plays happen later through the
            // manager.
            List<Types.PhysicalCard> hand = new List<Types.PhysicalCard>(manager.opponentGameState.hand);
            List<Types.PhysicalCard> supports = new List<Types.PhysicalCard>(manager.opponentGameState.supports);
            List<Types.PhysicalCard> creatures = new List<Types.PhysicalCard>(manager.opponentGameState.creatures);
            List<Types.PhysicalCard> playerCreatures = new List<Types.PhysicalCard>(manager.playerGameState.creatures);

            List<Types.PhysicalCard> creaturesToPlay = new List<Types.PhysicalCard>();
            List<Types.PhysicalCard> supportsToPlay = new List<Types.PhysicalCard>();

            // This is the number of creatures already on the AI's board. The limit checks below
            // add planned creatures to it.
            int nextOpenCreatures = manager.opponentGameState.creatures.Count;
            // The random counts are truncated to whole numbers before use.
            int nCreaturesToTryAndPlay = (int) RandomUtility.Range(1f, 3f);
            int nSupportsToTryAndPlay = (int) RandomUtility.Range(1f, 3f);

            // Raises the creature attempt count until attempts plus existing creatures reach at
            // least three. With an empty board and a roll of 1 it becomes 3; with two creatures
            // already out, a roll of 1 stays 1. The play-area limit still caps the real number.
            for (; nCreaturesToTryAndPlay + nextOpenCreatures <= 2;)
                nCreaturesToTryAndPlay++;
            
            float nextDelay = RandomUtility.Range(1.5f, 3.0f);

            // These lists hold the board as it will look after the planned plays, so each later
            // choice is scored against the earlier ones.
            List<Types.PhysicalCard> creaturesAfterPlacing = new List<Types.PhysicalCard>(creatures);
            List<Types.PhysicalCard> supportsAfterPlacing = new List<Types.PhysicalCard>(supports);

            // Get creatures to play
            for (int i = 0; i < nCreaturesToTryAndPlay; i++)
            {
                if (hand.Count < 1)
                    break;
            
                // Stops once existing plus planned creatures would fill the row.
                if (nextOpenCreatures + creaturesToPlay.Count >= CardGameManager.playAreaLimit)
                    break;

                // Picks the best-scoring card from what is left of the hand. The count check above
                // matters, because SelectCreatureToPlay calls First and would throw on an empty
                // hand.
                Types.PhysicalCard creature = SelectCreatureToPlay(hand, supportsAfterPlacing, creaturesAfterPlacing, playerCreatures);
                hand.Remove(creature);
                creaturesAfterPlacing.Add(creature);
                creaturesToPlay.Add(creature);
            }

            // Get supports to play
            for (int i = 0; i < nSupportsToTryAndPlay; i++)
            {
                if (hand.Count < 1)
                    break;

                // The support row limit counts supports already on the board plus those planned
                // this turn.
                if (supports.Count + supportsToPlay.Count >= CardGameManager.playAreaLimit)
                    break;
                
                Types.PhysicalCard support = SelectSupportToPlay(hand, supportsAfterPlacing, creaturesAfterPlacing, playerCreatures);
                hand.Remove(support);
                supportsAfterPlacing.Add(support);
                supportsToPlay.Add(support);
            }
            
            supportsAfterPlacing.AddRange(supportsToPlay);

            // Are there creatures that we're going to play types for that don't already have supports of the right type?
            foreach (Types.PhysicalCard creature in creaturesAfterPlacing)
            {
                if (!supportsAfterPlacing.Any(s => ManagerUtility.GetManager<CardGameManager>().SupportIsLegitimateForCreature(creature, s)))
                {
                    // Find a support of the right type in the hand.
                    for (int i = hand.Count - 1; i >= 0; i--)
                    {
                        Types.PhysicalCard supportToCheck = hand[i];
                        if (supports.Count + supportsToPlay.Count < CardGameManager.playAreaLimit &&
                            ManagerUtility.GetManager<CardGameManager>().SupportIsLegitimateForCreature(creature, supportToCheck))
                        {
                            hand.Remove(supportToCheck);
                            supportsToPlay.Add(supportToCheck);
                            supportsAfterPlacing.Add(supportToCheck);
                            break;
                        }
                    }
                }
            }
            
            // The indicator stays on until the final timer below turns it off.
            ToggleThinkingIndicator(true);
            
            // Now, play the cards!
            foreach (Types.PhysicalCard creatureToPlay in creaturesToPlay)
            {
                // Each timer is scheduled from now, so the growing nextDelay keeps the plays in
                // order: creatures first, then supports. For example, a start of 2.0 with random
                // factors 1.0 and 1.25 gives plays at 2.0, 2.8 and 3.8 seconds. This passes false,
                // while the drop area passes true for the human's drops.
                TimerUtility.AddTimer(
                    nextDelay,
                    () => manager.PlayCardToCreatures(false, creatureToPlay));
                
                // Each gap is 0.8 times a factor from 0.6 to 1.8, so 0.48 to 1.44 seconds.
                nextDelay += 0.8f * RandomUtility.Range(0.6f, 1.8f);
            }
            
            foreach (Types.PhysicalCard supportToPlay in supportsToPlay)
            {
                TimerUtility.AddTimer(
                    nextDelay,
                    () => manager.PlayCardToSupport(false, supportToPlay));
                
                nextDelay += 0.8f * RandomUtility.Range(0.6f, 1.8f);
            }
            
            // Runs after the last scheduled play, so the phase advances only once every planned
            // card has been placed.
            TimerUtility.AddTimer(
                nextDelay,
                () =>
                {
                    ToggleThinkingIndicator(false);
                    GoToNextPhase();
                });
        }

        /// <summary>
        /// Scores every hand card as a support and returns the highest. OrderByDescending is
        /// stable, so a tie goes to the earliest card in the hand.
        /// </summary>
        private static Types.PhysicalCard SelectSupportToPlay(List<Types.PhysicalCard> hand, List<Types.PhysicalCard> supports, List<Types.PhysicalCard> creatures, List<Types.PhysicalCard> opponentCreatures)
        {
            List<PossibleSupportToPlay> options = new List<PossibleSupportToPlay>();

            foreach (Types.PhysicalCard cardToPlay in hand)
            {
                options.Add(new PossibleSupportToPlay(cardToPlay, supports, creatures, opponentCreatures, ManagerUtility.GetManager<CardGameManager>().CurrentModifierAbility, ManagerUtility.GetManager<CardGameManager>().currentModifierAmount));
            }

            options = options.OrderByDescending(c => c.GetScore()).ToList();

            return options.First().card;
        }

        /// <summary>
        /// Holds one candidate with the planned board it would join. Here creatures is the AI's
        /// board, including creatures planned this turn, and opponentCreatures is the human
        /// player's board.
        /// </summary>
        public class PossibleSupportToPlay
        {
            public Types.PhysicalCard card;
            public List<Types.PhysicalCard> supports;
            public List<Types.PhysicalCard> creatures;
            public List<Types.PhysicalCard> opponentCreatures;
            public Types.CardAbility currentModifierAbility;
            public int currentModifierAmount;

            const float powerFactor = 0.2f;
            
            const float matchedCreatureColourBonus = 2.0f;
            const float uniqueAbilityBonus = 0.5f;
            const float uniqueCounteringAbilityBonus = 0.5f;
            
            public PossibleSupportToPlay(Types.PhysicalCard card, List<Types.PhysicalCard> supports, List<Types.PhysicalCard> creatures, List<Types.PhysicalCard> opponentCreatures, Types.CardAbility currentModifierAbility, int currentModifierAmount)
            {
                this.card = card;
                this.supports = supports;
                this.creatures = creatures;
                this.opponentCreatures = opponentCreatures;
                this.currentModifierAbility = currentModifierAbility;
                this.currentModifierAmount = currentModifierAmount;
            }

            public float GetScore()
            {
                // Power times 0.2, then +2 for each same-coloured AI creature, a further +0.5 if
                // that creature's ability differs, and +0.5 per human creature countered by this
                // ability. Example: power 5 gives 1.0; one such creature and one countered human
                // creature add 2 + 0.5 + 0.5, for 4.0.
                float score = ManagerUtility.GetManager<CardGameManager>().GetCardPower(card.card) * powerFactor;

                foreach (Types.PhysicalCard creature in creatures)
                {
                    if (creature.card.colour == card.card.colour)
                    {
                        score += matchedCreatureColourBonus;

                        if (creature.card.ability.id != card.card.ability.id)
                        {
                            score += uniqueAbilityBonus;

                            // Nested inside the creature loop, so the countering bonus repeats for
                            // each matching creature.
                            foreach (Types.PhysicalCard opponentCreature in opponentCreatures)
                            {
                                if (opponentCreature.card.ability.counteredById == card.card.ability.id)
                                {
                                    score += uniqueCounteringAbilityBonus;
                                }
                            }
                        }
                    }
                }

                return score;
            }
        }

        /// <summary>
        /// Works like SelectSupportToPlay, but also passes the remaining hand so that colour
        /// matches in it count.
        /// </summary>
        private static Types.PhysicalCard SelectCreatureToPlay(List<Types.PhysicalCard> hand, List<Types.PhysicalCard> supports, List<Types.PhysicalCard> creatures, List<Types.PhysicalCard> opponentCreatures)
        {
            List<PossibleCreatureToPlay> options = new List<PossibleCreatureToPlay>();

            foreach (Types.PhysicalCard cardToPlay in hand)
            {
                options.Add(new PossibleCreatureToPlay(cardToPlay, supports, creatures, opponentCreatures, hand, ManagerUtility.GetManager<CardGameManager>().CurrentModifierAbility, ManagerUtility.GetManager<CardGameManager>().currentModifierAmount));
            }

            options = options.OrderByDescending(c => c.GetScore()).ToList();

            return options.First().card;
        }

        public class PossibleCreatureToPlay
        {
            public Types.PhysicalCard card;
            public List<Types.PhysicalCard> supports;
            public List<Types.PhysicalCard> creatures;
            public List<Types.PhysicalCard> opponentCreatures;
            public List<Types.PhysicalCard> hand;
            public Types.CardAbility currentModifierAbility;
            public int currentModifierAmount;

            const float matchingHandBonus = 0.5f;
            const float powerFactor = 0.1f;
            
            const float matchingSupportBonus = 1.0f;
            const float matchingSupportUniqueAbilityBonus = 0.5f;

            const float matchingExistingColouredCreatureLoss = -2f;

            const float counteringOpponentsAbilityBonus = 0.75f;
            
            public PossibleCreatureToPlay(Types.PhysicalCard card, List<Types.PhysicalCard> supports, List<Types.PhysicalCard> creatures, List<Types.PhysicalCard> opponentCreatures, List<Types.PhysicalCard> hand, Types.CardAbility currentModifierAbility, int currentModifierAmount)
            {
                this.card = card;
                this.supports = supports;
                this.creatures = creatures;
                this.opponentCreatures = opponentCreatures;
                this.hand = hand;
                this.currentModifierAbility = currentModifierAbility;
                this.currentModifierAmount = currentModifierAmount;
            }

            public float GetScore()
            {
                // Example: power 10 gives 1.0; two other blue cards in hand add 1.0; one blue
                // support with a different ability adds 1.5; one blue creature already out takes
                // 2. The total is 1.5.
                float score = ManagerUtility.GetManager<CardGameManager>().GetCardPower(card.card) * powerFactor;

                foreach (Types.PhysicalCard handCard in hand)
                {
                    // The Equals check keeps the candidate from matching itself.
                    if (!handCard.Equals(card) && handCard.card.colour == card.card.colour)
                        score += matchingHandBonus;
                }

                foreach (Types.PhysicalCard support in supports)
                {
                    if (support.card.colour == card.card.colour)
                    {
                        score += matchingSupportBonus;

                        if (support.card.ability.id != card.card.ability.id)
                            score += matchingSupportUniqueAbilityBonus;
                    }
                }

                // Penalises repeating a colour already on the AI's board, including picks made
                // earlier this turn, so choices spread across colours.
                foreach (Types.PhysicalCard playerCreature in creatures)
                {
                    if (playerCreature.card.colour == card.card.colour)
                        score += matchingExistingColouredCreatureLoss;
                }

                // In this loop opponentCreatures means the human player's creatures.
                foreach (Types.PhysicalCard playerCreature in opponentCreatures)
                {
                    if (playerCreature.card.ability.counteredById == card.card.ability.id)
                        score += counteringOpponentsAbilityBonus;
                }
                
                return score;
            }
        }
        
        /// <summary>
        /// Decides which opponent support, if any, to reveal in the current battle, after a pause
        /// whose length depends on what can still be revealed.
        /// </summary>
        public void SelectSupportToReveal()
        {
            ToggleThinkingIndicator(true);
            float delay = RandomUtility.Range(2.0f, 3.0f);
            // With no supports at all, the pause is shortened to 1 second.
            if (manager.opponentGameState.supports.Count == 0)
                delay = 1.0f;

            // If no opponent support slot holds an unrevealed card, the pause drops to 0.1
            // seconds, overriding both settings above.
            if (!ManagerUtility.GetManager<CardGameUiManager>().opponentUiElements.supportCards.Any(c =>
                c.GetComponentInChildren<PlayingCardHandler>().cardInSpot &&
                !c.GetComponentInChildren<PlayingCardHandler>().revealed))
                delay = 0.1f;

            TimerUtility.AddTimer(
                delay,
                () =>
                {
                    ToggleThinkingIndicator(false);
                    
                    CardBattleManager.CardBattleSupport toReveal = null;
                    // Candidates must be legitimate for the battling creature and must not already
                    // be among this battle's played supports.
                    List<Types.PhysicalCard> possibleSupports = manager.opponentGameState.supports
                        .Where(potentialSupport => ManagerUtility.GetManager<CardGameManager>().SupportIsLegitimateForCreature(battleManager.OpponentBattleState.creature, potentialSupport) && 
                                                   !battleManager.OpponentBattleState.supports.Any(playedSupport => playedSupport.cardToUse.Equals(potentialSupport)))
                        .ToList();
                    
                    if (possibleSupports != null)
                    {
                        foreach (Types.PhysicalCard support in possibleSupports)
                        {
                            // The candidate's type is decided against the live battle state.
                            toReveal = GetSupportTypeFromCard(support, battleManager.OpponentBattleState);
                            
                            // Builds a hypothetical state from the supports already played, this
                            // candidate, and then every other candidate, each typed against the
                            // growing hypothetical state.
                            CardBattleManager.CardBattleState battleStateWithThisSupport = new CardBattleManager.CardBattleState(battleManager.OpponentBattleState.creature, new List<CardBattleManager.CardBattleSupport>());
                            battleStateWithThisSupport.supports.AddRange(battleManager.OpponentBattleState.supports);
                            battleStateWithThisSupport.supports.Add(toReveal);
                            
                            List<Types.PhysicalCard> possibleToUse = possibleSupports.Where(s => !s.Equals(support)).ToList();
                            
                            while (possibleToUse != null && possibleToUse.Count > 0)
                            {
                                Types.PhysicalCard nextSupport = possibleToUse.First();
                                possibleToUse.Remove(nextSupport);
                                CardBattleManager.CardBattleSupport supportToAdd = GetSupportTypeFromCard(nextSupport, battleStateWithThisSupport);
                                
                                battleStateWithThisSupport.supports.Add(supportToAdd);
                            }
                            
                            // The margin is the opponent's advantage minus the player's. Example:
                            // now 1 − 2 = −1; if the simulation gives 3 − 2 = 1, the candidate
                            // passes the check below.
                            int currentAdvantage = battleManager.OpponentBattleState.GetCurrentAdvantage(battleManager.PlayerBattleState) - battleManager.PlayerBattleState.GetCurrentAdvantage(battleManager.OpponentBattleState);
                            int advantageWithSupport = battleStateWithThisSupport.GetCurrentAdvantage(battleManager.PlayerBattleState) - battleManager.PlayerBattleState.GetCurrentAdvantage(battleStateWithThisSupport);

                            // A candidate is dropped unless it strictly improves the margin and
                            // leaves it at zero or more. The first candidate kept ends the search.
                            if (advantageWithSupport <= currentAdvantage || advantageWithSupport < 0)
                                toReveal = null;
                            
                            if (toReveal != null)
                                break;
                        }
                    }
                    
                    // Receives null when no candidate was kept.
                    ManagerUtility.GetManager<CardGameUiManager>().OpponentSupportSelected(toReveal);
                });
        }

        /// <summary>
        /// Defaults to AddPower. A support that shares the state's current ability always stays
        /// AddPower. Otherwise either condition below switches it to TakeAbility.
        /// </summary>
        private CardBattleManager.CardBattleSupport GetSupportTypeFromCard(Types.PhysicalCard support, CardBattleManager.CardBattleState currentBattleState)
        {
            CardBattleManager.CardBattleSupport battleSupport = new CardBattleManager.CardBattleSupport
            {
                cardToUse = support,
                supportType = CardBattleManager.CardBattleSupportType.AddPower
            };

            if (support.card.ability.id != currentBattleState.GetCurrentAbility().id)
            {
                if (support.card.ability.counterableId == battleManager.PlayerBattleState.GetCurrentAbility().id)
                    battleSupport.supportType = CardBattleManager.CardBattleSupportType.TakeAbility;

                if (currentBattleState.GetCurrentAbility().counteredById == battleManager.PlayerBattleState.GetCurrentAbility().id)
                    battleSupport.supportType = CardBattleManager.CardBattleSupportType.TakeAbility;
            }

            return battleSupport;
        }

        /// <summary>
        /// Scores one pairing of an AI creature against a human creature, together with the AI
        /// supports legitimate for that creature.
        /// </summary>
        public class BattleMatchUp
        {
            const float baseAdvantagesFactor = 1.0f;
            const float uniqueAbilitySupportBonus = 0.3f;
            const float powerSupportFactor = 0.15f;
            const float counteringSupportBonus = 0.5f;

            const float nPlayerSupportsFactor = -0.15f;
            
            public Types.PhysicalCard aiCreature;
            public Types.PhysicalCard playerCreature;
            public int nPlayerSupports;
            public int nBaseAdvantages;
            public List<Types.PhysicalCard> possibleAiSupports = new List<Types.PhysicalCard>();

            /// <summary>
            /// Returns true if the AI creature beats the player's bare creature alone or in any
            /// support scenario. In every scenario the player's side has no supports.
            /// </summary>
            public bool CanPotentiallyWin()
            {
                CardBattleManager.CardBattleState aiState = new CardBattleManager.CardBattleState(aiCreature, new List<CardBattleManager.CardBattleSupport>());
                CardBattleManager.CardBattleState playerState =
                    new CardBattleManager.CardBattleState(playerCreature, new List<CardBattleManager.CardBattleSupport>());

                // A strict comparison, so a tie does not count as a win.
                if (aiState.GetCurrentAdvantage(playerState) > playerState.GetCurrentAdvantage(aiState))
                    return true;

                List<CardBattleManager.CardBattleSupport> possibleBattleSupports = new List<CardBattleManager.CardBattleSupport>();
                List<List<CardBattleManager.CardBattleSupport>> possibleBattleStates = new List<List<CardBattleManager.CardBattleSupport>>();

                foreach (Types.PhysicalCard possibleCardSupport in possibleAiSupports)
                {
                    possibleBattleSupports.Add(new CardBattleManager.CardBattleSupport {cardToUse = possibleCardSupport, supportType = CardBattleManager.CardBattleSupportType.AddPower});
                    // Every support can add power. A TakeAbility option is added only if its
                    // ability is a different object from the creature's ability, compared by
                    // reference rather than by id.
                    if (!ReferenceEquals(possibleCardSupport.card.ability, aiCreature.card.ability))
                        possibleBattleSupports.Add(new CardBattleManager.CardBattleSupport {cardToUse = possibleCardSupport, supportType = CardBattleManager.CardBattleSupportType.TakeAbility});
                }

                List<CardBattleManager.CardBattleSupport> powerSupports = possibleBattleSupports
                    .Where(s => s.supportType == CardBattleManager.CardBattleSupportType.AddPower).ToList();
                
                // The first scenario uses every support as power.
                possibleBattleStates.Add(possibleBattleSupports.Where(s => s.supportType == CardBattleManager.CardBattleSupportType.AddPower).ToList());

                // Each TakeAbility option makes one more scenario, with the other cards added as
                // power, so at most one ability is taken per scenario.
                foreach (CardBattleManager.CardBattleSupport possibleBattleSupport in possibleBattleSupports)
                {
                    if (possibleBattleSupport.supportType == CardBattleManager.CardBattleSupportType.TakeAbility)
                    {
                        List<CardBattleManager.CardBattleSupport> newBattleState = new List<CardBattleManager.CardBattleSupport>();
                        newBattleState.Add(possibleBattleSupport);
                        newBattleState.AddRange(powerSupports.Where(s => !s.cardToUse.Equals(possibleBattleSupport.cardToUse)));
                        possibleBattleStates.Add(newBattleState);
                    }
                }

                foreach (List<CardBattleManager.CardBattleSupport> battleState in possibleBattleStates)
                {
                    CardBattleManager.CardBattleState possibleState = new CardBattleManager.CardBattleState(aiCreature, battleState);

                    if (possibleState.GetCurrentAdvantage(playerState) > playerState.GetCurrentAdvantage(possibleState))
                        return true;
                }

                return false;
            }

            public float GetScore()
            {
                // Example: one base advantage and two human supports give 1 − 0.3 = 0.7. One
                // power-4 support whose ability differs and counters the human creature adds 0.3 +
                // 0.5 + 0.6, for 2.1.
                float score = nBaseAdvantages * baseAdvantagesFactor;

                // The human's whole support row counts, not just supports fitting that creature.
                score += nPlayerSupports * nPlayerSupportsFactor;

                foreach (Types.PhysicalCard possibleSupport in possibleAiSupports)
                {
                    if (possibleSupport.card.ability.id != aiCreature.card.ability.id)
                    {
                        score += uniqueAbilitySupportBonus;
                        if (possibleSupport.card.ability.id == playerCreature.card.ability.counteredById)
                            score += counteringSupportBonus;
                    }

                    score += ManagerUtility.GetManager<CardGameManager>().GetCardPower(possibleSupport.card) * powerSupportFactor;
                }

                return score;
            }
        }

        private void HandleBattlePhase()
        {
            SelectCreatureForBattle();
        }

        /// <summary>
        /// Builds a matchup for every pairing of an unexhausted AI creature with a human creature.
        /// If either side has none, nothing is built and the phase moves on.
        /// </summary>
        public void SelectCreatureForBattle()
        {
            CardGameManager.PlayerCardGameState aiState = manager.opponentGameState;
            CardGameManager.PlayerCardGameState playerState = manager.playerGameState;
            List<PlayingCardHandler> handlers = ManagerUtility.GetManager<CardGameUiManager>().GetAllPlayedCards();

            List<BattleMatchUp> possibleMatchUps = new List<BattleMatchUp>();
            
            foreach (Types.PhysicalCard aiCreature in aiState.creatures)
            {
                // Creatures whose played card is exhausted cannot battle.
                if (handlers.FirstOrDefault(c => c.cardInSpot && c.card.Equals(aiCreature)).exhausted)
                    continue;
                
                foreach (Types.PhysicalCard playerCreature in playerState.creatures)
                {
                    CardBattleManager.CardBattleState baseStateAi = new CardBattleManager.CardBattleState { creature = aiCreature };
                    CardBattleManager.CardBattleState basePlayer =
                        new CardBattleManager.CardBattleState {creature = playerCreature};

                    // The base advantage is taken from states holding only the creatures.
                    BattleMatchUp matchUp = new BattleMatchUp { aiCreature = aiCreature, playerCreature = playerCreature, possibleAiSupports = new List<Types.PhysicalCard>(), nBaseAdvantages = baseStateAi.GetCurrentAdvantage(basePlayer), nPlayerSupports = playerState.supports.Count};
                    matchUp.possibleAiSupports.AddRange(aiState.supports.FindAll(support => manager.SupportIsLegitimateForCreature(matchUp.aiCreature, support)));

                    possibleMatchUps.Add(matchUp);
                }
            }

            // Pairings the AI cannot win in any simulated scenario are discarded before scoring.
            possibleMatchUps = possibleMatchUps.Where(p => p.CanPotentiallyWin()).ToList();
            
            if (possibleMatchUps.Count == 0)
            {
                GoToNextPhase();
                return;
            }

            BattleMatchUp bestMatchUp = possibleMatchUps.OrderByDescending(m => m.GetScore()).First();

            // Attacks only when the best score reaches 0.8; otherwise the battle is skipped.
            if (bestMatchUp.GetScore() >= 0.8f)
            {
                float delay = RandomUtility.Range(1.8f, 3.5f);
                
                ToggleThinkingIndicator(true);
                // Selects the AI creature and, one second later, the human creature, as two
                // separate selections. This branch does not call GoToNextPhase.
                TimerUtility.AddTimer(
                    delay,
                    () =>
                    {
                        ToggleThinkingIndicator(false);
                        ManagerUtility.GetManager<CardGameUiManager>().CardSelected(handlers.FirstOrDefault(c => c.cardInSpot && c.card.Equals(bestMatchUp.aiCreature)));
                    });
                TimerUtility.AddTimer(
                    delay + 1.0f,
                    () =>
                    {
                        ManagerUtility.GetManager<CardGameUiManager>().CardSelected(handlers.FirstOrDefault(c => c.cardInSpot && c.card.Equals(bestMatchUp.playerCreature)));
                    });
            }
            else
            {
                GoToNextPhase();
            }
        }

        private void HandleEndPhase()
        {
            // Drawing happens before the phase change is scheduled.
            manager.DrawCardsForEndPhase();
            GoToNextPhase();
        }

        /// <summary>
        /// Every handler leaves its phase through this half-second delay.
        /// </summary>
        private void GoToNextPhase()
        {
            TimerUtility.AddTimer(
                0.5f,
                () => manager.NextGameState());
        }

        public void ToggleThinkingIndicator(bool toggle)
        {
            opponentThinkingIndicator.SetActive(toggle);
        }
    }
}
