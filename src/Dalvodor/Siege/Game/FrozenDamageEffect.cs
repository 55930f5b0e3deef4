namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Damage effect that freezes the unit hit for effectDuration. Freezing again refreshes the
    /// duration of the freeze already on the unit instead of adding a second one.
    /// </summary>
    public class FrozenDamageEffect : IDamageEffect
    {
        public long effectDuration;

        public FrozenDamageEffect()
        {
        }

        public void ApplyDamageEffect(Unit fromUnit, Unit toUnit)
        {
            if (!toUnit.Alive)
            {
                return;
            }

            StunEffect existingEffect = null;
            foreach (StunEffect effect in toUnit.GetUnitEffects<StunEffect>())
            {
                if (effect.effectId == GameConstants.UnitEffectId.Frozen)
                {
                    existingEffect = effect;
                }
            }

            if (existingEffect == null)
            {
                StunEffect freeze = new StunEffect();
                freeze.millisecondsTillEffectExpires = effectDuration;
                freeze.effectId = GameConstants.UnitEffectId.Frozen;
                toUnit.AddEffect(freeze);
            }
            else
            {
                existingEffect.millisecondsTillEffectExpires = effectDuration;
            }
            toUnit.unitVisualizer.HandleForcedMovement(effectDuration);
        }
    }
}
