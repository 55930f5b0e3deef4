/*
 * Tests whether a spatial object overlaps a rotated rectangle, as an IOverlapShape for spatial
 * searches. SetParameters builds the four corners from a center, length, width and heading. It
 * must run before ObjectInShape, which reads those corners and divides by length and width. An
 * instance can be refilled with new parameters, so results reflect only the latest SetParameters
 * call.
 */
using Dalvodor.Lockstep;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	// class is reused by different spells, to save memory when there are
	// multiple copies of an ability casting
	public class RectangleSearch : IOverlapShape
	{
		public Vector2Fixed centerPoint { get; set; }
		/// <summary>
		/// Set to length + width, which exceeds the half-diagonal, so a radius search around
		/// centerPoint always covers every corner.
		/// </summary>
		public long shapeRadius { get; set; }

		private long length;
		private long width;
		public Vector2Fixed cornerOne;
		public Vector2Fixed cornerTwo;
		public Vector2Fixed cornerThree;
		public Vector2Fixed cornerFour;

		public RectangleSearch ()
		{
		}

		/// <summary>
		/// For each edge, the cross product of (object minus corner) with the edge vector, divided
		/// by the edge length, is a signed perpendicular distance; the object is rejected once any
		/// exceeds its radius. Edges one-two and three-four span length, two-three and four-one
		/// span width. A zero length or width makes the division throw.
		/// </summary>
		public bool ObjectInShape (ISpatialObject spatialObject)
		{
			// Check X distance
			long distanceFromCommanderOne = ((spatialObject.spPosition.X - cornerOne.X) * (cornerTwo.Y - cornerOne.Y) / 1000 - (spatialObject.spPosition.Y - cornerOne.Y) * (cornerTwo.X - cornerOne.X) / 1000);
			long distanceX = (distanceFromCommanderOne * 1000) / length;
			if (distanceX > spatialObject.spRadius) {
				return false;
			}
			// Check Z distance
			long distanceFromCommanderTwo = ((spatialObject.spPosition.X - cornerTwo.X) * (cornerThree.Y - cornerTwo.Y) / 1000 - (spatialObject.spPosition.Y - cornerTwo.Y) * (cornerThree.X - cornerTwo.X) / 1000);
			long distanceZ = (distanceFromCommanderTwo * 1000) / width;
			if (distanceZ > spatialObject.spRadius) {
				return false;
			}
			// Check X distance
			long distanceFromCommanderThree = ((spatialObject.spPosition.X - cornerThree.X) * (cornerFour.Y - cornerThree.Y) / 1000 - (spatialObject.spPosition.Y - cornerThree.Y) * (cornerFour.X - cornerThree.X) / 1000);
			long distanceX2 = (distanceFromCommanderThree * 1000) / length;
			if (distanceX2 > spatialObject.spRadius) {
				return false;
			}
			// Check Z distance
			long distanceFromCommanderFour = ((spatialObject.spPosition.X - cornerFour.X) * (cornerOne.Y - cornerFour.Y) / 1000 - (spatialObject.spPosition.Y - cornerFour.Y) * (cornerOne.X - cornerFour.X) / 1000);
			long distanceZ2 = (distanceFromCommanderFour * 1000) / width;
			if (distanceZ2 > spatialObject.spRadius) {
				return false;
			}

			return true;
		}

		public void SetParameters (Vector2Fixed centerPoint, long length, long width, long heading)
		{
			this.centerPoint = centerPoint;
			this.length = length;
			this.width = width;
			this.shapeRadius = length + width;
			int inputHeading = (int)(heading / 1000);

			int cos = Trig.Cos (inputHeading);
			int sin = Trig.Sin (inputHeading);

			// Example: length 4000 and width 2000 give half-extents 2000 and 1000 and shapeRadius
			// 6000; an odd size such as 4001 loses one unit to integer division.
			long halfLength = length / 2;
			long halfWidth = width / 2;

			cornerOne = centerPoint + new Vector2Fixed ((halfLength * sin / 1000) - (halfWidth * cos / 1000), (halfLength * cos / 1000) + (halfWidth * sin / 1000));
			cornerTwo = centerPoint + new Vector2Fixed ((-halfLength * sin / 1000) - (halfWidth * cos / 1000), (-halfLength * cos / 1000) + (halfWidth * sin / 1000));
			cornerThree = centerPoint + new Vector2Fixed ((-halfLength * sin / 1000) + (halfWidth * cos / 1000), (-halfLength * cos / 1000) - (halfWidth * sin / 1000));
			cornerFour = centerPoint + new Vector2Fixed ((halfLength * sin / 1000) + (halfWidth * cos / 1000), (halfLength * cos / 1000) - (halfWidth * sin / 1000));
		}
	}
}
