namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Indices of the damage components chained in a MultipleDamage.
    /// </summary>
    public enum MultipleDamageIndex
    {
        MULTI_DAMAGE_0 = 0,
        MULTI_DAMAGE_1 = 1
    }
}
