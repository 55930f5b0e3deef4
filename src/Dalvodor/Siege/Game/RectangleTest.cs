/*
 * Draws a debug search rectangle in front of this object every frame, then draws a line to each
 * object the test spatial system reports inside it. The rectangle's centre sits half its length
 * ahead along the object's yaw. RectangleSearch receives the centre, length, width and heading,
 * and the spatial partition is queried with a filter that accepts every flag value.
 */
using System;
using UnityEngine;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class RectangleTest : MonoBehaviour
	{
		public TestSpatialSystem testSpatialSystem = null;
		private RectangleSearch rectangleSearch    = new RectangleSearch();
		public Vector2Fixed rectangleCenterPoint   = new Vector2Fixed();
		public long length                         = 0;
		public long width                          = 0;
		public int heading                         = 0;
		/// <summary>
		/// Accepts any flags, so no object is filtered out.
		/// </summary>
		private Predicate<int> matchesObjectFlags  = (flags) => true;


		private void Update()
		{
			Vector2Fixed playerPosition    = new Vector2Fixed(transform.position.x, transform.position.z);
			// Heading is the yaw in thousandths of a degree and overwrites any inspector value
			// every frame; playerHeading divides back to whole degrees, so a yaw of 90.5 gives
			// 90500 and 90.
			heading                        = (int)(transform.eulerAngles.y * 1000f);
			int playerHeading              = heading / 1000;

			// length / 2 uses integer division, so an odd length of 5 moves the centre by 2 along
			// the (Sin, Cos) direction.
			rectangleCenterPoint           = playerPosition + (new Vector2Fixed(Trig.Sin(playerHeading), Trig.Cos(playerHeading)) * (length / 2));

			Debug.DrawLine(rectangleCenterPoint.ToVector3(), rectangleCenterPoint.ToVector3() + Vector3.up, Color.cyan);

			rectangleSearch.SetParameters(rectangleCenterPoint, length, width, heading);

			// The four edges are drawn corner to corner in order, closing the outline.
			Debug.DrawLine(rectangleSearch.cornerOne.ToVector3(), rectangleSearch.cornerTwo.ToVector3(), new Color(0f, 256f, 0f));
			Debug.DrawLine(rectangleSearch.cornerTwo.ToVector3(), rectangleSearch.cornerThree.ToVector3(), new Color(0f, 0f, 256f));
			Debug.DrawLine(rectangleSearch.cornerThree.ToVector3(), rectangleSearch.cornerFour.ToVector3(), new Color(256f, 0f, 0f));
			Debug.DrawLine(rectangleSearch.cornerFour.ToVector3(), rectangleSearch.cornerOne.ToVector3(), new Color(128f, 128f, 0f));

			foreach (ISpatialObject spatialObject in testSpatialSystem.spatialPartition.ListOverlappedObjects(rectangleSearch, matchesObjectFlags))
			{
				Debug.DrawLine(rectangleCenterPoint.ToVector3(), spatialObject.spPosition.ToVector3(), Color.blue);
			}
		}
	}
}
