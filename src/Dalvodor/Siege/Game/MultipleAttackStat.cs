/*
 * Builds per-attack arrays, one slot per attack, from keys numbered from 1. When a slot's numbered
 * keys are missing, its duration, damage delay and range fall back to the single-attack values set
 * by the base constructors. Position offsets are negated for players other than 0.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class MultipleAttackStat : SingleAttackStat
    {
        public readonly bool multiAttackOneTarget;

        public readonly int numberOfAttacks;

        public readonly Vector2Fixed[] attackPositionOffsets;

        public readonly int[] attackRanges;

        public readonly int[] attackDurations;

        public readonly int[] durationsUntilDamage;

        public MultipleAttackStat(UnitRule rule, UnitStats stats) : base(rule, stats)
        {
            // A missing key means true; a present key is true only when nonzero.
            if (rule.Stats.ContainsKey("multiAttackOneTarget"))
            {
                multiAttackOneTarget = rule.Stats["multiAttackOneTarget"][stats.level] != 0;
            }
            else
            {
                multiAttackOneTarget = true;
            }
            numberOfAttacks = rule.Stats["numberOfAttacks"][stats.level];
            // All four arrays have exactly numberOfAttacks slots; with zero attacks they are empty
            // and the loop does not run.
            attackPositionOffsets = new Vector2Fixed[numberOfAttacks];
            attackRanges = new int[numberOfAttacks];
            attackDurations = new int[numberOfAttacks];
            durationsUntilDamage = new int[numberOfAttacks];
            for (int i = 0; i < numberOfAttacks; i++)
            {
                string key = "attackPositionOffsetsX" + (i + 1);
                string key2 = "attackPositionOffsetsY" + (i + 1);
                // An offset is set only when both its X and Y keys exist; otherwise that slot
                // keeps the array's default element.
                if (rule.Stats.ContainsKey(key) && rule.Stats.ContainsKey(key2))
                {
                    int offsetX = rule.Stats[key][stats.level];
                    int offsetY = rule.Stats[key2][stats.level];
                    if (stats.playerIndex == 0)
                    {
                        attackPositionOffsets[i] = new Vector2Fixed(offsetX, offsetY);
                    }
                    else
                    {
                        // Players other than 0 get the offset negated on both axes; for example,
                        // (100, 50) becomes (-100, -50).
                        attackPositionOffsets[i] = new Vector2Fixed(-offsetX, -offsetY);
                    }
                }
                string key3 = "attackDuration" + (i + 1);
                string key4 = "durationUntilDamage" + (i + 1);
                // Duration and damage delay are replaced together only when both numbered keys
                // exist. If only one exists, it is ignored and both take the base values, which
                // the base constructor has already set.
                if (rule.Stats.ContainsKey(key3) && rule.Stats.ContainsKey(key4))
                {
                    attackDurations[i] = rule.Stats[key3][stats.level];
                    durationsUntilDamage[i] = rule.Stats[key4][stats.level];
                }
                else
                {
                    attackDurations[i] = attackDuration;
                    durationsUntilDamage[i] = durationUntilDamage;
                }
                string key5 = "attackRange" + (i + 1);
                if (rule.Stats.ContainsKey(key5))
                {
                    attackRanges[i] = rule.Stats[key5][stats.level];
                }
                else
                {
                    attackRanges[i] = attackRange;
                }
            }
        }
    }
}
