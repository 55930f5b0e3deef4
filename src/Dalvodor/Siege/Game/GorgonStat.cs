using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a stoning attack stat
    public class GorgonStat : TitanStat {
        // the duration of the stone effect
        public readonly long stoneEffectDuration;
        // the duration of the stoning attack cooldown
        public readonly long stoneCooldownDuration;
        // the range of the stone effect
        public readonly long stoneRange;
        // the minimum angle to the target to make the attack
        public readonly int stoneConeMinAngle;
        // the maximum angle to the target to make the attack
        public readonly int stoneConeMaxAngle;
        // whether the effect can hit air units
        public readonly bool canTargetAir;
        // whether the effect can hit buildings
        public readonly bool canTargetBuildings;
        // whether the effect can hit titan units
        public readonly bool canTargetTitans;

        // constructor
        public GorgonStat(UnitRule rule, UnitStats stats) {
            // No arguments are passed to the base class, so TitanStat's parameterless constructor
            // runs. All keys here are required.
            stoneEffectDuration = rule.Stats["stoneEffectDuration"][stats.level];
            stoneCooldownDuration = rule.Stats["stoneCooldownDuration"][stats.level];
            stoneRange = rule.Stats["stoneRange"][stats.level];
            // The minimum and maximum angles bound the cone in which the stone attack is allowed.
            stoneConeMinAngle = rule.Stats["stoneConeMinAngle"][stats.level];
            stoneConeMaxAngle = rule.Stats["stoneConeMaxAngle"][stats.level];
            // This uses the shared effectTargets keys, and any nonzero value counts as true.
            canTargetAir = (rule.Stats["effectTargetsAir"][stats.level] != 0);
            canTargetBuildings = (rule.Stats["effectTargetsBuildings"][stats.level] != 0);
            canTargetTitans = (rule.Stats["effectTargetsTitans"][stats.level] != 0);
        }
    }
}
