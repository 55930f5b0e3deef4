/*
 * Tidal wave card stats: reads speed and both knockback factors for the card level from the rule's
 * stat table and picks the push direction from the caster's side.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class TidalWaveCardStat : RectSpellCardStat
    {
        public Vector2Fixed knockbackVector;
        public int speed;
        public int knockbackFactor;
        public int titanKnockbackFactor;
        
        public TidalWaveCardStat() : base()
        {
            
        }

        public override void Initialize(CardRule rule, int playerIndex, int cardLevel) 
        {
            base.Initialize(rule, playerIndex, cardLevel);

            this.speed = rule.Stats["speed"][cardLevel];
            this.knockbackFactor = rule.Stats["knockbackFactor"][cardLevel];
            this.titanKnockbackFactor = rule.Stats["titanKnockbackFactor"][cardLevel];

            // Player 0 pushes Up and player 1 pushes Down; any other player index leaves
            // knockbackVector unassigned here.
            if (playerIndex == 0)
            {
                this.knockbackVector = Vector2Fixed.Up;
            }
            else if (playerIndex == 1)
            {
                this.knockbackVector = Vector2Fixed.Down;
            }
        }
    }
}
