using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// View of the cards that drop several units at once (Ninjutsu, Wall, Bramble Patch, Titan
    /// Killer, Landmines): the field effect marks the drop area until the card removes it, after
    /// its units have spawned.
    /// </summary>
    public class SpawnMultiUnitsSpellVisualization : RadiusSpellVisualization
    {
        /// <summary>
        /// These cards carry SpawnMultiUnitsCardStat, whose radius is the spread of the drop.
        /// </summary>
        public override void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            SpawnMultiUnitsCardStat spawnStats = cardStats as SpawnMultiUnitsCardStat;
            PlaceFieldEffect(origin, spawnStats.spellRadius);
        }
    }
}
