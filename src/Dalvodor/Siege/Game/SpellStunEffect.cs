/*
 * A stun that also carries the spell-effect interface, with behavior inherited unchanged from
 * StunEffect.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
    public class SpellStunEffect : StunEffect, IUnitSpellEffect
    {
        public SpellStunEffect()
        {
        }
    }
}
