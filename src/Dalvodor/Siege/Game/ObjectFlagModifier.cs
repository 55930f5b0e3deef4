/*
 * Holds a base int of bit flags and a current set. Bits can be set or cleared, and the current set
 * can be reset to base either for chosen bits or all at once.
 */
namespace Dalvodor.Siege.Game
{
	public class ObjectFlagModifier
	{
		private int flagStat;
		private int currentFlags;

		public ObjectFlagModifier(int stat)
        {
			this.flagStat = stat;
			this.currentFlags = this.flagStat;
        }

		public void SetFlags(int flags)
        {
			this.currentFlags = this.currentFlags | flags;
        }
		public void ClearFlags(int flags)
		{
			this.currentFlags = this.currentFlags & ~flags;
		}

		public void ResetFlagsToBase(int flags)
        {
			// Only the masked bits return to base: base 0101, current 0011 and mask 0110 give
			// 0101.
			this.currentFlags = (this.currentFlags & ~flags) | (this.flagStat & flags);
        }

		public void ResetToBaseStat()
		{
			this.currentFlags = this.flagStat;
		}

		public static implicit operator int (ObjectFlagModifier modifier)
		{
			return modifier.currentFlags;
		}
	}
}
