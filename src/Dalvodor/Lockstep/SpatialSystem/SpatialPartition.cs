/*
 * Sorts spatial objects each simulation frame into a fixed grid of boxes, or into separate lists
 * for objects whose radius is too large for a box, and answers neighbor, nearest, farthest and
 * overlap queries from those buckets. InitializePartition sizes the grid and registers with the
 * simulation so that FrameBegin empties every bucket at the start of each frame. For every box
 * column it also builds a search order of relative boxes, sorted by a lower-bound distance.
 * Objects are added with AddObject and queried until the next FrameBegin. Most queries scan the
 * big-object list linearly, then walk the search order outward from the query's box and stop once
 * a box's lower bound exceeds the current limit. Distances use an integer octile-style
 * approximation with scale factors of 1000.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Lockstep.SpatialSystem
{
    //A simple data structure to make searching for nearby objects relatively easy.
    public class SpatialPartition: ILockstepFrameHandler
    {
        /// <summary>
        /// Allocates nothing; the grid, flags and search patterns stay null until
        /// InitializePartition runs, so AddObject, FrameBegin and every query depend on that call
        /// first.
        /// </summary>
        public SpatialPartition()
        {
        }

        /// <summary>
        /// Must run before AddObject or any query, because it allocates the arrays they index. The
        /// grid is indexed [X, Y], with X in 0..boxesPerRow-1 and Y in 0..boxesPerColumn-1.
        /// Registering as a frame handler is what makes FrameBegin clear the partition each frame.
        /// </summary>
        public void InitializePartition(SpatialPartitionParameters parameters, ILockstepSimulation lockstepSimulation)
        {
            this.parameters = parameters;

            // Each box keeps its own list of small objects plus an int holding the bitwise OR of
            // their objectFlags, so a search can skip a box without visiting its objects.
            smallBoxes = new List<ISpatialObject>[parameters.boxesPerRow, parameters.boxesPerColumn];
            smallBoxFlags = new int[parameters.boxesPerRow, parameters.boxesPerColumn];
            for (int i = 0; i < parameters.boxesPerRow; i++)
            {
                for (int j = 0; j < parameters.boxesPerColumn; j++)
                {
                    smallBoxes[i, j] = new List<ISpatialObject>();
                    smallBoxFlags[i, j] = 0;
                }
            }

            // Default validity predicate used by the overloads that take no objectIsValid; it
            // accepts every object.
            allObjectsAreValid = delegate(ISpatialObject spatialObject) { return true; };

            // The search patterns read boxesPerRow, boxesPerColumn, boxDimension and
            // maximumSmallObjectRadius, so they are built only after parameters has been stored.
            CreateSearchPatterns();

            lockstepSimulation.AddFrameHandler(this);
        }

        /// <summary>
        /// For each possible starting X column, builds an array of every relative box offset. X
        /// offsets run from -startRow to boxesPerRow-1-startRow, so adding one to the start column
        /// always gives a valid X index. Y offsets span ±(boxesPerColumn-1) and still need a range
        /// check by callers. Each array has (2*boxesPerColumn-1)*boxesPerRow entries. Example: a 3
        /// by 2 grid with startRow 1 gets X offsets -1, 0 and 1 and Y offsets -1, 0 and 1, which is
        /// 9 entries.
        /// </summary>
        private void CreateSearchPatterns()
        {
            patternByInitialRow = new SearchPattern[parameters.boxesPerRow];

            for (int startRow = 0; startRow < parameters.boxesPerRow; startRow++)
            {
                // Before sorting, indices 0..boxesPerRow-1 hold the Y-offset-0 row. Each y from 1
                // upward then takes two consecutive blocks of boxesPerRow entries, the first for
                // +y and the second for -y.
                patternByInitialRow[startRow].offsetSequence =
                    new SearchBoxOffset[(parameters.boxesPerColumn * 2 - 1) * parameters.boxesPerRow];

                for (int j = 0; j < parameters.boxesPerRow; j++)
                {
                    int i = j;
                    patternByInitialRow[startRow].offsetSequence[i].relativeCoordinates =
                        new Vector2Int(j - startRow, 0);
                    patternByInitialRow[startRow].offsetSequence[i].closestDistance =
                        CalculateClosestDistance(patternByInitialRow[startRow].offsetSequence[i].relativeCoordinates);
                }

                // Index example with boxesPerRow 4: y=1 fills indices 4..7 with +1 and 8..11 with
                // -1, and y=2 fills 12..15 and 16..19. The last -y block ends exactly at the
                // array's final index.
                for (int y = 1; y < parameters.boxesPerColumn; y++)
                {
                    for (int x = 0; x < parameters.boxesPerRow; x++)
                    {
                        int posIndex = (y*2 - 1)*parameters.boxesPerRow + x;
                        int negIndex = (y*2)*parameters.boxesPerRow + x;
                        patternByInitialRow[startRow].offsetSequence[posIndex].relativeCoordinates = new Vector2Int(x - startRow, y);
                        patternByInitialRow[startRow].offsetSequence[posIndex].closestDistance =
                            CalculateClosestDistance(patternByInitialRow[startRow].offsetSequence[posIndex].relativeCoordinates);
                        patternByInitialRow[startRow].offsetSequence[negIndex].relativeCoordinates = new Vector2Int(x - startRow, -y);
                        patternByInitialRow[startRow].offsetSequence[negIndex].closestDistance =
                            CalculateClosestDistance(patternByInitialRow[startRow].offsetSequence[negIndex].relativeCoordinates);
                    }
                }

                // Sorting ascending by closestDistance lets every search stop at the first box
                // whose lower bound exceeds its limit, since every later box has a bound at least
                // as large.
                Array.Sort(patternByInitialRow[startRow].offsetSequence, delegate(SearchBoxOffset left, SearchBoxOffset right)
                {
                    if (left.closestDistance != right.closestDistance)
                    {
                        return (int)(left.closestDistance - right.closestDistance);
                    }
                    //For boxes that are closest to the search center, the distance should always be identical to
                    //other plane mates.  To get the sort to do a sequential pattern search it is necessary to sort
                    //them subsequently by row and then by column.
                    if (left.relativeCoordinates.X != right.relativeCoordinates.X)
                    {
                        // Every offset in an array is unique, so comparing X and then Y gives a
                        // total order and fully determines the sorted sequence. Array.Sort itself
                        // does not keep the original order of equal elements.
                        return left.relativeCoordinates.X - right.relativeCoordinates.X;
                    }
                    return left.relativeCoordinates.Y - right.relativeCoordinates.Y;
                });
            }
        }

        //This function finds the shortest possible distance from any point in the box specified by the boxOffset parameter
        //to the neighborhood search centered box, to make sure we are not missing anything when we search
        private long CalculateClosestDistance(Vector2Int boxOffset)
        {
            // Each nonzero axis is reduced by one box, because a box k steps away leaves k-1 whole
            // boxes of gap. The larger axis minus the smaller counts as straight box widths and
            // the smaller as diagonal widths at 1414/1000. Twice the largest small radius is then
            // subtracted, because objects are binned by center and their edges can extend past
            // their box. The result is clamped at zero.
            Vector2Int soloDistance = boxOffset.Abs();
            if (soloDistance.X > 0)
            {
                soloDistance.X = soloDistance.X - 1;
            }

            if (soloDistance.Y > 0)
            {
                soloDistance.Y = soloDistance.Y - 1;
            }

            // Example with boxDimension 1000 and maximumSmallObjectRadius 100: offset (3,-1)
            // becomes (3,1), then (2,0), giving 2*1000 + 0 - 200 = 1800. Offset (2,2) becomes
            // (1,1), giving 0 + 1414 - 200 = 1214. Offsets (0,0), (1,0) and (1,1) all give 0.
            if (soloDistance.X > soloDistance.Y)
            {
                return System.Math.Max((soloDistance.X - soloDistance.Y)*parameters.boxDimension +
                                soloDistance.Y*squareRootOfTwo*parameters.boxDimension/1000L - 2*parameters.maximumSmallObjectRadius, 0L);
            }
            
            // Also handles equal axes, where the straight term is zero and only the diagonal part
            // remains.
            return System.Math.Max((soloDistance.Y - soloDistance.X)*parameters.boxDimension +
                            soloDistance.X*squareRootOfTwo*parameters.boxDimension/1000L - 2*parameters.maximumSmallObjectRadius, 0L);
        }

        /// <summary>
        /// Empties every list and box flag at the start of each frame, so objects must be re-added
        /// with AddObject every frame before they can be found. FrameEnd does nothing.
        /// </summary>
        public void FrameBegin()
        {
            ClearObjects();
        }

        public void FrameEnd()
        {
        }

        /// <summary>
        /// Shifts by the parameter offsets, divides by boxDimension and casts to int. Example with
        /// zero offsets and boxDimension 1000: position (2500, 700) gives box (2, 0). The result is
        /// not range-checked, so a point outside the grid yields an index outside it, and each
        /// caller clamps or checks.
        /// </summary>
        private Vector2Int CoordToBox(Vector2Fixed coordinates)
        {
            return new Vector2Int((int)((coordinates.X + parameters.xCoordinateOffset)/parameters.boxDimension),
                                  (int)((coordinates.Y + parameters.yCoordinateOffset)/parameters.boxDimension));
        }

        private void ClearObjects()
        {
            // List.Clear keeps each list's capacity, so the per-frame refill reuses the same
            // storage.
            bigUnits.Clear();
            hugeUnits.Clear();
            for (int i = 0; i < parameters.boxesPerRow; i++)
            {
                for (int j = 0; j < parameters.boxesPerColumn; j++)
                {
                    smallBoxes[i, j].Clear();
                    smallBoxFlags[i, j] = 0;
                }
            }
        }

        /// <summary>
        /// Classification is by spRadius. Above minimumHugeObjectRadius the object goes into
        /// hugeUnits. Above maximumSmallObjectRadius it goes into bigUnits, otherwise into one box.
        /// The huge test is independent of the other two, so an object can be in hugeUnits and also
        /// in bigUnits or a box. Adding the same object twice stores it twice.
        /// </summary>
        public void AddObject(ISpatialObject spObject)
        {
            if (spObject.spRadius > parameters.minimumHugeObjectRadius)
            {
                hugeUnits.Add(spObject);
            }

            if (spObject.spRadius > parameters.maximumSmallObjectRadius)
            {
                bigUnits.Add(spObject);
            }
            else
            {
                // Small objects outside the grid are clamped into the nearest edge box so searches
                // reaching that edge still see them. Distances are still measured from their true
                // position.
                Vector2Int boxIndex = CoordToBox(spObject.spPosition);

                if (boxIndex.X < 0)
                {
                    boxIndex.X = 0;
                }
                if (boxIndex.X >= parameters.boxesPerRow)
                {
                    boxIndex.X = parameters.boxesPerRow - 1;
                }

                if (boxIndex.Y < 0)
                {
                    boxIndex.Y = 0;
                }
                if (boxIndex.Y >= parameters.boxesPerColumn)
                {
                    boxIndex.Y = parameters.boxesPerColumn - 1;
                }

                smallBoxes[boxIndex.X, boxIndex.Y].Add(spObject);
                // ORing the flags makes the box's flag word cover every object it holds. The word
                // only grows until ClearObjects resets it.
                smallBoxFlags[boxIndex.X, boxIndex.Y] |= spObject.objectFlags;
            }
        }

        /// <summary>
        /// Appends (squared edge distance, avoidance agent) pairs to neighborList without clearing
        /// it. An object is reported only if it is not spObject and its objectFlags share at least
        /// one bit with requiredFlags and at least one bit with targetObjectFlags. squareRange is
        /// compared with GetSquareDistanceBetweenObjects, so it must be in the same squared,
        /// 1000-scaled units.
        /// </summary>
        public void AccquireNeighbors(ISpatialObject spObject, IList<KeyValuePair<long, AvoidanceAgent>> neighborList, 
                                      long squareRange, int targetObjectFlags, bool isForcedMovement, int requiredFlags)
        {
            // In forced movement only hugeUnits are examined, and the method returns early, so big
            // units and boxed small objects are not reported in that mode.
            if (isForcedMovement)
            {
                for (int hugeIndex = 0; hugeIndex < hugeUnits.Count; hugeIndex++)
                {
                    if (spObject != hugeUnits[hugeIndex] && 
                        (hugeUnits[hugeIndex].objectFlags & requiredFlags) != 0 && 
                        (hugeUnits[hugeIndex].objectFlags & targetObjectFlags) != 0)
                    {
                        long distance = GetSquareDistanceBetweenObjects(spObject, hugeUnits[hugeIndex]);
                        if (distance <= squareRange)
                        {
                            neighborList.Add(new KeyValuePair<long, AvoidanceAgent>(distance,
                                                                                    hugeUnits[hugeIndex].spAvoidanceAgent));
                        }
                    }
                }
                return;
            }

            // Every big unit is measured, wherever it is, because big units are not placed in
            // boxes.
            for (int bigIndex = 0; bigIndex < bigUnits.Count; bigIndex++)
            {
                if (spObject != bigUnits[bigIndex] && 
                    (bigUnits[bigIndex].objectFlags & requiredFlags) != 0 && 
                    (bigUnits[bigIndex].objectFlags & targetObjectFlags) != 0)
                {
                    long distance = GetSquareDistanceBetweenObjects(spObject, bigUnits[bigIndex]);
                    if (distance <= squareRange)
                    {
                        neighborList.Add(new KeyValuePair<long, AvoidanceAgent>(distance,
                                                                                bigUnits[bigIndex].spAvoidanceAgent));
                    }
                }
            }

            // Boxed objects are taken only from the object's own box and its eight neighbors, so
            // nothing farther than one box away is reported, whatever squareRange is. mainBox is
            // not clamped here; AddSmallNeighbors skips any of the nine indices that fall outside
            // the grid.
            Vector2Int mainBox = CoordToBox(spObject.spPosition);

            AddSmallNeighbors(mainBox, spObject, neighborList, squareRange, targetObjectFlags, requiredFlags);

            AddSmallNeighbors(mainBox + new Vector2Int(-1, 0), spObject, neighborList, squareRange, targetObjectFlags, requiredFlags);
            AddSmallNeighbors(mainBox + new Vector2Int(1, 0), spObject, neighborList, squareRange, targetObjectFlags, requiredFlags);

            AddSmallNeighbors(mainBox + new Vector2Int(0, 1), spObject, neighborList, squareRange, targetObjectFlags, requiredFlags);
            AddSmallNeighbors(mainBox + new Vector2Int(-1, 1), spObject, neighborList, squareRange, targetObjectFlags, requiredFlags);
            AddSmallNeighbors(mainBox + new Vector2Int(1, 1), spObject, neighborList, squareRange, targetObjectFlags, requiredFlags);

            AddSmallNeighbors(mainBox + new Vector2Int(0, -1), spObject, neighborList, squareRange, targetObjectFlags, requiredFlags);
            AddSmallNeighbors(mainBox + new Vector2Int(-1, -1), spObject, neighborList, squareRange, targetObjectFlags, requiredFlags);
            AddSmallNeighbors(mainBox + new Vector2Int(1, -1), spObject, neighborList, squareRange, targetObjectFlags, requiredFlags);
        }

        /// <summary>
        /// Returns without adding anything for an index outside the grid. The box's ORed flags are
        /// tested against targetObjectFlags first, so a box holding no object with a target bit is
        /// skipped whole.
        /// </summary>
        private void AddSmallNeighbors(Vector2Int boxIndex, ISpatialObject spObject, IList<KeyValuePair<long, AvoidanceAgent>> neighborList, long squareRange, int targetObjectFlags, int requiredFlags)
        {
            if (boxIndex.X < 0 || boxIndex.X >= parameters.boxesPerRow) { return; }
            if (boxIndex.Y < 0 || boxIndex.Y >= parameters.boxesPerColumn) { return; }

            List<ISpatialObject> bigUnitList = smallBoxes[boxIndex.X, boxIndex.Y];

            if ((smallBoxFlags[boxIndex.X, boxIndex.Y] & targetObjectFlags) != 0)
            {
                for (int bigUnitIndex = 0; bigUnitIndex < bigUnitList.Count; bigUnitIndex++)
                {
                    if (spObject != bigUnitList[bigUnitIndex] && 
                        (bigUnitList[bigUnitIndex].objectFlags & requiredFlags) != 0 && 
                        (bigUnitList[bigUnitIndex].objectFlags & targetObjectFlags) != 0)
                    {
                        // With doDistanceCheckForNeighbors off, every flag-matching object in the
                        // box is added with squareRange as its key instead of a measured distance,
                        // so keys from these boxes do not reflect real separation.
                        if (parameters.doDistanceCheckForNeighbors)
                        {
                            long distance = GetSquareDistanceBetweenObjects(spObject, bigUnitList[bigUnitIndex]);
                            if (distance <= squareRange)
                            {
                                neighborList.Add(new KeyValuePair<long, AvoidanceAgent>(distance,
                                                                                        bigUnitList[bigUnitIndex].
                                                                                            spAvoidanceAgent));
                            }
                        }
                        else
                        {
                            neighborList.Add(new KeyValuePair<long, AvoidanceAgent>(squareRange,
                                                                                    bigUnitList[bigUnitIndex].spAvoidanceAgent));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the edge-to-edge distance (approximate center distance minus both radii), clamps
        /// overlapping pairs to zero, then squares it and divides by 1000 to stay in the
        /// fixed-point scale. Example: centers 3000 apart along X with radii 200 and 300 give
        /// 3000*920/1000 = 2760, then 2760 - 500 = 2260, then 2260*2260/1000 = 5107.
        /// </summary>
        public static long GetSquareDistanceBetweenObjects(ISpatialObject spObject, ISpatialObject otherSpObject)
        {
            long distance = GetDnDStyleDistance(spObject.spPosition - otherSpObject.spPosition)
                               - spObject.spRadius - otherSpObject.spRadius;

            if (distance < 0)
            {
                return 0;
            }

            return (distance*distance)/1000L;
        }

        /// <summary>
        /// Same edge-to-edge measure, but neither clamped nor squared, so it is negative when the
        /// circles overlap by this approximation.
        /// </summary>
        public static long GetDistanceBetweenObjects(ISpatialObject spObject, ISpatialObject otherSpObject)
        {
            long distance = GetDnDStyleDistance(spObject.spPosition - otherSpObject.spPosition) - spObject.spRadius - otherSpObject.spRadius;
            
            return distance; 
        }

        /// <summary>
        /// Approximates a vector's length from its absolute components: the larger minus the
        /// smaller, plus the smaller times 1414/1000, then everything scaled by 920/1000. Example
        /// (3000, 4000): 4000 - 3000 + 4242 = 5242, then 5242*920/1000 = 4822, against an exact
        /// length of 5000. Along an axis, (1000, 0) gives 920. Each division truncates.
        /// </summary>
        public static long GetDnDStyleDistance(Vector2Fixed vector)
        {
            Vector2Fixed abs = vector.Abs();
            if (abs.X > abs.Y)
            {
                return (abs.X - abs.Y + (abs.Y*squareRootOfTwo)/1000L)*fudgeFactor/1000L;
            }
            return (abs.Y - abs.X + (abs.X*squareRootOfTwo)/1000L)*fudgeFactor/1000L;
        }

        //Returns true if there is any overlap between the radius specified and the spatial object specified.
        public static bool ObjectInRadius(Vector2Fixed centerPoint, long radius, ISpatialObject spatialObject)
        {
            // Measures from centerPoint to the object's edge, not its center. An object covering
            // the point gives a negative distance, so it counts for any non-negative radius.
            long distance = GetDnDStyleDistance(centerPoint - spatialObject.spPosition) - spatialObject.spRadius;
            return (distance <= radius);
        }

        public static bool ValidObjectInRadius(Vector2Fixed centerPoint, long radius, ISpatialObject spatialObject, Predicate<int> matchesObjectFlags)
        {
            // The flag predicate receives the object's objectFlags and runs first, so rejected
            // objects are never measured.
            if (!matchesObjectFlags(spatialObject.objectFlags))
            {
                return false;
            }

            long distance = GetDnDStyleDistance(centerPoint - spatialObject.spPosition) - spatialObject.spRadius;
            return (distance <= radius);
        }

        public static bool ObjectInRectangle(Vector2Fixed upperRightCorner, Vector2Fixed lowerLeftCorner, Vector2Fixed upperLeftCorner, Vector2Fixed lowerRightCorner, ISpatialObject spatialObject)
        {
            // Passes if the object's center lies within the axis-aligned bounds from
            // lowerLeftCorner to upperRightCorner, or if its circle touches any of the four edges.
            // The center test uses only those two corners while the edge tests use all four, so
            // all four must describe the same rectangle.
            return (spatialObject.spPosition.X <= upperRightCorner.X && spatialObject.spPosition.X >= lowerLeftCorner.X && 
                spatialObject.spPosition.Y <= upperRightCorner.Y && spatialObject.spPosition.Y >= lowerLeftCorner.Y) || 
                LineOverlapsCircle(spatialObject.spPosition, spatialObject.spRadius, upperLeftCorner, upperRightCorner) || 
                LineOverlapsCircle(spatialObject.spPosition, spatialObject.spRadius, upperRightCorner, lowerRightCorner) || 
                LineOverlapsCircle(spatialObject.spPosition, spatialObject.spRadius, lowerRightCorner, lowerLeftCorner) || 
                LineOverlapsCircle(spatialObject.spPosition, spatialObject.spRadius, lowerLeftCorner, upperLeftCorner);
        }

        /// <summary>
        /// Writes points on the segment as lineStart + t*lineStretch for t from 0 to 1 and solves
        /// |fromStart + t*lineStretch|² = r². That is the quadratic a·t² + 2·halfb·t + c = 0, where
        /// the vector products act as dot products and r² is divided by 1000 to match their scale.
        /// </summary>
        private static bool LineOverlapsCircle(Vector2Fixed circleCenterPoint, long circleRadius, Vector2Fixed lineStart, Vector2Fixed lineEnd)
        {
            Vector2Fixed lineStretch = lineEnd - lineStart;
            Vector2Fixed fromStart = lineStart - circleCenterPoint;

            long a = lineStretch*lineStretch;
            long halfb = lineStretch*(fromStart);
            long c = (fromStart)*(fromStart) - circleRadius*circleRadius/1000L;

            long determinatePrelim = (2*halfb)*(2*halfb)/1000L - (4*a*c)/1000L;
            // A negative discriminant means even the infinite line misses the circle.
            if (determinatePrelim < 0)
            {
                return false;
            }

            long determinate = determinatePrelim.ISqrtFixed();

            // alpha and beta are the two roots multiplied by 1000, so 0..1000 stands for t from 0
            // to 1, and alpha is the smaller root. The long division happens before the conversion
            // to float, so the roots are already truncated.
            float alpha = ((-2*halfb - determinate) * 1000L)/(2 * a);
            float beta = ((-2*halfb + determinate) * 1000L)/(2 * a);

            // A root inside 0..1000 means the segment crosses the circle's boundary at that point.
            if (alpha >= 0 && alpha <= 1000)
            {
                return true;
            }
            if (beta >= 0 && beta <= 1000)
            {
                return true;
            }
            // Roots on opposite sides of the segment mean the whole segment lies inside the
            // circle, which also counts as overlap. Roots both before or both after the segment
            // mean a miss.
            return alpha < 0 && beta > 1000;
        }

        /// <summary>
        /// Public form of the range checks the searches use; true only for indices inside the grid.
        /// </summary>
        public bool BoxIndexValid(Vector2Int boxIndex)
        {
            if (boxIndex.X < 0 || boxIndex.X >= parameters.boxesPerRow) { return false; }
            if (boxIndex.Y < 0 || boxIndex.Y >= parameters.boxesPerColumn) { return false; }
            return true;
        }

        /// <summary>
        /// A radius of long.MaxValue lets any matching object qualify. The box walk still ends
        /// early once a found object is closer than the next box's lower bound.
        /// </summary>
        public ISpatialObject GetNearestObject(Vector2Fixed point, Predicate<int> matchesObjectFlags)
        {
            return GetNearestObjectInRadius(point, long.MaxValue, matchesObjectFlags, allObjectsAreValid);
        }

        public ISpatialObject GetNearestObject(Vector2Fixed point, Predicate<int> matchesObjectFlags, Predicate<ISpatialObject> objectIsValid)
        {
            return GetNearestObjectInRadius(point, long.MaxValue, matchesObjectFlags, objectIsValid);
        }

        public ISpatialObject GetNearestObjectInRadius(Vector2Fixed point, long radius, Predicate<int> matchesObjectFlags)
        {
            return GetNearestObjectInRadius(point, radius, matchesObjectFlags, allObjectsAreValid);
        }

        public ISpatialObject GetNearestObjectInRadius(Vector2Fixed point, long radius, Predicate<int> matchesObjectFlags, 
                                                       long minimumDistance)
        {
            // Uses the accept-all validity predicate, so only flags, radius and minimumDistance
            // filter.
            return GetNearestObjectInRadius(point, radius, matchesObjectFlags, allObjectsAreValid, minimumDistance);
        }

        public ISpatialObject GetNearestObjectInRadius(Vector2Fixed point, long radius,
                                                       Predicate<int> matchesObjectFlags, Predicate<ISpatialObject> objectIsValid)
        {
            // long.MinValue as minimumDistance removes the lower bound, since every real distance
            // exceeds it.
            return GetNearestObjectInRadius(point, radius, matchesObjectFlags, objectIsValid, long.MinValue);
        }

        /// <summary>
        /// Returns the matching, valid object whose edge is nearest to point, with an edge distance
        /// strictly below radius and strictly above minimumDistance, or null if none qualifies. Big
        /// units are scanned first, and their best distance already tightens the limit for the box
        /// walk. The strict comparison keeps the first-found object on ties. The predicates may run
        /// many times per query.
        /// </summary>
        public ISpatialObject GetNearestObjectInRadius(Vector2Fixed point, long radius,
                                                       Predicate<int> matchesObjectFlags, Predicate<ISpatialObject> objectIsValid, 
                                                       long minimumDistance)
        {
            long closestDistance = radius;
            ISpatialObject closestObject = null;

            for (int bigIndex = 0; bigIndex < bigUnits.Count; bigIndex++)
            {
                ISpatialObject curObject = bigUnits[bigIndex];
                if (matchesObjectFlags(curObject.objectFlags) && objectIsValid(curObject))
                {
                    Vector2Fixed delta = point - curObject.spPosition;
                    long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                    if (distance < closestDistance && distance > minimumDistance)
                    {
                        closestDistance = distance;
                        closestObject = curObject;
                    }
                }
            }

            // Clamping lets a point outside the grid start from the nearest edge box, since
            // patterns exist only for in-grid columns.
            Vector2Int mainBox = CoordToBox(point);

            if (mainBox.X < 0)
            {
                mainBox.X = 0;
            }
            if (mainBox.X >= parameters.boxesPerRow)
            {
                mainBox.X = parameters.boxesPerRow - 1;
            }

            if (mainBox.Y < 0)
            {
                mainBox.Y = 0;
            }
            if (mainBox.Y >= parameters.boxesPerColumn)
            {
                mainBox.Y = parameters.boxesPerColumn - 1;
            }

            // This column's pattern holds only X offsets that stay inside the grid, so only Y
            // needs checking below.
            SearchBoxOffset[] boxSearchSequence = patternByInitialRow[mainBox.X].offsetSequence;
            for (int i = 0; i < boxSearchSequence.Length; i++)
            {
                // Box bounds ascend, so once the best distance found is below a box's lower bound,
                // no later box can hold a closer small object. Example: a best of 900 and a next
                // bound of 1214 end the walk.
                if (closestDistance < boxSearchSequence[i].closestDistance)
                {
                    break;
                }

                Vector2Int testBoxIndex = mainBox + boxSearchSequence[i].relativeCoordinates;
                if (testBoxIndex.Y < 0 || testBoxIndex.Y >= parameters.boxesPerColumn) { continue; }

                List<ISpatialObject> units = smallBoxes[testBoxIndex.X, testBoxIndex.Y];
                // matchesObjectFlags receives the OR of every flag in the box, so a box is skipped
                // only when that union fails. Each object in a visited box is still tested on its
                // own flags.
                if (units.Count > 0 && matchesObjectFlags(smallBoxFlags[testBoxIndex.X, testBoxIndex.Y]))
                {
                    
                    for (int unitIndex = 0; unitIndex < units.Count; unitIndex++)
                    {
                        ISpatialObject curObject = units[unitIndex];
                        if (matchesObjectFlags(curObject.objectFlags) && objectIsValid(curObject))
                        {
                            Vector2Fixed delta = point - curObject.spPosition;
                            long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                            if (distance < closestDistance && distance > minimumDistance)
                            {
                                closestDistance = distance;
                                closestObject = curObject;
                            }
                        }
                    }

                }
            }

            return closestObject;
        }

        //This function will find the nearest object in the radius specified, however this radius will shrink as soon
        //as an object matching the 'isPriorityObject' argument is found.
        public ISpatialObject GetNearestObjectInRadiusPriority(Vector2Fixed point, long radius,
                                                               Predicate<int> matchesObjectFlags,
                                                               Predicate<ISpatialObject> objectIsValid,
                                                               long prioritySearchRadius,
                                                               Predicate<ISpatialObject> isPriorityObject)
        {
            // Passes long.MinValue so no lower bound on distance applies.
            return GetNearestObjectInRadiusPriority(point, radius, matchesObjectFlags, objectIsValid, prioritySearchRadius,
                                                    isPriorityObject, long.MinValue);
        }

        //This function will find the nearest object in the radius specified, however this radius will shrink as soon
        //as an object matching the 'isPriorityObject' argument is found.
        public ISpatialObject GetNearestObjectInRadiusPriority(Vector2Fixed point, long radius,
                                                               Predicate<int> matchesObjectFlags,
                                                               Predicate<ISpatialObject> objectIsValid,
                                                               long prioritySearchRadius,
                                                               Predicate<ISpatialObject> isPriorityObject, 
                                                               long minimumDistance)
        {
            // Acts as a normal nearest search until the first priority object with an edge
            // distance of at most prioritySearchRadius locks in. That object replaces the current
            // best, ignoring radius, minimumDistance and any closer non-priority object.
            // Afterwards only closer priority objects above minimumDistance replace it. Example
            // with prioritySearchRadius 200: a non-priority at 10, then a priority at 150, yields
            // the priority object; a later priority at 80 replaces it, but a non-priority at 5
            // does not.
            long closestDistance = radius;
            ISpatialObject closestObject = null;

            bool closestPriorityAssigned = false;

            for (int bigIndex = 0; bigIndex < bigUnits.Count; bigIndex++)
            {
                ISpatialObject curObject = bigUnits[bigIndex];
                if (matchesObjectFlags(curObject.objectFlags) && objectIsValid(curObject))
                {
                    if (closestPriorityAssigned)
                    {
                        if (isPriorityObject(curObject))
                        {
                            Vector2Fixed delta = point - curObject.spPosition;
                            long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                            if (distance < closestDistance && distance > minimumDistance)
                            {
                                closestDistance = distance;
                                closestObject = curObject;
                            }
                        }
                    }
                    else
                    {
                        Vector2Fixed delta = point - curObject.spPosition;
                        long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                        if (isPriorityObject(curObject))
                        {
                            if (distance <= prioritySearchRadius)
                            {
                                closestDistance = distance;
                                closestObject = curObject;
                                closestPriorityAssigned = true;
                            }
                            else if (distance < closestDistance && distance > minimumDistance)
                            {
                                closestDistance = distance;
                                closestObject = curObject;
                            }
                        }
                        else if (distance < closestDistance && distance > minimumDistance)
                        {
                            closestDistance = distance;
                            closestObject = curObject;
                        }
                    }
                }
            }

            Vector2Int mainBox = CoordToBox(point);

            if (mainBox.X < 0)
            {
                mainBox.X = 0;
            }
            if (mainBox.X >= parameters.boxesPerRow)
            {
                mainBox.X = parameters.boxesPerRow - 1;
            }

            if (mainBox.Y < 0)
            {
                mainBox.Y = 0;
            }
            if (mainBox.Y >= parameters.boxesPerColumn)
            {
                mainBox.Y = parameters.boxesPerColumn - 1;
            }

            SearchBoxOffset[] boxSearchSequence = patternByInitialRow[mainBox.X].offsetSequence;
            for (int i = 0; i < boxSearchSequence.Length; i++)
            {
                // Before lock-in the walk stops at the first box whose lower bound exceeds
                // prioritySearchRadius rather than radius. After lock-in it stops at the current
                // best distance.
                if (closestPriorityAssigned)
                {
                    if (closestDistance < boxSearchSequence[i].closestDistance)
                    {
                        break;
                    }
                }
                else
                {
                    if (prioritySearchRadius < boxSearchSequence[i].closestDistance)
                    {
                        break;
                    }
                }
                Vector2Int testBoxIndex = mainBox + boxSearchSequence[i].relativeCoordinates;
                if (testBoxIndex.Y < 0 || testBoxIndex.Y >= parameters.boxesPerColumn) { continue; }

                List<ISpatialObject> units = smallBoxes[testBoxIndex.X, testBoxIndex.Y];
                // There is no empty-list test here. An empty box's flags are 0 after clearing, so
                // the predicate is called with 0 and the inner loop runs zero times.
                if (matchesObjectFlags(smallBoxFlags[testBoxIndex.X, testBoxIndex.Y]))
                {

                    for (int unitIndex = 0; unitIndex < units.Count; unitIndex++)
                    {
                        ISpatialObject curObject = units[unitIndex];
                        if (matchesObjectFlags(curObject.objectFlags) && objectIsValid(curObject))
                        {
                            if (closestPriorityAssigned)
                            {
                                if (isPriorityObject(curObject))
                                {
                                    Vector2Fixed delta = point - curObject.spPosition;
                                    long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                                    if (distance < closestDistance && distance > minimumDistance)
                                    {
                                        closestDistance = distance;
                                        closestObject = curObject;
                                    }
                                }
                            }
                            else
                            {
                                Vector2Fixed delta = point - curObject.spPosition;
                                long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                                if (isPriorityObject(curObject))
                                {
                                    if (distance <= prioritySearchRadius)
                                    {
                                        closestDistance = distance;
                                        closestObject = curObject;
                                        closestPriorityAssigned = true;
                                    }
                                    else if (distance < closestDistance && distance > minimumDistance)
                                    {
                                        closestDistance = distance;
                                        closestObject = curObject;
                                    }
                                }
                                else if (distance < closestDistance && distance > minimumDistance)
                                {
                                    closestDistance = distance;
                                    closestObject = curObject;
                                }
                            }
                        }
                    }

                }
            }

            return closestObject;
        }

        //This function will find the farthest object in the radius specified, however once an object matching the
        //'isPriorityObject' argument is found within the priority search radius only priority objects are considered.
        public ISpatialObject GetFarthestObjectInRadiusPriority(Vector2Fixed point, long radius,
                                                               Predicate<int> matchesObjectFlags,
                                                               Predicate<ISpatialObject> objectIsValid,
                                                               long prioritySearchRadius,
                                                               Predicate<ISpatialObject> isPriorityObject)
        {
            // farthestDistance starts at 0, so an ordinary candidate needs an edge distance
            // strictly between 0 and radius; touching or overlapping objects win only through
            // priority lock-in. Example with radius 1000 and prioritySearchRadius 300: a
            // non-priority at 800 is chosen, then a priority at 250 locks in and replaces it, then
            // a priority at 600 replaces that, but a non-priority at 900 does not.
            long farthestDistance = 0;
            ISpatialObject farthestObject = null;

            bool farthestPriorityAssigned = false;

            for (int bigIndex = 0; bigIndex < bigUnits.Count; bigIndex++)
            {
                ISpatialObject curObject = bigUnits[bigIndex];
                if (matchesObjectFlags(curObject.objectFlags) && objectIsValid(curObject))
                {
                    if (farthestPriorityAssigned)
                    {
                        if (isPriorityObject(curObject))
                        {
                            Vector2Fixed delta = point - curObject.spPosition;
                            long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                            if (distance < radius && distance > farthestDistance)
                            {
                                farthestDistance = distance;
                                farthestObject = curObject;
                            }
                        }
                    }
                    else
                    {
                        Vector2Fixed delta = point - curObject.spPosition;
                        long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                        if (isPriorityObject(curObject))
                        {
                            // Among big units, lock-in checks only prioritySearchRadius, not
                            // radius.
                            if (distance <= prioritySearchRadius)
                            {
                                farthestDistance = distance;
                                farthestObject = curObject;
                                farthestPriorityAssigned = true;
                            }
                            else if (distance < radius && distance > farthestDistance)
                            {
                                farthestDistance = distance;
                                farthestObject = curObject;
                            }
                        }
                        else if (distance < radius && distance > farthestDistance)
                        {
                            farthestDistance = distance;
                            farthestObject = curObject;
                        }
                    }
                }
            }

            Vector2Int mainBox = CoordToBox(point);

            if (mainBox.X < 0)
            {
                mainBox.X = 0;
            }
            if (mainBox.X >= parameters.boxesPerRow)
            {
                mainBox.X = parameters.boxesPerRow - 1;
            }

            if (mainBox.Y < 0)
            {
                mainBox.Y = 0;
            }
            if (mainBox.Y >= parameters.boxesPerColumn)
            {
                mainBox.Y = parameters.boxesPerColumn - 1;
            }

            SearchBoxOffset[] boxSearchSequence = patternByInitialRow[mainBox.X].offsetSequence;
            for (int i = 0; i < boxSearchSequence.Length; i++)
            {
                // The walk is bounded by radius throughout, because the best found so far is a
                // lower limit here and cannot rule out farther boxes.
                if (radius < boxSearchSequence[i].closestDistance)
                {
                    break;
                }

                Vector2Int testBoxIndex = mainBox + boxSearchSequence[i].relativeCoordinates;
                if (testBoxIndex.Y < 0 || testBoxIndex.Y >= parameters.boxesPerColumn) { continue; }

                List<ISpatialObject> units = smallBoxes[testBoxIndex.X, testBoxIndex.Y];
                if (matchesObjectFlags(smallBoxFlags[testBoxIndex.X, testBoxIndex.Y]))
                {

                    for (int unitIndex = 0; unitIndex < units.Count; unitIndex++)
                    {
                        ISpatialObject curObject = units[unitIndex];
                        if (matchesObjectFlags(curObject.objectFlags) && objectIsValid(curObject))
                        {
                            if (farthestPriorityAssigned)
                            {
                                if (isPriorityObject(curObject))
                                {
                                    Vector2Fixed delta = point - curObject.spPosition;
                                    long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                                    if (distance < radius && distance > farthestDistance)
                                    {
                                        farthestDistance = distance;
                                        farthestObject = curObject;
                                    }
                                }
                            }
                            else
                            {
                                Vector2Fixed delta = point - curObject.spPosition;
                                long distance = GetDnDStyleDistance(delta) - curObject.spRadius;
                                if (isPriorityObject(curObject))
                                {
                                    // Among boxed objects, lock-in also requires the distance to
                                    // be below radius.
                                    if (distance < radius && distance <= prioritySearchRadius)
                                    {
                                        farthestDistance = distance;
                                        farthestObject = curObject;
                                        farthestPriorityAssigned = true;
                                    }
                                    else if (distance < radius && distance > farthestDistance)
                                    {
                                        farthestDistance = distance;
                                        farthestObject = curObject;
                                    }
                                }
                                else if (distance < radius && distance > farthestDistance)
                                {
                                    farthestDistance = distance;
                                    farthestObject = curObject;
                                }
                            }
                        }
                    }

                }
            }

            return farthestObject;
        }

        /// <summary>
        /// Runs lazily as an iterator. Nothing is tested until enumeration starts, and each object
        /// is checked against the lists as they are at that moment, so enumeration belongs before
        /// the next FrameBegin or AddObject. Big units come first, then boxes outward from the box
        /// containing shape.centerPoint, with shape.ObjectInShape deciding each object.
        /// </summary>
        public IEnumerable<ISpatialObject> ListOverlappedObjects(IOverlapShape shape, Predicate<int> matchesObjectFlags)
        {
            for (int bigIndex = 0; bigIndex < bigUnits.Count; bigIndex++)
            {
                ISpatialObject spatialObject = bigUnits[bigIndex];
                if (matchesObjectFlags(spatialObject.objectFlags) && shape.ObjectInShape(spatialObject))
                {
                    yield return spatialObject;
                }
            }

            Vector2Int boxIndex = CoordToBox(shape.centerPoint);

            if (boxIndex.X < 0)
            {
                boxIndex.X = 0;
            }
            if (boxIndex.X >= parameters.boxesPerRow)
            {
                boxIndex.X = parameters.boxesPerRow - 1;
            }

            if (boxIndex.Y < 0)
            {
                boxIndex.Y = 0;
            }
            if (boxIndex.Y >= parameters.boxesPerColumn)
            {
                boxIndex.Y = parameters.boxesPerColumn - 1;
            }

            SearchBoxOffset[] boxSearchSequence = patternByInitialRow[boxIndex.X].offsetSequence;
            for (int i = 0; i < boxSearchSequence.Length; i++)
            {
                // Boxed objects whose box bound exceeds shapeRadius are never tested, so the shape
                // must lie within shapeRadius of centerPoint for its small objects to be found.
                if (shape.shapeRadius < boxSearchSequence[i].closestDistance)
                {
                    break;
                }

                Vector2Int testBoxIndex = boxIndex + boxSearchSequence[i].relativeCoordinates;
                if (testBoxIndex.Y < 0 || testBoxIndex.Y >= parameters.boxesPerColumn) { continue; }

                List<ISpatialObject> spaceUnitList = smallBoxes[testBoxIndex.X, testBoxIndex.Y];
                if (matchesObjectFlags(smallBoxFlags[testBoxIndex.X, testBoxIndex.Y]))
                {
                    for (int unitIndex = 0; unitIndex < spaceUnitList.Count; unitIndex++)
                    {
                        ISpatialObject spatialObject = spaceUnitList[unitIndex];
                        if (matchesObjectFlags(spatialObject.objectFlags) && shape.ObjectInShape(spatialObject))
                        {
                            yield return spatialObject;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One step of a search order: a box offset from the starting box and the lower bound from
        /// CalculateClosestDistance that searches compare against their current limit.
        /// </summary>
        private struct SearchBoxOffset
        {
            public Vector2Int relativeCoordinates;
            public long closestDistance;
        }

        /// <summary>
        /// Holds the sorted offset array for one starting X column.
        /// </summary>
        private struct SearchPattern
        {
            public SearchBoxOffset[] offsetSequence;
        }

        /// <summary>
        /// Set by InitializePartition and read by every instance method.
        /// </summary>
        private SpatialPartitionParameters parameters;

        /// <summary>
        /// 1414/1000 serves as the square root of two in the diagonal terms, and fudgeFactor scales
        /// every GetDnDStyleDistance result by 920/1000.
        /// </summary>
        private const long squareRootOfTwo = 1414L;
        private const long fudgeFactor = 920L;

        /// <summary>
        /// Accept-all predicate created in InitializePartition for the overloads without
        /// objectIsValid.
        /// </summary>
        private Predicate<ISpatialObject> allObjectsAreValid;

        /// <summary>
        /// Objects whose radius exceeds maximumSmallObjectRadius. Because they are not placed in
        /// boxes, every query scans them linearly.
        /// </summary>
        private List<ISpatialObject> bigUnits = new List<ISpatialObject>();
        /// <summary>
        /// Objects whose radius exceeds minimumHugeObjectRadius; only forced-movement neighbor
        /// searches read this list.
        /// </summary>
        private List<ISpatialObject> hugeUnits = new List<ISpatialObject>();

        /// <summary>
        /// Indexed [X, Y], each list holding the small objects whose clamped center box is that
        /// cell; smallBoxFlags holds their ORed flags at the same index.
        /// </summary>
        private List<ISpatialObject>[,] smallBoxes;
        private int[,] smallBoxFlags;
        /// <summary>
        /// Indexed by a query's clamped box X, giving the search order for that column.
        /// </summary>
        private SearchPattern[] patternByInitialRow;
    }
}
