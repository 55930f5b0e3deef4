/*
 * Loads the battle scenes additively and wires each player's kingdom into the game. LoadKingdoms
 * starts a coroutine with these steps: load build index 5, then the first player's kingdom scene,
 * then the second player's. The loading bar advances through fixed quarter ranges along the way.
 * After each kingdom scene loads, its root KingdomAssetTracker is registered with GameCoordinator
 * under that player's index and its static meshes are batched by material. UnloadKingdoms shares
 * the loadingKingdoms and kingdomsLoaded flags with the coroutine, so it waits for a load in
 * progress and only unloads scenes that were actually loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Game
{
    public class KingdomLoader : MonoBehaviour
    {
        /// <summary>
        /// The kingdom scene handles are captured right after each load so that UnloadKingdoms can
        /// unload them by handle.
        /// </summary>
        Scene firstKingdomScene;
        Scene secondKingdomScene;

        /// <summary>
        /// True from the LoadKingdoms call until the coroutine's last step; UnloadKingdoms polls it
        /// each frame before unloading.
        /// </summary>
        bool loadingKingdoms = false;
        bool kingdomsLoaded = false;

        /// <summary>
        /// Entry 0 or 1 is set to true once that player's kingdom scene has finished loading.
        /// </summary>
        bool[] playerSceneLoaded = new bool[2];

        public void LoadKingdoms(GameSimulationContext gameSimulationContext)
        {
            // The flag is set before the coroutine starts, so an UnloadKingdoms coroutine started
            // in the same frame already waits.
            loadingKingdoms = true;
            StartCoroutine(LoadKingdomsCoroutine(gameSimulationContext));
        }

        IEnumerator LoadKingdomsCoroutine(GameSimulationContext gameSimulationContext)
        {
            // Unscaled time is used so that the five-second minimum on the gated path below is not
            // stretched or shrunk by Time.timeScale.
            float startTime = Time.unscaledTime;

            // This first scene moves the bar from 0.25 to 0.5, because its progress (0 to 1) is
            // divided by 4 and offset by 0.25; the first kingdom then covers 0.5 to 0.75.
            AsyncOperation noMansLoadOperation = SceneManager.LoadSceneAsync(5, LoadSceneMode.Additive);
            while (noMansLoadOperation.isDone == false)
            {
                LoadingUI.instance.ShowLoadPercent((0.25f + (noMansLoadOperation.progress / 4)));
                yield return null;
            }

            // Scenes loaded additively are appended to the scene list, so the count taken before
            // the load is the index the new kingdom scene will get in GetSceneAt.
            int startingSceneCount = SceneManager.sceneCount;
            // Build index is 6 plus the profile's CurrentKingdom, e.g. CurrentKingdom 2 loads
            // build index 8.
            int firstKingdomIndex = 6 + gameSimulationContext.playerProfiles[0].CurrentKingdom;
            AsyncOperation loadFirstSceneOperation = SceneManager.LoadSceneAsync(firstKingdomIndex, LoadSceneMode.Additive);

            while (loadFirstSceneOperation.isDone == false)
            {
                LoadingUI.instance.ShowLoadPercent((0.5f + (loadFirstSceneOperation.progress / 4)));
                yield return null;
            }

            firstKingdomScene = SceneManager.GetSceneAt(startingSceneCount);

            playerSceneLoaded[0] = true;

            // Only root objects are searched; a tracker nested lower in the hierarchy would not be
            // found. Player 0's tracker also supplies the red-side ground blend.
            GameObject[] sceneObjects = firstKingdomScene.GetRootGameObjects();
            for (int i = 0; i < sceneObjects.Length; ++i)
            {
                KingdomAssetTracker assetTracker = sceneObjects[i].GetComponent<KingdomAssetTracker>();

                if (null != assetTracker)
                {
                    if (NoMansLandVisualizer.instance != null)
                    {
                        NoMansLandVisualizer.instance.SetRedSideBlend(assetTracker.groundBlendTexture);
                    }

                    GameCoordinator.instance.kingdomAssetTrackers[0] = assetTracker;
                    assetTracker.Initialize(0);
                    ApplyStaticBatching(assetTracker.staticMeshes);
                }
            }
            // Waits one frame after setting up the first kingdom before starting the second load.
            yield return null;
            
            // Same 6-plus-CurrentKingdom mapping as the first player, using profile 1.
            int secondKingdomIndex = 6 + gameSimulationContext.playerProfiles[1].CurrentKingdom;
            AsyncOperation loadSecondSceneOperation = SceneManager.LoadSceneAsync(secondKingdomIndex, LoadSceneMode.Additive);

            LocalGameCoordinator localCoordinator = GameCoordinator.instance as LocalGameCoordinator;
            TrainerGameCoordinator trainerCoordinator = GameCoordinator.instance as TrainerGameCoordinator;
            ReplayGameCoordinator replayCoordinator = GameCoordinator.instance as ReplayGameCoordinator;
            // When the coordinator is none of these three types, activation of the second scene is
            // held back until a minimum load time and the gate animation have both finished.
            if (null == localCoordinator && null == trainerCoordinator && null == replayCoordinator)
            {
                // With activation disabled, Unity holds progress at 0.9, which is why the loop
                // tests against 0.9. It also keeps waiting until five unscaled seconds have passed
                // since the start, so the bar stalls at 0.75 + 0.9/4 = 0.975 before jumping to
                // 1.0.
                loadSecondSceneOperation.allowSceneActivation = false;
                while (loadSecondSceneOperation.progress < 0.9f || Time.unscaledTime < startTime + 5)
                {
                    LoadingUI.instance.ShowLoadPercent(0.75f + (loadSecondSceneOperation.progress / 4));
                    yield return null;
                }
                LoadingUI.instance.ShowLoadPercent(1.0f);

                LoadingUI.instance.StartGateClosingAnimation();
                // Scene activation is still held until LoadingUI reports that its delay has
                // finished.
                while (LoadingUI.instance.loadingDelayFinished == false)
                {
                    yield return null;
                }
            }
            else
            {
                // Here the bar is remapped over 0.5 to 1.0; for example, progress 0.5 shows 0.5 +
                // 0.5/2 = 0.75.
                while (loadSecondSceneOperation.progress < 1.0f)
                {
                    LoadingUI.instance.ShowLoadPercent(0.5f + (loadSecondSceneOperation.progress) / 2);
                    yield return null;
                }
                LoadingUI.instance.EndGameGatesClosing();
            }

            // Releases the activation held on the gated path; on the other path activation was
            // never disabled. Either way, the loop waits for the scene to fully activate before
            // its handle is read.
            loadSecondSceneOperation.allowSceneActivation = true;
            while (loadSecondSceneOperation.progress < 1.0f)
            {
				yield return null;
			}

            // The second kingdom lands one slot after the first, at startingSceneCount + 1.
            secondKingdomScene = SceneManager.GetSceneAt(startingSceneCount + 1);

            playerSceneLoaded[1] = true;

            sceneObjects = secondKingdomScene.GetRootGameObjects();
            for (int i = 0; i < sceneObjects.Length; ++i)
            {
                KingdomAssetTracker assetTracker = sceneObjects[i].GetComponent<KingdomAssetTracker>();

                if (null != assetTracker)
                {
                    // Player 1's tracker supplies the blue-side ground blend and is registered at
                    // index 1.
                    if (NoMansLandVisualizer.instance != null)
                    {
                        NoMansLandVisualizer.instance.SetBlueSideBlend(assetTracker.groundBlendTexture);
                    }

                    GameCoordinator.instance.kingdomAssetTrackers[1] = assetTracker;
                    assetTracker.Initialize(1);
                    ApplyStaticBatching(assetTracker.staticMeshes);
                }
            }
            
            // GameCoordinator is notified only after both tracker slots are filled and both
            // kingdoms are batched.
            GameCoordinator.instance.KingdomsLoaded();
            LoadingUI.instance.DoneInitialLoad();
            loadingKingdoms = false;
            kingdomsLoaded = true;
        }

        /// <summary>
        /// Groups the active MeshRenderers under staticMeshes by the name of their shared material.
        /// Each group is reparented under a new child object named after that material, keeping
        /// world positions, and each child is then static-batched as one unit.
        /// </summary>
        public void ApplyStaticBatching(Transform staticMeshes)
        {
            Dictionary<string, GameObject> combineParents = new Dictionary<string, GameObject>();
            MeshRenderer[] childMeshRenderers = staticMeshes.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < childMeshRenderers.Length; ++i)
            {
                MeshRenderer childMeshRenderer = childMeshRenderers[i];

                // Inactive renderers are left in place and are not batched.
                if (!childMeshRenderer.gameObject.activeInHierarchy)
                {
                    continue;
                }

                string sharedMaterialName = childMeshRenderer.sharedMaterial.name;

                // Grouping is by material name, so different material assets that share a name end
                // up in the same combine group.
                if (!combineParents.ContainsKey(sharedMaterialName))
                {
                    // Create a combine parent object with that Material name.
                    GameObject combineParent = new GameObject();
                    combineParent.transform.SetParent(staticMeshes);
                    combineParent.transform.localPosition = Vector3.zero;
                    combineParent.name = "MeshCombine -- " + sharedMaterialName;
                    combineParents.Add(sharedMaterialName, combineParent);
                }

                GameObject childCombine = combineParents[sharedMaterialName];

                // Parent any static mesh child objects with the same material name under that as well.
                childMeshRenderer.transform.SetParent(childCombine.transform, true);
            }

            // Each group is combined separately, one batch root per material name.
            foreach (GameObject combineParent in combineParents.Values)
            {
                StaticBatchingUtility.Combine(combineParent);
            }
        }

        /// <summary>
        /// Yields until any load in progress has finished. If no load ever completed, it does
        /// nothing. Otherwise it unloads build index 5 and then each kingdom scene, waiting for
        /// each unload to finish before starting the next.
        /// </summary>
        public IEnumerator UnloadKingdoms()
        {
            while (loadingKingdoms)
            {
                yield return null;
            }

            if (kingdomsLoaded)
            {
                yield return SceneManager.UnloadSceneAsync(5);
                yield return SceneManager.UnloadSceneAsync(firstKingdomScene);
                yield return SceneManager.UnloadSceneAsync(secondKingdomScene);
            }
        }
    }
}
