/*
 * Per-level portal values: the flat and percent armor given to spawned units, the range for the
 * random rise delay, and how long the rise effect lasts.
 */
using Dalvodor.Siege.SharedDataDefinitions;
namespace Dalvodor.Siege.Game
{
    public class PortalCardStat : RadiusSpellCardStat
    {
        public int armorPercentAdd;
        public int armorAdd;
        public int minRiseDelay;
        public int maxRiseDelay;
        public int riseDuration;

        public PortalCardStat()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel) {
            base.Initialize(rule, playerIndex, cardLevel);
            armorPercentAdd = rule.Stats["armorPercentAdd"][cardLevel];
            armorAdd = rule.Stats["armorAdd"][cardLevel];
            minRiseDelay = rule.Stats["minRiseDelay"][cardLevel];
            maxRiseDelay = rule.Stats["maxRiseDelay"][cardLevel];
            riseDuration = rule.Stats["riseDuration"][cardLevel];
        }
    }
}
