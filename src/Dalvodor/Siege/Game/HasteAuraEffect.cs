
/*
 * An aura that gives each unit entering its radius an intrinsic HasteFromAuraEffect and takes it
 * away when the unit leaves. When the aura itself is removed, each target from the previous tick
 * loses its haste.
 */
namespace Dalvodor.Siege.Game
{
	public class HasteAuraEffect : AuraEffect
	{
		public int attackSpeedMultiplierIncrease;
		public int moveSpeedMultiplierIncrease;

		public HasteAuraEffect()
		{
		}

		protected override void TargetAddedToRadius(Unit target)
		{
			HasteAdded(target);
		}

		protected override void TargetRemovedFromRadius(Unit target)
		{
			HasteRemoved(target);
		}

		public void HasteAdded(Unit unit)
		{
			var effect = new HasteFromAuraEffect();
			// The maximum duration means the haste lasts until HasteRemoved takes it off.
			effect.millisecondsTillEffectExpires = long.MaxValue;
			effect.attackSpeedMultiplierIncrease = this.attackSpeedMultiplierIncrease;
			effect.moveSpeedMultiplierIncrease = this.moveSpeedMultiplierIncrease;
			unit.AddIntrinsicEffect(effect);
		}

		public void HasteRemoved(Unit unit)
		{
			// The lookup is by the HasteFromAuraEffect type, so haste from other sources on the
			// unit is left alone.
			HasteFromAuraEffect effect = unit.GetUnitEffect<HasteFromAuraEffect>();
			if (effect != null)
			{
				unit.RemoveEffect(effect);
			}
		}

		public override void EffectRemoved(Unit unit)
		{
			foreach ( Unit target in previousTickTargets ){
				HasteRemoved(target);
			}
		}
	}
}
