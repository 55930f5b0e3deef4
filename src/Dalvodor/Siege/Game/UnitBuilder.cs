/*
 * Turns a UnitRule's component names into a unit's stat objects and runtime behaviour objects.
 * Each Create…Stat method reads one string from unitRule.Components and stores a matching stat
 * object on a shared UnitStats. Its partner Create… method wraps that stat in a modifier on
 * unit.unitStatsModifier and installs the handler and intrinsic effects on the Unit. The partners
 * cast the stats with `as`, so each stat method must run before its partner with the same rule.
 * The Special pair must run after the others because it overwrites death, attack, target and
 * damage choices. The string arrays list the names each switch recognises, and IndexOfComponent
 * looks names up in them.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Every switch here falls back to a default branch, so a component name that no case matches
	/// still produces a unit instead of throwing.
	/// </summary>
	public static class UnitBuilder
	{
		/// <summary>
		/// Scans the array front to back and returns the first index whose entry equals component,
		/// using string value equality. A null componentArray throws when Length is read.
		/// </summary>
		public static int IndexOfComponent(string[] componentArray, string component)
		{
			for(int i = 0; i < componentArray.Length; ++i)
			{
				if(componentArray[i] == component)
				{
					return i;
				}
			}
			// A name that is not found gives 0, the same result as a match on the first entry. For
			// example, "Unknown" in LifeComponents and "Normal" both give 0, so callers cannot
			// tell a miss from index 0.
			return 0;
		}

		/// <summary>
		/// Fills lifeStat on unitStats and passes milliManaValue to whichever life stat is built.
		/// It also creates spatialStat, which CreateUnitLife later wraps, so this must run first.
		/// </summary>
		public static void CreateUnitLifeStat(UnitStats unitStats, UnitRule unitRule, int milliManaValue)
		{
			// spatialStat is built for every life component, before the switch. The life stat
			// constructors receive unitStats after this assignment.
			unitStats.spatialStat = new SpatialStat(unitRule, unitStats);

			switch(unitRule.Components.Life)
			{
				case "Normal":
				{
					unitStats.lifeStat = new LifeStat(unitRule, unitStats, milliManaValue);
					break;
				}
				case "Decay":
				{
					unitStats.lifeStat = new DecayingLifeStat(unitRule, unitStats, milliManaValue);
					break;
				}
				// Unknown life names get the same plain LifeStat as "Normal".
				default:
				{
					unitStats.lifeStat = new LifeStat(unitRule, unitStats, milliManaValue);
					break;
				}
			}
		}

		/// <summary>
		/// Wraps the stats built by CreateUnitLifeStat in modifiers and installs a LifeHandler for
		/// every life component. Only "Decay" also adds an effect.
		/// </summary>
		public static void CreateUnitLife(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			// Reads unitStats.spatialStat, which is set only by CreateUnitLifeStat.
			unit.unitStatsModifier.spatialStat = new SpatialStatModifier(unitStats.spatialStat);

			switch(unitRule.Components.Life)
			{
				case "Normal":
				{
					unit.unitStatsModifier.lifeStat = new LifeStatModifier(unitStats.lifeStat);
					unit.unitLife = new LifeHandler();
					break;
				}
				case "Decay":
				{
					// The `as` cast gives null unless CreateUnitLifeStat built a DecayingLifeStat
					// from the same rule.
					unit.unitStatsModifier.lifeStat = new DecayingLifeStatModifier(unitStats.lifeStat as DecayingLifeStat);
					unit.unitLife = new LifeHandler();
					// The decay effect is intrinsic to the unit. A unit whose damage component is
					// also "Decay" gets another DecayEffect from CreateUnitDamage.
					DecayEffect effect = new DecayEffect();
					unit.AddIntrinsicEffect(effect);
					break;
				}
				default:
				{
					unit.unitStatsModifier.lifeStat = new LifeStatModifier(unitStats.lifeStat);
					unit.unitLife = new LifeHandler();
					break;
				}
			}
		}

		/// <summary>
		/// Chooses the death stat class from Components.Death. The "Gorgon" special later replaces
		/// this deathStat, so this has to run before CreateUnitSpecialStat.
		/// </summary>
		public static void CreateUnitDeathStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch(unitRule.Components.Death)
			{
				case "Normal":
				{
					unitStats.deathStat = new DeathStat(unitRule, unitStats);
					break;
				}
				case "Explode":
				{
					unitStats.deathStat = new ExplosionDeathStat(unitRule, unitStats);
					break;
				}
				case "Spawn":
				{
					unitStats.deathStat = new UnitSpawnDeathStat(unitRule, unitStats);
					break;
				}
				case "Fear":
				{
					unitStats.deathStat = new FearDeathStat(unitRule, unitStats);
					break;
				}
				// "Damage" shares the plain DeathStat with "Normal". Only the handler chosen in
				// CreateUnitDeath differs.
				case "Damage":
				{
					unitStats.deathStat = new DeathStat(unitRule, unitStats);
					break;
				}
				// The triggered explosion stores its trigger settings in a TriggerDeathRadiusStat,
				// which CreateUnitDeath copies into an effect.
				case "TriggeredExplode":
				{
					unitStats.deathStat = new TriggerDeathRadiusStat(unitRule, unitStats);
					break;
				}
				default:
				{
					unitStats.deathStat = new DeathStat(unitRule, unitStats);
					break;
				}
			}
		}

		/// <summary>
		/// Wraps deathStat in the modifier that matches Components.Death and picks the death
		/// handler. Both explosion variants share ExplosionDeathHandler, and "Spawn" and "Damage"
		/// reuse the plain DeathStatModifier with their own handlers.
		/// </summary>
		public static void CreateUnitDeath(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			switch(unitRule.Components.Death)
			{
				case "Normal":
				{
					unit.unitStatsModifier.deathStat = new DeathStatModifier(unitStats.deathStat);
					unit.unitDeath = new DeathHandler();
					break;
				}
				case "Explode":
				{
					// Requires deathStat to be an ExplosionDeathStat. Otherwise the `as` cast
					// hands null to the modifier.
					unit.unitStatsModifier.deathStat = new ExplosionDeathStatModifier(unitStats.deathStat as ExplosionDeathStat);
					unit.unitDeath = new ExplosionDeathHandler();
					break;
				}
				case "Spawn":
				{
					unit.unitStatsModifier.deathStat = new DeathStatModifier(unitStats.deathStat);
					unit.unitDeath = new UnitSpawnDeathHandler();
					break;
				}
				case "Fear":
				{
					unit.unitStatsModifier.deathStat = new FearDeathStatModifier(unitStats.deathStat as FearDeathStat);
					unit.unitDeath = new FearDeathHandler();
					break;
				}
				case "Damage":
				{
					unit.unitStatsModifier.deathStat = new DeathStatModifier(unitStats.deathStat);
					unit.unitDeath = new DamageDeathHandler();
					break;
				}
				case "TriggeredExplode":
				{
					unit.unitStatsModifier.deathStat = new TriggerDeathRadiusStatModifier(unitStats.deathStat as TriggerDeathRadiusStat);
					unit.unitDeath = new ExplosionDeathHandler();
					// The trigger values are copied from the modifier just assigned above, so any
					// modifications it applies are read here, not the base stat. Each value is
					// cast to long, and the countdown bounds are narrowed further to int.
					TriggerDeathRadiusEffect triggeredAoEDeath = new TriggerDeathRadiusEffect();
					triggeredAoEDeath.timerDuration = (long)(unit.unitStatsModifier.deathStat as TriggerDeathRadiusStatModifier).triggerTimerDuration;
					triggeredAoEDeath.tickDuration = (long)(unit.unitStatsModifier.deathStat as TriggerDeathRadiusStatModifier).triggerTickDuration;
					triggeredAoEDeath.countdownDurationMin = (int)(long)(unit.unitStatsModifier.deathStat as TriggerDeathRadiusStatModifier).triggerCountdownMin;
					triggeredAoEDeath.countdownDurationMax = (int)(long)(unit.unitStatsModifier.deathStat as TriggerDeathRadiusStatModifier).triggerCountdownMax;
					triggeredAoEDeath.triggerRadius = (long)(unit.unitStatsModifier.deathStat as TriggerDeathRadiusStatModifier).triggerRadius;
					// The two building and flying flags come from the base TriggerDeathRadiusStat,
					// read through the modifier's unitStats reference, not from the modifier.
					triggeredAoEDeath.triggeredByBuildings = (unit.unitStatsModifier.unitStats.deathStat as TriggerDeathRadiusStat).triggeredByBuildings;
					triggeredAoEDeath.triggeredByFlying = (unit.unitStatsModifier.unitStats.deathStat as TriggerDeathRadiusStat).triggeredByFlying;
					unit.AddIntrinsicEffect(triggeredAoEDeath);
					break;
				}
				default:
				{
					unit.unitStatsModifier.deathStat = new DeathStatModifier(unitStats.deathStat);
					unit.unitDeath = new DeathHandler();
					break;
				}
			}
		}

		/// <summary>
		/// Picks the target search stat class. Several target names share PriorityTargetSearchStat
		/// or TargetSearchStat, and the search behaviour is told apart only in CreateUnitTarget.
		/// </summary>
		public static void CreateUnitTargetStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch(unitRule.Components.Target)
			{
				case "Nearest":
				{
					unitStats.targetSearchStat = new TargetSearchStat(unitRule, unitStats);
					break;
				}
				case "PriorityBuilding":
				{
					unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
					break;
				}
				case "MultiRanged":
				{
					unitStats.targetSearchStat = new TargetSearchStat(unitRule, unitStats);
					break;
				}
				case "FarthestPriorityTroop":
				{
					unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
					break;
				}
				case "PriorityBuildingMin":
				{
					unitStats.targetSearchStat = new PriorityMinimumSearchStat(unitRule, unitStats);
					break;
				}
				case "HealNearestAlly":
				{
					unitStats.targetSearchStat = new HealerSearchStat(unitRule, unitStats);
					break;
				}
				case "PriorityTitan":
				{
					unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
					break;
				}
				case "NearestMin":
				{
					unitStats.targetSearchStat = new MinRangeSearchStat(unitRule, unitStats);
					break;
				}
				case "PriorityFlying":
				{
					unitStats.targetSearchStat = new PriorityTargetSearchStat(unitRule, unitStats);
					break;
				}
				default:
				{
					unitStats.targetSearchStat = new TargetSearchStat(unitRule, unitStats);
					break;
				}
			}
		}

		/// <summary>
		/// Installs the target search modifier and the search behaviour for Components.Target.
		/// CreateUnitDamage's "CorruptRadius" branch reads the targetSearchStat modifier set here,
		/// so this must run before CreateUnitDamage.
		/// </summary>
		public static void CreateUnitTarget(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			switch(unitRule.Components.Target)
			{
				case "Nearest":
				{
					unit.unitStatsModifier.targetSearchStat = new TargetSearchStatModifier(unitStats.targetSearchStat);
					unit.unitTarget = new FindNearestEnemy();
					break;
				}
				case "PriorityBuilding":
				{
					unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
					unit.unitTarget = new FindNearestEnemyPrioritizeBuilding();
					break;
				}
				case "MultiRanged":
				{
					// "MultiRanged" uses the plain stat modifier but its own search class.
					unit.unitStatsModifier.targetSearchStat = new TargetSearchStatModifier(unitStats.targetSearchStat);
					unit.unitTarget = new MultipleRangedAttacksFindNearestEnemy();
					break;
				}
				case "FarthestPriorityTroop":
				{
					unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
					unit.unitTarget = new FindFarthestEnemyPrioritizeTroops();
					break;
				}
				case "PriorityBuildingMin":
				{
					unit.unitStatsModifier.targetSearchStat = new PriorityMinimumSearchStatModifier(unitStats.targetSearchStat as PriorityMinimumSearchStat);
					unit.unitTarget = new FindNearestEnemyPrioritizeBuildingMin();
					break;
				}
				case "HealNearestAlly":
				{
					unit.unitStatsModifier.targetSearchStat = new HealerSearchStatModifier(unitStats.targetSearchStat as HealerSearchStat);
					unit.unitTarget = new HealerFindNearestAlly();
					break;
				}
				case "PriorityTitan":
				{
					unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
					unit.unitTarget = new FindNearestEnemyPrioritizeTitan();
					break;
				}
				case "NearestMin":
				{
					unit.unitStatsModifier.targetSearchStat = new MinRangeSearchStatModifier(unitStats.targetSearchStat as MinRangeSearchStat);
					unit.unitTarget = new FindNearestEnemyMin();
					break;
				}
				case "PriorityFlying":
				{
					unit.unitStatsModifier.targetSearchStat = new PriorityTargetSearchStatModifier(unitStats.targetSearchStat as PriorityTargetSearchStat);
					unit.unitTarget = new FindNearestEnemyPrioritizeFlying();
					break;
				}
				// Unknown target names behave like "Nearest".
				default:
				{
					unit.unitStatsModifier.targetSearchStat = new TargetSearchStatModifier(unitStats.targetSearchStat);
					unit.unitTarget = new FindNearestEnemy();
					break;
				}
			}
		}

		/// <summary>
		/// Picks the movement stat. "Normal", "None" and unknown names all share MovementStat, and
		/// only "Blink" and "ChargeBuilding" need extended stats.
		/// </summary>
		public static void CreateUnitMoveStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch(unitRule.Components.Move)
			{
				case "Normal":
				{
					unitStats.movementStat = new MovementStat(unitRule, unitStats);
					break;
				}
				// A unit that does not move still gets a MovementStat. The NoMovement behaviour
				// set in CreateUnitMove is what keeps it still.
				case "None":
				{
					unitStats.movementStat = new MovementStat(unitRule, unitStats);
					break;
				}
				case "Blink":
				{
					unitStats.movementStat = new BlinkMovementStat(unitRule, unitStats);
					break;
				}
				case "ChargeBuilding":
				{
					unitStats.movementStat = new ChargeMovementStat(unitRule, unitStats);
					break;
				}
				default:
				{
					unitStats.movementStat = new MovementStat(unitRule, unitStats);
					break;
				}
			}
		}

		/// <summary>
		/// Installs the movement modifier and movement behaviour. The blink and charge variants
		/// still walk, and they add an intrinsic effect that uses the movement modifier.
		/// </summary>
		public static void CreateUnitMove(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			switch(unitRule.Components.Move)
			{
				case "Normal":
				{
					unit.unitStatsModifier.movementStat = new MovementStatModifier(unitStats.movementStat);
					unit.unitMovement = new WalkMovement();
					break;
				}
				case "None":
				{
					unit.unitStatsModifier.movementStat = new MovementStatModifier(unitStats.movementStat);
					unit.unitMovement = new NoMovement();
					break;
				}
				case "Blink":
				{
					// The effect keeps a reference to the modifier assigned here, not to the base
					// stat, so it reads values after modification.
					unit.unitStatsModifier.movementStat = new BlinkMovementStatModifier(unitStats.movementStat as BlinkMovementStat);
					unit.unitMovement = new WalkMovement();
					AutoBlinkEffect blinkEffect = new AutoBlinkEffect();
					blinkEffect.stat = unit.unitStatsModifier.movementStat as BlinkMovementStatModifier;
					unit.AddIntrinsicEffect(blinkEffect);
					break;
				}
				case "ChargeBuilding":
				{
					// Same pattern as "Blink": a walking unit plus a ChargeBuildingEffect bound to
					// the ChargeMovementStatModifier.
					unit.unitStatsModifier.movementStat = new ChargeMovementStatModifier(unitStats.movementStat as ChargeMovementStat);
					unit.unitMovement = new WalkMovement();
					ChargeBuildingEffect chargeEffect = new ChargeBuildingEffect();
					chargeEffect.stat = unit.unitStatsModifier.movementStat as ChargeMovementStatModifier;
					unit.AddIntrinsicEffect(chargeEffect);
					break;
				}
				default:
				{
					unit.unitStatsModifier.movementStat = new MovementStatModifier(unitStats.movementStat);
					unit.unitMovement = new WalkMovement();
					break;
				}
			}
		}

		/// <summary>
		/// Builds the attack stat. Projectile and knockback stats are created only when the rule's
		/// Stats dictionary holds the matching velocity key, whatever the attack component is.
		/// </summary>
		public static void CreateUnitAttackStat(UnitStats unitStats, UnitRule unitRule)
		{
			// Create any necessary projectile and knockback stats.
			if(unitRule.Stats.ContainsKey("projectileVelocity"))
			{
				unitStats.projectileStat = new ProjectileStat(unitRule, unitStats);
			}
			if(unitRule.Stats.ContainsKey("knockbackVelocity"))
			{
				unitStats.knockbackStat = new KnockbackStat(unitRule, unitStats);
			}

			// Melee, Projectile, SimpleAndBuilding, NonTrackingProjectile, MinRangeProjectile and
			// unknown names share SingleAttackStat. The two multi-attack names use
			// MultipleAttackStat.
			switch(unitRule.Components.Attack)
			{
				case "Melee":
				{
					unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
					break;
				}
				case "None":
				{
					// "None" leaves attackStat null, and CreateUnitAttack then installs NoAttack.
					unitStats.attackStat = null;
					break;
				}
				case "MeleeAndRanged":
				{
					unitStats.attackStat = new MultipleAttackStat(unitRule, unitStats);
					break;
				}
				case "Projectile":
				{
					unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
					break;
				}
				case "SimpleAndBuilding":
				{
					unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
					break;
				}
				case "MultiRanged":
				{
					unitStats.attackStat = new MultipleAttackStat(unitRule, unitStats);
					break;
				}
				case "NonTrackingProjectile":
				{
					unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
					break;
				}
				case "MinRangeProjectile":
				{
					unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
					break;
				}
				default:
				{
					unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
					break;
				}
			}
		}

		/// <summary>
		/// Wraps the attack stats and installs the attack behaviour. The casts assume
		/// CreateUnitAttackStat ran with the same rule, and the "Gyrocopter" special may later
		/// replace both the modifier and the behaviour.
		/// </summary>
		public static void CreateUnitAttack(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			// Create any necessary projectile stat.
			if(unitStats.projectileStat != null)
			{
				// A projectile modifier exists only when CreateUnitAttackStat found
				// "projectileVelocity". The knockback stat gets no modifier here.
				unit.unitStatsModifier.projectileStat = new ProjectileStatModifier(unitStats.projectileStat);
			}

			switch(unitRule.Components.Attack)
			{
				case "Melee":
				{
					unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
					unit.unitAttack = new MeleeAttack();
					break;
				}
				case "None":
				{
					// The attack modifier stays null for "None", matching the null attackStat.
					unit.unitStatsModifier.attackStat = null;
					unit.unitAttack = new NoAttack();
					break;
				}
				case "MeleeAndRanged":
				{
					unit.unitStatsModifier.attackStat = new MultipleAttackStatModifier(unitStats.attackStat as MultipleAttackStat);
					unit.unitAttack = new MeleeAndRangedAttack();
					break;
				}
				case "Projectile":
				{
					unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
					unit.unitAttack = new ProjectileAttack();
					break;
				}
				case "SimpleAndBuilding":
				{
					unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
					unit.unitAttack = new SimpleAndBuildingAttack();
					break;
				}
				case "MultiRanged":
				{
					unit.unitStatsModifier.attackStat = new MultipleAttackStatModifier(unitStats.attackStat as MultipleAttackStat);
					unit.unitAttack = new MultipleRangedAttacks();
					break;
				}
				case "NonTrackingProjectile":
				{
					unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
					unit.unitAttack = new NonTrackingProjectileAttack();
					break;
				}
				case "MinRangeProjectile":
				{
					unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
					unit.unitAttack = new MinRangeProjectileAttack();
					break;
				}
				default:
				{
					// Unknown attack names get a melee attack over a SingleAttackStat, matching
					// the default branch of CreateUnitAttackStat.
					unit.unitStatsModifier.attackStat = new SingleAttackStatModifier(unitStats.attackStat as SingleAttackStat);
					unit.unitAttack = new MeleeAttack();
					break;
				}
			}
		}

		/// <summary>
		/// Builds the damage stat from Components.Damage. "None" leaves it null, and
		/// "CorruptRadius" and "CorruptedDamage" share CorruptedDamageStat, differing only in the
		/// effects CreateUnitDamage adds.
		/// </summary>
		public static void CreateUnitDamageStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch(unitRule.Components.Damage)
			{
				case "Normal":
				{
					unitStats.damageStat = new DamageStat(unitRule, unitStats);
					break;
				}
				case "None":
				{
					// A null damageStat is paired with a null unitDamage in CreateUnitDamage.
					unitStats.damageStat = null;
					break;
				}
				case "ArcSplash":
				{
					unitStats.damageStat = new ArcSplashDamageStat(unitRule, unitStats);
					break;
				}
				case "SplashLine":
				{
					unitStats.damageStat = new SplashLineDamageStat(unitRule, unitStats);
					break;
				}
				case "Multi":
				{
					unitStats.damageStat = new MultiDamageStat(unitRule, unitStats);
					break;
				}
				case "Line":
				{
					unitStats.damageStat = new LineDamageStat(unitRule, unitStats);
					break;
				}
				case "ExtraSplash":
				{
					unitStats.damageStat = new ExtraSplashDamageStat(unitRule, unitStats);
					break;
				}
				case "Fear":
				{
					unitStats.damageStat = new FearDamageStat(unitRule, unitStats);
					break;
				}
				case "LineMulti":
				{
					unitStats.damageStat = new LineMultiDamageStat(unitRule, unitStats);
					break;
				}
				case "CorruptRadius":
				{
					unitStats.damageStat = new CorruptedDamageStat(unitRule, unitStats);
					break;
				}
				case "CorruptedDamage":
				{
					unitStats.damageStat = new CorruptedDamageStat(unitRule, unitStats);
					break;
				}
				case "Decay":
				{
					unitStats.damageStat = new DamageAndDecayStat(unitRule, unitStats);
					break;
				}
				case "Heal":
				{
					unitStats.damageStat = new HealDamageStat(unitRule, unitStats);
					break;
				}
				default:
				{
					unitStats.damageStat = new DamageStat(unitRule, unitStats);
					break;
				}
			}
		}

		/// <summary>
		/// Installs the damage modifier and damage handler, and for some components an effect.
		/// Damage effects attached with SetDamageEffect sit in named slots on the handler. Effects
		/// added with AddIntrinsicEffect belong to the unit.
		/// </summary>
		public static void CreateUnitDamage(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			switch(unitRule.Components.Damage)
			{
				case "Normal":
				{
					unit.unitStatsModifier.damageStat = new DamageStatModifier(unitStats.damageStat);
					unit.unitDamage = new SimpleDamage();
					break;
				}
				case "None":
				{
					// Leaving unitDamage null here means any special that later calls
					// unit.unitDamage.SetDamageEffect without replacing the handler needs a damage
					// component other than "None".
					unit.unitStatsModifier.damageStat = null;
					unit.unitDamage = null;
					break;
				}
				case "ArcSplash":
				{
					unit.unitStatsModifier.damageStat = new ArcSplashDamageStatModifier(unitStats.damageStat as ArcSplashDamageStat);
					unit.unitDamage = new ArcSplashDamage();
					break;
				}
				case "SplashLine":
				{
					unit.unitStatsModifier.damageStat = new SplashLineDamageStatModifier(unitStats.damageStat as SplashLineDamageStat);
					unit.unitDamage = new SplashLineDamage();
					break;
				}
				case "Multi":
				{
					unit.unitStatsModifier.damageStat = new MultiDamageStatModifier(unitStats.damageStat as MultiDamageStat);
					// MultipleDamage composes handlers. "Multi" pairs the primary SimpleDamage
					// with a SecondaryDamage.
					unit.unitDamage = new MultipleDamage(new SimpleDamage(), new SecondaryDamage());
					break;
				}
				case "Line":
				{
					unit.unitStatsModifier.damageStat = new LineDamageStatModifier(unitStats.damageStat as LineDamageStat);
					unit.unitDamage = new LineDamage();
					break;
				}
				case "ExtraSplash":
				{
					unit.unitStatsModifier.damageStat = new ExtraSplashDamageStatModifier(unitStats.damageStat as ExtraSplashDamageStat);
					// "ExtraSplash" adds a third handler, ExtraSplashDamage, after the same
					// primary and secondary pair as "Multi".
					unit.unitDamage = new MultipleDamage(new SimpleDamage(), new SecondaryDamage(), new ExtraSplashDamage());
					break;
				}
				case "Fear":
				{
					unit.unitStatsModifier.damageStat = new FearDamageStatModifier(unitStats.damageStat as FearDamageStat);
					unit.unitDamage = new SimpleDamage();
					// The fear duration is read from the base FearDamageStat through the
					// modifier's unitStats reference and attached in the EffectOnFear slot.
					FearDamageEffect fearEffect = new FearDamageEffect();
					fearEffect.effectDuration = (unit.unitStatsModifier.unitStats.damageStat as FearDamageStat).fearEffectDuration;
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnFear, fearEffect);
					break;
				}
				case "LineMulti":
				{
					unit.unitStatsModifier.damageStat = new LineMultiDamageStatModifier(unitStats.damageStat as LineMultiDamageStat);
					unit.unitDamage = new MultipleDamage(new LineDamage(), new SecondaryDamage());
					break;
				}
				case "CorruptRadius":
				{
					unit.unitStatsModifier.damageStat = new CorruptedDamageStatModifier(unitStats.damageStat as CorruptedDamageStat);
					unit.unitDamage = new SimpleDamage();
					// The corrupt radius is a unit-wide intrinsic effect. Its tick, damage and
					// radius come from the modifier, converted to long, not from the base stat.
					CorruptRadiusEffect corruptRadius = new CorruptRadiusEffect();
					corruptRadius.tickDuration = (long)(unit.unitStatsModifier.damageStat as CorruptedDamageStatModifier).corruptedTickDuration;
					corruptRadius.damagePerTick = (long)(unit.unitStatsModifier.damageStat as CorruptedDamageStatModifier).corruptedDamagePerTick;
					corruptRadius.effectRadius = (long)(unit.unitStatsModifier.damageStat as CorruptedDamageStatModifier).corruptedDamageRadius;
					corruptRadius.effectId = GameConstants.UnitEffectId.CorruptRadius;
					// Borrows the target verification predicate from the targetSearchStat
					// modifier, so CreateUnitTarget must have run first or this dereference fails.
					corruptRadius.FlagValidityCheck = unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate;
					// The unit check is bound as a delegate to the base stat's
					// IsTargetCorruptionUnitValid method.
					corruptRadius.UnitValidityCheck = (unitStats.damageStat as CorruptedDamageStat).IsTargetCorruptionUnitValid;
					unit.AddIntrinsicEffect(corruptRadius);
					break;
				}
				case "CorruptedDamage":
				{
					unit.unitStatsModifier.damageStat = new CorruptedDamageStatModifier(unitStats.damageStat as CorruptedDamageStat);
					unit.unitDamage = new SimpleDamage();
					// Unlike "CorruptRadius", the corruption here travels with each hit. It is
					// placed in the EffectOnFear slot, with its values read from the base
					// CorruptedDamageStat.
					CorruptedDamageEffect corruptedDamageEffect = new CorruptedDamageEffect();
					corruptedDamageEffect.effectDuration = (unit.unitStatsModifier.unitStats.damageStat as CorruptedDamageStat).corruptedEffectDuration;
					corruptedDamageEffect.tickDuration = (unit.unitStatsModifier.unitStats.damageStat as CorruptedDamageStat).corruptedTickDuration;
					corruptedDamageEffect.damagePerTick = (unit.unitStatsModifier.unitStats.damageStat as CorruptedDamageStat).corruptedDamagePerTick;
					corruptedDamageEffect.millimultiplierHealingReduced = (unit.unitStatsModifier.unitStats.damageStat as CorruptedDamageStat).corruptedHealingReduced;
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnFear, corruptedDamageEffect);
					break;
				}
				case "Decay":
				{
					unit.unitStatsModifier.damageStat = new DamageAndDecayStatModifier(unitStats.damageStat as DamageAndDecayStat);
					unit.unitDamage = new SimpleDamage();
					// Two intrinsic effects are added: a plain DecayEffect, then a
					// DamageAndDecayEffect configured from the base DamageAndDecayStat.
					DecayEffect decayEffectDead = new DecayEffect();
					unit.AddIntrinsicEffect(decayEffectDead);
					DamageAndDecayEffect decayEffect = new DamageAndDecayEffect();
					decayEffect.tickDuration = (unit.unitStatsModifier.unitStats.damageStat as DamageAndDecayStat).tickDuration;
					decayEffect.decayPerTick = (unit.unitStatsModifier.unitStats.damageStat as DamageAndDecayStat).decayPerTick;
					decayEffect.decayPerTickTitan = (unit.unitStatsModifier.unitStats.damageStat as DamageAndDecayStat).decayPerTickTitan;
					decayEffect.slowDuration = (unit.unitStatsModifier.unitStats.damageStat as DamageAndDecayStat).slowDuration;
					decayEffect.moveSpeedMultiplierDecrease = (unit.unitStatsModifier.unitStats.damageStat as DamageAndDecayStat).moveSpeedMultiplierDecrease;
					unit.AddIntrinsicEffect(decayEffect);
					break;
				}
				case "Heal":
				{
					unit.unitStatsModifier.damageStat = new HealDamageStatModifier(unitStats.damageStat as HealDamageStat);
					// HealDamage is listed before SimpleDamage inside the MultipleDamage.
					unit.unitDamage = new MultipleDamage(new HealDamage(), new SimpleDamage());
					break;
				}
				default:
				{
					unit.unitStatsModifier.damageStat = new DamageStatModifier(unitStats.damageStat);
					unit.unitDamage = new SimpleDamage();
					break;
				}
			}
		}

		/// <summary>
		/// Only "None" removes facing. Every other name, including "Normal" and unknown names,
		/// builds a FacingStat.
		/// </summary>
		public static void CreateUnitFaceStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch(unitRule.Components.Face)
			{
				case "None":
				{
					unitStats.facingStat = null;
					break;
				}
				default:
				{
					unitStats.facingStat = new FacingStat(unitRule, unitStats);
					break;
				}
			}
		}

		/// <summary>
		/// Pairs NoFacing with a null modifier, or SimpleFacing with a modifier over the FacingStat
		/// built earlier.
		/// </summary>
		public static void CreateUnitFace(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			switch(unitRule.Components.Face)
			{
				case "None":
				{
					unit.unitStatsModifier.facingStat = null;
					unit.unitFacing = new NoFacing();
					break;
				}
				default:
				{
					unit.unitStatsModifier.facingStat = new FacingStatModifier(unitStats.facingStat);
					unit.unitFacing = new SimpleFacing();
					break;
				}
			}
		}

		/// <summary>
		/// "Normal" and "Triggered" share SpawnUnitStat. "None" and unknown names leave spawnStat
		/// null.
		/// </summary>
		public static void CreateUnitSpawnStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch(unitRule.Components.Spawn)
			{
				case "None":
				{
					unitStats.spawnStat = null;
					break;
				}
				case "Normal":
				{
					unitStats.spawnStat = new SpawnUnitStat(unitRule, unitStats);
					break;
				}
				case "Accel":
				{
					unitStats.spawnStat = new AccelSpawnUnitStat(unitRule, unitStats);
					break;
				}
				case "Random":
				{
					unitStats.spawnStat = new RandomSpawnUnitStat(unitRule, unitStats);
					break;
				}
				case "Triggered":
				{
					unitStats.spawnStat = new SpawnUnitStat(unitRule, unitStats);
					break;
				}
				default:
				{
					unitStats.spawnStat = null;
					break;
				}
			}
		}

		/// <summary>
		/// Installs the spawn modifier and, for the timed variants, an intrinsic spawn effect.
		/// "None" and unknown names leave the modifier null.
		/// </summary>
		public static void CreateUnitSpawn(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			switch(unitRule.Components.Spawn)
			{
				case "None":
				{
					unit.unitStatsModifier.spawnStat = null;
					break;
				}
				case "Normal":
				{
					unit.unitStatsModifier.spawnStat = new SpawnUnitStatModifier(unitStats.spawnStat);
					SpawnUnitEffect spawnEffect = new SpawnUnitEffect();
					// The spawn effect is given the base spawn stat, read through the modifier's
					// unitStats reference, not the modifier just created.
					spawnEffect.stat = unit.unitStatsModifier.unitStats.spawnStat;
					unit.AddIntrinsicEffect(spawnEffect);
					break;
				}
				case "Accel":
				{
					unit.unitStatsModifier.spawnStat = new AccelSpawnUnitStatModifier(unitStats.spawnStat as AccelSpawnUnitStat);
					// Every timing value is copied from the base AccelSpawnUnitStat.
					// spawnEffectDuration becomes the effect's expiry in milliseconds.
					AccelerateSpawnUnitEffect accelSpawnEffect = new AccelerateSpawnUnitEffect();
					accelSpawnEffect.stat = unit.unitStatsModifier.unitStats.spawnStat as AccelSpawnUnitStat;
					accelSpawnEffect.spawnDuration = (unit.unitStatsModifier.unitStats.spawnStat as AccelSpawnUnitStat).spawnInMilliseconds;
					accelSpawnEffect.decreaseDurationPerSpawn = (unit.unitStatsModifier.unitStats.spawnStat as AccelSpawnUnitStat).decreaseDurationPerSpawn;
					accelSpawnEffect.minSpawnDuration = (unit.unitStatsModifier.unitStats.spawnStat as AccelSpawnUnitStat).minSpawnDuration;
					accelSpawnEffect.millisecondsTillEffectExpires = (unit.unitStatsModifier.unitStats.spawnStat as AccelSpawnUnitStat).spawnEffectDuration;
					unit.AddIntrinsicEffect(accelSpawnEffect);
					break;
				}
				case "Random":
				{
					unit.unitStatsModifier.spawnStat = new RandomSpawnUnitStatModifier(unitStats.spawnStat as RandomSpawnUnitStat);
					RandomTimeSpawnUnitEffect randTimeSpawnEffect = new RandomTimeSpawnUnitEffect();
					randTimeSpawnEffect.stat = unit.unitStatsModifier.unitStats.spawnStat;
					// The random spawn effect always carries the BoarTowerBurn effect id. The
					// offset and health threshold are read from the modifier and converted to
					// long.
					randTimeSpawnEffect.unitEffectId = GameConstants.UnitEffectId.BoarTowerBurn;
					randTimeSpawnEffect.maxDurationOffsetPerSpawn = (long)(unit.unitStatsModifier.spawnStat as RandomSpawnUnitStatModifier).maxDurationOffsetPerSpawn;
					randTimeSpawnEffect.minHealthPercentToSpawn = (long)(unit.unitStatsModifier.spawnStat as RandomSpawnUnitStatModifier).minHealthPercentToSpawn;
					unit.AddIntrinsicEffect(randTimeSpawnEffect);
					break;
				}
				case "Triggered":
				{
					// "Triggered" gets a modifier but no effect.
					unit.unitStatsModifier.spawnStat = new SpawnUnitStatModifier(unitStats.spawnStat);
					break;
				}
				default:
				{
					unit.unitStatsModifier.spawnStat = null;
					break;
				}
			}
		}

		/// <summary>
		/// Sets titanStat for the special component and may replace stats built by the earlier stat
		/// methods, so it has to run after them.
		/// </summary>
		public static void CreateUnitSpecialStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch(unitRule.Components.Special)
			{
				// "Normal" leaves titanStat untouched. "None" and unknown names fall to the
				// default branch, which sets it to null.
				case "Normal":
				{
					break;
				}
				case "OrcThrasher":
				{
					unitStats.titanStat = null;
					break;
				}
				case "Hydra":
				{
					unitStats.titanStat = new HydraStat(unitRule, unitStats);
					break;
				}
				case "WindElemental":
				{
					unitStats.titanStat = new WindElementalStat(unitRule, unitStats);
					break;
				}
				case "Huntress":
				{
					unitStats.titanStat = new HuntressStat(unitRule, unitStats);
					break;
				}
				case "Gorgon":
				{
					unitStats.titanStat = new GorgonStat(unitRule, unitStats);
					// Gorgon replaces the deathStat built by CreateUnitDeathStat with a
					// StoneExplosionDeathStat, whatever the death component was.
					unitStats.deathStat = new StoneExplosionDeathStat(unitRule, unitStats);
					break;
				}
				case "Martyr":
				{
					unitStats.titanStat = new MartyrStat(unitRule, unitStats);
					break;
				}
				case "FireElemental":
				{
					unitStats.titanStat = new FireElementalStat(unitRule, unitStats);
					break;
				}
				case "Gyrocopter":
				{
					// Gyrocopter overwrites attackStat instead of setting titanStat, which is left
					// as it was.
					unitStats.attackStat = new GyrocopterAttackStat(unitRule, unitStats);
					break;
				}
				case "Phantom":
				{
					break;
				}
				case "PhantomGrave":
				{
					// PhantomGrave stores a TitanUnitSpawnStat as its titanStat, which
					// CreateUnitSpecial hands to the grave effect.
					unitStats.titanStat = new TitanUnitSpawnStat(unitRule, unitStats);
					break;
				}
				case "ManaTroll":
				{
					unitStats.titanStat = new ManaTrollStat(unitRule, unitStats);
					break;
				}
				case "CorruptedWarrior":
				{
					break;
				}
				case "CorruptedZombie":
				{
					unitStats.titanStat = new CorruptedZombieStat(unitRule, unitStats);
					break;
				}
				case "RageOrc":
				{
					unitStats.titanStat = new OrcBerserkerStat(unitRule, unitStats);
					break;
				}
				case "Sniper":
				{
					unitStats.titanStat = new SniperStat(unitRule, unitStats);
					break;
				}
				case "Healer":
				{
					unitStats.titanStat = new HealerStat(unitRule, unitStats);
					break;
				}
				case "Trebuchet":
				{
					break;
				}
				case "TitanHunter":
				{
					unitStats.titanStat = new TitanKillerStat(unitRule, unitStats);
					break;
				}
				case "MonkeyKing":
				{
					unitStats.titanStat = new MonkeyKingStat(unitRule, unitStats);
					break;
				}
				case "Tentacle":
				{
					unitStats.titanStat = new TentacleStat(unitRule, unitStats);
					break;
				}
				case "Sapper":
				{
					unitStats.titanStat = new SapperStat(unitRule, unitStats);
					break;
				}
				case "Mortar":
				{
					unitStats.titanStat = new MortarStat(unitRule, unitStats);
					break;
				}
				case "Valkyrie":
				{
					unitStats.titanStat = new ValkyrieStat(unitRule, unitStats);
					break;
				}
				default:
				{
					unitStats.titanStat = null;
					break;
				}
			}
		}

		/// <summary>
		/// Overrides behaviour for the special component. It must run after CreateUnitAttack,
		/// CreateUnitDamage, CreateUnitDeath and CreateUnitTarget, because it replaces their
		/// handlers or adds effects to the damage handler they installed. It reads titanStat and
		/// deathStat, so CreateUnitSpecialStat must have run too.
		/// </summary>
		public static void CreateUnitSpecial(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			switch(unitRule.Components.Special)
			{
				// "Normal" and unknown names change nothing, so the handlers from the component
				// methods stay in place.
				case "Normal":
				{
					break;
				}
				case "OrcThrasher":
				{
					// Replacing unitDamage discards the handler from CreateUnitDamage together
					// with any damage effects set on it there. The same holds for Phantom,
					// ManaTroll, FireElemental and Sapper.
					unit.unitDamage = new MultipleDamage(new ArcSplashDamage(), new SimpleDamage());
					break;
				}
				case "Hydra":
				{
					unit.unitAttack = new HydraAttack();
					// Every Hydra value below comes from the HydraStat made by
					// CreateUnitSpecialStat. A missing stat makes the `as` cast null and the first
					// read throws.
					HydraStat hydraStat = unit.unitStatsModifier.unitStats.titanStat as HydraStat;

					RegenerationEffect regenerationEffect = new RegenerationEffect();
					regenerationEffect.millihealthPerSecond = hydraStat.millihealthRegeneratedPerSecond;
					// Expiry is set to long.MaxValue so the regeneration countdown does not end.
					regenerationEffect.millisecondsTillEffectExpires = long.MaxValue;
					unit.AddIntrinsicEffect(regenerationEffect);

					FrozenDamageEffect frozenEffect = new FrozenDamageEffect();
					frozenEffect.effectDuration = hydraStat.freezeEffectDuration;
					// Freeze goes in the EffectOnSplash slot and burn in the EffectOnAttack slot
					// of the existing damage handler, which must not be null.
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnSplash, frozenEffect);

					BurningDamageEffect burnEffect = new BurningDamageEffect();
					burnEffect.effectDuration = hydraStat.burnEffectDuration;
					burnEffect.tickDuration = hydraStat.burnTickDuration;
					burnEffect.damagePerTick = hydraStat.burnDamagePerTick;
					burnEffect.damagePerTickVsTitans = hydraStat.burnDamagePerTickVsTitans;
					burnEffect.damagePerTickVsBuildings = hydraStat.burnDamagePerTickVsBuildings;
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnAttack, burnEffect);
					break;
				}
				case "WindElemental":
				{
					unit.unitAttack = new WindElementalAttack();
					break;
				}
				case "Huntress":
				{
					unit.unitAttack = new HuntressAttack();
					break;
				}
				case "Gorgon":
				{
					// Wraps the StoneExplosionDeathStat that CreateUnitSpecialStat put in place of
					// the original deathStat, replacing the death modifier, while the death
					// handler from CreateUnitDeath is kept.
					unit.unitStatsModifier.deathStat = new StoneExplosionDeathStatModifier(unitStats.deathStat as StoneExplosionDeathStat);
					unit.unitAttack = new GorgonAttack();
					break;
				}
				case "Martyr":
				{
					unit.unitAttack = new MartyrAttack();
					break;
				}
				case "FireElemental":
				{
					unit.unitAttack = new FireElementalAttack();
					unit.unitDamage = new FireElementalDamage();
					break;
				}
				case "Gyrocopter":
				{
					// Replaces the attack modifier with one over the GyrocopterAttackStat, and
					// swaps both the targeting and the attack behaviour. The targetSearchStat
					// modifier from CreateUnitTarget stays.
					unit.unitStatsModifier.attackStat = new GyrocopterAttackStatModifier(unitStats.attackStat as GyrocopterAttackStat);
					unit.unitTarget = new GyrocopterFindNearestEnemy();
					unit.unitAttack = new GyrocopterAttacks();
					break;
				}
				case "Phantom":
				{
					// The knockback is attached in the EffectOnAttack slot of the newly built
					// handler, not the one from CreateUnitDamage.
					unit.unitDamage = new MultipleDamage(new SimpleDamage(), new SecondaryDamage(), new ExtraSplashDamage());
					KnockbackDamage phantomKnockback = new KnockbackDamage();
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnAttack, phantomKnockback);
					break;
				}
				case "PhantomGrave":
				{
					GraveSpawnAndDieEffect graveSpawnAndDie = new GraveSpawnAndDieEffect();
					graveSpawnAndDie.stat = unit.unitStatsModifier.unitStats.titanStat as TitanUnitSpawnStat;
					// fearStat is null unless CreateUnitDamage installed a FearDamageStatModifier,
					// that is, unless the damage component is "Fear".
					graveSpawnAndDie.fearStat = unit.unitStatsModifier.damageStat as FearDamageStatModifier;
					unit.AddIntrinsicEffect(graveSpawnAndDie);
					break;
				}
				case "ManaTroll":
				{
					unit.unitAttack = new ManaTrollAttack();
					// The replacement handler gets knockback in the EffectOnSplash slot.
					unit.unitDamage = new MultipleDamage(new LineDamage(), new SecondaryDamage());
					KnockbackDamage knockbackEffect = new KnockbackDamage();
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnSplash, knockbackEffect);
					break;
				}
				case "CorruptedWarrior":
				{
					// Only the death handler changes. The death stat and modifier from the death
					// component stay.
					unit.unitDeath = new ZombieSpawnDeathHandler();
					break;
				}
				case "CorruptedZombie":
				{
					// The values come from the CorruptedZombieStat, and the effect is registered
					// through AddEnterPlayEffect, not as an intrinsic effect.
					EnterPlayWhenClearEffect enterPlayClearEffect = new EnterPlayWhenClearEffect();
					enterPlayClearEffect.minEnterTime = (unit.unitStatsModifier.unitStats.titanStat as CorruptedZombieStat).enterPlayMinDuration;
					enterPlayClearEffect.maxEnterTime = (unit.unitStatsModifier.unitStats.titanStat as CorruptedZombieStat).enterPlayMaxDuration;
					enterPlayClearEffect.tickDuration = (unit.unitStatsModifier.unitStats.titanStat as CorruptedZombieStat).enterPlayTickDuration;
					enterPlayClearEffect.clearRadius = (unit.unitStatsModifier.unitStats.titanStat as CorruptedZombieStat).enterPlayClearRadius;
					unit.AddEnterPlayEffect(enterPlayClearEffect);
					break;
				}
				case "RageOrc":
				{
					unit.unitAttack = new OrcBerserkerAttack();
					break;
				}
				case "Sniper":
				{
					unit.unitAttack = new SniperAttack();
					break;
				}
				case "Healer":
				{
					unit.unitAttack = new HealerAttack();
					break;
				}
				case "Trebuchet":
				{
					// Trebuchet keeps the damage handler from CreateUnitDamage and adds knockback
					// in its EffectOnFear slot. That handler must be non-null, as for TitanHunter,
					// Tentacle and Valkyrie with EffectOnSplash.
					KnockbackDamage knockbackEffect = new KnockbackDamage();
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnFear, knockbackEffect);
					break;
				}
				case "TitanHunter":
				{
					unit.unitAttack = new TitanKillerAttack();
					KnockbackDamage knockbackEffect = new KnockbackDamage();
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnSplash, knockbackEffect);
					break;
				}
				case "MonkeyKing":
				{
					unit.unitAttack = new MonkeyKingAttack();
					HasteAuraEffect hasteAura = new HasteAuraEffect();
					// Both validity predicates and all aura values come from the MonkeyKingStat
					// built by CreateUnitSpecialStat.
					hasteAura.FlagValidityCheck = (unit.unitStatsModifier.unitStats.titanStat as MonkeyKingStat).FlagValidityCheck;
					hasteAura.UnitValidityCheck = (unit.unitStatsModifier.unitStats.titanStat as MonkeyKingStat).UnitValidityCheck;
					hasteAura.effectRadius = (unit.unitStatsModifier.unitStats.titanStat as MonkeyKingStat).hasteEffectRadius;
					hasteAura.tickDuration = (unit.unitStatsModifier.unitStats.titanStat as MonkeyKingStat).tickDuration;
					hasteAura.attackSpeedMultiplierIncrease = (unit.unitStatsModifier.unitStats.titanStat as MonkeyKingStat).attackSpeedMultiplierIncrease;
					hasteAura.moveSpeedMultiplierIncrease = (unit.unitStatsModifier.unitStats.titanStat as MonkeyKingStat).moveSpeedMultiplierIncrease;
					unit.AddIntrinsicEffect(hasteAura);
					break;
				}
				case "Tentacle":
				{
					unit.unitAttack = new TentacleAttack();
					KnockbackDamage knockbackEffect = new KnockbackDamage();
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnSplash, knockbackEffect);
					break;
				}
				case "Sapper":
				{
					unit.unitAttack = new SapperAttack();
					// Sapper swaps in SplashOnlyDamage before attaching knockback, so the
					// SetDamageEffect call does not depend on the damage component.
					unit.unitDamage = new SplashOnlyDamage();
					KnockbackDamage knockbackEffect = new KnockbackDamage();
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnFear, knockbackEffect);
					break;
				}
				case "Mortar":
				{
					unit.unitAttack = new MortarAttack();
					break;
				}
				case "Valkyrie":
				{
					unit.unitAttack = new ValkyrieAttack();
					KnockbackDamage knockbackEffect = new KnockbackDamage();
					unit.unitDamage.SetDamageEffect(GameConstants.DamageEffectSlot.EffectOnSplash, knockbackEffect);
					break;
				}
				default:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Life names handled by the life switches. IndexOfComponent returns positions in this
		/// order, so reordering changes those indices.
		/// </summary>
		public static string[] LifeComponents = new string[]
		{
			"Normal",
			"Decay"
		};

		/// <summary>
		/// Death names in the same order as the cases in the death switches.
		/// </summary>
		public static string[] DeathComponents = new string[]
		{
			"Normal",
			"Explode",
			"Spawn",
			"Fear",
			"Damage",
			"TriggeredExplode"
		};

		/// <summary>
		/// Target names recognised by CreateUnitTargetStat and CreateUnitTarget.
		/// </summary>
		public static string[] TargetComponents = new string[]
		{
			"Nearest",
			"PriorityBuilding",
			"MultiRanged",
			"FarthestPriorityTroop",
			"PriorityBuildingMin",
			"HealNearestAlly",
			"PriorityTitan",
			"NearestMin",
			"PriorityFlying"
		};

		/// <summary>
		/// Move names recognised by the movement switches.
		/// </summary>
		public static string[] MoveComponents = new string[]
		{
			"Normal",
			"None",
			"Blink",
			"ChargeBuilding"
		};

		/// <summary>
		/// Attack names recognised by the attack switches. An index of 1 here means "None".
		/// </summary>
		public static string[] AttackComponents = new string[]
		{
			"Melee",
			"None",
			"MeleeAndRanged",
			"Projectile",
			"SimpleAndBuilding",
			"MultiRanged",
			"NonTrackingProjectile",
			"MinRangeProjectile"
		};

		/// <summary>
		/// Damage names recognised by the damage switches, including both corruption variants.
		/// </summary>
		public static string[] DamageComponents = new string[]
		{
			"Normal",
			"None",
			"ArcSplash",
			"SplashLine",
			"Multi",
			"Line",
			"ExtraSplash",
			"Fear",
			"LineMulti",
			"CorruptRadius",
			"CorruptedDamage",
			"Decay",
			"Heal"
		};

		/// <summary>
		/// "Normal" has no case of its own in the face switches. It reaches their default branch,
		/// which builds facing.
		/// </summary>
		public static string[] FaceComponents = new string[]
		{
			"Normal",
			"None"
		};

		/// <summary>
		/// Spawn names. "None" comes first here, so it is also what IndexOfComponent's not-found
		/// result of 0 points to.
		/// </summary>
		public static string[] SpawnComponents = new string[]
		{
			"None",
			"Normal",
			"Accel",
			"Random",
			"Triggered"
		};

		/// <summary>
		/// Special names. The first entry is "None", which the special switches handle through
		/// their default branch, while their "Normal" case has no entry in this array.
		/// </summary>
		public static string[] SpecialComponents = new string[]
		{
			"None",
			"OrcThrasher",
			"Hydra",
			"WindElemental",
			"Huntress",
			"Gorgon",
			"Martyr",
			"FireElemental",
			"Gyrocopter",
			"Phantom",
			"PhantomGrave",
			"ManaTroll",
			"CorruptedWarrior",
			"CorruptedZombie",
			"RageOrc",
			"Sniper",
			"Healer",
			"Trebuchet",
			"TitanHunter",
			"MonkeyKing",
			"Tentacle",
			"Sapper",
			"Mortar",
			"Valkyrie"
		};
	}
}
