/*
 * Reads the per-level stats of an accelerating spawner from a unit rule and wraps each one in a
 * LongModifier, so effects can scale it at runtime. AccelSpawnUnitStat holds the fixed values for
 * the unit's level, and AccelSpawnUnitStatModifier is built from one to expose adjustable copies.
 */
using Dalvodor.Lockstep;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	public class AccelSpawnUnitStat : SpawnUnitStat
	{
		public readonly long spawnEffectDuration;
		public readonly long decreaseDurationPerSpawn;
		public readonly long minSpawnDuration;
		
		public AccelSpawnUnitStat(UnitRule rule, UnitStats stats)
			: base(rule, stats)
		{
			// Each value is indexed by stats.level, so the rule's tables need an entry for that
			// level.
			this.spawnEffectDuration = rule.Stats["spawnEffectDuration"][stats.level];
			this.decreaseDurationPerSpawn = rule.Stats["decreaseDurationPerSpawn"][stats.level];
			this.minSpawnDuration = rule.Stats["minSpawnDuration"][stats.level];
		}

	}

	public class AccelSpawnUnitStatModifier : SpawnUnitStatModifier
	{
		public LongModifier spawnEffectDuration;
		public LongModifier decreaseDurationPerSpawn;
		public LongModifier minSpawnDuration;
		public AccelSpawnUnitStatModifier(AccelSpawnUnitStat stat) : base(stat)
        {
			this.spawnEffectDuration = new LongModifier(stat.spawnEffectDuration);
			this.decreaseDurationPerSpawn = new LongModifier(stat.decreaseDurationPerSpawn);
			this.minSpawnDuration = new LongModifier(stat.minSpawnDuration);
		}
	}
}
