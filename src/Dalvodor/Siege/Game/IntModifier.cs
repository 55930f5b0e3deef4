/*
 * Holds an int stat with a per-mille multiplier that starts at 1000. Adding or subtracting changes
 * the multiplier additively and recomputes the cached current value, which is what the implicit
 * int conversion returns.
 */
namespace Dalvodor.Siege.Game
{
	public class IntModifier
	{
		private int baseStat;
		private int currentStat;
		private long currentMultiplier;

		public IntModifier(int stat)
		{
			this.baseStat = stat;
			this.currentStat = stat;
			this.currentMultiplier = 1000;
		}

		public void AddMutiplier(long multiplier)
        {
			this.currentMultiplier += multiplier;
			// The product is taken in long before dividing: base 200 after AddMutiplier(250) has
			// multiplier 1250 and reads 200*1250/1000 = 250.
			this.currentStat = (int)((long)this.baseStat * this.currentMultiplier / 1000);
        }

		public void SubtractMultiplier(long multiplier)
        {
			this.currentMultiplier -= multiplier;
			this.currentStat = (int)((long)this.baseStat * this.currentMultiplier / 1000);
        }

		public void SetNewBaseStat(int baseStat)
        {
			this.baseStat = baseStat;
			this.currentStat = (int)((long)baseStat * this.currentMultiplier / 1000);
        }

		public void ResetToBaseStat()
        {
			this.currentMultiplier = 1000;
			this.currentStat = this.baseStat;
        }

		public int GetBaseStat()
        {
			return this.baseStat;
        }

		public long GetCurrentMultiplier()
        {
			return this.currentMultiplier;
        }

		public static implicit operator int (IntModifier modifier)
		{
			return modifier.currentStat;
		}
	}
}
