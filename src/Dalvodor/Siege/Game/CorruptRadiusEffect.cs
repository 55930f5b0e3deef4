
/*
 * An aura that runs once per tick for each unit in its radius. It deals damagePerTick to that unit
 * and keeps a CorruptDamage visual effect running on it. The target is also passed as the damage
 * source.
 */
namespace Dalvodor.Siege.Game
{
	public class CorruptRadiusEffect : AuraEffect
	{
		public long damagePerTick;

		public CorruptRadiusEffect()
		{
		}

		protected override void TargetTickUpdateInRadius(Unit targetUnit)
		{
			// apply damage
			targetUnit.unitLife.TakeDamage(targetUnit, damagePerTick);

			// visualizer
			var visualizerEffect = targetUnit.GetVisualizerEffect(GameConstants.UnitEffectId.CorruptDamage);
			if (visualizerEffect == null)
			{
				visualizerEffect = new VisualizerEffect();
				// The visual lasts two ticks, so it stays up only while following ticks keep
				// renewing it. For example, a 500 ms tick gives it 1000 ms.
				visualizerEffect.millisecondsTillEffectExpires = this.tickDuration * 2;
				visualizerEffect.effectId = GameConstants.UnitEffectId.CorruptDamage;
				targetUnit.AddEffect(visualizerEffect);
			}
			else
			{
				// An existing visual is renewed and ticked instead of adding a second one, so a
				// unit inside the radius carries only one CorruptDamage effect.
				visualizerEffect.millisecondsTillEffectExpires = this.tickDuration * 2;
				visualizerEffect.visualizer.TickEffect();
			}
		}

	}
}
