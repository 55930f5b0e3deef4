/*
 * Shows a team-coloured looping effect on a castle or tower unit and, when removed, swaps it for a
 * short-lived end effect before destroying itself. InitializeBuildingEffect picks the loop and end
 * prefabs from the building kind and the team colour, and stores the unit, the end prefab and a
 * tower flag. RemoveBuildingEffect reuses that stored state to place the end effect with the same
 * rules. InitializeBuildingEffect must have stored a unit before RemoveBuildingEffect runs,
 * because removal reads that unit's visualizer.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class BuildingUnitEffectVisualizer : UnitEffectVisualizer, IBuildingUnitEffectVisualizer
    {
        public GameObject towerEffectBlue;
        public GameObject towerEffectRed;
        public GameObject towerEndEffectBlue;
        public GameObject towerEndEffectRed;

        public GameObject castleEffectBlue;
        public GameObject castleEffectRed;
        public GameObject castleEndEffectBlue;
        public GameObject castleEndEffectRed;

        /// <summary>
        /// State written by InitializeBuildingEffect and read back by RemoveBuildingEffect, so the
        /// end effect matches the unit, kind and team of the loop effect.
        /// </summary>
        private Unit affectedUnit = null;
        private GameObject unitEffect = null;
        private bool isTower = false;
        private GameObject unitEndEffectPrefab;

        /// <summary>
        /// Uniform scale for buildings that are neither castles nor flagged isTower; for example
        /// 0.7 shrinks both the loop and end effects to 70 percent.
        /// </summary>
        public float nonKingdomTowerScale = 0.7f;


        public void InitializeBuildingEffect(Unit unit)
        {
            var unitVisual = unit.unitVisualizer as IUnityUnitVisualizer;
            if (unitVisual != null)
            {
                affectedUnit = unit;
                // Red is chosen when the team material index for the unit's player is 0; any other
                // index gives the blue prefabs.
                var isRedPlayer = 0 == GameCoordinator.instance.teamMaterialIndex[unit.unitStatsModifier.unitStats.playerIndex];
                
                var effectPrefab = towerEffectBlue;
                unitEndEffectPrefab = towerEndEffectBlue;
                // Anything that is not a castle takes the tower branch, so isTower becomes true
                // even for buildings whose lifeStat.isTower is false.
                if (unit.unitStatsModifier.unitStats.lifeStat.isCastle)
                {
                    effectPrefab = castleEffectBlue;
                    if (isRedPlayer)
                    {
                        effectPrefab = castleEffectRed;
                    }
                    unitEndEffectPrefab = castleEndEffectBlue;
                    if (isRedPlayer)
                    {
                        unitEndEffectPrefab = castleEndEffectRed;
                    }
                }
                else
                {
                    isTower = true;
                    effectPrefab = towerEffectBlue;
                    if (isRedPlayer)
                    {
                        effectPrefab = towerEffectRed;
                    }
                    unitEndEffectPrefab = towerEndEffectBlue;
                    if (isRedPlayer)
                    {
                        unitEndEffectPrefab = towerEndEffectRed;
                    }
                }
                // Spawned at the visual's position but with the prefab's own rotation, not the
                // unit's.
                var newEffect = Instantiate(effectPrefab, unitVisual.transform.position, effectPrefab.transform.rotation);

                // Castle effects stay unparented and are turned 180 degrees about Y for player
                // index 1. Tower effects are parented to the visual so they follow it.
                if(unit.unitStatsModifier.unitStats.lifeStat.isCastle)
                {
                    //castles need to be rotated to match effect
                    if(unit.unitStatsModifier.unitStats.playerIndex == 1)
                    {
                        newEffect.transform.Rotate(new Vector3(0f, 180f, 0f));
                    }
                }
                else
                {
                    newEffect.transform.parent = unitVisual.transform;
                    // Towers whose lifeStat.isTower is false get the reduced scale; with a scale
                    // of 0.7 a unit-sized effect becomes 0.7 on each axis.
                    if(!unit.unitStatsModifier.unitStats.lifeStat.isTower)
                    {
                        newEffect.transform.localScale = Vector3.one * nonKingdomTowerScale;
                    }
                }

                unitEffect = newEffect;

            }
        }

        public void RemoveBuildingEffect()
        {
            if (unitEffect != null)
            {
                Destroy(unitEffect);
            }
            // If the unit has no Unity visual at this point, no end effect is spawned, but this
            // object is still destroyed below.
            var unitVisual = affectedUnit.unitVisualizer as IUnityUnitVisualizer;
            if (unitVisual != null)
            {
                var newEffect = Instantiate(unitEndEffectPrefab, unitVisual.transform.position, unitEndEffectPrefab.transform.rotation);
                // Uses the flag stored at init rather than re-reading lifeStat, so the parenting
                // matches the loop effect.
                if (isTower)
                {
                    newEffect.transform.parent = unitVisual.transform;
                }
                else
                {
                    if(affectedUnit.unitStatsModifier.unitStats.playerIndex == 1)
                    {
                        newEffect.transform.Rotate(new Vector3(0f, 180f, 0f));
                    }
                }
                // Same scale rule as at init, applied to the end effect.
                if(!affectedUnit.unitStatsModifier.unitStats.lifeStat.isTower && !affectedUnit.unitStatsModifier.unitStats.lifeStat.isCastle)
                {
                    newEffect.transform.localScale = Vector3.one * nonKingdomTowerScale;
                }
                // The end effect is cleaned up after one second whether or not its particles have
                // finished.
                Destroy(newEffect, 1f);
            }
            Destroy(gameObject);
        }
    }
}
