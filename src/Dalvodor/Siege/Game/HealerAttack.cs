/*
 * Drives a unit that either heals several allies at once or makes a single melee hit on an enemy,
 * with the mode chosen from slot 0's search result. Each of healTargetCount slots requests its own
 * search. TargetFound sets the mode from slot 0's target and moves the unit toward that target, or
 * toward a retreat point when nothing was found. Attack switches on slot 0's phase: it checks
 * range for the current mode, starts the slots, applies the heal or melee hit after that mode's
 * delay, then waits before searching again. VerifyHealTargetObject and VerifyMeleeTargetObject
 * filter what the searches may return.
 */
namespace Dalvodor.Siege.Game {

    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;

    public class HealerAttack : MultipleRangedAttacks {

        /// <summary>
        /// Number of slots, set from the stat. It is also passed as the visualizer index for the
        /// melee swing, one past the last heal slot index.
        /// </summary>
        private int healTargetCount;

        /// <summary>
        /// Set only in TargetFound, from slot 0's target. Its enum values also index attackRanges,
        /// durationsUntilDamage and attackDurations: Heal is 0 and Melee is 1.
        /// </summary>
        private ActiveAttackType activeAttackType;

        public HealerStat healerStat { get; private set; }

        /// <summary>
        /// Mirrored by player: Initialize negates both stat coordinates for player 0. Example:
        /// retreatPointX 500 and retreatPointY 200 give (-500, -200) for player 0 and (500, 200)
        /// for any other player.
        /// </summary>
        private Vector2Fixed retreatPosition;

        /// <summary>
        /// Built from one bit chosen by the player index, plus 4; VerifyMeleeTargetObject tests
        /// candidates against it.
        /// </summary>
        private int meleeTargetSearchFlags;

        public override Unit currentTarget {
            get { return attackerStatuses[0].currentAttackTarget; }
            set { attackerStatuses[0].currentAttackTarget = value; }
        }

        public override void Initialize(Unit unit) {
            healerStat = unit.unitStatsModifier.unitStats.titanStat as HealerStat;
            retreatPosition = new Vector2Fixed(0, 0);
            retreatPosition.X = unit.playerIndex == 0 ? -healerStat.retreatPointX : healerStat.retreatPointX;
            retreatPosition.Y = unit.playerIndex == 0 ? -healerStat.retreatPointY : healerStat.retreatPointY;
            healTargetCount = (unit.unitStatsModifier.unitStats.titanStat as HealerStat).healTargetCount;
            // Replaces the slot array, so there is one slot per heal target.
            attackerStatuses = new AttackerStatus[healTargetCount];
            for (int i = 0; i < attackerStatuses.Length; i++) {
                attackerStatuses[i] = new AttackerStatus();
            }
            meleeTargetSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0 ? 2 : 1) | 4;
        }

