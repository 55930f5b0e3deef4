namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Indices into the per-attack arrays of a MultipleAttackStatModifier (ranges, wind-ups and
    /// durations), which are also the visualizer attack indices.
    /// </summary>
    public enum MultipleAttackIndex
    {
        MULTI_ATTACK_0 = 0,
        MULTI_ATTACK_1 = 1,
        MULTI_ATTACK_2 = 2,
        MULTI_ATTACK_3 = 3
    }
}
