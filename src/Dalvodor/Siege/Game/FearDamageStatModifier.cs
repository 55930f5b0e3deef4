namespace Dalvodor.Siege.Game {
    // a fearing attack modifier
    public class FearDamageStatModifier : DamageStatModifier {
        // the duration of the fear being applied
        public LongModifier fearEffectDuration;

        // constructor
        public FearDamageStatModifier(FearDamageStat stat) : base(stat) {
            // Only the duration is added here. The damage values are wrapped by the base class.
            fearEffectDuration = new LongModifier(stat.fearEffectDuration);
        }
    }
}
