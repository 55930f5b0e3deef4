/*
 * For buildings, replaces the generic effect with a prefab chosen by team side. A castle or tower
 * effect is spawned at the building. On removal a matching end effect plays for one second, and
 * both objects are then cleaned up. Non-buildings get the team-color behavior unchanged. Init
 * always ends with base.Init, which for buildings keeps the shared particle arrays and skips
 * registering with the unit visualizer.
 */
namespace Dalvodor.Siege.Game
{
    using UnityEngine;

    public class UnitEffectVisualizerBuilding : UnitEffectVisualizerTeamColor
    {
        public GameObject[] towerEffect;
        public GameObject[] towerEndEffect;
        public GameObject[] castleEffect;
        public GameObject[] castleEndEffect;

        public float nonKingdomTowerScale = 0.6f;

        bool isBuilding = false;
        bool isTower = false;
        bool isCastle = false;
        /// <summary>
        /// Kept apart from the base unitV, which base.Init only sets later.
        /// </summary>
        IUnityUnitVisualizer UnitV;
        UnityEngine.GameObject unitEffect;
        UnityEngine.GameObject unitEndEffectPrefab;

        public override void Init(Unit unit)
        {
            if (unit.unitStatsModifier.lifeStat.isBuilding)
            {
                this.isBuilding = true;
                // Material index 0 gives side 0 and any other index gives side 1; the side indexes
                // the prefab arrays below, which need an entry for it.
                var teamSide = (GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0) ? 0 : 1;
                isTower = unit.unitStatsModifier.unitStats.lifeStat.isTower;
                isCastle = unit.unitStatsModifier.unitStats.lifeStat.isCastle;
                UnitV = unit.unitVisualizer as IUnityUnitVisualizer;
                if (UnitV != null)
                {
                    GameObject effectPrefab = null;
                    if (isCastle)
                    {
                        effectPrefab = castleEffect[teamSide];
                        unitEndEffectPrefab = castleEndEffect[teamSide];
                    }
                    else
                    {
                        effectPrefab = towerEffect[teamSide];
                        unitEndEffectPrefab = towerEndEffect[teamSide];
                    }
                    // Castle effects stay unparented in world space and are turned 180 degrees
                    // about Y for player index 1. Other buildings parent the effect to the unit.
                    // Buildings that are neither tower nor castle get nonKingdomTowerScale.
                    unitEffect = (UnityEngine.GameObject)Instantiate(effectPrefab, UnitV.transform.position, effectPrefab.transform.rotation);
                    if (isCastle)
                    {
                        if (unit.unitStatsModifier.unitStats.playerIndex == 1)
                        {
                            unitEffect.transform.Rotate(new UnityEngine.Vector3(0, 180, 0));
                        }
                    }
                    else
                    {
                        unitEffect.transform.parent = UnitV.transform;
                        if (!isTower)
                        {
                            unitEffect.transform.localScale = Vector3.one * nonKingdomTowerScale;
                        }
                    }
                }
            }
            base.Init(unit);
        }

        public override void RemoveEffect()
        {
            // Non-buildings use the full base removal. Buildings skip playOnRemove, stopOnRemove
            // and unregistering.
            if (!this.isBuilding)
            {
                base.RemoveEffect();
                return;
            }

            if (unitEndEffectPrefab != null)
            {
                // The end effect spawns at the live effect's current pose and gets the same scale
                // as the start effect for buildings that are neither castle nor tower.
                var endEffect = (UnityEngine.GameObject)Instantiate(unitEndEffectPrefab, unitEffect.transform.position, unitEffect.transform.rotation);
                if (!isCastle && !isTower)
                {
                    endEffect.transform.localScale = Vector3.one * nonKingdomTowerScale;
                }
                Destroy(endEffect, 1f);
            }
            Destroy(unitEffect);

            if (this != null)
            {
                this.transform.SetParent(null, true);
                Destroy(gameObject, destroyVisualDelay);
                Destroy(this);
            }
        }
    }
}
