/*
 * Tests whether a spatial object lies in a circular sector. SetParameters turns a center, a radius
 * and three headings into two edge endpoints. ObjectInShape checks the object against both edges,
 * padded by the object's radius, and then against the circle. SetParameters must run first, since
 * ObjectInShape reads the points and radius it stores.
 */
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class ConeSearch : IOverlapShape
	{
		public Vector2Fixed	leftLinePoint;
		public Vector2Fixed rightLinePoint;

		public Vector2Fixed centerPoint {
			get; set;
		}

		public long shapeRadius {
			get; set;
		}

		public ConeSearch()
		{}

		/// <summary>
		/// Each check is a cross product of the object's offset from the center with one edge's
		/// offset, scaled down by 1000 and then divided by shapeRadius, so shapeRadius must not be
		/// zero. Example: center (0,0), left point (0,1000), object (500,500) and radius 1000 give
		/// leftCheck 500 and leftCheckDist 500.
		/// </summary>
		public bool ObjectInShape( ISpatialObject spatialObject)
		{
			// center / leftLinePoint
			long leftCheck		= ((spatialObject.spPosition.X - centerPoint.X) * (leftLinePoint.Y - centerPoint.Y) / 1000L) -
								  ((spatialObject.spPosition.Y - centerPoint.Y) * (leftLinePoint.X - centerPoint.X) / 1000L);
								  
			// distance calc from point to line
			long leftCheckDist	= (leftCheck * 1000) / shapeRadius;

			// center / rightLinePoint
			long rightCheck		= ((spatialObject.spPosition.X - centerPoint.X) * (rightLinePoint.Y - centerPoint.Y) / 1000L) -
								  ((spatialObject.spPosition.Y - centerPoint.Y) * (rightLinePoint.X - centerPoint.X) / 1000L);

			// distance calc from point to line
			long rightCheckDist	= (rightCheck * 1000) / shapeRadius;

			// The left distance may go as low as minus the object's radius and the right one as
			// high as plus it, so an object straddling an edge still passes this step.
			if(leftCheckDist >= -spatialObject.spRadius && rightCheckDist <= spatialObject.spRadius)
			{
				if(SpatialPartition.ObjectInRadius( centerPoint, shapeRadius, spatialObject))
				{
					return true;
				}
			}

			return false;
		}

		public void SetParameters( Vector2Fixed centerPoint, long radius, int centerHeading, int leftHeadingOffset, int rightHeadingOffset)
		{
			this.centerPoint = centerPoint;
			this.shapeRadius = radius;

			// The sum is divided by 1000 with truncation, not each term, so a center of 90000 and
			// an offset of -30000 give heading 60.
			int leftHeading = (centerHeading + leftHeadingOffset) / 1000;
			int rightHeading = (centerHeading + rightHeadingOffset) / 1000;

			// X takes the sine and Y takes the cosine, so heading 0 points along positive Y.
			leftLinePoint   = centerPoint + new Vector2Fixed( (long)Trig.Sin( leftHeading), (long)Trig.Cos( leftHeading)) * radius;
			rightLinePoint  = centerPoint + new Vector2Fixed( (long)Trig.Sin( rightHeading), (long)Trig.Cos( rightHeading)) * radius;
		}
	}
}
