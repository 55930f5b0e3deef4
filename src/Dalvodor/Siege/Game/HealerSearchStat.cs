/*
 * Builds an ally search: the stat turns the player index and the flying setting into a flag mask
 * and a predicate over it, and the modifier reuses that same predicate instance.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // the healing search stat
    public class HealerSearchStat : PriorityTargetSearchStat {
        private readonly int allySearchFlags;
        public readonly System.Predicate<int> allyVerificationPredicate;

        // constructor
        public HealerSearchStat(UnitRule rule, UnitStats stats) : base(rule, stats) {
            // Player 0 sets flag 1 and any other index sets flag 2; flag 4 is always added, and
            // flag 8 only when canAttackFlying is nonzero.
            allySearchFlags |= stats.playerIndex == 0 ? 1 : 2;
            allySearchFlags |= 4;

            if (rule.Stats["canAttackFlying"][stats.level] != 0) {
                allySearchFlags |= 8;
            }

            allyVerificationPredicate = (int targetObjectFlags) =>
            GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, allySearchFlags);
        }
    }

    public class HealerSearchStatModifier : PriorityTargetSearchStatModifier {
        public System.Predicate<int> allyVerificationPredicate;

        // constructor
        public HealerSearchStatModifier(HealerSearchStat stat) : base(stat) {
            allyVerificationPredicate = stat.allyVerificationPredicate;
        }
    }
}
