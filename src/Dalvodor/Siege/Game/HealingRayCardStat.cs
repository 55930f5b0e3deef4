/*
 * Values for the healing ray, read per level. HealingRaySpell passes both of them straight to
 * HealDamagePercent for each unit it hits.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class HealingRayCardStat : RadiusSpellCardStat
    {
        public int healMultiplier;
        public int maxMillihealthHealed;

        public HealingRayCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            healMultiplier = rule.Stats["healMultiplier"][cardLevel];
            maxMillihealthHealed = rule.Stats["maxMillihealthHealed"][cardLevel];
        }
    }
}
