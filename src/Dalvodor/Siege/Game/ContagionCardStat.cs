/*
 * Loads contagion's per-level values from the card rule and provides the unit filter for its
 * targets. Values are read from rule.Stats by key at cardLevel after the shared radius-spell
 * values load. ContagionCard compares spreadChance against a roll drawn with an upper bound of
 * 1000 and caps every infection at maxDuration.
 */
using System;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ContagionCardStat : RadiusSpellCardStat
    {
        public int spreadChance;
        public int secondaryRadius;
        public int damagePerTick;
        public int titanDamagePerTick;
        public int tickDuration;
        public int maxDuration;
        public int numberOfTicks;
        public long millimultiplierHealingReduced;

        public Predicate<ISpatialObject> ISpatialObjectValidityCheck;

        public ContagionCardStat()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            this.spreadChance = rule.Stats["spreadChance"][cardLevel];
            this.secondaryRadius = rule.Stats["secondaryRadius"][cardLevel];
            this.damagePerTick = rule.Stats["damagePerTick"][cardLevel];
            this.titanDamagePerTick = rule.Stats["titanDamagePerTick"][cardLevel];
            this.tickDuration = rule.Stats["tickDuration"][cardLevel];
            this.maxDuration = rule.Stats["maxDuration"][cardLevel];
            this.numberOfTicks = rule.Stats["numberOfTicks"][cardLevel];
            // Stored as a long, though it is read from the same table as the integer values.
            this.millimultiplierHealingReduced = rule.Stats["millimultiplierHealingReduced"][cardLevel];
            this.ISpatialObjectValidityCheck = IsTargetSpatialObjectValid;
        }

        /// <summary>
        /// Same ordered checks as chain lightning: a failing flag rejects at once, troops means
        /// non-buildings, and spell-immune units are rejected last.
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
