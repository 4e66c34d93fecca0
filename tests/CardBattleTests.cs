/*
 * Checks how CardBattleManager decides a battle between two cards of set power and ability, and
 * how a support card changes the player's side. Each Battle call makes a fresh data folder and
 * resets the engine with a scene builder that creates only the three managers. It then loads the
 * island scene and selects the player's card, then the opponent's (the false argument). Results
 * are read with GetCurrentBattleResult, and supports are added only after both cards are chosen.
 */
using System;
using System.IO;
using CardGameIsland;
using Player;
using UnityEngine;
using Xunit;

namespace KardboardKings.Tests
{
    // A card battle is won on advantages: one for the ability that counters the other's, one for more power.
    public class CardBattleTests
    {
        // Each ability counters the next: 1 counters 2, 2 counters 3, 3 counters 1; 4 counters none
        static readonly Types.CardAbility One = new Types.CardAbility { id = 1, counterableId = 2 };
        static readonly Types.CardAbility Two = new Types.CardAbility { id = 2, counterableId = 3 };
        static readonly Types.CardAbility Three = new Types.CardAbility { id = 3, counterableId = 1 };
        static readonly Types.CardAbility Four = new Types.CardAbility { id = 4 };

        static Types.PhysicalCard Card(int power, Types.CardAbility ability)
        {
            // Each card gets a new GUID serial number, so no two share one.
            return new Types.PhysicalCard { card = new Types.Card { power = power, ability = ability }, serialNumber = Guid.NewGuid().ToString() };
        }

        // The island's managers; the UI manager is there for the game manager to find, its object off so that its Awake
        // (which needs the whole island) does not run.
        static CardBattleManager Battle(Types.PhysicalCard player, Types.PhysicalCard opponent)
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "kk-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            EngineHost.Reset(dataPath);
            // The builder is set before LoadScene, so loading the scene uses it.
            EngineHost.SceneBuilder = scene =>
            {
                GameObject managers = SceneBuilders.Managers(typeof(CardGameManager), typeof(CardGameUiManager), typeof(CardBattleManager));
                SceneBuilders.Manager<CardGameUiManager>(managers).gameObject.SetActive(false);
            };
            EngineHost.LoadScene("cardGameIsland");
            // The manager is fetched only after the scene is loaded, since the builder creates it.
            var battle = ManagerUtility.GetManager<CardBattleManager>();
            battle.SelectCreatureForCardBattle(player);
            battle.SelectCreatureForCardBattle(opponent, false);
            return battle;
        }

        [Fact]
        public void MorePowerWinsAndEqualPowerDraws()
        {
            Assert.Equal(CardBattleManager.CardBattleResult.PlayerWin, Battle(Card(5, One), Card(3, One)).GetCurrentBattleResult());
            Assert.Equal(CardBattleManager.CardBattleResult.OpponentWin, Battle(Card(3, One), Card(5, One)).GetCurrentBattleResult());
            Assert.Equal(CardBattleManager.CardBattleResult.Draw, Battle(Card(4, One), Card(4, One)).GetCurrentBattleResult());
        }

        [Fact]
        public void CounterWinsAtEqualPowerAndDrawsAgainstMorePower()
        {
            // One counters Two, so at 4 against 4 the player wins, and with the cards swapped the
            // opponent wins. At 3 against 6, One's counter is set against Two's greater power,
            // giving a draw.
            Assert.Equal(CardBattleManager.CardBattleResult.PlayerWin, Battle(Card(4, One), Card(4, Two)).GetCurrentBattleResult());
            Assert.Equal(CardBattleManager.CardBattleResult.OpponentWin, Battle(Card(4, Two), Card(4, One)).GetCurrentBattleResult());
            Assert.Equal(CardBattleManager.CardBattleResult.Draw, Battle(Card(3, One), Card(6, Two)).GetCurrentBattleResult());
        }

        [Fact]
        public void PowerSupportAddsItsPower()
        {
            CardBattleManager battle = Battle(Card(3, One), Card(5, One));
            // The support adds its 3 to the player's 3 for 6, beating the opponent's 5, while its
            // ability Three is not taken.
            battle.AddSupportToBattle(Card(3, Three), CardBattleManager.CardBattleSupportType.AddPower);

            Assert.Equal(6, battle.PlayerBattleState.GetCurrentPower());
            Assert.Equal(One.id, battle.PlayerBattleState.GetCurrentAbility().id);
            Assert.Equal(CardBattleManager.CardBattleResult.PlayerWin, battle.GetCurrentBattleResult());
        }

        [Fact]
        public void AbilitySupportReplacesTheAbility()
        {
            // The opponent's Three counters the player's One; taking Four from a support leaves nothing countered
            CardBattleManager battle = Battle(Card(4, One), Card(4, Three));
            Assert.Equal(CardBattleManager.CardBattleResult.OpponentWin, battle.GetCurrentBattleResult());
            // Only the support's ability Four replaces One; its power 2 is not added.
            battle.AddSupportToBattle(Card(2, Four), CardBattleManager.CardBattleSupportType.TakeAbility);

            Assert.Equal(Four.id, battle.PlayerBattleState.GetCurrentAbility().id);
            Assert.Equal(4, battle.PlayerBattleState.GetCurrentPower());
            Assert.Equal(CardBattleManager.CardBattleResult.Draw, battle.GetCurrentBattleResult());
        }
    }
}
