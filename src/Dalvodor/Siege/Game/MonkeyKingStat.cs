/*
 * Reads per-level tuning for a TitanStat subtype from rule.Stats, taking each named array at index
 * stats.level with no fallback defaults. It also builds two predicates for picking haste targets:
 * one tests object flags against a mask of this player's side bit plus bits 4, 8 and 16, and the
 * other tests units. A separate pass splits the whole attackSequences array into lists keyed by
 * negative marker values.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class MonkeyKingStat : TitanStat
    {
        /// <summary>
        /// Maps each negative marker from the rule's attackSequences array to the non-negative
        /// values that follow it; filled once in the constructor.
        /// </summary>
        public readonly Dictionary<int, List<int>> attackSequences = new Dictionary<int, List<int>>();

        public readonly long specialSearchRadius;

        public readonly long baseJumpDuration;

        public readonly long minSpeedMultiplier;

        public readonly int minEnemyCountForLine;

        public readonly long lineJumpDistance;

        public readonly long lineAttackLength;

        public readonly long lineAttackWidth;

        public readonly long tauntJumpDistance;

        public readonly long tauntTotalDuration;

        public readonly long minHealthForHeal;

        public readonly long healJumpDistance;

        public readonly long healTotalDuration;

        public readonly long healMultiplier;

        public readonly int minEnemyCountForPush;

        public readonly long pushPullRadius;

        public readonly long pushDamageRadius;

        public readonly long pushMoveDuration;

        public readonly long pushTotalDuration;

        public readonly long pushKnockbackDuration;

        public readonly long pushKnockbackVelocity;

        public readonly int minEnemyCountForSpin;

        public readonly int maxSpinAttacks;

        public readonly long spinRadius;

        public readonly long spinTickDuration;

        public readonly long spinMoveDuration;

        public readonly long spinMoveDistance;

        public readonly long spinKnockbackDuration;

        public readonly long spinKnockbackVelocity;

        public readonly long spinWindDownDuration;

        public readonly long chanceToHeal;

        /// <summary>
        /// Tests an object's flags against targetSearchFlags through
        /// GameConstants.DoesTargetObjectMatchSearchFlags.
        /// </summary>
        public readonly Predicate<int> FlagValidityCheck;

        /// <summary>
        /// Bound to the virtual IsTargetHasteUnitValid, so if a subclass overrides that method,
        /// this delegate calls the override.
        /// </summary>
        public readonly Predicate<Unit> UnitValidityCheck;

        public readonly int hasteEffectRadius;

        /// <summary>
        /// Read from the key hasteTickDuration, not tickDuration.
        /// </summary>
        public readonly int tickDuration;

        /// <summary>
        /// Read from attackSpeedAuraMultiplierIncrease; the field below likewise reads
        /// moveSpeedAuraMultiplierIncrease.
        /// </summary>
        public readonly int attackSpeedMultiplierIncrease;

        public readonly int moveSpeedMultiplierIncrease;

        private int targetSearchFlags = 0;

        /// <summary>
        /// No base arguments are passed, so TitanStat runs its parameterless constructor and
        /// receives neither rule nor stats.
        /// </summary>
        public MonkeyKingStat(UnitRule rule, UnitStats stats)
        {
            specialSearchRadius = rule.Stats["specialSearchRadius"][stats.level];
            baseJumpDuration = rule.Stats["baseJumpDuration"][stats.level];
            minSpeedMultiplier = rule.Stats["minSpeedMultiplier"][stats.level];
            minEnemyCountForLine = rule.Stats["minEnemyCountForLine"][stats.level];
            lineJumpDistance = rule.Stats["lineJumpDistance"][stats.level];
            lineAttackLength = rule.Stats["lineAttackLength"][stats.level];
            lineAttackWidth = rule.Stats["lineAttackWidth"][stats.level];
            tauntJumpDistance = rule.Stats["tauntJumpDistance"][stats.level];
            tauntTotalDuration = rule.Stats["tauntTotalDuration"][stats.level];
            minHealthForHeal = rule.Stats["minHealthForHeal"][stats.level];
            healJumpDistance = rule.Stats["healJumpDistance"][stats.level];
            healTotalDuration = rule.Stats["healTotalDuration"][stats.level];
            healMultiplier = rule.Stats["healMultiplier"][stats.level];
            minEnemyCountForPush = rule.Stats["minEnemyCountForPush"][stats.level];
            pushPullRadius = rule.Stats["pushPullRadius"][stats.level];
            pushDamageRadius = rule.Stats["pushDamageRadius"][stats.level];
            pushMoveDuration = rule.Stats["pushMoveDuration"][stats.level];
            pushTotalDuration = rule.Stats["pushTotalDuration"][stats.level];
            pushKnockbackDuration = rule.Stats["pushKnockbackDuration"][stats.level];
            pushKnockbackVelocity = rule.Stats["pushKnockbackVelocity"][stats.level];
            minEnemyCountForSpin = rule.Stats["minEnemyCountForSpin"][stats.level];
            maxSpinAttacks = rule.Stats["maxSpinAttacks"][stats.level];
            spinRadius = rule.Stats["spinRadius"][stats.level];
            spinTickDuration = rule.Stats["spinTickDuration"][stats.level];
            spinMoveDuration = rule.Stats["spinMoveDuration"][stats.level];
            spinMoveDistance = rule.Stats["spinMoveDistance"][stats.level];
            spinKnockbackDuration = rule.Stats["spinKnockbackDuration"][stats.level];
            spinKnockbackVelocity = rule.Stats["spinKnockbackVelocity"][stats.level];
            spinWindDownDuration = rule.Stats["spinWindDownDuration"][stats.level];
            chanceToHeal = rule.Stats["chanceToHeal"][stats.level];
            hasteEffectRadius = rule.Stats["hasteEffectRadius"][stats.level];
            tickDuration = rule.Stats["hasteTickDuration"][stats.level];
            attackSpeedMultiplierIncrease = rule.Stats["attackSpeedAuraMultiplierIncrease"][stats.level];
            moveSpeedMultiplierIncrease = rule.Stats["moveSpeedAuraMultiplierIncrease"][stats.level];

            // Player 0 gets bit 1 and player 1 gets bit 2, the same side bits SpatialStat puts on
            // that player's own units; any other index gets no side bit. The final mask is
            // 1|4|8|16 = 29 for player 0 and 30 for player 1.
            if (stats.playerIndex == 0)
            {
                targetSearchFlags |= 1;
            }
            else if (stats.playerIndex == 1)
            {
                targetSearchFlags |= 2;
            }

            // 4, 8 and 16 are the three values SpatialStat can choose for avoidanceSearchFlags, so
            // all three are accepted.
            targetSearchFlags |= 4;
            targetSearchFlags |= 8;
            targetSearchFlags |= 16;
            // The lambda reads the field on every call rather than a snapshot; the field is not
            // changed after this constructor.
            FlagValidityCheck = (int targetObjectFlags) => GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, targetSearchFlags);
            UnitValidityCheck = IsTargetHasteUnitValid;

            attackSequences.Clear();
            // Key of the list being filled. Values go under the last negative marker seen, so [-1,
            // 3, 4, -2, 5] yields {-1: [3, 4], -2: [5]}. The array is walked whole, not indexed by
            // level.
            int tempKey = 0;
            foreach (int num in rule.Stats["attackSequences"])
            {
                if (num < 0)
                {
                    // A repeated marker makes Dictionary.Add throw ArgumentException.
                    attackSequences.Add(num, new List<int>());
                    tempKey = num;
                    continue;
                }
                // A non-negative value before any marker looks up key 0, which is never added, so
                // the indexer throws KeyNotFoundException; zero counts as a member value, not a
                // marker.
                attackSequences[tempKey].Add(num);
            }
        }

        /// <summary>
        /// Rejects dead units, buildings and units that already carry a HasteFromAuraEffect.
        /// </summary>
        public virtual bool IsTargetHasteUnitValid(Unit targetUnit)
        {
            if (!targetUnit.Alive)
            {
                return false;
            }
            if (targetUnit.unitStatsModifier.lifeStat.isBuilding)
            {
                return false;
            }
            if (targetUnit.GetUnitEffect<HasteFromAuraEffect>() != null)
            {
                return false;
            }
            return true;
        }
    }
}
