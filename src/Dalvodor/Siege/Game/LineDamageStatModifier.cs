namespace Dalvodor.Siege.Game {
    // a line damage attack modifier
    public class LineDamageStatModifier : DamageStatModifier {
        // the length of the line
        public LongModifier lineLength;
        // the width of the line
        public LongModifier lineWidth;

        // constructor
        public LineDamageStatModifier(LineDamageStat stat) : base(stat) {
            // The line size is wrapped after the base class wraps the damage values.
            lineLength = new LongModifier(stat.lineLength);
            lineWidth = new LongModifier(stat.lineWidth);
        }
    }
}
