/*
 * Marks buildings hit by a spell. InitializeBuildingEffect is called once per building and spawns
 * a team-colored tower or castle effect, remembering the unit and the effect. RemoveBuildingEffect
 * destroys those effects, spawns a one-second end effect on each remembered unit and then destroys
 * this visualizer. The field effect only plays the card's audio, and the field and unit removal
 * members do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    public class BuildingRadiusSpellVisualization : MonoBehaviour, IBuildingSpellVisualizer
    {
        public GameObject towerEffectBlue;
        public GameObject towerEffectRed;
        public GameObject towerEndEffectBlue;
        public GameObject towerEndEffectRed;

        public GameObject castleEffectBlue;
        public GameObject castleEffectRed;
        public GameObject castleEndEffectBlue;
        public GameObject castleEndEffectRed;

        public AudioClip fieldEffectAudioClip;
        public float targetReticleRadius = 2f;
        /// <summary>
        /// Set once any tower is added and never cleared; RemoveBuildingEffect applies it to every
        /// unit.
        /// </summary>
        private bool isTower = false;

        private List<Unit> affectedUnits = new List<Unit>();
        private List<GameObject> unitEffects = new List<GameObject>();
        /// <summary>
        /// Each added unit overwrites this, so every end effect uses the prefab chosen for the last
        /// unit added.
        /// </summary>
        private GameObject unitEndEffectPrefab;

        public void InitializeFieldEffect(CardStat cardStats, Dalvodor.Lockstep.Math.Vector2Fixed origin)
        {
            AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
        }

        public void RemoveUnitEffectNow(Unit unit)
        {
        }

        public void RemoveFieldEffectNow()
        {
        }

        public void InitializeUnitEffect(Unit unit)
        {
            // Unsupported Method.
        }

        public void InitializeBuildingEffect(Unit unit)
        {
            IUnityUnitVisualizer unityUnitVisualizer = unit.unitVisualizer as IUnityUnitVisualizer;
            // Units without a Unity-side visualizer are skipped and never tracked.
            if (unityUnitVisualizer != null) {
                affectedUnits.Add(unit);

                // If the teamMaterialIndex entry for the unit's player is 0, the red prefabs are
                // used; any other value selects blue.
                bool isBlueTeam = GameCoordinator.instance.teamMaterialIndex[unit.unitStatsModifier.unitStats.playerIndex] != 0;

                GameObject prefabToUse = towerEffectBlue;
                unitEndEffectPrefab = towerEndEffectBlue;
                if (unit.unitStatsModifier.unitStats.lifeStat.isCastle) {
                    prefabToUse = castleEffectBlue;
                    if (!isBlueTeam) {
                        prefabToUse = castleEffectRed;
                    }

                    unitEndEffectPrefab = castleEndEffectBlue;
                    if (!isBlueTeam) {
                        unitEndEffectPrefab = castleEndEffectRed;
                    }

                } else {
                    isTower = true;
                    prefabToUse = towerEffectBlue;
                    if (!isBlueTeam) {
                        prefabToUse = towerEffectRed;
                    }

                    unitEndEffectPrefab = towerEndEffectBlue;
                    if (!isBlueTeam) {
                        unitEndEffectPrefab = towerEndEffectRed;
                    }
                }

                // Spawned at the building's position, using the prefab's own rotation.
                GameObject unitEffect = Instantiate(prefabToUse, unityUnitVisualizer.transform.position, prefabToUse.transform.rotation);
                if (!unit.unitStatsModifier.unitStats.lifeStat.isCastle) {
                    // Tower effects are parented so they follow the building's visual. Castle
                    // effects stay unparented and instead turn half a turn for player index 1.
                    unitEffect.transform.parent = unityUnitVisualizer.transform;
                } else {
                    if (unit.unitStatsModifier.unitStats.playerIndex == 1) {
                        unitEffect.transform.Rotate(new Vector3(0, 180, 0));
                    }
                }
                unitEffects.Add(unitEffect);
            }
        }

        public void RemoveBuildingEffect()
        {
            foreach (GameObject unitEffect in unitEffects) {
                Destroy(unitEffect);
            }

            //Instantiate tower end particle effect and then destroy after 1 second lifetime
            foreach (Unit unit in affectedUnits) {
                IUnityUnitVisualizer unityUnitVisualizer = unit.unitVisualizer as IUnityUnitVisualizer;
                // A unit whose visualizer is no longer Unity-side gets no end effect.
                if (unityUnitVisualizer != null)
                {    
                    GameObject endUnitEffect = Instantiate(unitEndEffectPrefab, unityUnitVisualizer.transform.position, unitEndEffectPrefab.transform.rotation);
                    // Parenting and rotation follow the shared isTower flag, not each unit's own
                    // type.
                    if (isTower)
                    {
                        endUnitEffect.transform.parent = unityUnitVisualizer.transform;
                    }
                    else if (unit.unitStatsModifier.unitStats.playerIndex == 1)
                    {
                        endUnitEffect.transform.Rotate(new Vector3(0, 180, 0));
                    }
                    // End effects are destroyed after one second.
                    Destroy(endUnitEffect, 1);
                }
                
            }
            // No other member of this class destroys the visualizer.
            Destroy(gameObject);
            
            
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
