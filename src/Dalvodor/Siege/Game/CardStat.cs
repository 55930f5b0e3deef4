/*
 * Holds the values every played card carries: the owning player index, the card level and the mana
 * cost copied from the CardRule. Subclasses override Initialize, call this base version first,
 * then read their own stats for the level.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using DG.Tweening;



namespace Dalvodor.Siege.Game
{
    public class CardStat
    {
        public int playerIndex;
        public int cardLevel;
        public int manaCost;

        public CardStat()
        {

        }

        public virtual void Initialize(CardRule rule, int playerIndex, int cardLevel)
        {
            this.playerIndex = playerIndex;
            this.cardLevel = cardLevel;
            this.manaCost = rule.ManaCost;
        }
    }
}
