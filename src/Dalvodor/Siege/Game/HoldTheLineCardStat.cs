/*
 * Narrows the radius-spell targeting for the hold-the-line spell. The unit check accepts only
 * living buildings that have an attack stat and that also pass the base checks. A second predicate
 * works on spatial objects: it rejects anything that is not a Unit, then applies the building,
 * titan, troop and spell-immunity rules. Initialize binds both predicates after the base values
 * have loaded.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using System;

namespace Dalvodor.Siege.Game
{
    public class HoldTheLineCardStat : RadiusSpellCardStat
    {
        public int attackSpeedMultiplierIncrease;

        public Predicate<ISpatialObject> ISpatialObjectValidityCheck;

        public HoldTheLineCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            attackSpeedMultiplierIncrease = rule.Stats["attackSpeedMultiplierIncrease"][cardLevel];

            ISpatialObjectValidityCheck = IsTargetSpatialObjectValid;
            UnitValidityCheck = IsTargetUnitValid;
        }

        /// <summary>
        /// Unlike the base unit check, this predicate does not reject dead units and does not
        /// require an attack stat.
        /// </summary>
        public bool IsTargetSpatialObjectValid(ISpatialObject targetObject)
        {
            Unit targetUnit = targetObject as Unit;
            if (targetUnit == null)
            {
                return false;
            }

            if (!canTargetBuildings && (bool)targetUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                return false;
            }
            if (!canTargetTitans && (bool)targetUnit.unitStatsModifier.lifeStat.isTitan)
            {
                return false;
            }
            if (!canTargetTroops && !(bool)targetUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                return false;
            }
            if (targetUnit.unitStatsModifier.lifeStat.isSpellImmune)
            {
                return false;
            }
            return true;
        }

        public override bool IsTargetUnitValid(Unit targetUnit)
        {
            // The base checks run first, so a defense building is still refused when
            // canTargetBuildings is off or the building is spell immune.
            bool isBuildingDefense = (bool)targetUnit.unitStatsModifier.lifeStat.isBuilding && targetUnit.unitStatsModifier.attackStat != null;
            return base.IsTargetUnitValid(targetUnit) && isBuildingDefense;
        }
    }
}
