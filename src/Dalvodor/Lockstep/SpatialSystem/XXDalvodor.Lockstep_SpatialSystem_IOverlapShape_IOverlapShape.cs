/*
 * Describes a shape by a center and a long radius, and tests whether a spatial object lies inside
 * it.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Lockstep.SpatialSystem
{
	public interface IOverlapShape
	{
		Vector2Fixed centerPoint { get; }

		long shapeRadius { get; }

		bool ObjectInShape(ISpatialObject spatialObject);
	}
}
