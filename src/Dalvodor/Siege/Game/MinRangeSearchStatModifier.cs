namespace Dalvodor.Siege.Game {
    // search the minimum range radius to find targets
    public class MinRangeSearchStatModifier : TargetSearchStatModifier {
        /// <summary>
        /// The minimum radius can be changed through this wrapper without touching the base search
        /// wrappers.
        /// </summary>
        public LongModifier minimumSearchRadius;

        // constructor
        public MinRangeSearchStatModifier(MinRangeSearchStat stat) : base(stat) {
            // The wrapper starts from the stat's level value.
            minimumSearchRadius = new LongModifier(stat.minimumSearchRadius);
        }
    }
}
