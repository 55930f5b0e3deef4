// The start: the battle scenes' objects, as their scene files would hold them: the coordinator scenes
// (2-4) with their log, visualizer factories, kingdom loader and camera controls; the middle ground (5);
// the kingdom scenes (6 + KingdomId) with their castle and towers; offline, the hot-seat battle scene.
using System;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Siege.Host
{
    public partial class SiegeHost
    {
        /// <summary>The kingdom scene of each kingdom follows the middle ground (KingdomLoader's 6 + CurrentKingdom).</summary>
        public const int NoMansLandScene = 5;

        void AddBattleScenes()
        {
            AddScene((int)SceneIndex.BattleRelayGameCoordinator, "BattleRelayGameCoordinator", () => BuildCoordinatorScene<BattleRelayGameCoordinator>());
            AddScene((int)SceneIndex.TrainerGameCoordinator, "TrainerGameCoordinator", () =>
            {
                BuildCoordinatorScene<TrainerGameCoordinator>();
                new GameObject("TrainerControlUI").AddComponent<TrainerControlUI>();
            });
            AddScene((int)SceneIndex.ReplayGameCoordinator, "ReplayGameCoordinator", () =>
            {
                BuildCoordinatorScene<ReplayGameCoordinator>();
                new GameObject("ReplayControlUI").AddComponent<ReplayControlUI>();
            });
            AddScene(NoMansLandScene, "NoMansLand", () => new GameObject("NoMansLand").AddComponent<NoMansLandVisualizer>());
            for (KingdomId kingdom = KingdomId.AncientRuins; kingdom < KingdomId.MAX; kingdom++)
            {
                KingdomId k = kingdom;
                AddScene(NoMansLandScene + 1 + (int)k, k.ToString(), () => BuildKingdomScene(k));
            }
        }

        /// <summary>
        /// Offline (GameMaster.offlineMode), the boot scene is also the hot-seat battle scene: the
        /// menu scene's objects (its UIFactory serves the first player), a second UIFactory for the
        /// second player, a LocalPlayerModelCoordinator per player keeping their model on this
        /// device (DemoPlayerModelProvider; the first is the GameMaster's coordinator), and the
        /// LocalGameCoordinator with its battle parts,
        /// which reloads this scene when the battle is left.
        /// </summary>
        void BuildOfflineScene(GameMaster gm)
        {
            BuildMenuScene();
            UIFactory first = (UIFactory)UnityEngine.Object.FindObjectsOfType(typeof(UIFactory)).Single();
            UIFactory second = new GameObject("UIFactory Player 2", typeof(Canvas)).AddComponent<UIFactory>();
            second.gameCamera = new GameObject("Camera Player 2").AddComponent<Camera>();
            second.mainMenuUI = MainMenuPrefab();
            second.gameplayUI = GameplayPrefab();
            second.tutorialUI = first.tutorialUI;
            EngineLoop.Post(() =>
            {
                second.instantiatedMainMenuUI = null;
                second.instantiatedGameplayUI = null;
                second.instantiatedTutorialUI = null;
            });

            // The GameMaster's coordinator is the first player's (made after the menu's singletons,
            // which its menu uses when it starts).
            LocalPlayerModelCoordinator player0 = new GameObject("Player 1", typeof(DemoPlayerModelProvider)).AddComponent<LocalPlayerModelCoordinator>();
            player0.playerId = 0;
            player0.uiFactory = first;
            player0.playerModelProvider = player0.GetComponent<DemoPlayerModelProvider>();
            gm.pmc = player0;
            LocalPlayerModelCoordinator player1 = new GameObject("Player 2", typeof(DemoPlayerModelProvider)).AddComponent<LocalPlayerModelCoordinator>();
            player1.playerId = 1;
            player1.uiFactory = second;
            player1.playerModelProvider = player1.GetComponent<DemoPlayerModelProvider>();

            LocalGameCoordinator coordinator = BuildCoordinatorScene<LocalGameCoordinator>();
            coordinator.sceneName = "Boot";
            coordinator.sceneUIFactory = first;
            coordinator.player2UIFactory = second;
            coordinator.pmcPlayer0 = player0;
            coordinator.pmcPlayer1 = player1;
            coordinator.playerModelProvider = player0.gameObject;
            first.siegeCameraControl = coordinator.sceneCameraControls;
            second.siegeCameraControl = coordinator.sceneCameraControls;
        }

        /// <summary>
        /// A coordinator scene: the coordinator with its log object, the unit, projectile and spell
        /// visualizer factories, the kingdom loader and the two players' camera controls.
        /// </summary>
        static T BuildCoordinatorScene<T>() where T : GameCoordinator
        {
            GameObject log = new GameObject("Log", typeof(SiegeLog));
            GameObject units = new GameObject("UnitVisualizerFactory", typeof(UnitVisualizerFactory));
            FillUnitVisualizers(units.GetComponent<UnitVisualizerFactory>());
            GameObject projectiles = new GameObject("ProjectileVisualizerFactory", typeof(ProjectileVisualizerFactory));
            GameObject spells = new GameObject("SpellVisualizerFactory", typeof(SpellVisualizerFactory));
            KingdomLoader loader = new GameObject("KingdomLoader").AddComponent<KingdomLoader>();
            SiegeCameraControl[] cameras = { CameraControl("Camera Player 0", true), CameraControl("Camera Player 1", false) };

            T coordinator = new GameObject(typeof(T).Name).AddComponent<T>();
            coordinator.logObject = log;
            coordinator.unitVisualizerFactory = units;
            coordinator.projectileVisualizerFactory = projectiles;
            coordinator.spellVisualizerFactory = spells;
            coordinator.kingdomLoader = loader;
            typeof(T).GetField("sceneCameraControls").SetValue(coordinator, cameras);
            return coordinator;
        }

        /// <summary>A player's camera rig: the control with its camera on a child.</summary>
        static SiegeCameraControl CameraControl(string name, bool isMain)
        {
            SiegeCameraControl control = new GameObject(name).AddComponent<SiegeCameraControl>();
            control.isMain = isMain;
            // The camera travels along the field between the two castles (z -70 and 70).
            control.boundsZMin = -40f;
            control.boundsZMax = 40f;
            control.theCamera = Child(control.gameObject, "Camera", typeof(Camera)).GetComponent<Camera>();
            control.cameraTransform = control.theCamera.transform;
            return control;
        }

        /// <summary>
        /// One blank prefab per unit id carrying its visualizer (the kingdom castle and tower units
        /// theirs) and its team colouring with a material per side, one per unit effect id, and
        /// the two team colours.
        /// </summary>
        static void FillUnitVisualizers(UnitVisualizerFactory factory)
        {
            int unitCount = Enum.GetValues(typeof(UnitId)).Length;
            factory.unitVisualizers = new GameObject[unitCount];
            for (int i = 0; i < unitCount; i++)
            {
                UnitId unit = (UnitId)i;
                Type visualizer = unit == UnitId.KingdomCastle ? typeof(KingdomCastleUnitVisualizer)
                    : unit == UnitId.KingdomTower ? typeof(KingdomTowerUnitVisualizer) : typeof(UnitVisualizer);
                factory.unitVisualizers[i] = EngineLoop.CreatePrefab(unit.ToString(), visualizer, typeof(UnitTeamColor));
                Fill(factory.unitVisualizers[i].GetComponent<UnitTeamColor>(), "teamMaterial", 2);
            }
            int effectCount = Enum.GetValues(typeof(GameConstants.UnitEffectId)).Length;
            factory.unitEffectVisualizers = new GameObject[effectCount];
            for (int i = 0; i < effectCount; i++)
            {
                GameConstants.UnitEffectId effect = (GameConstants.UnitEffectId)i;
                Type visualizer = effect == GameConstants.UnitEffectId.NinjaBlink ? typeof(NinjaBlinkEffectVisualizer) : typeof(UnitEffectVisualizer);
                factory.unitEffectVisualizers[i] = EngineLoop.CreatePrefab(effect.ToString(), visualizer);
            }
            factory.damageColor = new[] { Color.red, Color.blue };
            factory.towerFlashColor = new[] { Color.red, Color.blue };
        }

        /// <summary>
        /// A kingdom scene: its asset tracker with the castle, the two towers and the static meshes
        /// (the castle's archers and launch points: one per castle attack).
        /// </summary>
        static void BuildKingdomScene(KingdomId kingdom)
        {
            KingdomAssetTracker tracker = new GameObject(kingdom.ToString()).AddComponent<KingdomAssetTracker>();
            tracker.castle = Child(tracker.gameObject, "Castle", typeof(KingdomCastleVisualizer)).GetComponent<KingdomCastleVisualizer>();
            tracker.castle.projectileLaunchTransforms = new Transform[3];
            tracker.castle.archerAnimations = new Animation[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject archer = Child(tracker.castle.gameObject, "Archer" + i, typeof(Animation));
                tracker.castle.archerAnimations[i] = archer.GetComponent<Animation>();
                tracker.castle.projectileLaunchTransforms[i] = archer.transform;
            }
            tracker.frontTower = Child(tracker.gameObject, "FrontTower", typeof(KingdomTowerVisualizer)).GetComponent<KingdomTowerVisualizer>();
            tracker.backTower = Child(tracker.gameObject, "BackTower", typeof(KingdomTowerVisualizer)).GetComponent<KingdomTowerVisualizer>();
            tracker.staticMeshes = Child(tracker.gameObject, "StaticMeshes").transform;
        }
    }
}
