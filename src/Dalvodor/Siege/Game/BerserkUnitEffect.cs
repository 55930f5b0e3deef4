/*
 * Puts a unit into a berserk state for a limited time. The unit gets damage immunity, higher move
 * speed and damage multipliers, shorter attack timings, and a visual and animation change.
 * EffectAdded applies every change, and EffectRemoved reverses each one with the matching call and
 * the same values, so the three multiplier fields must not change while active. The lifetime comes
 * from the inherited TimeLimitedEffect update, which this class does not override.
 */
namespace Dalvodor.Siege.Game
{
    public class BerserkUnitEffect : TimeLimitedEffect
    {
        //Modifier
        public long damageMultiplierIncrease;
        public long attackSpeedMultiplierIncrease;
        public long moveSpeedMultiplierIncrease;

        // Visualizer
        public IUnitEffectVisualizer visualizer;
        
        public BerserkUnitEffect()
        {
        }

        public override void EffectAdded(Unit unit)
        {
            unit.unitLife.SetDamageImmune();

            unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(moveSpeedMultiplierIncrease);
            unit.AddDamageMultiplier(damageMultiplierIncrease);

            // Attack timings come in one of two stat shapes. A multi-attack unit has every attack
            // and damage-point duration shortened, and a single-attack unit has its one pair
            // shortened. Any other attack stat type gets no speed change.
            MultipleAttackStatModifier multAttackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;

            if (multAttackStat != null)
            {
                for (int i = 0; i < multAttackStat.attackDurations.Length; i++)
                {
                    multAttackStat.attackDurations[i].DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
                }

                for (int i = 0; i < multAttackStat.durationsUntilDamage.Length; i++)
                {
                    multAttackStat.durationsUntilDamage[i].DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
                }
            }
            else
            {
                SingleAttackStatModifier singleAttack = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;

                if (singleAttack != null)
                {
                    singleAttack.attackDuration.DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
                    singleAttack.durationUntilDamage.DecreaseDurationWithMultiplier(attackSpeedMultiplierIncrease);
                }
            }

            // The visualizer gets the same multiplier, so animation speed follows the shortened
            // attack durations.
            unit.unitVisualizer.HandleAttackSpeedChange(attackSpeedMultiplierIncrease);
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Berserk, unit);
            // Animation mode 1 is set here, and mode 0 is restored on removal.
            unit.unitVisualizer.SetAnimationMode(1);
        }

        public override void EffectRemoved(Unit unit)
        {
            // Removal mirrors EffectAdded step by step, pairing each change with its inverse.
            unit.unitLife.RemoveDamageImmune();

            unit.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(moveSpeedMultiplierIncrease);
            unit.SubtractDamageMultiplier(damageMultiplierIncrease);

            MultipleAttackStatModifier multAttackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;

            if (multAttackStat != null)
            {
                for (int i = 0; i < multAttackStat.attackDurations.Length; i++)
                {
                    multAttackStat.attackDurations[i].IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
                }

                for (int i = 0; i < multAttackStat.durationsUntilDamage.Length; i++)
                {
                    multAttackStat.durationsUntilDamage[i].IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
                }
            }
            else
            {
                SingleAttackStatModifier singleAttack = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;

                if (singleAttack != null)
                {
                    singleAttack.attackDuration.IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
                    singleAttack.durationUntilDamage.IncreaseDurationWithMutiplier(attackSpeedMultiplierIncrease);
                }
            }

            // The sign is flipped so the visualizer undoes the earlier speed change.
            if(unit.unitVisualizer != null) unit.unitVisualizer.HandleAttackSpeedChange(-attackSpeedMultiplierIncrease);

            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }

            unit.unitVisualizer.SetAnimationMode(0);
        }
    }
}
