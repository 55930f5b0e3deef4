/*
 * Per-level gravity well tuning, read from the card rule after the base radius-spell values;
 * SimulationUpdate in GravityWellCard casts to this type to read both fields.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class GravityWellCardStat : RadiusSpellCardStat
    {
        public int knockbackSpeed;
        public int swirlMagnitude;

        public GravityWellCardStat() : base()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
            knockbackSpeed = rule.Stats["knockbackSpeed"][cardLevel];
            swirlMagnitude = rule.Stats["swirlMagnitude"][cardLevel];
        }
    }
}
