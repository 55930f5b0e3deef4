using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game {
    // a facing stat; used for determining turn speed
    public class FacingStat {
        /// <summary>
        /// This value is read once per level and stays fixed here.
        /// </summary>
        public readonly int turnSpeed;

        // constructor
        public FacingStat(UnitRule rule, UnitStats stats) {
            // This key is required.
            turnSpeed = rule.Stats["turnSpeed"][stats.level];
        }
    }
}
