/*
 * Pairs a direction vector with a point in a mutable value type, so each assignment copies both
 * fields.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.Avoidance
{
	public struct Line
	{
		public Vector2Fixed direction;

		public Vector2Fixed point;
	}
}
