/*
 * Checks core battle rules, each in its own fresh TestBattle: per-target-type damage, splash on a
 * damage death, tower and castle scoring that ends the battle, refusing a spell that is not in
 * hand, and the seeded random generator. Each test advances the simulation with RunFrames before
 * acting, then calls the game code directly and compares life, mana or context fields with values
 * recorded beforehand.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests
{
    /// <summary>
    /// The rules a battle rests on, on units spawned from the rules data into a TestBattle. Units
    /// of the two sides are kept out of each other's and the towers' reach, so only the calls
    /// under test change them. Spawned units enter play over 500 ms, hence the 12 frames run
    /// before each call.
    /// </summary>
    public class BattleRulesTests
    {
        /// <summary>
        /// This is an empty action list, so frames run through RunFrames queue no player actions
        /// and only the simulation itself moves.
        /// </summary>
        private static readonly List<List<GameAction>> noActions = new List<List<GameAction>>();

        private static void RunFrames(TestBattle battle, int frames)
        {
            // Run takes an absolute end frame, so the requested count is added to the current
            // SimulationFrame.
            battle.Run(noActions, battle.context.lockstepSimulation.SimulationFrame + frames);
        }

        /// <summary>
        /// Replaces all three damage modifiers with fixed values, so each target type's result can
        /// be told apart from the others.
        /// </summary>
        private static void SetDamage(Unit unit, long damage, long damageVsBuilding, long damageVsTitan)
        {
            unit.unitStatsModifier.damageStat.damage = new LongModifier(damage);
            unit.unitStatsModifier.damageStat.damageVsBuilding = new LongModifier(damageVsBuilding);
            unit.unitStatsModifier.damageStat.damageVsTitan = new LongModifier(damageVsTitan);
        }

        [Fact]
        public void BuildingsAndTitansTakeTheirOwnDamageValue()
        {
            TestBattle battle = new TestBattle(3);
            Unit attacker = battle.Spawn(0, UnitId.Swordsman, -5000, -30000);
            Unit troop = battle.Spawn(1, UnitId.Swordsman, 5000, 30000);
            Unit titan = battle.Spawn(1, UnitId.SiegeGolem, 0, 35000);
            Unit tower = battle.context.blueForeTowerUnit;
            RunFrames(battle, 12);
            SetDamage(attacker, 1000, 2000, 3000);
            // Lives are read after the warm-up frames, so the assertions measure only the three
            // damage calls.
            long[] before = { troop.unitLife.currentLife, tower.unitLife.currentLife, titan.unitLife.currentLife };

            SimpleDamage.ApplyDamageBasedOnTargetType(attacker, troop);
            SimpleDamage.ApplyDamageBasedOnTargetType(attacker, tower);
            SimpleDamage.ApplyDamageBasedOnTargetType(attacker, titan);

            // The distinct 1000, 2000 and 3000 values show which damage field each target type
            // used.
            Assert.Equal(before[0] - 1000, troop.unitLife.currentLife);
            Assert.Equal(before[1] - 2000, tower.unitLife.currentLife);
            Assert.Equal(before[2] - 3000, titan.unitLife.currentLife);
        }

        [Fact]
        public void ADamageDeathSplashesEnemiesAroundItOnlyAndLeavesTheTracker()
        {
            TestBattle battle = new TestBattle(4);
            Unit bomber = battle.Spawn(0, UnitId.Swordsman, 0, -30000);
            // Near sits 1500 units from the bomber, inside the 3000 splash radius set below, while
            // far sits 6000 away, outside it.
            Unit near = battle.Spawn(1, UnitId.Swordsman, 1500, -30000);
            Unit far = battle.Spawn(1, UnitId.Swordsman, -6000, -30000);
            RunFrames(battle, 12);
            // The damage and death handlers are swapped in after the warm-up, so spawning keeps
            // its normal setup.
            bomber.unitDamage = new SplashOnlyDamage();
            bomber.unitDeath = new DamageDeathHandler();
            bomber.unitStatsModifier.damageStat.splashRadius = new LongModifier(3000);
            SetDamage(bomber, 1000, 1000, 1000);
            long nearLife = near.unitLife.currentLife;
            long farLife = far.unitLife.currentLife;

            // HandleDeath is called directly, so the bomber takes no damage itself; the death
            // alone has to trigger the splash and the removal.
            bomber.unitDeath.HandleDeath(bomber);

            Assert.Equal(nearLife - 1000, near.unitLife.currentLife);
            Assert.Equal(farLife, far.unitLife.currentLife);
            Assert.False(bomber.Alive);
            Assert.DoesNotContain(bomber, battle.context.unitTracker.activePlayerUnits[0]);
        }

        [Fact]
        public void DestroyingATowerScoresAPointAndTheCastleWinsTheBattle()
        {
            TestBattle battle = new TestBattle(5);
            Unit attacker = battle.Spawn(0, UnitId.Swordsman, 0, -30000);
            RunFrames(battle, 12);
            // Only damage against buildings is non-zero, and 100000000 is enough to destroy the
            // tower in one hit.
            SetDamage(attacker, 0, 100000000, 0);

            SimpleDamage.ApplyDamageBasedOnTargetType(attacker, battle.context.blueForeTowerUnit);

            Assert.False(battle.context.blueForeTowerUnit.Alive);
            Assert.Equal(1, battle.context.playerDestructionPoints[0]);
            // With one tower down, blueTowerCount reads 1 and the game keeps running.
            Assert.Equal(1, battle.context.blueTowerCount);
            Assert.True(battle.context.gameRunning);

            SimpleDamage.ApplyDamageBasedOnTargetType(attacker, battle.context.blueCastleUnit);
            // Completion shows only after one more simulated frame, so the castle kill is checked
            // through the frame loop.
            RunFrames(battle, 1);

            Assert.True(battle.context.gameComplete);
            Assert.Equal(BattleCompletedReason.GameComplete, battle.context.gameCompletedReason);
            Assert.Equal(WinningPlayer.Player0, battle.context.winner);
        }

        [Fact]
        public void ASpellThatIsNotInTheHandIsNotPlayedAndCostsNoMana()
        {
            TestBattle battle = new TestBattle(6);
            // 200 frames let mana build up, and the check at 108 makes sure there is enough to
            // pay, so unchanged mana can only mean the card was refused.
            RunFrames(battle, 200);
            DeckDealer dealer = battle.context.deckDealer;
            // First throws if every spell in the active deck is already in hand, so the test needs
            // at least one spell still waiting.
            CardId waiting = battle.context.playerProfiles[0].ActiveDeck.SpellCards.Select(c => c.CardId).First(c => !dealer.CardInHand(0, c));
            long mana = battle.context.manaManager.playerMana[0];
            Assert.True(mana >= battle.context.cardFactory.GetCardManaCost(waiting, 0));

            battle.context.cardFactory.PlayCard(waiting, 0, new Vector2Fixed(0, -30000));

            Assert.Equal(mana, battle.context.manaManager.playerMana[0]);
        }

        [Fact]
        public void RandomNumbersFollowMT19937AndStayInTheirRanges()
        {
            RandomSystem random = new RandomSystem();
            random.init_genrand(5489);
            // The first MT19937 output for seed 5489 is 3499211612.
            Assert.Equal(612, random.genrand_intToN(1000));

            HashSet<int> belowThree = new HashSet<int>();
            HashSet<int> interval = new HashSet<int>();
            uint lastState = random.peek_state();
            // The generator is seeded, so these 700 rounds are deterministic; peek_state must
            // change after every call, and each range must produce all three of its values.
            for (int i = 0; i < 700; i++)
            {
                int value = random.genrand_intToN(3);
                Assert.InRange(value, 0, 2);
                belowThree.Add(value);
                Assert.NotEqual(lastState, random.peek_state());
                lastState = random.peek_state();

                value = random.genrand_intOnInterval(-1, 1);
                Assert.InRange(value, -1, 1);
                interval.Add(value);
                Assert.NotEqual(lastState, random.peek_state());
                lastState = random.peek_state();
            }
            Assert.Equal(3, belowThree.Count);
            Assert.Equal(3, interval.Count);
        }
    }
}
