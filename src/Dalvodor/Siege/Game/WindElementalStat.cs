

/*
 * Reads the whirlwind settings from the rule's stat table at stats.level: a required unit count, a
 * trigger radius, an attack duration, and a radius and windup duration each for knock-in and for
 * damage. The base TitanStat receives nothing.
 */
namespace Dalvodor.Siege.Game
{
	public class WindElementalStat : TitanStat
	{
		public readonly int whirlwindUnitCountRequired;
		public readonly long whirlwindTriggerRadius;
		public readonly long whirlwindAttackDuration;
		public readonly long whirlwindKnockinWindupDuration;
		public readonly long whirlwindKnockinRadius;
		public readonly long whirlwindDamageRadius;
		public readonly long whirlwindDamageWindupDuration;

		/// <summary>
		/// whirlwindUnitCountRequired is stored as int and the rest as long, and every key must
		/// exist in rule.Stats.
		/// </summary>
		public WindElementalStat( Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats) 
			: base() 
		{
			whirlwindUnitCountRequired				= rule.Stats["whirlwindUnitCountRequired"][ stats.level
];
			whirlwindTriggerRadius					= rule.Stats["whirlwindTriggerRadius"][ stats.level
];
			whirlwindAttackDuration					= rule.Stats["whirlwindAttackDuration"][ stats.level
];
			whirlwindKnockinWindupDuration			= rule.Stats["whirlwindKnockinWindupDuration"][ stats.level
];
			whirlwindKnockinRadius					= rule.Stats["whirlwindKnockinRadius"][ stats.level
];
			whirlwindDamageRadius					= rule.Stats["whirlwindDamageRadius"][ stats.level
];
			whirlwindDamageWindupDuration			= rule.Stats["whirlwindDamageWindupDuration"][ stats.level
];
		}
	}
}
