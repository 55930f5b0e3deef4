

/*
 * Extends the base life stat, which also receives milliManaValue, with a per-second millihealth
 * loss plus a friendly decay radius and multiplier, all read at stats.level.
 */
namespace Dalvodor.Siege.Game
{
	public class WallDecayLifeStat : LifeStat
	{
		public readonly long millihealthRemovedPerSecond;
		public readonly long friendlyDecayRadius;
		public readonly long friendlyDecayMultiplier;

		public WallDecayLifeStat( Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats, int milliManaValue) 
			: base( rule, stats, milliManaValue) 
		{
			millihealthRemovedPerSecond		= rule.Stats["millihealthRemovedPerSecond"][ stats.level];
			friendlyDecayRadius				= rule.Stats["friendlyDecayRadius"][ stats.level];
			friendlyDecayMultiplier			= rule.Stats["friendlyDecayMultiplier"][ stats.level];
		}
	}
}
