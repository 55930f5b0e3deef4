namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Marks a unit effect that comes from a spell, so spells such as Arcane Aegis can find and
    /// remove every spell effect on a unit.
    /// </summary>
    public interface IUnitSpellEffect : IUnitEffect
    {
    }
}
