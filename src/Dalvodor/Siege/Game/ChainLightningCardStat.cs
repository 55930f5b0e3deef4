/*
 * Loads chain lightning's per-level numbers from the card rule and supplies the object filter used
 * to pick the first target. Each value is read from rule.Stats by key and indexed by cardLevel,
 * after the base class has loaded the shared radius-spell values.
 */
using System;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ChainLightningCardStat : RadiusSpellCardStat
    {
        public int initialDamage;
        public int initialTitanDamage;
        public int initialDamageVsBuilding;
        public int chainDamageMultiplier;
        public int maxForks;
        public int maxChainTargets;
        public int forkDelay;
        public int chainDistance;
        public Predicate<ISpatialObject> ISpatialObjectValidityCheck;

        public ChainLightningCardStat()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            // LightningFork uses chainDamageMultiplier as a per mille factor and compares
            // forkDelay against elapsed milliseconds.
            this.initialDamage = rule.Stats["damage"][cardLevel];
            this.initialTitanDamage = rule.Stats["damageVsTitan"][cardLevel];
            this.initialDamageVsBuilding = rule.Stats["damageVsBuilding"][cardLevel];
            this.chainDamageMultiplier = rule.Stats["chainDamageMultiplier"][cardLevel];
            this.maxForks = rule.Stats["maxForks"][cardLevel];
            this.forkDelay = rule.Stats["forkDelay"][cardLevel];
            this.chainDistance = rule.Stats["chainDistance"][cardLevel];
            this.maxChainTargets = rule.Stats["maxChainTargets"][cardLevel];

            // Binds the filter to this instance so it sees this card's canTarget flags.
            this.ISpatialObjectValidityCheck = IsTargetSpatialObjectValid;
        }

        /// <summary>
        /// The checks run in order and the first failure wins. Troops here means any non-building,
        /// so a titan that is not a building needs both canTargetTitans and canTargetTroops, and a
        /// titan building needs canTargetBuildings and canTargetTitans. Spell-immune units are
        /// rejected even when every flag allows them.
        /// </summary>
        public bool IsTargetSpatialObjectValid(ISpatialObject targetObject)
        {
            Unit unit = targetObject as Unit;
            if (unit == null)
            {
                return false;
            }
            else if (!canTargetBuildings && unit.unitStatsModifier.lifeStat.isBuilding)
            {
                return false;
            }
            else if (!canTargetTitans && unit.unitStatsModifier.lifeStat.isTitan)
            {
                return false;
            }
            else if (!canTargetTroops && !unit.unitStatsModifier.lifeStat.isBuilding)
            {
                return false;
            }
            else if (unit.unitStatsModifier.lifeStat.isSpellImmune)
            {
                return false;
            }
            return true;

        }
    }

}
