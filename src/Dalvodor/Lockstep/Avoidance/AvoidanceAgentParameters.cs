using System;
using System.Collections.Generic;

namespace Dalvodor.Lockstep.Avoidance
{
    /// <summary>
    /// Settings of an avoidance agent. The three lists are scratch space that computeNewVelocity
    /// clears and refills, so agents that never compute at the same time may share one instance.
    /// </summary>
    [Serializable]
    public class AvoidanceAgentParameters
    {
        /// <summary>
        /// Neighbours as pairs of squared edge gap (divided by 1000) and agent.
        /// </summary>
        public List<KeyValuePair<long, AvoidanceAgent>> neighborList;
        public List<Line> orcaLines;
        public List<Line> program3Lines;

        /// <summary>
        /// Only the nearest maxNeighbors neighbours are avoided.
        /// </summary>
        public int maxNeighbors;

        /// <summary>
        /// How far ahead collisions are avoided, in milliseconds.
        /// </summary>
        public long timeHorizonFixed;

        /// <summary>
        /// Largest squared edge gap, divided by 1000, at which another agent counts as a neighbour.
        /// </summary>
        public long neighborDistSquaredFixed;

        /// <summary>
        /// Thousandths of the avoidance an agent takes on against an agent of higher priority, and
        /// against one of lower priority. Equal priorities split it evenly.
        /// </summary>
        public long lowerPriorityContribution;
        public long higherPriorityContribution;
    }
}
