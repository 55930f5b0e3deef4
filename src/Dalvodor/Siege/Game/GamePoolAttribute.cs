using System;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Tags a simulation class with the GameSimulationPool it is recycled in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GamePoolAttribute : Attribute
    {
        public GameSimulationPool.SubclassPool pool { get; private set; }

        public GamePoolAttribute(GameSimulationPool.SubclassPool pool)
        {
            this.pool = pool;
        }
    }
}
