/*
 * Returns Unity Vector3 offsets for a projectile's start point, by damage index, and for its
 * target.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public interface IProjectileUnitVisualizer
	{
		Vector3 GetProjectileOffset(int damageIndex);

		Vector3 GetProjectileTargetOffset();
	}
}
