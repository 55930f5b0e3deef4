/*
 * Adds enrage's two multipliers, read from the card rule at cardLevel after the radius-spell
 * values load; DamageIncreaseEffect reads them through its enrageStats reference.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class EnrageCardStat : RadiusSpellCardStat
    {
        public int damageMultiplierIncrease;
        public int damageTakenMultiplierDecrease;

        public EnrageCardStat()
        {

        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            this.damageMultiplierIncrease = rule.Stats["damageMultiplierIncrease"][cardLevel];
            this.damageTakenMultiplierDecrease = rule.Stats["damageTakenMultiplierDecrease"][cardLevel];
        }
    }

}
