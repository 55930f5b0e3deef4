namespace Dalvodor.Siege.Game {
    // a damage and decay attack modifier
    public class DamageAndDecayStatModifier : DamageStatModifier {
        // the duration between ticks of rot
        public LongModifier tickDuration;
        // the amount of rot on hit (that turns into damage over time) per tick
        public LongModifier decayPerTick;
        // the amount of rot on hit (that turns into damage over time) per tick vs titans
        public LongModifier decayPerTickTitan;
        // the duration of the slow
        public LongModifier slowDuration;
        // the percentage of move speed slowed
        public IntModifier moveSpeedMultiplierDecrease;

        // constructor
        public DamageAndDecayStatModifier(DamageAndDecayStat stat) : base(stat) {
            // Every decay value is wrapped, keeping the same int or long type as the stat field.
            tickDuration = new LongModifier(stat.tickDuration);
            decayPerTick = new LongModifier(stat.decayPerTick);
            decayPerTickTitan = new LongModifier(stat.decayPerTickTitan);
            slowDuration = new LongModifier(stat.slowDuration);
            // An IntModifier is used here because the stat field is an int.
            moveSpeedMultiplierDecrease = new IntModifier(stat.moveSpeedMultiplierDecrease);
        }
    }
}
