/*
 * Grants extra armor to a unit when added, then drains that armor over time and ends once the
 * unit's armor reaches zero. Decay scales with the armor the unit currently holds, so larger pools
 * drain faster, with the ruleset minimum as a floor.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ArmorEffect : IUnitEffect
    {
        public long armorAdd;
        public long armorAddPercent;
        /// <summary>
        /// Per-mille scale: 1000 leaves the ruleset decay rate unchanged and 500 halves it.
        /// </summary>
        public long armorDecayMultiplier = 1000;

        public ArmorEffect()
        {
        }

        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            long armorDecayPerSecond = unit.gameSimulationContext.ruleset.MatchRuleset.ArmorDecayPerSecond;
            armorDecayPerSecond = armorDecayPerSecond*armorDecayMultiplier/1000;
            // Example: ruleset rate 50, multiplier 1000 and currentArmor 400 give 50*400/1000 = 20
            // per second, unless MinArmorDecayPerSecond is higher.
            armorDecayPerSecond =
            IntExtensions.Max((armorDecayPerSecond*unit.unitLife.currentArmor/1000),unit.gameSimulationContext.ruleset.MatchRuleset.MinArmorDecayPerSecond);

            // At 20 per second, a 50 ms update removes 20*50/1000 = 1 armor; integer division
            // drops any fraction.
            long armorToRemove = armorDecayPerSecond*elapsedMilliseconds/1000;
            unit.unitLife.RemoveArmor(armorToRemove);

            if (unit.unitLife.currentArmor <= 0)
            {
                return false;
            }

            return true;
        }

        public void EffectAdded(Unit unit)
        {
            AddArmor (unit);
        }

        public void EffectRemoved(Unit unit)
        {
        }


        public void AddArmor(Unit unit){
            // The two grants apply independently, and zero or negative values are skipped.
            if (armorAddPercent > 0) {
                unit.unitLife.AddArmorPercent(armorAddPercent);
            }

            if (armorAdd > 0){
                unit.unitLife.AddArmor(armorAdd);
            }
        }
    }
}
