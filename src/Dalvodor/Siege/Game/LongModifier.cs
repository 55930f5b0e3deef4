/*
 * Provides two long stat wrappers scaled per mille. LongModifier sums added and subtracted
 * multipliers into one factor, applies it when the value is read and floors the result at zero.
 * LongMultiplicativeModifier instead keeps lists of boosts and cuts, recomputes the compounded
 * factor and the cached value after every change, and removes each entry by its value.
 */
using Dalvodor.Lockstep.Math;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
	public class LongModifier
	{
		private long baseStat;
		private long currentMultiplier;

		public LongModifier(long stat)
        {
			this.baseStat = stat;
			this.currentMultiplier = 1000;
        }

		public void AddMutiplier(long multiplier)
		{
			this.currentMultiplier += multiplier;
		}

		public void SubtractMultiplier(long multiplier)
		{
			this.currentMultiplier -= multiplier;
		}

		public void ResetToBaseStat()
		{
			this.currentMultiplier = 1000;
		}

		public long BaseStat()
        {
			return this.baseStat;
        }

		public static implicit operator long (LongModifier modifier)
		{
			// Computed on read: base 400 with AddMutiplier(500) reads 400*1500/1000 = 600, and a
			// multiplier driven below zero reads 0.
			return (modifier.baseStat * modifier.currentMultiplier / 1000).Max(0);
		}
	}

	public class LongMultiplicativeModifier
	{
        private long baseStat;
        private long currentMultiplier;
        private long currentStat;

		private List<long> multipliers;
		private List<long> divisors;

        public LongMultiplicativeModifier(long stat)
        {
            this.baseStat = stat;
			this.currentMultiplier = 1000;
			this.multipliers = new List<long>();
			this.divisors = new List<long>();
			this.CalculateCurrentMultiplier();
        }

        /// <summary>
        /// Boosts compound first and cuts follow, truncating at each step: boosts 500 and 200 give
        /// 1500 then 1800, and a cut of 250 gives 1800*750/1000 = 1350.
        /// </summary>
        public void CalculateCurrentMultiplier()
        {
			this.currentMultiplier = 1000;

			for(int i = 0; i < this.multipliers.Count; i++)
            {
				this.currentMultiplier = this.currentMultiplier * (this.multipliers[i] + 1000) / 1000;
            }
			for (int i = 0; i < this.divisors.Count; i++)
			{
				this.currentMultiplier = this.currentMultiplier * (1000 - this.divisors[i]) / 1000;
			}

			this.currentStat = (this.baseStat * (currentMultiplier) / 1000).Max (0);
        }

		public void AddMultiplier(long multiplier)
        {
			// Negative boosts are rejected; reductions go through AddDivisor, whose range is 0 to
			// 1000, where 1000 drives the stat to zero.
			if(multiplier < 0)
            {
				throw new System.ArgumentOutOfRangeException();
            }
            this.multipliers.Add(multiplier);
			this.CalculateCurrentMultiplier();
        }

		public void SubtractMultiplier(long multiplier)
        {
			// Removes one entry equal to the value; a value never added is ignored, but the stat
			// is still recomputed.
			if(this.multipliers.Contains(multiplier))
            {
				this.multipliers.Remove(multiplier);
            }
			this.CalculateCurrentMultiplier();
        }

		public void AddDivisor(long divisor)
        {
			if(divisor > 1000 || divisor < 0)
            {
				throw new System.ArgumentOutOfRangeException();
            }
			this.divisors.Add(divisor);
			this.CalculateCurrentMultiplier();
        }

		public void SubtractDivisor(long divisor)
        {
			if(this.divisors.Contains(divisor))
            {
				this.divisors.Remove(divisor);
            }
			this.CalculateCurrentMultiplier();
        }

		/// <summary>
		/// Replaces both lists, so every boost and cut is dropped at once.
		/// </summary>
		public void ResetToBaseStat()
        {
			this.currentMultiplier = 1000;
			this.multipliers = new List<long>();
			this.divisors = new List<long>();
			this.CalculateCurrentMultiplier();
        }

		public long BaseStat()
        {
			return this.baseStat;
        }

		public static implicit operator long (LongMultiplicativeModifier modifier)
        {
            return modifier.currentStat;
        }
    }
}
