namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Names the object pools that simulation classes are recycled in; a class states its pool
    /// with GamePoolAttribute.
    /// </summary>
    public class GameSimulationPool
    {
        public enum SubclassPool
        {
            MORTAR,
            MULTIPLE_RANGED_ATTACKS,
            NO_ATTACK,
            NON_TRACKING_PROJECTILE_ATTACK
        }
    }
}
