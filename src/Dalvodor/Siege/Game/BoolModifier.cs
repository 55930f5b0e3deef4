/*
 * Keeps a base bool and a current value. SetValue overrides the current value and ResetToBaseStat
 * restores the base; reading the object as a bool yields the current value.
 */
namespace Dalvodor.Siege.Game
{
	public class BoolModifier
	{
		protected bool boolStat;
		protected bool currentValue;

		public BoolModifier(bool stat)
		{
			this.boolStat = stat;
			this.currentValue = stat;
		}

		public virtual void SetValue(bool value)
		{
            this.currentValue = value;
        }

		public void ResetToBaseStat()
        {
			this.currentValue = this.boolStat;
        }

		public static implicit operator bool(BoolModifier modifier)
		{
			return modifier.currentValue;
		}

	}
}
