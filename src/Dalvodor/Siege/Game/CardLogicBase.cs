/*
 * Base for card-specific logic: by default it reports CardId.None and never considers playing the
 * card now reasonable.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class CardLogicBase
	{
		public CardLogicBase()
        {
        }

        public virtual CardId CardID
        {
            get
            {
                return CardId.None;
            }
        }

        public virtual bool ReasonableToPlayNow()
        {
            return false;
        }
	}
}
