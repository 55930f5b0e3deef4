/*
 * Values for the healing circle, read per level: the default and titan heal rates, and
 * circleDuration, which is how long the zone keeps refreshing units.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class HealingCircleCardStat : RadiusSpellCardStat
    {
        /// <summary>
        /// These fields are stored unchanged as millihealthPerSecond on the regeneration effects.
        /// </summary>
        public long healthPerSecond;
        public long healthPerSecondTitan;
        public int circleDuration;

        public HealingCircleCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            healthPerSecond = rule.Stats["healthPerSecond"][cardLevel];
            healthPerSecondTitan = rule.Stats["healthPerSecondTitan"][cardLevel];
            circleDuration = rule.Stats["circleDuration"][cardLevel];
        }
    }
}
