/*
 * Per-level values for the protection circle. The three damage-taken decreases are copied into
 * each unit's protection effect. circleDuration sets the spell's lifetime, while effectDuration
 * sets how long a unit stays protected after its last reset. expandDuration and contractDuration
 * are the times for one full sweep between the radius bounds, and a zero disables that direction.
 * minRadius and maxRadius bound the animated radius and clamp the starting spellRadius.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ProtectionCardStat : RadiusSpellCardStat
    {
        public int damageTakenMultiplierDecrease;
        
        public int damageTakenByBuildingsMultiplierDecrease;

        public int damageTakenByTitansMultiplierDecrease;

        public int circleDuration;

        public int expandDuration;

        public int contractDuration;

        public int maxRadius;

        public int minRadius;

        public ProtectionCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            damageTakenMultiplierDecrease = rule.Stats["damageTakenMultiplierDecrease"][cardLevel];
            damageTakenByBuildingsMultiplierDecrease = rule.Stats["damageTakenByBuildingsMultiplierDecrease"][cardLevel];
            damageTakenByTitansMultiplierDecrease = rule.Stats["damageTakenByTitansMultiplierDecrease"][cardLevel];
            circleDuration = rule.Stats["circleDuration"][cardLevel];
            expandDuration = rule.Stats["expandDuration"][cardLevel];
            contractDuration = rule.Stats["contractDuration"][cardLevel];
            maxRadius = rule.Stats["maxRadius"][cardLevel];
            minRadius = rule.Stats["minRadius"][cardLevel];
        }
    }
}
