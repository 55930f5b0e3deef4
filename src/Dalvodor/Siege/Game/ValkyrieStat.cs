

/*
 * Reads this titan type's flight and landing timings, ground-phase values, landing threshold,
 * damage multiplier settings and four buff flags from the rule's stat table, each taken at index
 * stats.level. Every key must be present in rule.Stats, and each per-level table must have an
 * entry at that level. The base TitanStat receives nothing.
 */
namespace Dalvodor.Siege.Game
{
	public class ValkyrieStat : TitanStat
	{
		public readonly long flightTakeOffWindup;
		public readonly long flightTakeOffDuration;
		public readonly long flightLandWindup;
		public readonly long flightLandDuration;
		public readonly long groundMinDuration;
		public readonly long groundCooldownDuration;
		public readonly long groundUnitSearchRange;
		public readonly int minTargetsForLanding;
		public readonly int damageMultiplierIncrease;
		public readonly int titanDamageMultiplierIncrease;
		public readonly long damageMultiplierDuration;
		/// <summary>
		/// These four flags come from table entries where any nonzero value, such as 1 or 3, means
		/// true and 0 means false.
		/// </summary>
		public readonly bool applyBuffToSelf;
		public readonly bool applyBuffToFlying;
		public readonly bool applyBuffToTroops;
		public readonly bool applyBuffToTitans;

		/// <summary>
		/// minTargetsForLanding and the two multiplier increases are stored as int, while the other
		/// numeric values are stored as long.
		/// </summary>
		public ValkyrieStat( Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats) 
			: base() 
		{
			flightTakeOffWindup					= rule.Stats["flightTakeOffWindup"][ stats.level
];
			flightTakeOffDuration				= rule.Stats["flightTakeOffDuration"][ stats.level
];
			flightLandWindup					= rule.Stats["flightLandWindup"][ stats.level
];
			flightLandDuration					= rule.Stats["flightLandDuration"][ stats.level
];
			groundMinDuration					= rule.Stats["groundMinDuration"][ stats.level
];
			groundCooldownDuration				= rule.Stats["groundCooldownDuration"][ stats.level
];
			groundUnitSearchRange				= rule.Stats["groundUnitSearchRange"][ stats.level
];
			minTargetsForLanding				= rule.Stats["minTargetsForLanding"][ stats.level
];
			damageMultiplierIncrease			= rule.Stats["damageMultiplierIncrease"][ stats.level
];
			titanDamageMultiplierIncrease		= rule.Stats["titanDamageMultiplierIncrease"][ stats.level
];
			damageMultiplierDuration			= rule.Stats["damageMultiplierDuration"][ stats.level
];
			applyBuffToSelf						= rule.Stats["applyBuffToSelf"][ stats.level
] == 0 ? false : true;
			applyBuffToFlying					= rule.Stats["applyBuffToFlying"][ stats.level
] == 0 ? false : true;
			applyBuffToTroops					= rule.Stats["applyBuffToTroops"][ stats.level
] == 0 ? false : true;
			applyBuffToTitans					= rule.Stats["applyBuffToTitans"][ stats.level
] == 0 ? false : true;
		}
	}
}
