namespace Dalvodor.Siege.Game {
    // a decaying life stat modifier
    public class DecayingLifeStatModifier : LifeStatModifier {
        // the amount of millihealth removed per second
        public LongModifier millihealthRemovedPerSecond;

        // constructor
        public DecayingLifeStatModifier(DecayingLifeStat stat) : base(stat) {
            // The decay rate is wrapped after the base class has wrapped the life values.
            millihealthRemovedPerSecond = new LongModifier(stat.millihealthRemovedPerSecond);
        }
    }
}
