/*
 * Wisp card stats: extends the radius spell stats with a move speed multiplier increase and a wisp
 * base move speed, each read per card level from the rule's stat table.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class WispCardStat : RadiusSpellCardStat
    {
        public int moveSpeedMultiplierIncrease;
        public int wispBaseMoveSpeed;
        
        public WispCardStat() : base()
        {

        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel) 
        {
            base.Initialize(rule, playerIndex, cardLevel);

            // Each stat name must be present in rule.Stats with an entry for cardLevel.
            this.moveSpeedMultiplierIncrease = rule.Stats["moveSpeedMultiplierIncrease"][cardLevel];
            this.wispBaseMoveSpeed = rule.Stats["wispBaseMoveSpeed"][cardLevel];
        }
    }
}
