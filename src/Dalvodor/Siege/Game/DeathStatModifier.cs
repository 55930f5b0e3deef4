namespace Dalvodor.Siege.Game {
    // not much in here right now, default (subclass: explosion-death has death attack)
    public class DeathStatModifier {
        /// <summary>
        /// This holds no state. Subclasses add the adjustable values.
        /// </summary>
        public DeathStatModifier(DeathStat stat) {
        }
    }
}
