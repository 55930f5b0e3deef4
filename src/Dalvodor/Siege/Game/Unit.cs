/*
 * Drives one game unit through the lockstep simulation by delegating to pluggable components for
 * life, targeting, movement, attack, damage, facing and visuals. Initialize wires those components
 * and registers the unit with the shared simulation context, so stats and components must be
 * assigned first. Each frame runs SimulationPreUpdate, SimulationUpdate and SimulationPostUpdate,
 * which handle the entering-play delay, three separate effect lists, attacks and movement. Layer
 * methods rewrite the object and avoidance bit flags. A damage multiplier and a stack of replaced
 * attacks let effects change combat temporarily and undo it.
 */
using System;
using System.Collections.Generic;

using Dalvodor.Lockstep.Avoidance;

using Dalvodor.Lockstep.Unit;

using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class Unit : GameUnit
	{
		public GameSimulationContext gameSimulationContext;

		/// <summary>
		/// Must be set before Initialize; playerIndex and every layer method read stats through it.
		/// </summary>
		public UnitStatsModifier unitStatsModifier = null;

		// unit life and death
		public IUnitLife unitLife = null;
		public IUnitDeath unitDeath = null;

		// unit target
		public IFindTarget unitTarget;

		// unit movement
		public IUnitMovement unitMovement;

		// unit combat
		public IUnitAttack unitAttack;
		public IUnitDamage unitDamage;

		// unit facing component
		public IUnitFacing unitFacing;

		// unit visualizer - provides visuals independ, that may be running faster
		public IUnitVisualizer unitVisualizer;

		/// <summary>
		/// Captured at the start of SimulationPostUpdate, before movement, so it holds the pose
		/// from before this frame's move.
		/// </summary>
		public Vector2Fixed lastSimulationPosition;
		public long lastSimulationRotation;

		// list of affecting unit effects
		private List<IUnitEffect> unitEffects = new List<IUnitEffect> ();
		/// <summary>
		/// While this list is non-empty the entering-play countdown does not advance, so the unit
		/// stays out of play until each effect ends.
		/// </summary>
		private List<IUnitEffect> enterPlayEffects = new List<IUnitEffect> ();
		/// <summary>
		/// Updated every frame even while the unit is not Alive, and cleared when entering play
		/// finishes. Adding here does not call EffectAdded.
		/// </summary>
		private List<IUnitEffect> alwaysUpdateEffects = new List<IUnitEffect> ();

		/// <summary>
		/// Stack of attacks replaced by OverwriteAttackVerb; the last entry is the one restored
		/// next.
		/// </summary>
		private List<IUnitAttack> overwrittenAttacks = new List<IUnitAttack>();

		//  it is defaulted to 1000 (or 100 percent) and can be raised or lowered from buffs
		private long currentDamageDealtMultiplier = 1000;
		/// <summary>
		/// Its low two bits choose which frame in four runs the base movement update.
		/// </summary>
		private int unitIndexNumber;

		public Unit (AvoidanceAgentParameters avoidanceAgentParameters, int unitIndexNumber) : base(avoidanceAgentParameters)
		{
			this.unitIndexNumber = unitIndexNumber;
		}

			#region VISUALIZER INTERFACE FOR SYNCED DATA

		public long enteringPlayMillisecondsRemaining { get; private set; }
		public bool canEnterPlay { get; set; }

		#endregion

		public int playerIndex {
			get {
				return unitStatsModifier.unitStats.playerIndex;
			}
		}

		public Unit currentAttacker;

		/// <summary>
		/// Order matters: components must be assigned beforehand, and registration with the tracker
		/// and kingdom bonus handler comes after the spatial state and visualizer exist.
		/// </summary>
		public void Initialize ()
		{
			unitLife.Initialize (this);
			unitTarget.Initialize (this);
			unitMovement.Initialize (this);
			unitAttack.Initialize (this);
			unitDamage.Initialize (this);
			unitFacing.Initialize (this);
			InitializeSpatialObject ();

				unitVisualizer = gameSimulationContext.unitVisualizerFactory.CreateVisualizer (unitStatsModifier.unitStats.unitId, this, unitStatsModifier.unitStats.playerIndex);

			AddToSimulation (gameSimulationContext);
			gameSimulationContext.gameTimeFrameHandler.SetSpawnedUnitSpeed (this);
			gameSimulationContext.kingdomBonusFrameHandlers [playerIndex].TryAddBonusToUnit (this);
			gameSimulationContext.unitTracker.UnitCreated (this);
		}


		/// <summary>
		/// Only acts when enterPlayfieldMilliseconds is positive. The wait is that value plus an
		/// optional random offset bounded by enterPlayfieldMaxOffset. The low two object-flag bits
		/// are cleared and Alive is set false, so the update methods skip movement and attacks
		/// until the countdown ends.
		/// </summary>
		public void SetEnteringPlayDelay ()
		{
			if (unitStatsModifier.unitStats.lifeStat.enterPlayfieldMilliseconds > 0) {
				long offset = 0;
				if (unitStatsModifier.unitStats.lifeStat.enterPlayfieldMaxOffset > 0) {
					offset = gameSimulationContext.randomSystem.genrand_intToN ((int)unitStatsModifier.unitStats.lifeStat.enterPlayfieldMaxOffset);
				}

				enteringPlayMillisecondsRemaining = unitStatsModifier.unitStats.lifeStat.enterPlayfieldMilliseconds + offset;
				//object flags can be clobbered by other units!
				gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags & ~(1 + 2);			
				Alive = false;
				if (unitStatsModifier.unitStats.lifeStat.noAvoidanceOnSpawn) {
					MoveToWispLayer ();
				}
			}
		}

		/// <summary>
		/// Restores object and avoidance flags from stats, marks the unit Alive and reports mana
		/// towers to the mana manager.
		/// </summary>
		private void RemoveEnteringPlayStatus ()
		{
			enteringPlayMillisecondsRemaining = 0;

			// object flags can be clobbered by other units!
			gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags;
			avoidanceSearchFlags = (int)unitStatsModifier.spatialStat.avoidanceSearchFlags;
			// 4 | 8 is 12, the bits MoveToGround and MoveToFlying use for their layers.
			requiredSearchFlags = 4 | 8;
			Alive = true;
			if (unitStatsModifier.unitStats.lifeStat.isManaTower) {
				gameSimulationContext.manaManager.ManaTowerAdded (unitStatsModifier.unitStats.playerIndex);
			}
			alwaysUpdateEffects.Clear ();
		}

		private void InitializeSpatialObject ()
		{ 
			RadiusFixed = (long)unitStatsModifier.spatialStat.unitRadius;
			gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags;
			avoidanceSearchFlags = (int)unitStatsModifier.spatialStat.avoidanceSearchFlags;
			requiredSearchFlags = 4 | 8;

			// castles and towers are in all kingdom layers
			if (!(this.unitStatsModifier.unitStats.lifeStat.isCastle || this.unitStatsModifier.unitStats.lifeStat.isTower)) {
				doAvoidance = false;
			} else {
				MoveToAllLayers ();
			}
		}

		public void MoveToWispLayer ()
		{
			// Keeps only the low two bits, taking the unit out of the 4 and 8 layers, and makes it
			// avoid only layer 16.
			gameUnitObjectFlags &= 0x3;
			avoidanceSearchFlags = 16;
		}

		public void MoveToInAirLayer ()
		{
			// Keeps the low two bits and puts the unit in layer 8 without changing what it avoids.
			gameUnitObjectFlags = (gameUnitObjectFlags & 0x3) | 8;
		}

		public void MoveToFlying()
		{
			gameUnitObjectFlags = (gameUnitObjectFlags & 0x3) | 8;
			avoidanceSearchFlags = 8;
		}

		public void MoveToGround ()
		{
			gameUnitObjectFlags = (gameUnitObjectFlags & 0x3) | 4;	
			avoidanceSearchFlags = 4;
		}

		public void RemoveTeamFlags()
		{
			// Clears the low two bits that MoveToWispLayer and the other layer methods keep.
			gameUnitObjectFlags = (gameUnitObjectFlags & ~0x3);
		}

		public void MoveToAllLayers ()
		{
			// 28 is 4 | 8 | 16, adding every layer bit to the stats flags.
			gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags | 28;
		}

		public void MoveToDefaultLayer ()
		{
			gameUnitObjectFlags = (int)unitStatsModifier.spatialStat.unitObjectFlags;
			avoidanceSearchFlags = (int)unitStatsModifier.spatialStat.avoidanceSearchFlags;
		}

		// Handle damage notification - for e.g. particle effects
		public void HandleDamage ()
		{
				// Goes to the current unitAttack, which may be one installed by
				// OverwriteAttackVerb.
				unitAttack.HandleHealthChange(this);
				if( unitVisualizer != null) {
				unitVisualizer.HandleDamage();
				}

		}

		// Handle heal notification
		public void HandleHealthChange ()
		{

				if( unitVisualizer != null) {
				unitVisualizer.HandleHealthChange();
				}

		}

		/// <summary>
		/// Credits the attacker first, then calls EffectRemoved on each effect without emptying the
		/// list, and drops the visualizer so later notifications skip it.
		/// </summary>
		public void HandleDeath ()
		{
			if (currentAttacker != null) {
				currentAttacker.unitAttack.KilledEnemy (currentAttacker, this);
			}
			for (int i = 0; i < unitEffects.Count; i++) {
				unitEffects [i].EffectRemoved (this);
			}
			gameSimulationContext.unitTracker.UnitDestroyed (this);
			if (unitVisualizer != null) {
				unitVisualizer.HandleDeath ();
				unitVisualizer = null;
			}
		}

		public override void SimulationPreUpdate (long elapsedMilliseconds)
		{
			if( Alive) {
				// Example: a unit at Y = 60000 keeps approaching its default target; at Y = 58000
				// or -58000 avoidance turns on and the approach stops.
				if (!doAvoidance) {
					// Ground units or flying units will enter the playfield if they are off of the map
					if (System.Math.Abs (Position.Y) <= 58000) {
						doAvoidance = true;
					} else {
						this.unitMovement.ApproachTarget (this, GetDefaultTarget ());
					}
				}
				this.unitMovement.ApplyDesiredMovement (this);
				}
			base.SimulationPreUpdate (elapsedMilliseconds);
		}

		public override void SimulationUpdate (long elapsedMilliseconds)
		{
				// The index steps back after a removal so the element shifted into slot i is not
				// skipped.
				if ( enterPlayEffects.Count > 0) {
					//SIEGE-1768 If you host a 1v1 match and leave before you click ready up and cast a spells,
					//the other player will crash because the unit of the selected spell will try to cast when it's
					//simulation update while the other player (the one that quit) will not create that unit.
					for (int i = 0; i < enterPlayEffects.Count; i++) {
						if (!enterPlayEffects [i].UpdateEffect (this, elapsedMilliseconds)) {
							RemoveEnterPlayEffect (enterPlayEffects [i]);
							i--;
						}
					}
				} else if (enteringPlayMillisecondsRemaining > 0) {
					enteringPlayMillisecondsRemaining -= elapsedMilliseconds;
					if (enteringPlayMillisecondsRemaining <= 0) {
						RemoveEnteringPlayStatus ();
					}
				}

				for (int i = 0; i < alwaysUpdateEffects.Count; i++) {
					if (!alwaysUpdateEffects [i].UpdateEffect (this, elapsedMilliseconds)) {
						RemoveAlwaysUpdateEffect (alwaysUpdateEffects [i]);
						i--;
					}
				}
			if (Alive) {
				// Attacks only once the unit is inside the playfield and steering itself.
				if (doAvoidance && unitMovement.unitSelfControlled) {
					this.unitAttack.Attack (this, elapsedMilliseconds);
				}

				for (int i = 0; i < unitEffects.Count; i++) {
					if (!unitEffects [i].UpdateEffect (this, elapsedMilliseconds)) {
						IUnitEffect effect = unitEffects [i];
						unitEffects.RemoveAt (i);
						// An effect's update can leave the unit not Alive; EffectRemoved is then
						// skipped for that effect.
						if (Alive) {
							effect.EffectRemoved (this);
						}
						i--;
					}
				}
				// Example: unitIndexNumber 6 gives 6 & 3 = 2, so the base update runs on frames 2,
				// 6, 10 and so on. Titans and units not steering themselves update every frame.
				if (((unitIndexNumber & 3) == ((int)gameSimulationContext.lockstepSimulation.SimulationFrame & 3)) || unitStatsModifier.lifeStat.isTitan || !unitMovement.unitSelfControlled) {
					isForcedMovement = !unitMovement.unitSelfControlled;
					
					base.SimulationUpdate (elapsedMilliseconds);
				}
			}
		}

		public override void SimulationPostUpdate (long elapsedMilliseconds)
		{
			lastSimulationPosition = Position;
			lastSimulationRotation = Rotation;
			if (Alive) {

				unitFacing.DoFacing (this, elapsedMilliseconds, this.SeekBehavior, this.Velocity);
				base.SimulationPostUpdate (elapsedMilliseconds);
				unitMovement.Move (this, elapsedMilliseconds);

				//Out of bounds Check
				if (playerIndex == 0 && Position.Y > 58000) {
					Position.Y = 57999;
				}

				if (playerIndex == 1 && Position.Y < -58000) {
					Position.Y = -57999;
				}
			}

		}

		public void SetAvoidancePriority (int avoidancePriority)
		{
			this.AvoidancePriority = avoidancePriority;
		}

		public int GetAvoidancePriority ()
		{
			return this.AvoidancePriority;
		}

		public void SetFacingParameters (int turnSpeed)
		{
			this.TurnSpeed = turnSpeed;
		}


		/// <summary>
		/// Unlike AddAlwaysUpdateEffect, this calls EffectAdded.
		/// </summary>
		public void AddEnterPlayEffect (IUnitEffect effect)
		{
			enterPlayEffects.Add (effect);
			effect.EffectAdded (this);
		}

		public void RemoveEnterPlayEffect (IUnitEffect effect)
		{
			if (enterPlayEffects.Remove (effect)) {
				effect.EffectRemoved (this);
			}
		}

		public void AddAlwaysUpdateEffect (IUnitEffect effect)
		{
			alwaysUpdateEffects.Add (effect);
		}

		public void RemoveAlwaysUpdateEffect (IUnitEffect effect)
		{
			alwaysUpdateEffects.Remove (effect);
		}

		//Intrinsic effect is attached to the passive ability.  It doesn't carry over on enter play.
		public void AddIntrinsicEffect (IUnitEffect effect)
		{
				// Skips the doAvoidance and Alive checks that AddEffect applies.
				unitEffects.Add (effect);
				effect.EffectAdded (this);

		}
		public void AddEffect (IUnitEffect effect)
		{
			// Effects are ignored while the unit is outside the playfield or not Alive.
			if (!doAvoidance || !Alive) {
				return;
			}
			unitEffects.Add (effect);
			effect.EffectAdded (this);
		}

		public void RemoveEffect (IUnitEffect effect)
		{
			if (unitEffects.Remove (effect)) {
				effect.EffectRemoved (this);
			}
		}

		public void RemoveEffects (List<IUnitEffect> effects)
		{
			// EffectRemoved runs only for effects that were in the list.
			for (int i = 0; i < effects.Count; i++) {
				if (unitEffects.Remove (effects [i])) {
					effects [i].EffectRemoved (this);
				}
			}
		}

		/// <summary>
		/// Returns the first matching effect, or default(T) when none matches.
		/// </summary>
		public T GetUnitEffect<T> () where T : IUnitEffect
		{
			for (int i = 0; i < unitEffects.Count; i++) {
				if (unitEffects [i] is T) {
					return (T)unitEffects [i];
				}
			}
			return default(T);
		}

		public List<T> GetUnitEffects<T> () where T : IUnitEffect
		{
			List<T> effectsList = new List<T> ();
			for (int i = 0; i < unitEffects.Count; i++) {
				if (unitEffects [i] is T) {
					effectsList.Add ((T)unitEffects [i]);
				}
			}
			return effectsList;
		}

		public List<IUnitEffect> GetUnitEffects ()
		{
			// Returns the live list, so changes made by the caller change this unit's effects.
			return unitEffects;
		}

		public VisualizerEffect GetVisualizerEffect (GameConstants.UnitEffectId id)
		{
			for (int i = 0; i < unitEffects.Count; i++) {
				if (unitEffects [i] is VisualizerEffect) {
					VisualizerEffect effect = unitEffects[i] as VisualizerEffect;
					if( effect.effectId == id) {
						return effect;
					}
				}
			}
			return null;
		}

		// redundant shortcut
		public Unit GetDefaultTarget ()
		{
			// Player 0 targets the blue castle and any other index the red one; GetHomeBase
			// returns the opposite castle.
			return (playerIndex == 0) ? gameSimulationContext.blueCastleUnit : gameSimulationContext.redCastleUnit;
		}

		public Unit GetHomeBase ()
		{
			return (playerIndex == 0) ? gameSimulationContext.redCastleUnit : gameSimulationContext.blueCastleUnit;
		}

		public Vector2Fixed GetSeekPoint ()
		{
			return SeekPoint;
		}

		public override UInt64 ContributeToHash (UInt64 hashValue)
		{
			// Folds current life into the base hash, so units whose health differs give different
			// lockstep hashes.
			hashValue = base.ContributeToHash (hashValue);
			hashValue = Dalvodor.Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash (unitLife.currentLife, hashValue);
			return hashValue;
		}

		public void AddDamageMultiplier (long multiplier)
		{
			currentDamageDealtMultiplier += multiplier;
		}

		public void SubtractDamageMultiplier (long multiplier)
		{
			currentDamageDealtMultiplier -= multiplier;
		}

		/// <summary>
		/// Fixed-point scale 1000 means 100 percent. Example: adding 250 gives 1250, and damage 400
		/// becomes 400 * 1250 / 1000 = 500; the result is truncated by integer division.
		/// </summary>
		public long AdjustDamageDealt (long damage)
		{
			if (currentDamageDealtMultiplier == 1000) {
				return damage;
			}
			return (damage * currentDamageDealtMultiplier) / 1000;
		}

		public void OverwriteAttackVerb(IUnitAttack newAttack)
		{
			// Pushes the current attack so RevertAttackVerb can restore it.
			overwrittenAttacks.Add (unitAttack);
			unitAttack = newAttack;
		}

		/// <summary>
		/// If atk is the active attack, the last replaced attack is popped back into use, which
		/// needs an earlier OverwriteAttackVerb. Otherwise atk is only removed from the stack,
		/// leaving the active attack unchanged.
		/// </summary>
		public void RevertAttackVerb(IUnitAttack atk)
		{
			if (unitAttack == atk)
			{
				unitAttack = overwrittenAttacks[overwrittenAttacks.Count-1];
				overwrittenAttacks.RemoveAt (overwrittenAttacks.Count - 1);
			}
			else
			{
				overwrittenAttacks.Remove (atk);
			}
		}
	}
}
