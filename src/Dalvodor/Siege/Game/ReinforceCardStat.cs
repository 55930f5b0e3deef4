/*
 * Radius-spell stats for Reinforce. It adds maxMillihealthAdded, which ReinforceCard turns into a
 * max-health multiplier and a heal, and a predicate over raw spatial objects bound to
 * IsTargetSpatialObjectValid. Values are read for the card level after the base stats.
 */
using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class ReinforceCardStat : RadiusSpellCardStat
    {
        public int maxMillihealthAdded;

        public Predicate<ISpatialObject> ISpatialObjectValidityCheck;

        public ReinforceCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        { 
            base.Initialize(rule, playerIndex, cardLevel);

            maxMillihealthAdded = rule.Stats["maxMillihealthAdded"][cardLevel];

            ISpatialObjectValidityCheck = IsTargetSpatialObjectValid;
        }

        /// <summary>
        /// Returns false for anything that is not a Unit. It then applies the building, titan,
        /// troop and spell-immunity rules in the same order as RectSpellCardStat.IsTargetUnitValid,
        /// using the inherited radius-spell flags, so any non-building, titans included, needs
        /// canTargetTroops.
        /// </summary>
        public bool IsTargetSpatialObjectValid(ISpatialObject targetObject)
        {
            Unit targetUnit = targetObject as Unit;

            if (targetUnit == null)
            {
                return false;
            }

            if (!canTargetBuildings && targetUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                return false;
            }

            if (!canTargetTitans && targetUnit.unitStatsModifier.lifeStat.isTitan)
            {
                return false;
            }

            if (!canTargetTroops && !targetUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                return false;
            }

            if (targetUnit.unitStatsModifier.lifeStat.isSpellImmune)
            {
                return false;
            }

            return true;
        }
    }
}
