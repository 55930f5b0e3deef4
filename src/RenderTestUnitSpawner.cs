/*
 * Spawns at most one instance of its unit prefab as a child at its own position and rotation,
 * tints it for its team, and destroys it on request.
 */
using UnityEngine;

public class RenderTestUnitSpawner : MonoBehaviour
{
	public RenderTestUnit unitPrefab = null;
	public RenderTestUnit spawnedUnit { get; private set; }

	public bool blueTeam = false;

	public void SpawnUnit()
	{
		//ALways safe to despawn so we don't have issues.
		DespawnUnit();

		spawnedUnit = Instantiate(unitPrefab, transform.position, transform.rotation);
		spawnedUnit.transform.parent = transform;
		spawnedUnit.SetTeamColor(blueTeam);
	}

	public void DespawnUnit()
	{
		if (spawnedUnit != null)
		{
			Destroy(spawnedUnit.gameObject);
		}
	}
}
