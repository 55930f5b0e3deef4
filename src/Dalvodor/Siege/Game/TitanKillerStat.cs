

/*
 * Reads three per-level weapon durations from the rule's stat table at index stats.level; the base
 * TitanStat takes no arguments, so the rule is used only here.
 */
namespace Dalvodor.Siege.Game
{
	public class TitanKillerStat : TitanStat
	{
		public readonly long weaponCooldownDuration;
		public readonly long weaponAppearDuration;
		public readonly long weaponRegenDuration;

		public TitanKillerStat( Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats) 
			: base() 
		{
			weaponCooldownDuration		= rule.Stats["weaponCooldownDuration"][ stats.level
];
			weaponAppearDuration		= rule.Stats["weaponAppearDuration"][ stats.level
];
			weaponRegenDuration			= rule.Stats["weaponRegenDuration"][ stats.level
];
		}
	}
}
