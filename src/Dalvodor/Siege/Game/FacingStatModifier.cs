namespace Dalvodor.Siege.Game {
    // a facing modifier; used for determining turn speed
    public class FacingStatModifier {
        /// <summary>
        /// Turn speed can only be changed through this wrapper.
        /// </summary>
        public IntModifier turnSpeed;

        // constructor
        public FacingStatModifier(FacingStat stat) {
            // The wrapper starts from the stat's level value.
            turnSpeed = new IntModifier(stat.turnSpeed);
        }
    }
}
