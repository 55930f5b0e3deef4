namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Default death of a unit: it stops being alive at once, so later hits in the same frame and
    /// its remaining effect updates see it as dead; the unit's own death handling runs (kill
    /// report, effects, tracker, visuals); a lost tower or castle is scored; and the unit leaves
    /// the simulation at the end of the frame. Subclasses add what happens around it.
    /// </summary>
    public class DeathHandler : IUnitDeath
    {
        public DeathHandler()
        {
        }

        public virtual void HandleDeath(Unit unit)
        {
            unit.Alive = false;
            unit.HandleDeath();

            LifeStat lifeStat = unit.unitStatsModifier.unitStats.lifeStat;
            if (lifeStat.isTower)
            {
                unit.gameSimulationContext.TowerDestroyed(unit.playerIndex);
            }
            if (lifeStat.isCastle)
            {
                unit.gameSimulationContext.CastleDestroyed(unit.playerIndex);
            }
            if (lifeStat.isManaTower)
            {
                unit.gameSimulationContext.manaManager.ManaTowerRemoved(unit.playerIndex);
            }

            unit.RemoveFromSimulation();
        }
    }
}
