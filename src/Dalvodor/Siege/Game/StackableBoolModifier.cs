/*
 * Counts overrides of a bool. Each SetValue must differ from the base or it throws, and the base
 * value returns only when UnsetValue brings the count back to zero; unsetting below zero throws.
 */
using System;

namespace Dalvodor.Siege.Game
{
	public class StackableBoolModifier : BoolModifier
	{
		private int stackCount;

		public StackableBoolModifier(bool stat) : base(stat)
		{
		}

		public override void SetValue(bool value)
		{
			if(value != this.boolStat)
            {
				base.SetValue(value);
				this.stackCount++;
            } else
            {
				throw new Exception();
            }
        }
		public void UnsetValue()
        {
			this.stackCount--;
			if(this.stackCount == 0)
            {
				this.ResetToBaseStat();
            } else if(this.stackCount < 0)
            {
				throw new Exception();
            }
		}
	}
}
