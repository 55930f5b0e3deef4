using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.Avoidance
{
    /// <summary>
    /// Reciprocal collision avoidance (ORCA) in integers. Each neighbour gives a half-plane of
    /// velocities (a Line: a point and a direction of length 1000 with the allowed side on its
    /// left) that avoid it for the time horizon; the new velocity is the one nearest the
    /// preferred velocity inside all of them and within maxSpeed, or, when none exists, the one
    /// that violates them least. Positions and radii are fixed units, velocities fixed units per
    /// second, times milliseconds.
    /// </summary>
    public class AvoidanceAgent
    {
        /// <summary>
        /// The velocity chosen by the last computeNewVelocity.
        /// </summary>
        public Vector2Fixed newVelocity_;

        /// <summary>
        /// Two directions count as parallel when their cross product, at the 1000 * 1000 scale of
        /// two unit directions, is within this.
        /// </summary>
        private const long parallelEpsilon = 10;

        private readonly AvoidanceAgentParameters parameters;

        private Vector2Fixed position_;
        private Vector2Fixed velocity_;
        private Vector2Fixed prefVelocity_;
        private long radius_;
        private int maxSpeed_;
        private int priority_;

        public AvoidanceAgent(AvoidanceAgentParameters parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// Sets this frame's state, which neighbours read while computing their own velocities. A
        /// maxSpeed of 0 makes the agent a fixed obstacle that others avoid entirely.
        /// </summary>
        public void SetParams(Vector2Fixed position, Vector2Fixed velocity, Vector2Fixed preferredVelocity,
                              long radius, int maxSpeed, int priority)
        {
            position_ = position;
            velocity_ = velocity;
            prefVelocity_ = preferredVelocity;
            radius_ = radius;
            maxSpeed_ = maxSpeed;
            priority_ = priority;
        }

        /// <summary>
        /// Asks acquireNeighbors to append (squared gap, agent) pairs within
        /// neighborDistSquaredFixed, keeps the nearest maxNeighbors and sets newVelocity_.
        /// elapsedMilliseconds is the time within which agents that already overlap separate.
        /// </summary>
        public void computeNewVelocity(long elapsedMilliseconds, Action<IList<KeyValuePair<long, AvoidanceAgent>>, long> acquireNeighbors)
        {
            List<KeyValuePair<long, AvoidanceAgent>> neighbors = parameters.neighborList;
            List<Line> orcaLines = parameters.orcaLines;
            neighbors.Clear();
            orcaLines.Clear();

            if (parameters.maxNeighbors > 0)
            {
                acquireNeighbors(neighbors, parameters.neighborDistSquaredFixed);
                SortByDistance(neighbors);
                if (neighbors.Count > parameters.maxNeighbors)
                {
                    neighbors.RemoveRange(parameters.maxNeighbors, neighbors.Count - parameters.maxNeighbors);
                }
            }

            for (int i = 0; i < neighbors.Count; i++)
            {
                AvoidanceAgent other = neighbors[i].Value;

                Vector2Fixed relativePosition = other.position_ - position_;
                Vector2Fixed relativeVelocity = velocity_ - other.velocity_;
                long distSq = Dot(relativePosition, relativePosition);
                long combinedRadius = radius_ + other.radius_;
                long combinedRadiusSq = combinedRadius * combinedRadius;

                Line line;
                Vector2Fixed u;

                if (distSq > combinedRadiusSq)
                {
                    // No collision yet. w runs from the centre of the cut-off circle, the
                    // relative position reached at the time horizon, to the relative velocity.
                    Vector2Fixed w = relativeVelocity - relativePosition / parameters.timeHorizonFixed;
                    long wLength = w.Length;
                    long dotProduct1 = Dot(w, relativePosition);

                    if (dotProduct1 < 0 && -dotProduct1 > combinedRadius * wLength)
                    {
                        // The nearest boundary is the cut-off circle.
                        Vector2Fixed unitW = w.Normalized;
                        line.direction = new Vector2Fixed(unitW.Y, -unitW.X);
                        u = unitW * (combinedRadius * 1000L / parameters.timeHorizonFixed - wLength);
                    }
                    else
                    {
                        // The nearest boundary is one of the legs of the cone.
                        long leg = (distSq - combinedRadiusSq).ISqrt();
                        if (Det(relativePosition, w) > 0)
                        {
                            line.direction = new Vector2Fixed(
                                (relativePosition.X * leg - relativePosition.Y * combinedRadius) * 1000L / distSq,
                                (relativePosition.X * combinedRadius + relativePosition.Y * leg) * 1000L / distSq);
                        }
                        else
                        {
                            line.direction = new Vector2Fixed(
                                -(relativePosition.X * leg + relativePosition.Y * combinedRadius) * 1000L / distSq,
                                -(-relativePosition.X * combinedRadius + relativePosition.Y * leg) * 1000L / distSq);
                        }

                        long dotProduct2 = relativeVelocity * line.direction;
                        u = line.direction * dotProduct2 - relativeVelocity;
                    }
                }
                else
                {
                    // Already overlapping: separate within this step instead of the horizon.
                    Vector2Fixed w = relativeVelocity - relativePosition / elapsedMilliseconds;
                    long wLength = w.Length;
                    if (wLength == 0)
                    {
                        // Same place and same velocity: there is no direction to part in.
                        continue;
                    }
                    Vector2Fixed unitW = w.Normalized;
                    line.direction = new Vector2Fixed(unitW.Y, -unitW.X);
                    u = unitW * (combinedRadius * 1000L / elapsedMilliseconds - wLength);
                }

                line.point = velocity_ + u * ResponsibilityShare(other);
                orcaLines.Add(line);
            }

            int lineFail = LinearProgram2(orcaLines, maxSpeed_, prefVelocity_, false, ref newVelocity_);
            if (lineFail < orcaLines.Count)
            {
                LinearProgram3(orcaLines, lineFail, maxSpeed_, ref newVelocity_);
            }
        }

        /// <summary>
        /// Thousandths of the change in relative velocity this agent makes itself. Plain ORCA
        /// splits it evenly; here the agent of lower priority gives way more, and a fixed obstacle
        /// (max speed 0) not at all.
        /// </summary>
        private long ResponsibilityShare(AvoidanceAgent other)
        {
            if (other.maxSpeed_ == 0)
            {
                return 1000L;
            }
            if (priority_ < other.priority_)
            {
                return parameters.lowerPriorityContribution;
            }
            if (priority_ > other.priority_)
            {
                return parameters.higherPriorityContribution;
            }
            return (parameters.lowerPriorityContribution + parameters.higherPriorityContribution) / 2;
        }

        /// <summary>
        /// Stable insertion sort by squared gap, so equal gaps keep the partition's order.
        /// </summary>
        private static void SortByDistance(List<KeyValuePair<long, AvoidanceAgent>> neighbors)
        {
            for (int i = 1; i < neighbors.Count; i++)
            {
                KeyValuePair<long, AvoidanceAgent> item = neighbors[i];
                int j = i - 1;
                while (j >= 0 && neighbors[j].Key > item.Key)
                {
                    neighbors[j + 1] = neighbors[j];
                    j--;
                }
                neighbors[j + 1] = item;
            }
        }

        /// <summary>
        /// Raw dot product, without the division by 1000.
        /// </summary>
        private static long Dot(Vector2Fixed a, Vector2Fixed b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        /// <summary>
        /// Raw cross product; positive when b lies to the left of a.
        /// </summary>
        private static long Det(Vector2Fixed a, Vector2Fixed b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// Best velocity on line lineNo within the speed circle and the earlier lines. With
        /// directionOpt, optVelocity is a direction and the point farthest along it is taken.
        /// </summary>
        private static bool LinearProgram1(List<Line> lines, int lineNo, long radius, Vector2Fixed optVelocity,
                                           bool directionOpt, ref Vector2Fixed result)
        {
            Line line = lines[lineNo];
            long dotProduct = line.point * line.direction;
            long discriminant = dotProduct * dotProduct + radius * radius - Dot(line.point, line.point);

            if (discriminant < 0)
            {
                // The speed circle misses the line entirely.
                return false;
            }

            long sqrtDiscriminant = discriminant.ISqrt();
            long tLeft = -dotProduct - sqrtDiscriminant;
            long tRight = -dotProduct + sqrtDiscriminant;

            for (int i = 0; i < lineNo; i++)
            {
                long denominator = Det(line.direction, lines[i].direction);
                long numerator = Det(lines[i].direction, line.point - lines[i].point);

                if (System.Math.Abs(denominator) <= parallelEpsilon)
                {
                    // Parallel lines: either line i allows all of this line or none of it.
                    if (numerator < 0)
                    {
                        return false;
                    }
                    continue;
                }

                long t = numerator * 1000L / denominator;

                if (denominator >= 0)
                {
                    tRight = System.Math.Min(tRight, t);
                }
                else
                {
                    tLeft = System.Math.Max(tLeft, t);
                }

                if (tLeft > tRight)
                {
                    return false;
                }
            }

            if (directionOpt)
            {
                result = line.point + line.direction * (Dot(optVelocity, line.direction) > 0 ? tRight : tLeft);
            }
            else
            {
                long t = line.direction * (optVelocity - line.point);
                if (t < tLeft)
                {
                    t = tLeft;
                }
                else if (t > tRight)
                {
                    t = tRight;
                }
                result = line.point + line.direction * t;
            }

            return true;
        }

        /// <summary>
        /// Velocity nearest optVelocity within the speed circle and every line. Returns the number
        /// of lines, or the index of the first line that cannot be met.
        /// </summary>
        private static int LinearProgram2(List<Line> lines, long radius, Vector2Fixed optVelocity, bool directionOpt,
                                          ref Vector2Fixed result)
        {
            if (directionOpt)
            {
                result = optVelocity * radius;
            }
            else if (Dot(optVelocity, optVelocity) > radius * radius)
            {
                result = optVelocity.Normalized * radius;
            }
            else
            {
                result = optVelocity;
            }

            for (int i = 0; i < lines.Count; i++)
            {
                if (Det(lines[i].direction, lines[i].point - result) > 0)
                {
                    // The result is on the wrong side of line i; move it onto the line.
                    Vector2Fixed tempResult = result;
                    if (!LinearProgram1(lines, i, radius, optVelocity, directionOpt, ref result))
                    {
                        result = tempResult;
                        return i;
                    }
                }
            }

            return lines.Count;
        }

        /// <summary>
        /// When the lines from beginLine on cannot all be met, finds the velocity that minimises
        /// the largest distance by which any line is violated.
        /// </summary>
        private void LinearProgram3(List<Line> lines, int beginLine, long radius, ref Vector2Fixed result)
        {
            List<Line> projLines = parameters.program3Lines;
            long distance = 0;

            for (int i = beginLine; i < lines.Count; i++)
            {
                if (Det(lines[i].direction, lines[i].point - result) > distance)
                {
                    // The result violates line i by more than the current worst distance.
                    projLines.Clear();
                    for (int j = 0; j < i; j++)
                    {
                        Line line;
                        long determinant = Det(lines[i].direction, lines[j].direction);

                        if (System.Math.Abs(determinant) <= parallelEpsilon)
                        {
                            if (Dot(lines[i].direction, lines[j].direction) > 0)
                            {
                                // Same direction: line j adds nothing.
                                continue;
                            }
                            // Opposite directions: the bisector runs halfway between them.
                            line.point = (lines[i].point + lines[j].point) * 500L;
                        }
                        else
                        {
                            line.point = lines[i].point + lines[i].direction *
                                (Det(lines[j].direction, lines[i].point - lines[j].point) * 1000L / determinant);
                        }

                        line.direction = (lines[j].direction - lines[i].direction).Normalized;
                        projLines.Add(line);
                    }

                    Vector2Fixed tempResult = result;
                    if (LinearProgram2(projLines, radius, new Vector2Fixed(-lines[i].direction.Y, lines[i].direction.X),
                                       true, ref result) < projLines.Count)
                    {
                        // This can only happen through rounding; the result is kept as it was.
                        result = tempResult;
                    }

                    distance = Det(lines[i].direction, lines[i].point - result);
                }
            }
        }
    }
}
