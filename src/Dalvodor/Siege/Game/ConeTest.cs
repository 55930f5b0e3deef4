/*
 * Each frame, builds a cone from this object's position on the XZ plane and its Y rotation, draws
 * the cone's two edge lines in green, and then draws a blue line to each spatial object that the
 * partition lists as overlapping the cone.
 */
using System;
using UnityEngine;
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class ConeTest : MonoBehaviour
    {
        public TestSpatialSystem spatialSystem;

        public Vector2Fixed coneCenterPoint;
        public long coneRadius;
        public int centerHeading;
        public int leftHeadingOffset;
        public int rightHeadingOffset;

        ConeSearch coneSearch = new ConeSearch();

        /// <summary>
        /// Always returns true, so objects are never filtered out by their flags.
        /// </summary>
        Predicate<int> matchesObjectFlags = (int flags) =>
        {
            return true;
        };

        void Update()
        {
            coneCenterPoint = new Vector2Fixed(transform.position.x, transform.position.z);
            // Heading is in thousandths of a degree, so a Y rotation of 90.5 becomes 90500; the
            // cast drops anything finer.
            centerHeading = (int) (transform.eulerAngles.y * 1000f);
            // The edge points drawn below are read after this call each frame.
            coneSearch.SetParameters(coneCenterPoint, coneRadius, centerHeading, leftHeadingOffset, rightHeadingOffset);

            Debug.DrawLine(coneCenterPoint.ToVector3(), coneSearch.leftLinePoint.ToVector3(), Color.green);
            Debug.DrawLine(coneCenterPoint.ToVector3(), coneSearch.rightLinePoint.ToVector3(), Color.green);

            foreach (ISpatialObject overlappedObject in spatialSystem.spatialPartition.ListOverlappedObjects(coneSearch, matchesObjectFlags))
            {
                Debug.DrawLine(coneCenterPoint.ToVector3(), overlappedObject.spPosition.ToVector3(), Color.blue);
            }
        }
    }
}
