/*
 * A RadiusSpellCardStat subtype whose Initialize only forwards to the base, so it holds exactly
 * the base stats.
 */
using Dalvodor.Lockstep;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ArcaneAegisCardStat : RadiusSpellCardStat
    {
        #region Public Methods
        public override void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            base.Initialize(rule, playerIndex, cardLevel);
        }
        #endregion
    }
}
