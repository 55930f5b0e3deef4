/*
 * Wraps each per-attack range and duration from MultipleAttackStat in its own modifier, one per
 * slot, alongside the single-attack modifiers built by the base class.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class MultipleAttackStatModifier : SingleAttackStatModifier
    {
        public BoolModifier multiAttackOneTarget;

        public int numberOfAttacks;

        public Vector2Fixed[] attackPositionOffsets;

        public IntModifier[] attackRanges;

        public DurationModifier[] attackDurations;

        public DurationModifier[] durationsUntilDamage;

        public MultipleAttackStatModifier(MultipleAttackStat stat) : base(stat)
        {
            multiAttackOneTarget = new BoolModifier(stat.multiAttackOneTarget);
            numberOfAttacks = stat.numberOfAttacks;
            // Shares the stat's array instead of copying it, so changing an element here also
            // changes it in the stat and in every other modifier built from the same stat.
            attackPositionOffsets = stat.attackPositionOffsets;
            // Each modifier array has the same length as the matching stat array, which is
            // numberOfAttacks.
            attackRanges = new IntModifier[stat.attackRanges.Length];
            for (int i = 0; i < stat.attackRanges.Length; i++)
            {
                attackRanges[i] = new IntModifier(stat.attackRanges[i]);
            }
            attackDurations = new DurationModifier[stat.attackDurations.Length];
            for (int j = 0; j < stat.attackDurations.Length; j++)
            {
                attackDurations[j] = new DurationModifier(stat.attackDurations[j]);
            }
            durationsUntilDamage = new DurationModifier[stat.durationsUntilDamage.Length];
            for (int k = 0; k < stat.durationsUntilDamage.Length; k++)
            {
                durationsUntilDamage[k] = new DurationModifier(stat.durationsUntilDamage[k]);
            }
        }
    }
}