        public override void Attack(Unit unit, long elapsedMilliseconds) {

            MultipleAttackStatModifier attackModifier = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
            HealerSearchStatModifier searchModifier = unit.unitStatsModifier.targetSearchStat as HealerSearchStatModifier;

			// Only slot 0's phase chooses the case; the other slots follow it through the loops.
			switch (attackerStatuses [0].currentAttackPhase) {
			case AttackPhase.StartTargetSearch:
				{
					// Returning leaves the phase unchanged, so the search is tried again on the
					// next tick once movement allows it.
					if (unit.unitMovement.MovementState == MovementState.Immobilized || unit.unitMovement.DesiredMovementState == MovementState.Immobilized) {
						return;
					}
					ClearAttackTargets ();
					ScheduleTargetSearches (unit);
				}
				break;

			case AttackPhase.WaitingForTarget:
				{
					// wait for target
				}
				break;

            case AttackPhase.ApproachingTarget: {
					// A missing or dead lead target restarts all searches. This also happens after
					// TargetFound has sent the unit toward the retreat point with no target.
					if (currentTarget == null || !currentTarget.Alive) {
						ClearAttackTargets ();
						ScheduleTargetSearches (unit);
					} else if (activeAttackType == ActiveAttackType.Melee &&
                             SpatialPartition.ValidObjectInRadius(unit.Position, 
																  (int)attackModifier.attackRanges [1],
																  currentTarget,
                                                             	  searchModifier.targetVerificationPredicate)) {
                        // Melee needs the target within attackRanges[1] by the normal target
                        // predicate. Only slot 0 starts, because TargetFound emptied the other
                        // slots and left them waiting when it chose melee.
                        if (unit.unitMovement.Stop(unit)) {

							// The melee swing uses visual index healTargetCount, kept apart from
							// heal slots 0 to healTargetCount - 1.
							if (currentTarget != null) {
								(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted (healTargetCount, currentTarget.unitVisualizer);
							}

                            attackerStatuses [0].currentAttackPhase = AttackPhase.StartingAttack;
                            attackerStatuses [0].currentAttackElapsedMilliseconds = elapsedMilliseconds;
                        }
					} else if (activeAttackType == ActiveAttackType.Heal &&
                         SpatialPartition.ValidObjectInRadius(unit.Position, 
															  (int)attackModifier.attackRanges [0],
															  currentTarget,
                                                         	  searchModifier.allyVerificationPredicate)) {
						// Heal needs the lead target within attackRanges[0] by the ally predicate.
						// If Stop fails, the check repeats on the next tick.
						if (unit.unitMovement.Stop (unit)) {

                            // If the lead ally's currentLifeFraction is 1000 or more, no heal
                            // starts and every slot searches again.
                            if (currentTarget.unitLife.currentLifeFraction >= 1000) {
                                ClearAttackTargets();
                                ScheduleTargetSearches(unit);
                            } else {
                                // Every slot enters StartingAttack with the same start time. Only
                                // slots holding a target whose currentLifeFraction is below 1000
                                // get the start visual.
                                for (int i = 0; i < healTargetCount; i++) {
                                    if (attackerStatuses[i].currentAttackTarget != null && attackerStatuses[i].currentAttackTarget.unitLife.currentLifeFraction < 1000) {
                                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted (i, attackerStatuses [i].currentAttackTarget.unitVisualizer);
                                    }
									attackerStatuses[i].currentAttackPhase = AttackPhase.StartingAttack;
									attackerStatuses[i].currentAttackElapsedMilliseconds = elapsedMilliseconds;
								}
							}
						}
					} else {
						ClearAttackTargets ();
						ScheduleTargetSearches (unit);
					}
				}
				break;

			case AttackPhase.StartingAttack: {
						for (int i = 0; i < healTargetCount; i++) {
                            // Time is added to every slot, including empty ones, so the slot
                            // timers stay aligned.
                            attackerStatuses[i].currentAttackElapsedMilliseconds += elapsedMilliseconds;
                            if (attackerStatuses[i].currentAttackTarget != null)
                            {
                                // Slot 0 in melee mode waits for the melee delay and checks melee
                                // range again before hitting. A target that has left range is
                                // missed, but the slot still finishes.
                                if (i == 0 && activeAttackType == ActiveAttackType.Melee)
                                {
                                    if (attackerStatuses[i].currentAttackElapsedMilliseconds >= attackModifier.durationsUntilDamage[(int)ActiveAttackType.Melee])
                                    {
                                        if (SpatialPartition.ValidObjectInRadius(unit.Position,
                                                                      (int)attackModifier.attackRanges[1],
                                                                      attackerStatuses[i].currentAttackTarget,
                                                                      unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                                        {
                                            // Applies attack index 1 (Melee) to currentTarget,
                                            // which is slot 0's target.
                                            unit.unitDamage.ApplyDamage((int)ActiveAttackType.Melee, unit, currentTarget);
                                            if (unit != null && unit.unitVisualizer != null)
                                            {
                                                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(healTargetCount, currentTarget.unitVisualizer);
                                            }
                                        }
                                        attackerStatuses[i].currentAttackPhase = AttackPhase.FinishingAttack;
                                    }
                                }
                                else if (attackerStatuses[i].currentAttackElapsedMilliseconds >= attackModifier.durationsUntilDamage[(int)ActiveAttackType.Heal])
                                {
                                    // Heal slots apply attack index 0 (Heal) with no range recheck
                                    // once durationsUntilDamage[0] has passed. This runs for any
                                    // slot holding a target, whatever that target's life fraction.
                                    unit.unitDamage.ApplyDamage((int)ActiveAttackType.Heal, unit, attackerStatuses[i].currentAttackTarget);
                                    attackerStatuses[i].currentAttackPhase = AttackPhase.FinishingAttack;
                                    if (unit != null && unit.unitVisualizer != null)
                                    {
                                        (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(i, attackerStatuses[i].currentAttackTarget.unitVisualizer);
                                    }
                                }
                            }
                        }
					}
				break;

			case AttackPhase.FinishingAttack: {
					attackerStatuses[0].currentAttackElapsedMilliseconds += elapsedMilliseconds;
					// Slot 0's timer keeps counting from the start of the attack and is compared
					// with attackDurations[0] (Heal) in either mode. After that, all slots restart
					// their search.
					if (attackerStatuses[0].currentAttackElapsedMilliseconds >= attackModifier.attackDurations [(int)ActiveAttackType.Heal]) {

                        for (int i = 0; i < healTargetCount; i++) {
                            attackerStatuses[i].currentAttackPhase = AttackPhase.StartTargetSearch;
                            attackerStatuses[i].currentAttackElapsedMilliseconds = 0;
                        }
					}
				}
				break;

		}
        }

        /// <summary>
        /// Only the targets are cleared here; callers follow with ScheduleTargetSearches to reset
        /// the phases.
        /// </summary>
        private void ClearAttackTargets() {
            for (int i = 0; i < healTargetCount; i++) {
                attackerStatuses[i].currentAttackTarget = null;
            }
        }

        /// <summary>
        /// Requests one search per slot, passing the slot index, and parks every slot in
        /// WaitingForTarget until TargetFound answers.
        /// </summary>
        private void ScheduleTargetSearches(Unit unit) {
            // schedule target search
            for (int i = 0; i < healTargetCount; i++) {
                unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
                attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
            }
        }

        public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit) {
            // Results are accepted only while searching or approaching, so an attack already in
            // progress keeps its targets.
            if (attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch || attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget || attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget) {
                // activeAttackType still holds the last chosen mode here, so extra heal targets
                // that arrive while it is Melee are dropped.
                if (targetIndex > 0 && activeAttackType == ActiveAttackType.Melee) {
                    return;
                }
                attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
                attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;
                if (targetIndex == 0) {
                    // A null result for the lead slot sends the unit toward its retreat point. The
                    // slot is still left in ApproachingTarget, so Attack schedules new searches on
                    // its next tick.
                    if (targetUnit == null) {
                        unit.unitMovement.ApproachPosition(unit, retreatPosition);
                    }
                    else {
                        // Choosing melee against an enemy empties the other slots, since the melee
                        // hit uses slot 0 alone.
                        if (targetUnit.playerIndex != unit.playerIndex) {
                            activeAttackType = ActiveAttackType.Melee;
                            for (int i = 1; i < healTargetCount; i++) {
                                attackerStatuses[i].currentAttackTarget = null;
                                attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
                            }
                        } else {
                            activeAttackType = ActiveAttackType.Heal;
                        }
                        // In either mode the approach check uses attackRanges[0] and the ally
                        // predicate. If the check fails, the unit moves toward slot 0's target.
                        if (!SpatialPartition.ValidObjectInRadius(unit.Position, 
																  (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0],
																  currentTarget,
                                                               (unit.unitStatsModifier.targetSearchStat as
                                                                HealerSearchStatModifier).allyVerificationPredicate)) {
                            unit.unitMovement.ApproachTarget(unit, currentTarget);
                        }
                    }
                }
            }
        }

		private enum ActiveAttackType
		{
			Heal,
			Melee
		}

        /// <summary>
        /// Filters heal searches: the unit must be alive, must not be a building, must not have
        /// unitId 37 and must not already be held by any slot, so no two slots heal the same unit.
        /// </summary>
        public bool VerifyHealTargetObject(ISpatialObject spatialObject) {
            Unit unit = spatialObject as Unit;
            if (!unit.Alive) {
                return false;
            }
            if (unit.unitStatsModifier.lifeStat.isBuilding) {
                // do not support buildings yet
                return false;
            }
            if (unit.unitStatsModifier.unitStats.unitId == 37) {
                return false;
            }
            for (int i = 0; i < attackerStatuses.Length; i++) {
                if (attackerStatuses[i].currentAttackTarget == unit) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Filters melee searches by the player-based flag mask first, then rejects buildings.
        /// </summary>
        public bool VerifyMeleeTargetObject(ISpatialObject spatialObject) {
            if (!GameConstants.DoesTargetObjectMatchSearchFlags(spatialObject.objectFlags, meleeTargetSearchFlags)) {
                return false;
            }
            Unit unit = spatialObject as Unit;
            if (unit.unitStatsModifier.lifeStat.isBuilding) {
                // do not support buildings yet
                return false;
            }
            return true;
        }
    }

}
