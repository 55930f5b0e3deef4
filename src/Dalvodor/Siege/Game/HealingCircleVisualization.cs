namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Healing Circle view: the circle stays at the cast point for as long as the card heals. The
    /// healing on each unit is shown by that unit's own regeneration effect, so there are no unit
    /// effects here.
    /// </summary>
    public class HealingCircleVisualization : RadiusSpellVisualization
    {
    }
}
