/*
 * Coldsnap has no values of its own; it uses the radius-spell stats, including effectDuration as
 * the freeze length.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ColdsnapCardStat : RadiusSpellCardStat
    {
        public ColdsnapCardStat()
        {
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
        }

    }

}
