namespace Dalvodor.Siege.Game {
    // a corrupting attack modifier
    public class CorruptedDamageStatModifier : DamageStatModifier {
        // the duration of the corruption being applied
        public LongModifier corruptedEffectDuration;
        // the duration between ticks of corruption
        public LongModifier corruptedTickDuration;
        // the damage per tick
        public LongModifier corruptedDamagePerTick;
        // the radius of the corruption effect
        public LongModifier corruptedDamageRadius;

        // constructor
        public CorruptedDamageStatModifier(CorruptedDamageStat stat) : base(stat) {
            // Only four corruption values are wrapped. The healing reduction stays on the stat and
            // cannot be adjusted.
            corruptedEffectDuration = new LongModifier(stat.corruptedEffectDuration);
            corruptedTickDuration = new LongModifier(stat.corruptedTickDuration);
            corruptedDamagePerTick = new LongModifier(stat.corruptedDamagePerTick);
            corruptedDamageRadius = new LongModifier(stat.corruptedDamageRadius);
        }
    }
}
