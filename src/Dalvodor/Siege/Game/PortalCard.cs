/*
 * Opens a spawn portal for a player. Initialize moves the requested point to a permitted spawn
 * position and registers the portal with the unit factory. After that, the factory can pass each
 * newly spawned unit to AddSpawnedUnit, which grants armor and a delayed rise. Once effectDuration
 * is reached, SimulationUpdate asks the factory to remove the portal. RemovePortal is the only
 * code in this class that clears the visual and removes the spell from the simulation.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;
namespace Dalvodor.Siege.Game
{
	public class PortalCard : Spell
	{
		private PortalCardStat portalCardStat;

		public PortalCard()
		{
		}

		public override void Initialize(GameSimulationContext gameSimulationContext, int playerIndex, Vector2Fixed position, CardStat cardStats)
		{
            RadiusSpellCardStat stats = cardStats as RadiusSpellCardStat;
            portalCardStat = cardStats as PortalCardStat;
            // The position is restricted before the base initialization runs, so the spell stores
            // the adjusted point; half the spell radius is passed as the margin.
            position = gameSimulationContext.unitFactory.RestrictSpawnPosition(playerIndex, position, stats.spellRadius/2);
            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);
            visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(stats.spellId, this);
            gameSimulationContext.unitFactory.AddSpawnPortal(this, playerIndex);
		}

		public override void CleanupReferences(IList<ILockstepSimulant> others)
		{
		}

		public override void RemovedFromSimulation()
		{
            visualization = null;
		}

		public override void SimulationUpdate(long elapsedMilliseconds)
		{
            RadiusSpellCardStat spellStats = cardStats as RadiusSpellCardStat;
			if (accumulatedMilliseconds >= spellStats.effectDuration)
            {
                // This request repeats on every update after effectDuration, because this method
                // never removes the spell from the simulation.
                gameSimulationContext.unitFactory.RemoveSpawnPortal(ownerIndex);
            }
		}

		public override void CardStart()
		{
			base.CardStart();
			visualization.InitializeFieldEffect(cardStats, position);
        }

        public void AddSpawnedUnit(Unit unit)
        {
            // An existing armor effect is overwritten with the portal's values and applied again,
            // instead of a second armor effect being added.
            ArmorEffect armorEffect = unit.GetUnitEffect<ArmorEffect>();
            if (armorEffect == null)
            {
                armorEffect = new ArmorEffect();
                armorEffect.armorAdd = portalCardStat.armorAdd;
                armorEffect.armorAddPercent = portalCardStat.armorPercentAdd;
                unit.AddIntrinsicEffect(armorEffect);
            }
            else
            {
                armorEffect.armorAdd = portalCardStat.armorAdd;
                armorEffect.armorAddPercent = portalCardStat.armorPercentAdd;
                armorEffect.AddArmor(unit);
            }

            PortalSpawnRiseEffect portalSpawnRise = new PortalSpawnRiseEffect();
            // The rise delay is drawn between minRiseDelay and maxRiseDelay from the simulation
            // context's random system, not from a local generator.
            portalSpawnRise.riseDelayRemaining = unit.gameSimulationContext.randomSystem.genrand_intOnInterval(portalCardStat.minRiseDelay, portalCardStat.maxRiseDelay);
            portalSpawnRise.millisecondsTillEffectExpires = portalCardStat.riseDuration;
            unit.AddIntrinsicEffect(portalSpawnRise);
        }

        public void RemovePortal()
        {
            visualization.RemoveFieldEffectNow();
            gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
        }
    }
}
