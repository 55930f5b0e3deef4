

/*
 * Adds trigger timing, a countdown range, a radius and two trigger flags to the explosion death
 * stats built by the base constructor, each read from the rule's table at stats.level.
 */
namespace Dalvodor.Siege.Game
{
	public class TriggerDeathRadiusStat : ExplosionDeathStat
	{
		public readonly long triggerTimerDuration;
		public readonly long triggerTickDuration;
		public readonly long triggerCountdownMin;
		public readonly long triggerCountdownMax;
		public readonly long triggerRadius;
		public readonly bool triggeredByFlying;
		public readonly bool triggeredByBuildings;

		public TriggerDeathRadiusStat( Dalvodor.Siege.SharedDataDefinitions.UnitRule rule, UnitStats stats) 
			: base( rule, stats) 
		{
			triggerTimerDuration		= rule.Stats["triggerTimerDuration"][ stats.level];
			triggerTickDuration			= rule.Stats["triggerTickDuration"][ stats.level];
			triggerCountdownMin			= rule.Stats["triggerCountdownMin"][ stats.level];
			triggerCountdownMax			= rule.Stats["triggerCountdownMax"][ stats.level];
			triggerRadius				= rule.Stats["triggerRadius"][ stats.level];
			// Any nonzero table entry counts as true, so 1 and 2 both set the flag and only 0
			// clears it.
			triggeredByFlying			= rule.Stats["triggeredByFlying"][ stats.level] == 0 ? false : true;
			triggeredByBuildings		= rule.Stats["triggeredByBuildings"][ stats.level] == 0 ? false : true;
		}
	}
}
