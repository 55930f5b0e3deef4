/*
 * Stats for rectangle-shaped spells, read per card level from a CardRule. Initialize derives a
 * bounding shapeRadius from the rectangle's height and width. It builds a target-search bit mask
 * from the ally, enemy and flying rules. It then wraps that mask and IsTargetUnitValid in the two
 * predicates that RectSpellTargetingHandler passes to the spatial partition and applies to each
 * hit.
 */
using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using GN = Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class RectSpellCardStat : CardStat
    {
        public CardId spellId;
        public int effectDuration;

        public bool affectsFlyingUnits;
        public bool canTargetBuildings;
        public bool canTargetTroops;
        public bool canTargetTitans;

        public Predicate<int> FlagValidityCheck;
        public Predicate<Unit> UnitValidityCheck;

        public int height;
        public int width;
        public int shapeRadius;

        /// <summary>
        /// Built up in Initialize and captured by the FlagValidityCheck lambda. The lambda reads
        /// this field when called, so it sees the final mask.
        /// </summary>
        int targetSearchFlags = 0;

        public RectSpellCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);

            height = rule.Stats["rectHeight"][cardLevel];
            width = rule.Stats["rectWidth"][cardLevel];
            // Squared half-diagonal, (h/2)^2 + (w/2)^2, with each term divided by 1000 to stay in
            // the rule's thousandths scale before ISqrtFixed. For example, height 4000 and width
            // 3000 give 4000 + 2250 = 6250.
            long radiusSulared = height * height / 4 / 1000L + width * width / 4 / 1000L;
            shapeRadius = (int)radiusSulared.ISqrtFixed();
            spellId = rule.CardId;
            effectDuration = rule.Stats["effectDuration"][cardLevel];
            canTargetBuildings = rule.Stats["canTargetBuildings"][cardLevel] != 0;
            canTargetTroops = rule.Stats["canTargetTroops"][cardLevel] != 0;
            canTargetTitans = rule.Stats["canTargetTitans"][cardLevel] != 0;

            // Bit 1 stands for player 0's side and bit 2 for player 1's, so allies and enemies map
            // to opposite bits depending on the caster. For example, player 1 targeting enemies
            // only ends with 1 | 4 = 5. A playerIndex other than 0 or 1 sets neither side bit.
            if (rule.Stats["canTargetAllies"][cardLevel] != 0)
            {
                if (playerIndex == 0)
                {
                    targetSearchFlags |= 1;
                }
                else if (playerIndex == 1)
                {
                    targetSearchFlags |= 2;
                }
            }
            if (rule.Stats["canTargetEnemies"][cardLevel] != 0)
            {
                if (playerIndex == 0)
                {
                    targetSearchFlags |= 2;
                }
                else if (playerIndex == 1)
                {
                    targetSearchFlags |= 1;
                }
            }

            // Bit 4 is set whatever the rule says; bit 8 is added only when the rule's
            // affectsFlyingUnits is nonzero.
            targetSearchFlags |= 4;

            if (rule.Stats["affectsFlyingUnits"][cardLevel] != 0)
            {
                targetSearchFlags |= 8;
            }

            // target flag bit mask validity check
            FlagValidityCheck = (int targetObjectFlags) =>
            {
                return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, targetSearchFlags);
            };

            // Bound to the virtual method, so a subclass override is what UnitValidityCheck calls.
            UnitValidityCheck = IsTargetUnitValid;
        }

        /// <summary>
        /// Rejects, in this order: buildings when canTargetBuildings is off, titans when
        /// canTargetTitans is off, any non-building when canTargetTroops is off, and anything
        /// spell-immune. The troop check uses only isBuilding, so a non-building titan also needs
        /// canTargetTroops.
        /// </summary>
        public virtual bool IsTargetUnitValid(Unit targetUnit)
        {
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
