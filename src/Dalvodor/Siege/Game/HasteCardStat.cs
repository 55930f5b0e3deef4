/*
 * Per-level haste values, read after the base radius-spell fields; HasteCard copies both of them
 * into every HasteSpellEffect it creates.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class HasteCardStat : RadiusSpellCardStat
    {
        public int attackSpeedMultiplierIncrease;
        public int moveSpeedMultiplierIncrease;

        public HasteCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            attackSpeedMultiplierIncrease = rule.Stats["attackSpeedMultiplierIncrease"][cardLevel];
            moveSpeedMultiplierIncrease = rule.Stats["moveSpeedMultiplierIncrease"][cardLevel];
        }
    }
}
