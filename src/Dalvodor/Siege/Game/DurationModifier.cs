/*
 * Scales an int duration by a signed per-mille offset that accumulates across calls. Increases
 * lengthen the duration linearly, while decreases shrink it by division, and the cached result is
 * what the implicit int conversion returns.
 */
namespace Dalvodor.Siege.Game
{
	public class DurationModifier
	{
		private int baseStat;
		private int currentStat;
		private long currentMultiplier;

		public DurationModifier(int stat)
		{
			this.baseStat = stat;
			this.currentStat = stat;
			this.currentMultiplier = 0;
		}

		public void IncreaseDurationWithMutiplier(long multiplier)
		{
			this.currentMultiplier -= multiplier;
			this.currentStat = this.CalculateCurrentStat();
		}
		/// <summary>
		/// A negative offset lengthens and a positive one divides: base 1000 with offset -500 gives
		/// 1000*1500/1000 = 1500, and with offset 500 gives 1000*1000/1500 = 666 after truncation.
		/// </summary>
		private int CalculateCurrentStat()
		{
			if (this.currentMultiplier == 0)
			{
				return this.baseStat;
			}
            if(this.currentMultiplier < 0)
            {
                return (int)(this.baseStat * (-this.currentMultiplier + 1000) / 1000);
            }
            return (int)(this.baseStat * 1000/(this.currentMultiplier + 1000));
        }


		public void DecreaseDurationWithMultiplier(long multiplier)
        {
			this.currentMultiplier += multiplier;
			this.currentStat = this.CalculateCurrentStat();
		}

		/// <summary>
		/// The accumulated offset is kept, so the new base is scaled by it at once.
		/// </summary>
		public void SetNewBaseStat(int baseStat)
        {
			this.baseStat = baseStat;
			this.currentStat = CalculateCurrentStat();
        }

		public void ResetToBaseStat()
        {
			this.currentMultiplier = 0;
			this.currentStat = this.baseStat;
        }

		public int GetBaseStat()
        {
			return this.baseStat;
        }

		public static implicit operator int (DurationModifier modifier)
		{
			return modifier.currentStat;
		}

	}
}
