namespace Dalvodor.Siege.Game {
    // a line multi damage attack modifier
    public class LineMultiDamageStatModifier : MultiDamageStatModifier {
        // the length of the line
        public LongModifier lineLength;
        // the width of the line
        public LongModifier lineWidth;

        // constructor
        public LineMultiDamageStatModifier(LineMultiDamageStat stat) : base(stat) {
            // The line length and width get their own wrappers after the base class has wrapped
            // the multi-damage values.
            lineLength = new LongModifier(stat.lineLength);
            lineWidth = new LongModifier(stat.lineWidth);
        }
    }
}
