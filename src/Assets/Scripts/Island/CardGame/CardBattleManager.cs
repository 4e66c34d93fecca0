/*
 * Decides a one-on-one card battle between a player creature and an opponent creature.
 * SelectCreatureForCardBattle builds a fresh CardBattleState for one side, AddSupportToBattle adds
 * supports to the player side, and GetCurrentBattleResult compares both sides' advantages. Each
 * state works out its ability, power and advantage again on every call, from its creature, its
 * supports and the CardGameManager's current arena modifier, so nothing is cached. Both sides must
 * be selected before a result is asked for.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CardGameIsland
{
    public class CardBattleManager : MonoBehaviour
    {
        public enum CardBattleSupportType
        {
            AddPower,
            TakeAbility
        }

        public enum CardBattleResult
        {
            PlayerWin,
            OpponentWin,
            Draw
        }

        /// <summary>
        /// One support card played into a battle, either adding its power or lending its ability.
        /// </summary>
        public class CardBattleSupport
        {
            public Types.PhysicalCard cardToUse;
            public CardBattleSupportType supportType;
        }

        public class CardBattleState
        {
            public Types.PhysicalCard creature;
            public List<CardBattleSupport> supports = new List<CardBattleSupport>();

            public CardBattleState()
            {
            }

            public CardBattleState(Types.PhysicalCard creature, List<CardBattleSupport> supports)
            {
                this.creature = creature;
                this.supports = supports;
            }

            // The last support played for its ability replaces the creature's ability
            public Types.CardAbility GetCurrentAbility()
            {
                // LastOrDefault means the most recent TakeAbility support wins; with none, the
                // creature's own ability stands.
                CardBattleSupport abilitySupport = supports.LastOrDefault(s => s.supportType == CardBattleSupportType.TakeAbility);
                return abilitySupport != null ? abilitySupport.cardToUse.card.ability : creature.card.ability;
            }

            // The arena bonus follows the current ability; supports played for power add their own power
            public int GetCurrentPower()
            {
                CardGameManager cardGameManager = ManagerUtility.GetManager<CardGameManager>();

                int power = creature.card.power;
                // With no modifier ability set, the ?. gives null, the comparison fails and no
                // bonus applies.
                if (cardGameManager.CurrentModifierAbility?.id == GetCurrentAbility().id)
                {
                    power += cardGameManager.currentModifierAmount;
                    // The floor of 1 applies only to the modified power: power 2 with a modifier
                    // of -3 becomes -1, then 1. Supports are added afterwards, so they can raise
                    // it further.
                    power = power <= 1 ? 1 : power;
                }

                foreach (CardBattleSupport support in supports.Where(s => s.supportType == CardBattleSupportType.AddPower))
                {
                    // A support's power comes from CardGameManager.GetCardPower rather than from
                    // the card's power field.
                    power += cardGameManager.GetCardPower(support.cardToUse.card);
                }

                return power;
            }

            // One advantage for an ability that counters the other's ability, one for more power
            public int GetCurrentAdvantage(CardBattleState other)
            {
                // The result ranges from 0 to 2, and equal power gives neither side the power
                // point.
                int advantage = 0;

                if (GetCurrentAbility().counterableId == other.GetCurrentAbility().id)
                {
                    advantage++;
                }

                if (GetCurrentPower() > other.GetCurrentPower())
                {
                    advantage++;
                }

                return advantage;
            }
        }

        public CardBattleState PlayerBattleState { get; private set; }
        public CardBattleState OpponentBattleState { get; private set; }

        public void SelectCreatureForCardBattle(Types.PhysicalCard creature, bool player = true)
        {
            if (player)
            {
                // Selecting a side again discards its supports and starts that side over with an
                // empty list.
                PlayerBattleState = new CardBattleState(creature, new List<CardBattleSupport>());
            }
            else
            {
                OpponentBattleState = new CardBattleState(creature, new List<CardBattleSupport>());
            }
        }

        public void AddSupportToBattle(Types.PhysicalCard support, CardBattleSupportType supportType)
        {
            // Only the player side gains supports, so PlayerBattleState must already be selected.
            PlayerBattleState.supports.Add(new CardBattleSupport
            {
                cardToUse = support,
                supportType = supportType
            });
        }

        public CardBattleResult GetCurrentBattleResult()
        {
            // Example: the player's ability counters the opponent's and the powers are 5 against
            // 7, so each side gets 1 advantage and the result is Draw.
            int playerAdvantage = PlayerBattleState.GetCurrentAdvantage(OpponentBattleState);
            int opponentAdvantage = OpponentBattleState.GetCurrentAdvantage(PlayerBattleState);

            if (playerAdvantage > opponentAdvantage)
            {
                return CardBattleResult.PlayerWin;
            }

            if (opponentAdvantage > playerAdvantage)
            {
                return CardBattleResult.OpponentWin;
            }

            return CardBattleResult.Draw;
        }
    }
}
