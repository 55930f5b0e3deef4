/*
 * Creates unit and unit-effect visuals in the scene from prefabs indexed by id. LoadUnitResources
 * loads unit prefabs from Resources paths on demand and caches them by unit id. CreateVisualizer
 * then instantiates the cached prefab at the unit's position and initialises it with the unit, so
 * each id must be loaded before it is created.
 */
using UnityEngine;

using Dalvodor.Siege.SharedDataDefinitions;

using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class ResourceLoadingUnitVisualizerFactory : MonoBehaviour, IUnitVisualizerFactory
    {
        public Color deathColor = default(Color);

        public Color[] damageColor;

        public Color[] towerFlashColor;

        public string[] unitVisualizerPrefabPaths;

        public GameObject[] unitEffectVisualizers;

        private GameObject[] unitVisualizers;

        private void Awake()
        {
            // One cache slot per path, indexed by unit id; each entry stays null until
            // LoadUnitResources fills it.
            unitVisualizers = new GameObject[unitVisualizerPrefabPaths.Length];
        }

        public IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
        {
            // An id that was never loaded throws here rather than spawning nothing.
            GameObject visualizerPrefab = unitVisualizers[unitIdentifier];
            if (null == visualizerPrefab)
            {
                throw new System.Exception("Tried to intantiate a unit of type " + unitIdentifier + ", but no visualizer was preloaded for that unit");
            }
            GameObject unitAvatar = Instantiate<GameObject>(visualizerPrefab, unit.Position.ToVector3(), Quaternion.identity);
            IUnitVisualizer visualizer = unitAvatar.GetComponent<IUnitVisualizer>();
            visualizer.Init(unit);
            return visualizer;
        }

        public void LoadUnitResources(int unitIdentifier)
        {
            // Also fills the projectile pools; calling this for each loaded unit does no harm
            // because CreatePool skips keys it already has.
            ProjectileVisualizerFactory projectileVisualizerFactory = GameCoordinator.instance.gameSimulationContext.projectileVisualizerFactory as ProjectileVisualizerFactory;
            projectileVisualizerFactory.InitializePools();

            unitVisualizers[unitIdentifier] = Resources.Load<GameObject>(unitVisualizerPrefabPaths[unitIdentifier]);
            if (null == unitVisualizers[unitIdentifier])
            {
                throw new System.Exception("Tried to load the resource for Unit " + Names.UnitNames[unitIdentifier] + ", but got a null resource, the path was \"" + unitVisualizerPrefabPaths[unitIdentifier] + "\"");
            }
        }

        #region Effects

        public IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit)
        {
            // A unit without a visual gets no effect visual, and the caller receives null.
            if (unit.unitVisualizer == null) { return null; }

            // The effect id's enum value indexes the prefab array directly, so the array order
            // must follow the enum.
            GameObject visualizerPrefab = unitEffectVisualizers[(int)effectIdentifier];
            GameObject unitAvatar = Instantiate<GameObject>(visualizerPrefab, unit.Position.ToVector3(), Quaternion.identity);
            IUnitEffectVisualizer visualizer = unitAvatar.GetComponent<IUnitEffectVisualizer>();
            visualizer.Init(unit);

            return visualizer;
        }


        #endregion
    }
}
