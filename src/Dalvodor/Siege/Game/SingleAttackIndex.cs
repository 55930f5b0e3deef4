namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Visualizer attack index of a unit that has only one attack.
    /// </summary>
    public enum SingleAttackIndex
    {
        SINGLE_ATTACK = 0
    }
}
