/*
 * ProtectionUnitEffect marked as a spell effect; DecayEffect looks up this type to reduce decay
 * damage.
 */
namespace Dalvodor.Siege.Game
{
	public class ProtectionUnitSpellEffect : ProtectionUnitEffect, IUnitSpellEffect, IUnitEffect
	{
		public ProtectionUnitSpellEffect()
		{
		}
	}
}
