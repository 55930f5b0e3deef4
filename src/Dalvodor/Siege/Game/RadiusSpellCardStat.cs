/*
 * Holds the values shared by radius spells and turns them into targeting predicates. Initialize
 * reads per-level values from the rule, indexed by cardLevel. The keys requireUnitCenter,
 * affectsWispUnits and effectDisplayDuration are optional and keep their defaults when absent. The
 * ally and enemy choices become side bits that depend on playerIndex. FlagValidityCheck tests
 * target flags against this mask, and UnitValidityCheck runs the virtual IsTargetUnitValid, which
 * subclasses can narrow.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using System;
namespace Dalvodor.Siege.Game
{
    public class RadiusSpellCardStat : CardStat
    {
        public CardId spellId;
        public int effectDuration;
        public int spellRadius;
        public bool requireUnitCenter;
        public bool affectsFlyingUnits;
        public bool canTargetBuildings;
        public bool canTargetTroops;
        public bool canTargetTitans;
        public Predicate<int> FlagValidityCheck;
        public Predicate<Unit> UnitValidityCheck;

        /// <summary>
        /// Bits are only OR-ed into this mask here: 1 and 2 pick a side, 4 is always set, 8 adds
        /// flying units, and 16 adds wisp units.
        /// </summary>
        private int targetSearchFlags = 0;
        public int effectDisplayDuration;

        public RadiusSpellCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            spellId = rule.CardId;
            effectDuration = rule.Stats["effectDuration"][cardLevel];
            spellRadius = rule.Stats["spellRadius"][cardLevel];

            if (rule.Stats.ContainsKey("requireUnitCenter"))
            {
                requireUnitCenter = rule.Stats["requireUnitCenter"][cardLevel] != 0;
            }
            
            canTargetBuildings = rule.Stats["canTargetBuildings"][cardLevel] != 0 ? true : false;
            canTargetTroops = rule.Stats["canTargetTroops"][cardLevel] != 0 ? true : false;
            canTargetTitans = rule.Stats["canTargetTitans"][cardLevel] != 0 ? true : false;
            // The ally and enemy bits swap with playerIndex. For example, player 1 targeting only
            // enemies with flying units on gives 1 | 4 | 8 = 13. A playerIndex other than 0 or 1
            // sets no side bit at all.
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

            targetSearchFlags |= 4;
            if (rule.Stats["affectsFlyingUnits"][cardLevel] != 0)
            {
                targetSearchFlags |= 8;
            }

            if (rule.Stats.ContainsKey("affectsWispUnits"))
            {
                if (rule.Stats["affectsWispUnits"][cardLevel] != 0)
                {
                    targetSearchFlags |= 16;
                }
            }

            // The lambda reads the field when it runs rather than copying its value.
            FlagValidityCheck = (int targetObjectFlags) => {
                return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, targetSearchFlags);
            };
            UnitValidityCheck = IsTargetUnitValid;

            if(rule.Stats.ContainsKey("effectDisplayDuration"))
            {
                effectDisplayDuration = rule.Stats["effectDisplayDuration"][cardLevel];
            }
        }

        public virtual bool IsTargetUnitValid(Unit targetUnit)
        {
            // Dead units are rejected before any stat is read.
            if (!targetUnit.Alive)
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
            // Any unit that is not a building counts as a troop, so titans also need
            // canTargetTroops.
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
    }
}
