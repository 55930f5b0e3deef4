/*
 * Exposes what a spatial object reports: a long radius, a fixed-point position, an avoidance agent
 * and integer flags.
 */
using Dalvodor.Lockstep.Avoidance;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Lockstep.SpatialSystem
{
	public interface ISpatialObject
	{
		long spRadius { get; }

		AvoidanceAgent spAvoidanceAgent { get; }

		Vector2Fixed spPosition { get; }

		int objectFlags { get; }
	}
}
