using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Builds unit and effect visuals from prefab lists set on the scene's factory object, indexed
	/// by unit id and by GameConstants.UnitEffectId. Unlike ResourceLoadingUnitVisualizerFactory it
	/// holds its prefabs directly, so nothing has to be loaded before a unit is created. Its colours
	/// are read by UnitTeamColor and KingdomTowerVisualizer.
	/// </summary>
	public class UnitVisualizerFactory : MonoBehaviour, IUnitVisualizerFactory
	{
		public Color deathColor = default(Color);

		/// <summary>
		/// One entry per team side: 0 red, 1 blue.
		/// </summary>
		public Color[] damageColor;

		public Color[] towerFlashColor;

		public GameObject[] unitVisualizers;

		public GameObject[] unitEffectVisualizers;

		/// <summary>
		/// A unit id without a prefab throws, since the simulation expects every unit to have a
		/// visualizer.
		/// </summary>
		public IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
		{
			GameObject visualizerPrefab = GetUnitPrefab(unitIdentifier);
			if (null == visualizerPrefab)
			{
				throw new System.Exception("Tried to create a unit of type " + unitIdentifier + ", but the factory has no visualizer prefab for it");
			}
			GameObject unitAvatar = Instantiate<GameObject>(visualizerPrefab, unit.Position.ToVector3(), Quaternion.identity);
			IUnitVisualizer visualizer = unitAvatar.GetComponent<IUnitVisualizer>();
			visualizer.Init(unit);
			return visualizer;
		}

		/// <summary>
		/// A bare copy of the unit's prefab at the origin, not tied to a unit; null when the unit
		/// id has no prefab. Creating one early means the first real spawn does not stall.
		/// </summary>
		public GameObject CreateDummyVisualizer(int unitIdentifier)
		{
			GameObject visualizerPrefab = GetUnitPrefab(unitIdentifier);
			if (null == visualizerPrefab)
			{
				return null;
			}
			return Instantiate<GameObject>(visualizerPrefab, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// The prefabs are referenced by the list, so there is nothing to load.
		/// </summary>
		public void LoadUnitResources(int unitIdentifier)
		{
		}

		/// <summary>
		/// A unit with no visual has nothing to attach an effect to, so callers must handle null.
		/// </summary>
		public IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit)
		{
			if (unit.unitVisualizer == null) { return null; }

			GameObject visualizerPrefab = unitEffectVisualizers[(int)effectIdentifier];
			GameObject effectAvatar = Instantiate<GameObject>(visualizerPrefab, unit.Position.ToVector3(), Quaternion.identity);
			IUnitEffectVisualizer visualizer = effectAvatar.GetComponent<IUnitEffectVisualizer>();
			visualizer.Init(unit);

			return visualizer;
		}

		private GameObject GetUnitPrefab(int unitIdentifier)
		{
			if (unitIdentifier < 0 || unitIdentifier >= unitVisualizers.Length)
			{
				return null;
			}
			return unitVisualizers[unitIdentifier];
		}
	}
}
