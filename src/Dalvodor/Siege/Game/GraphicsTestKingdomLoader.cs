/*
 * Drives a rendering test bench: a menu picks two kingdom scenes, which are loaded additively one
 * after the other, tinted and static-batched, while the frame rate, frame time and load time are
 * shown on screen. Dropdowns and toggles feed public handlers that respawn up to four unit groups
 * and four titans, turn periodic attack animations and random spell effects on or off, slide the
 * action area along z and switch to half resolution. Awake reads the dropdowns and spawns the
 * starting units before any kingdom is loaded. Update smooths the frame time every frame and fires
 * each action when its random cooldown runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	public class GraphicsTestKingdomLoader : MonoBehaviour
	{
		public GameObject kingdomSelectUI          = null;
		public GameObject loadingUI                = null;
		public GameObject settingsUI               = null;
		public Text loadingTime                    = null;
		public Text frameTime                      = null;
		public Text fpsText                        = null;

		/// <summary>
		/// Maps a kingdom dropdown position to a build scene index; both side indexes read from it,
		/// so it needs an entry for every dropdown option.
		/// </summary>
		public int[] sceneIndexesByKingdom         = null;
		public int blueSideIndex { get; set; }
		public int redSideIndex { get; set; }
		
		public Dropdown blueKingdomDropdown        = null;
		public Dropdown redKingdomDropdown         = null;
		public Dropdown unitCountDropdown          = null;
		public Dropdown titanCountDropdown         = null;
		public Toggle noSkinToggle                 = null;
		public Toggle animateToggle                = null;
		public Toggle spellToggle                  = null;
		public Toggle halfResToggle                = null;
		public Slider actionRootSlider             = null;
		
		public Vector2 unitAnimationDelay          = new Vector2();
		public float actionMaxOffset               = 38f;
		public Vector2 spellEffectDelay            = new Vector2();
		public float spellRadius                   = 10f;
		
		public Transform actionRoot                = null;
		public GameObject[] unitGroups             = null;
		public RenderTestUnitSpawner[] titanSpawners = null;
		public ParticleSystem[] spellEffects       = null;

		/// <summary>
		/// Exponentially smoothed frame time in seconds, updated in Update.
		/// </summary>
		private float fpsDeltaTime                 = 0f;
		/// <summary>
		/// Sample count for the FPS average; it cycles from 1 to 30.
		/// </summary>
		private int qty                            = 0;
		private float currentAvgFPS                = 0f;
		private int lastIntFps                     = -1;
		/// <summary>
		/// Every unit and titan spawned by the last SetActiveUnits call; AnimateUnits and SetNoSkin
		/// walk this list.
		/// </summary>
		private List<RenderTestUnit> currentActiveUnits = new List<RenderTestUnit>();
		/// <summary>
		/// Resolution at startup, kept so that half resolution can be undone.
		/// </summary>
		private Resolution startRes                = new Resolution();
		private Resolution halfRes                 = new Resolution();

		public int activeUnitGroup { get; set; }
		public bool animateUnits   { get; set; }
		public bool castSpells     { get; set; }
		public bool drawHalfRes    { get; set; }
		public bool noSkin         { get; set; }
		private float spellCooldown      = 0f;
		private float animationCooldown  = 0f;

		private void Awake()
		{
			// Side indexes are read from the dropdowns here, so loading without touching them uses
			// the dropdowns' initial values.
			SetBlueSideIndex();
			SetRedSideIndex();
			actionRoot.gameObject.SetActive(true);
			// Spawns units for the dropdowns' starting counts; this runs again once the kingdoms
			// have loaded.
			SetActiveUnits();
			
			kingdomSelectUI.SetActive(true);
			loadingUI.SetActive(false);
			settingsUI.SetActive(false);

			//Make sure Graphics test scene is loaded
			SceneManager.LoadScene(5, LoadSceneMode.Additive);

			//Store initial resolution and calculate half res
			startRes                               = Screen.currentResolution;
			// Copies the start resolution, then halves width and height with integer division:
			// 1920x1080 gives 960x540, and an odd width of 1365 gives 682.
			halfRes                                = startRes;
			halfRes.width                          = startRes.width / 2;
			halfRes.height                         = startRes.height / 2;

			//Setup user action delay
			animationCooldown = UnityEngine.Random.Range(unitAnimationDelay.x, unitAnimationDelay.y);
			// Each cooldown starts as a random value between the x and y of its delay vector;
			// Update redraws it the same way after every action.
			spellCooldown     = UnityEngine.Random.Range(spellEffectDelay.x, spellEffectDelay.y);
		}

		//Determine FPS
		private float UpdateCumulativeMovingAverageFPS(float newFPS)
		{
			// Counts samples up to 30, then restarts at 1; at a count of 1 the average jumps
			// straight to the new value, so it never averages more than 30 frames.
			++qty;
			if (qty > 30)
			{
				qty                                = 1;
			}

			// Incremental mean: with an average of 50, a new sample of 60 and qty 2, the average
			// becomes 50 + 10 / 2 = 55.
			currentAvgFPS                         += (newFPS - currentAvgFPS) / qty;

			return currentAvgFPS;
		}

		private void Update()
		{
			// Moves the smoothed frame time a tenth of the way toward this frame's delta: from
			// 0.020 with a 0.030 delta it becomes 0.021, giving 21 ms and about 47.6 fps.
			fpsDeltaTime                          += (Time.deltaTime - fpsDeltaTime) * 0.1f;
			float ms                               = fpsDeltaTime * 1000f;
			float fps                              = 1f / fpsDeltaTime;
			// The displayed FPS is the smoothed frame rate averaged a second time and floored to
			// an integer.
			int intFPS                             = Mathf.FloorToInt(UpdateCumulativeMovingAverageFPS(fps));
			
			if (intFPS != lastIntFps)
			{
				// Below 10 fps is red, 10 to 29 is yellow, and 30 or above is green.
				Color fpsTextColor                 = Color.green;
				if (intFPS < 10)      fpsTextColor = Color.red;
				else if (intFPS < 30) fpsTextColor = Color.yellow;
				
				fpsText.color                      = fpsTextColor;
				fpsText.text                       = string.Format("{0:0.} fps)", intFPS);
			}

			frameTime.text = ms.ToString();

			//Action
			if (animateUnits)
			{
				// Cooldowns only count down while their toggle is on, so turning an action off
				// freezes its remaining delay.
				animationCooldown                 -= Time.deltaTime;

				if (animationCooldown <= 0f)
				{
					AnimateUnits();
					
					animationCooldown              = UnityEngine.Random.Range(unitAnimationDelay.x, unitAnimationDelay.y);
				}
			}

			if (castSpells)
			{
				spellCooldown                     -= Time.deltaTime;

				if (spellCooldown <= 0f)
				{
					CastSpell();

					spellCooldown                  = UnityEngine.Random.Range(spellEffectDelay.x, spellEffectDelay.y);
				}
			}
		}

		//Kingdoms
		public void LoadKingdoms()
		{
			// Hides the kingdom menu and shows the loading screen until the coroutine finishes.
			kingdomSelectUI.SetActive(false);
			loadingUI.SetActive(true);

			StartCoroutine(LoadKingdomsCoroutine());
		}

		private IEnumerator LoadKingdomsCoroutine()
		{
			//Keep track of the current scene count so we can get to the loaded scenes for custom handling
			int startingSceneCount                 = SceneManager.sceneCount;

			//Wait for all assets to be loaded and getter algorithms to run
			float loadTime                         = 0f;
			// Time.time is scaled game time, so the shown load time runs from here to the end of
			// the coroutine and covers both kingdoms and the respawn.
			float loadStartTime                    = Time.time;

			//First kingdom
			AsyncOperation loadFirstSceneOperation = SceneManager.LoadSceneAsync(sceneIndexesByKingdom[redSideIndex], LoadSceneMode.Additive);
			// Polls once per frame until the additive load finishes.
			while (!loadFirstSceneOperation.isDone)
			{
				yield return null;
			}

			// The new scene sits at the old scene count because that count was taken before this
			// load; the second kingdom is found one past it in the same way.
			Scene firstScene                       = SceneManager.GetSceneAt(startingSceneCount);
			GameObject[] firstSceneRoots           = firstScene.GetRootGameObjects();
			for (int i = 0; i < firstSceneRoots.Length; ++i)
			{
				// Only root objects carrying a KingdomAssetTracker are set up; other roots stay as
				// loaded.
				KingdomAssetTracker kingdomTracker = firstSceneRoots[i].GetComponent<KingdomAssetTracker>();
				if (null != kingdomTracker)
				{
					if (NoMansLandVisualizer.instance != null)
					{
						NoMansLandVisualizer.instance.SetRedSideBlend(kingdomTracker.groundBlendTexture);
					}

					kingdomTracker.SetTeamColor(0);
					// The red kingdom gets team colour 0 and is turned 180 degrees about y; the
					// turn comes before batching because batching bakes the meshes' current world
					// poses.
					kingdomTracker.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
					ApplyStaticBatching(kingdomTracker.staticMeshes);
				}
			}

			// Waits one frame before starting the second load.
			yield return null;
			
			//Second kingdom
			AsyncOperation loadSecondSceneOperation = SceneManager.LoadSceneAsync(sceneIndexesByKingdom[blueSideIndex], LoadSceneMode.Additive);
			while (!loadSecondSceneOperation.isDone)
			{
				yield return null;
			}

			Scene secondScene                      = SceneManager.GetSceneAt(startingSceneCount + 1);
			GameObject[] secondSceneRoots          = secondScene.GetRootGameObjects();
			for (int i = 0; i < secondSceneRoots.Length; ++i)
			{
				KingdomAssetTracker kingdomTracker = secondSceneRoots[i].GetComponent<KingdomAssetTracker>();
				if (null != kingdomTracker)
				{
					if (NoMansLandVisualizer.instance != null)
					{
						NoMansLandVisualizer.instance.SetBlueSideBlend(kingdomTracker.groundBlendTexture);
					}
					
					// The blue kingdom keeps its authored rotation and uses team colour 1.
					kingdomTracker.SetTeamColor(1);
					ApplyStaticBatching(kingdomTracker.staticMeshes);
				}
			}

			//Update active units after scene load
			SetActiveUnits();
			// The loading screen stays up until both scenes are set up and the units have
			// respawned.
			loadingUI.SetActive(false);

			loadTime = Time.time - loadStartTime;
			loadingTime.text = loadTime.ToString();
		}

		public void SetBlueSideIndex()
		{
			blueSideIndex                          = blueKingdomDropdown.value;
		}

		public void SetRedSideIndex()
		{
			redSideIndex                           = redKingdomDropdown.value;
		}

		public void UnloadKingdoms()
		{
			// Loading scene 0 in single mode replaces every loaded scene, the kingdoms and the
			// test scene included.
			SceneManager.LoadScene(0);
		}

		public void OpenSettings()
		{
			settingsUI.SetActive(true);
		}

		public void CloseSettings()
		{
			settingsUI.SetActive(false);
		}

		//Units and titans
		public void SetActiveUnits()
		{
			//Deactivate all units
			for (int i = 0; i < unitGroups.Length; ++i)
			{
				// Despawns every group and titan first, so repeated calls never stack units and
				// lowering a count removes the extra ones.
				DeactivateUnitGroup(i);
			}
			for (int i = 0; i < titanSpawners.Length; ++i)
			{
				DeactivateTitan(i);
			}
			// Drops the references to the units despawned above.
			currentActiveUnits.Clear();

			//Activate groups & titans
			int groupsToActivate                   = unitCountDropdown.value;
			// A dropdown value of 1 to 4 activates that many groups from index 0 up, and 0 or any
			// higher value activates none; unitGroups needs at least as many entries as the chosen
			// count.
			if (groupsToActivate > 0)
			{
				switch (groupsToActivate)
				{
				case 1:
					ActivateUnitGroup(0);
					break;
				case 2:
					ActivateUnitGroup(0);
					ActivateUnitGroup(1);
					break;
				case 3:
					ActivateUnitGroup(0);
					ActivateUnitGroup(1);
					ActivateUnitGroup(2);
					break;
				case 4:
					ActivateUnitGroup(0);
					ActivateUnitGroup(1);
					ActivateUnitGroup(2);
					ActivateUnitGroup(3);
					break;
				}
			}

			// Titans follow the same rule: 1 to 4 activates that many spawners from index 0, and
			// anything else activates none.
			int titansToActivate                   = titanCountDropdown.value;
			if (titansToActivate > 0)
			{
				switch (titansToActivate)
				{
				case 1:
					ActivateTitan(0);
					break;
				case 2:
					ActivateTitan(0);
					ActivateTitan(1);
					break;
				case 3:
					ActivateTitan(0);
					ActivateTitan(1);
					ActivateTitan(2);
					break;
				case 4:
					ActivateTitan(0);
					ActivateTitan(1);
					ActivateTitan(2);
					ActivateTitan(3);
					break;
				default:
					break;
				}
			}
		}

		private void ActivateUnitGroup(int groupIndex)
		{
			// The group is activated before its spawners are looked up, because
			// GetComponentsInChildren without arguments skips inactive objects.
			unitGroups[groupIndex].SetActive(true);
			RenderTestUnitSpawner[] spawners = unitGroups[groupIndex].GetComponentsInChildren<RenderTestUnitSpawner>();
			for (int i = 0; i < spawners.Length; ++i)
			{
				spawners[i].SpawnUnit();
				// New units take the current no-skin setting, so they match units that were
				// already on screen.
				spawners[i].spawnedUnit.SetNoSkin(noSkin);
				currentActiveUnits.Add(spawners[i].spawnedUnit);
			}
		}

		private void DeactivateUnitGroup(int groupIndex)
		{
			// Spawners are gathered while the group is still active, for the same reason; a group
			// that is already inactive yields none.
			RenderTestUnitSpawner[] spawners = unitGroups[groupIndex].GetComponentsInChildren<RenderTestUnitSpawner>();
			for (int i = 0; i < spawners.Length; ++i)
			{
				spawners[i].DespawnUnit();
			}
			unitGroups[groupIndex].SetActive(false);
		}

		private void ActivateTitan(int titanIndex)
		{
			titanSpawners[titanIndex].gameObject.SetActive(true);
			titanSpawners[titanIndex].SpawnUnit();
			// Titans join the shared list so they animate, but unlike group units they don't get
			// the no-skin setting here.
			currentActiveUnits.Add(titanSpawners[titanIndex].spawnedUnit);
		}

		private void DeactivateTitan(int titanIndex)
		{
			titanSpawners[titanIndex].DespawnUnit();
			titanSpawners[titanIndex].gameObject.SetActive(false);
		}

		//Actions
		public void SetAnimate()
		{
			animateUnits = animateToggle.isOn;
		}

		private void AnimateUnits()
		{
			// Every active unit and titan starts its attack in the same frame.
			if (currentActiveUnits.Count > 0)
			{
				for (int i = 0; i < currentActiveUnits.Count; ++i)
				{
					currentActiveUnits[i].AnimateAttack();
				}
			}
		}

		public void SetActionRootPosition()
		{
			// Mathf.Lerp clamps the slider value to 0..1: 0 puts the root at z = actionMaxOffset
			// (38 by default), 1 at -38 and 0.5 at 0.
			actionRoot.position = new Vector3(0f, 0f, Mathf.Lerp(actionMaxOffset, -actionMaxOffset, actionRootSlider.value));
		}

		public void SetSpells()
		{
			castSpells = spellToggle.isOn;
		}

		private void CastSpell()
		{
			// Picks a random point inside a sphere of spellRadius around the action root, then
			// flattens it to y = 0, so the effect lands on the ground within that radius
			// horizontally.
			Vector3 spellPosition = actionRoot.position + (UnityEngine.Random.insideUnitSphere * spellRadius);
			spellPosition.y     = 0f;

			// Random.Range with ints excludes its upper bound, so any prefab in spellEffects can
			// be picked; the array must not be empty.
			ParticleSystem effect = Instantiate(spellEffects[UnityEngine.Random.Range(0, spellEffects.Length)], spellPosition, Quaternion.identity);
			if (!effect.isPlaying)
				effect.Play();

			var main = effect.main;
			// Destroys the instance once its main duration has passed.
			Destroy(effect.gameObject, main.duration);
		}

		public void MaxAction()
		{
			// Sets the controls to their maximum, then calls each handler directly so the spawned
			// units and flags follow the controls.
			unitCountDropdown.value = 4;
			titanCountDropdown.value = 4;
			SetActiveUnits();
			animateToggle.isOn = true;
			SetAnimate();
			spellToggle.isOn = true;
			SetSpells();
		}

		public void NoAction()
		{
			// Same pattern as MaxAction with every control at zero or off, which leaves no units,
			// no animation and no spells.
			unitCountDropdown.value = 0;
			titanCountDropdown.value = 0;
			SetActiveUnits();
			animateToggle.isOn = false;
			SetAnimate();
			spellToggle.isOn = false;
			SetSpells();
		}

		public void SetHalfRes()
		{
			drawHalfRes                            = halfResToggle.isOn;
			
			// Both branches request fullscreen, switching between the halved and the starting
			// resolution.
			if (drawHalfRes) Screen.SetResolution (halfRes.width, halfRes.height, true);
			else             Screen.SetResolution (startRes.width, startRes.height, true);
		}

		public void SetNoSkin()
		{
			// Stores the flag for units spawned later and applies it to every unit alive now.
			noSkin                                 = noSkinToggle.isOn;

			if (currentActiveUnits.Count > 0)
			{
				for (int i = 0; i < currentActiveUnits.Count; ++i)
				{
					currentActiveUnits[i].SetNoSkin(noSkin);
				}
			}
		}

		//Static Batch function
		public void ApplyStaticBatching(Transform staticMeshes)
		{
			// One combine root per material name, so meshes whose materials share a name end up in
			// the same group.
			var combineMeshGroups                   = new Dictionary<string, GameObject>();
				MeshRenderer[] meshRenderers        = staticMeshes.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer mesh in meshRenderers)
				{
					// Inactive meshes stay where they are and are not batched.
					if (!mesh.gameObject.activeInHierarchy)
					{
						continue;
					}

				string materialName                 = mesh.sharedMaterial.name;

					if (!combineMeshGroups.ContainsKey(materialName))
					{
						GameObject newCombineGroup  = new GameObject();
						// Group roots are children of this loader, placed at its origin.
						newCombineGroup.transform.SetParent(transform);
						newCombineGroup.transform.localPosition = Vector3.zero;
						newCombineGroup.name        = "MeshCombine -- " + materialName;
						combineMeshGroups.Add(materialName, newCombineGroup);
					}

				GameObject matGroup                 = combineMeshGroups [materialName];

				// Reparenting keeps each mesh's world pose, so the kingdom's rotation carries
				// over, but the mesh leaves the kingdom's hierarchy.
				mesh.transform.SetParent(matGroup.transform, true);
			}

			foreach (GameObject meshGroup in combineMeshGroups.Values)
			{
				// StaticBatchingUtility.Combine merges each group's meshes into static batches,
				// which can't be moved afterwards.
				StaticBatchingUtility.Combine(meshGroup);
			}
		}
	}
}
