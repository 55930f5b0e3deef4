/*
 * Haste behaviour is inherited from HasteEffect; the subtype also carries IUnitSpellEffect.
 */
namespace Dalvodor.Siege.Game
{
	public class HasteSpellEffect : HasteEffect, IUnitSpellEffect, IUnitEffect
	{
		public HasteSpellEffect()
		{
		}
	}
}
