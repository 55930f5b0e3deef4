/*
 * Speeds units up in steps during the last part of a match and decides when the match ends on
 * time. Initialize derives the first step frame and the per-step amounts from the ruleset, then
 * registers the handler. On each step frame, FrameBegin applies one step to every unit and adds it
 * to running totals, which SetSpawnedUnitSpeed gives to units spawned later. FrameEnd ends the
 * game on three destruction points, or once the time limit, and any overtime, runs out.
 */
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    // This class is responsable for increasing the speed of the units as the clock runs down or when the game enters into overtime.
    public class GameTimeFrameHandler : ILockstepFrameHandler
    {
        GameSimulationContext context;
        private const int endGameSpeedTickInterval  = 1000;//in milliseconds
        /// <summary>
        /// Frame on which the next speed step fires; FrameBegin tests it for exact equality.
        /// </summary>
        int targetEndGameSpeedChangeSimulationFrame;
        int speedIncreasePerTick;
        int durationDecreasePerTick;
        /// <summary>
        /// Totals of all steps so far, applied to units spawned after the steps began.
        /// </summary>
        int currentSpeedIncrease;
        int currentDurationDecrease;

        bool tutorialNoTimeLimit;//used to turn off the time limit during the tutorial

        public void Initialize(GameSimulationContext context)
        {
            this.context = context;

            //calculate the speed increases
            targetEndGameSpeedChangeSimulationFrame = (context.ruleset.MatchRuleset.EndGameStartTime+endGameSpeedTickInterval) / 50;
            // Steps come once per second across the end-game window. With EndGameStartTime 120000
            // and TimeLimit 180000, the first step is frame 2420 and there are 60 steps, each
            // worth MaxEndGameSpeed / 60. A window shorter than 1000 ms makes numberOfTicks zero,
            // and the division then throws.
            int timeInMilliseconds = context.ruleset.MatchRuleset.TimeLimit - context.ruleset.MatchRuleset.EndGameStartTime;
            int numberOfTicks =  timeInMilliseconds / endGameSpeedTickInterval;
            speedIncreasePerTick = context.ruleset.MatchRuleset.MaxEndGameSpeed / numberOfTicks;
            durationDecreasePerTick = context.ruleset.MatchRuleset.MaxEndGameSpeed / numberOfTicks;

            AddToSimulation(context);
        }

        public void AddToSimulation(SimulationContext simulationContext)
        {
            context.lockstepSimulation.AddFrameHandler(this);
        }

        public void OverrideGameTimeLimitForTutorial() {
            tutorialNoTimeLimit = true;
        }

        public void FrameBegin()
        {
            // A step fires only on the exact target frame, and only outside the tutorial override.
            if(context.lockstepSimulation.SimulationFrame == targetEndGameSpeedChangeSimulationFrame && !tutorialNoTimeLimit) {
                context.lockstepSimulation.Process(simulant => {
                  Unit unit = simulant as Unit;
                  if (unit != null) {
                    IncreaseUnitEndGameSpeed(unit);
                  }
                });
                currentSpeedIncrease += speedIncreasePerTick;
                currentDurationDecrease += durationDecreasePerTick;

                // While the current frame is before the time-limit frame, the target moves 20
                // frames (1000 ms) ahead. In the example above, steps land on 2420, 2440 and so on
                // up to 3600, sixty in all. After that the target stays behind the current frame,
                // so no further steps fire, including during overtime.
                if(context.lockstepSimulation.SimulationFrame < context.ruleset.MatchRuleset.TimeLimit/50) {
                    targetEndGameSpeedChangeSimulationFrame += 20;
                }
            }
        }

        /// <summary>
        /// The destruction check runs before the tutorial and running checks, so it applies in the
        /// tutorial as well.
        /// </summary>
        public void FrameEnd()
        {
            //Check for end game condition
            if(context.playerDestructionPoints[0] == 3 || context.playerDestructionPoints[1] == 3) {
                context.EndGameSimulation(BattleCompletedReason.GameComplete);
            }

            if(tutorialNoTimeLimit) {
                return;//ignore the time limit during the tutorial battle.
            }

            if(!context.gameRunning) {
                return;
            }

            // The frame count times 50 ms, computed as a long, is compared with TimeLimit in
            // milliseconds.
            if(context.lockstepSimulation.SimulationFrame * 50L < context.ruleset.MatchRuleset.TimeLimit) {
                return;//game still in progress
            }

            // Once the limit is reached, a points lead ends the game at once. A tie plays on until
            // TimeLimit plus OvertimeTimeLimit, and any point scored before then breaks the tie,
            // ending the game on the next FrameEnd.
            if(context.playerDestructionPoints[0] != context.playerDestructionPoints[1]) {
                context.EndGameSimulation(BattleCompletedReason.GameComplete);
            }
            else if(context.lockstepSimulation.SimulationFrame * 50L >= context.ruleset.MatchRuleset.TimeLimit + context.ruleset.MatchRuleset.OvertimeTimeLimit) {
                context.EndGameSimulation(BattleCompletedReason.GameComplete);
            }
        }

        private void IncreaseUnitEndGameSpeed(Unit unit) {
            AdjustUnitSpeed(unit,speedIncreasePerTick,durationDecreasePerTick);
        }

        /// <summary>
        /// Shared by the step path and the spawn path. Attack durations shrink by durationDecrease
        /// for either kind of attack modifier, movement and turn speed get speedIncrease as a
        /// multiplier when present, and the visualizer is told.
        /// </summary>
        private void AdjustUnitSpeed(Unit unit, int speedIncrease, int durationDecrease) {
            MultipleAttackStatModifier multipleAttackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
            if(multipleAttackStat != null) {
                for(int i=0;i<multipleAttackStat.attackDurations.Length;i++) {
                    multipleAttackStat.attackDurations[i].DecreaseDurationWithMultiplier(durationDecrease);
                }
                for(int i=0;i<multipleAttackStat.durationsUntilDamage.Length;i++) {
                    multipleAttackStat.durationsUntilDamage[i].DecreaseDurationWithMultiplier(durationDecrease);
                }
            }
            SingleAttackStatModifier singleAttackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
            if(singleAttackStat != null) {
                singleAttackStat.attackDuration.DecreaseDurationWithMultiplier(durationDecrease);
                singleAttackStat.durationUntilDamage.DecreaseDurationWithMultiplier(durationDecrease);
            }

            if(unit.unitStatsModifier.movementStat != null && unit.unitStatsModifier.movementStat.movementSpeed != null) {
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(speedIncrease);
            }

            if(unit.unitStatsModifier.facingStat != null && unit.unitStatsModifier.facingStat.turnSpeed != null) {
                unit.unitStatsModifier.facingStat.turnSpeed.AddMutiplier(speedIncrease);
            }

            if(unit.unitVisualizer != null) {
                unit.unitVisualizer.HandleAttackSpeedChange(speedIncrease);
            }
        }

        /// <summary>
        /// Brings a newly spawned unit in line with the steps already applied; before the first
        /// step, both totals are zero.
        /// </summary>
        public void SetSpawnedUnitSpeed(Unit unit) {
            AdjustUnitSpeed(unit,currentSpeedIncrease,currentDurationDecrease);
        }
    }
}
