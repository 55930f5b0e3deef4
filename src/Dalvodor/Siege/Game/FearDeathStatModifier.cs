namespace Dalvodor.Siege.Game {
    // a fear on death modifier
    public class FearDeathStatModifier : DeathStatModifier {
        // the duration of the fear
        public LongModifier fearEffectDuration;
        // the range of the effect
        public LongModifier fearEffectRange;

        // constructor
        public FearDeathStatModifier(FearDeathStat stat) : base(stat) {
            // Duration and range can be adjusted. Air targeting stays fixed on the stat.
            fearEffectDuration = new LongModifier(stat.fearEffectDuration);
            fearEffectRange = new LongModifier(stat.fearEffectRange);
        }
    }
}
