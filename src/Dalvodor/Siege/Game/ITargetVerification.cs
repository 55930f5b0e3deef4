/*
 * A single predicate that accepts or rejects a spatial object as a target.
 */
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public interface ITargetVerification
	{
		bool VerifyTargetObject( ISpatialObject spatialObject );
	}
}
