/*
 * Keeps per-player pools of projectile visuals so that shots can be shown without instantiating a
 * prefab each time. InitializePools fills pools ahead of time for every unit that either player's
 * deck can spawn. CreateVisualizer takes an inactive instance from the pool keyed by the firing
 * unit's id and its owning player, activates it, places it at the launch point and turns it to
 * face the target. CreatePool builds a pool of 32 on first use, IncrementPool grows an existing
 * pool when it runs dry, and GetProjectilePrefab picks the prefab, choosing red or blue variants
 * by team material index. Player 0 and player 1 use separate dictionaries, so the same unit id can
 * have two pools.
 */
using UnityEngine;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class ProjectileVisualizerFactory : MonoBehaviour, IProjectileVisualizerFactory
    {
        /// <summary>
        /// Number of instances a new pool starts with; IncrementPool grows from there by doubling
        /// the pool's total.
        /// </summary>
        private const int PROJECTILE_POOL_MIN_SIZE = 32;

        /// <summary>
        /// Prefab slots set in the Inspector; GetProjectilePrefab maps unit ids to these, choosing
        /// between the red and blue pairs per team.
        /// </summary>
        public ProjectileVisualizer redAncientSpiritProjectile;
        public ProjectileVisualizer blueAncientSpiritProjectile;
        public ProjectileVisualizer archerArrow;
        public ProjectileVisualizer bombardShot;
        public ProjectileVisualizer dragonlingProjectile;
        public ProjectileVisualizer redAttackTowerProjectile;
        public ProjectileVisualizer blueAttackTowerProjectile;
        public ProjectileVisualizer redKingdomTowerProjectile;
        public ProjectileVisualizer blueKingdomTowerProjectile;
        public ProjectileVisualizer kingdomCastleProjectile;
        public ProjectileVisualizer hydraAcidProjectile;
        public ProjectileVisualizer ballistaProjectile;
        public ProjectileVisualizer huntressProjectile;
        public ProjectileVisualizer windElementalProjectile;
        public ProjectileVisualizer fireElementalProjectile;
        public ProjectileVisualizer redPhantomProjectile;
        public ProjectileVisualizer bluePhantomProjectile;
        public ProjectileVisualizer redGyrocopterProjectile;
        public ProjectileVisualizer blueGyrocopterProjectile;
        public ProjectileVisualizer redManaTrollProjectile;
        public ProjectileVisualizer blueManaTrollProjectile;
        public ProjectileVisualizer blueSniperProjectile;
        public ProjectileVisualizer redSniperProjectile;
        public ProjectileVisualizer trebuchetProjectile;
        public ProjectileVisualizer redTitanKillerProjectile;
        public ProjectileVisualizer blueTitanKillerProjectile;
        public ProjectileVisualizer witchDoctorProjectile;
        public ProjectileVisualizer mortarProjectile;
        /// <summary>
        /// Used when a unit id has a case in GetProjectilePrefab but its slot is empty, so an
        /// unassigned prefab still shows something and logs an error.
        /// </summary>
        public ProjectileVisualizer fallbackVisualizerPrefab;

        /// <summary>
        /// Inactive instances ready for player 0, keyed by unit id; CreateVisualizer always takes
        /// the front element of a list.
        /// </summary>
        public Dictionary<int, List<ProjectileVisualizer>> availablePoolP0 = new Dictionary<int, List<ProjectileVisualizer>>();
        /// <summary>
        /// Same as availablePoolP0, for player 1.
        /// </summary>
        public Dictionary<int, List<ProjectileVisualizer>> availablePoolP1 = new Dictionary<int, List<ProjectileVisualizer>>();
        /// <summary>
        /// Instances handed out for player 0, keyed by unit id. CreatePool adds a key here and to
        /// availablePoolP0 together, IncrementPool only grows a pool when both keys exist, and this
        /// list's count is part of the total that IncrementPool doubles.
        /// </summary>
        public Dictionary<int, List<ProjectileVisualizer>> unavailablePoolP0 = new Dictionary<int, List<ProjectileVisualizer>>();
        public Dictionary<int, List<ProjectileVisualizer>> unavailablePoolP1 = new Dictionary<int, List<ProjectileVisualizer>>();

        /// <summary>
        /// Fills pools before the battle so that early shots don't pay for instantiation. Walks
        /// player 0's troop cards, then spell cards, then does the same for player 1, calling
        /// CreatePool for each unit id a card spawns. A unit that appears in two cards, or a
        /// repeated call, does no harm because CreatePool returns early when the key already
        /// exists.
        /// </summary>
        public void InitializePools()
        {
            GameSimulationContext gameSim = GameCoordinator.instance.gameSimulationContext;
            BattleRuleset ruleset = GameMaster.instance.BattleRuleset;

            int count = gameSim.playerProfiles[0].ActiveDeck.TroopCards.Length;
            for (int i = 0; i < count; i++)
            {
                PublicCard card = gameSim.playerProfiles[0].ActiveDeck.TroopCards[i];
                CardRule rule = ruleset.GetCardRule(card.CardId);
                int unitId = rule.SpawnsUnit;
                // A SpawnsUnit of 0 means the card spawns no unit, so there is nothing to pool.
                if (unitId == 0) { continue; }

                CreatePool(unitId, 0);
            }

            count = gameSim.playerProfiles[0].ActiveDeck.SpellCards.Length;
            for (int i = 0; i < count; i++)
            {
                PublicCard card = gameSim.playerProfiles[0].ActiveDeck.SpellCards[i];
                CardRule rule = ruleset.GetCardRule(card.CardId);
                int unitId = rule.SpawnsUnit;
                if (unitId == 0) { continue; }

                CreatePool(unitId, 0);
            }


            // Player 1's cards go into player 1's pools, so both sides get their own instances
            // even for the same unit.
            count = gameSim.playerProfiles[1].ActiveDeck.TroopCards.Length;
            for (int i = 0; i < count; i++)
            {
                PublicCard card = gameSim.playerProfiles[1].ActiveDeck.TroopCards[i];
                CardRule rule = ruleset.GetCardRule(card.CardId);
                int unitId = rule.SpawnsUnit;
                if (unitId == 0) { continue; }

                CreatePool(unitId, 1);
            }

            count = gameSim.playerProfiles[1].ActiveDeck.SpellCards.Length;
            for (int i = 0; i < count; i++)
            {
                PublicCard card = gameSim.playerProfiles[1].ActiveDeck.SpellCards[i];
                CardRule rule = ruleset.GetCardRule(card.CardId);
                int unitId = rule.SpawnsUnit;
                if (unitId == 0) { continue; }

                CreatePool(unitId, 1);
            }
        }

        /// <summary>
        /// Returns an active projectile visual for the given unit id, drawn from the pool of the
        /// player who owns the firing unit. The pool is created if it is missing, or grown if it is
        /// empty, before its first element is taken. The instance is then moved to the launch point
        /// and rotated toward the target's aim point.
        /// </summary>
        public IProjectileVisualizer CreateVisualizer(int unitIdentifier, Projectile projectile)
        {
            ProjectileVisualizer instance = null;
            if (projectile.sourceUnit.playerIndex == 0)
            {
                // The first use of this unit id for player 0 builds a full pool; an existing but
                // empty pool is doubled instead.
                if (!availablePoolP0.ContainsKey(unitIdentifier))
                {
                    CreatePool(unitIdentifier, projectile.sourceUnit.playerIndex);
                }
                else if (availablePoolP0[unitIdentifier].Count <= 0)
                {
                    IncrementPool(unitIdentifier, projectile.sourceUnit.playerIndex);
                }
                // The front element moves to the handed-out list, so here an instance sits in only
                // one of the two lists at a time.
                instance = availablePoolP0[unitIdentifier][0];
                availablePoolP0[unitIdentifier].RemoveAt(0);
                instance.gameObject.SetActive(true);
                unavailablePoolP0[unitIdentifier].Add(instance);
            }
            else if (projectile.sourceUnit.playerIndex == 1)
            {
                if (!availablePoolP1.ContainsKey(unitIdentifier))
                {
                    CreatePool(unitIdentifier, projectile.sourceUnit.playerIndex);
                }
                else if (availablePoolP1[unitIdentifier].Count <= 0)
                {
                    IncrementPool(unitIdentifier, projectile.sourceUnit.playerIndex);
                }
                instance = availablePoolP1[unitIdentifier][0];
                availablePoolP1[unitIdentifier].RemoveAt(0);
                instance.gameObject.SetActive(true);
                unavailablePoolP1[unitIdentifier].Add(instance);
            }

            // Launch point: the projectile's simulated position, plus the source visual's offset
            // for this damageIndex when the source implements IProjectileUnitVisualizer; otherwise
            // the raw position is used.
            Vector3 sourceOffset = projectile.Position.ToVector3();
            IProjectileUnitVisualizer sourceVisualizer = projectile.sourceUnit.unitVisualizer as IProjectileUnitVisualizer;
            if (sourceVisualizer != null)
            {
                sourceOffset += sourceVisualizer.GetProjectileOffset(projectile.damageIndex);
            }

            // Aim point: the target's position, plus its projectile target offset when the
            // target's visual is a UnitVisualizer.
            Vector3 targetOffset = projectile.targetUnit.Position.ToVector3();
            UnitVisualizer targetVisualizer = projectile.targetUnit.unitVisualizer as UnitVisualizer;
            if (null != targetVisualizer)
            {
                targetOffset += targetVisualizer.GetProjectileTargetOffset();
            }

            instance.transform.position = sourceOffset;
            // Faces the visual along the vector from launch point to aim point; for example, a
            // launch at (0,1,0) and an aim at (0,1,5) give a rotation looking along +z.
            instance.transform.rotation = Quaternion.LookRotation(targetOffset - sourceOffset);
            // Links the visual to the simulated projectile it represents.
            instance.projectile = projectile;

            return instance;
        }

        /// <summary>
        /// Builds a pool of PROJECTILE_POOL_MIN_SIZE inactive instances for a unit id and player,
        /// unless a list for that key already exists in either dictionary. When GetProjectilePrefab
        /// returns null, for ids with no case in its switch, no pool is made and neither dictionary
        /// gets the key. Player indices other than 0 and 1 do nothing.
        /// </summary>
        public void CreatePool(int unitIdentifier, int playerIndex)
        {
            if (playerIndex == 0)
            {
                if (!availablePoolP0.ContainsKey(unitIdentifier) && !unavailablePoolP0.ContainsKey(unitIdentifier))
                {
                    ProjectileVisualizer prefab = GetProjectilePrefab(unitIdentifier, playerIndex);
                    if (prefab != null)
                    {
                        List<ProjectileVisualizer> newPool = new List<ProjectileVisualizer>();
                        for (int i = 0; i < PROJECTILE_POOL_MIN_SIZE; ++i)
                        {
                            // Each instance is stamped with this factory, its player index and its
                            // unit id, so it carries the keys of the pool it came from. It stays
                            // inactive until CreateVisualizer hands it out.
                            ProjectileVisualizer instance = Instantiate<ProjectileVisualizer>(prefab);
                            newPool.Add(instance);
                            instance.factory = this;
                            instance.playerIndex = playerIndex;
                            instance.sourceUnitId = unitIdentifier;
                            instance.gameObject.SetActive(false);
                        }
                        // Both keys are added together, and CreateVisualizer and IncrementPool
                        // rely on the pair existing.
                        availablePoolP0.Add(unitIdentifier, newPool);
                        unavailablePoolP0.Add(unitIdentifier, new List<ProjectileVisualizer>());
                    }
                }
            }
            else if (playerIndex == 1)
            {
                if (!availablePoolP1.ContainsKey(unitIdentifier) && !unavailablePoolP1.ContainsKey(unitIdentifier))
                {
                    ProjectileVisualizer prefab = GetProjectilePrefab(unitIdentifier, playerIndex);
                    if (prefab != null)
                    {
                        List<ProjectileVisualizer> newPool = new List<ProjectileVisualizer>();
                        for (int i = 0; i < PROJECTILE_POOL_MIN_SIZE; ++i)
                        {
                            ProjectileVisualizer instance = Instantiate<ProjectileVisualizer>(prefab);
                            newPool.Add(instance);
                            instance.factory = this;
                            instance.playerIndex = playerIndex;
                            instance.sourceUnitId = unitIdentifier;
                            instance.gameObject.SetActive(false);
                        }
                        availablePoolP1.Add(unitIdentifier, newPool);
                        unavailablePoolP1.Add(unitIdentifier, new List<ProjectileVisualizer>());
                    }
                }
            }
        }

        /// <summary>
        /// Grows a player's existing pool by as many instances as it owns in total, which doubles
        /// its size. With 0 available and 32 handed out it adds 32, for a total of 64; the next
        /// time the pool runs dry it adds 64, for 128. Does nothing unless both lists for the key
        /// exist.
        /// </summary>
        public void IncrementPool(int unitIdentifier, int playerIndex)
        {
            if (playerIndex == 0)
            {
                if (availablePoolP0.ContainsKey(unitIdentifier) && unavailablePoolP0.ContainsKey(unitIdentifier))
                {
                    ProjectileVisualizer prefab = GetProjectilePrefab(unitIdentifier, playerIndex);
                    // newPool is the available list itself, so additions go straight into the pool
                    // that CreateVisualizer reads from.
                    List<ProjectileVisualizer> newPool = availablePoolP0[unitIdentifier];
                    // The count is taken before the loop, so the instances added inside the loop
                    // don't change how many get added.
                    int count = availablePoolP0[unitIdentifier].Count + unavailablePoolP0[unitIdentifier].Count;
                    for (int i = 0; i < count; ++i)
                    {
                        ProjectileVisualizer instance = Instantiate<ProjectileVisualizer>(prefab);
                        newPool.Add(instance);
                        instance.factory = this;
                        instance.playerIndex = playerIndex;
                        instance.sourceUnitId = unitIdentifier;
                        instance.gameObject.SetActive(false);
                    }
                }
            }
            else if (playerIndex == 1)
            {
                if (availablePoolP1.ContainsKey(unitIdentifier) && unavailablePoolP1.ContainsKey(unitIdentifier))
                {
                    ProjectileVisualizer prefab = GetProjectilePrefab(unitIdentifier, playerIndex);
                    List<ProjectileVisualizer> newPool = availablePoolP1[unitIdentifier];
                    int count = availablePoolP1[unitIdentifier].Count + unavailablePoolP1[unitIdentifier].Count;
                    for (int i = 0; i < count; ++i)
                    {
                        ProjectileVisualizer instance = Instantiate<ProjectileVisualizer>(prefab);
                        newPool.Add(instance);
                        instance.factory = this;
                        instance.playerIndex = playerIndex;
                        instance.sourceUnitId = unitIdentifier;
                        instance.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a unit id to its projectile prefab. Team-coloured units get the red variant when
        /// the player's teamMaterialIndex is 0 and the blue one otherwise. Ids with no case return
        /// null without logging, which CreatePool treats as "no pool"; a known id whose slot is
        /// empty logs an error and returns fallbackVisualizerPrefab.
        /// </summary>
        private ProjectileVisualizer GetProjectilePrefab(int unitIdentifier, int playerIndex)
        {
            ProjectileVisualizer visualizerPrefab = null;
            switch ((UnitId)unitIdentifier)
            {
                case UnitId.Hydra:
                    visualizerPrefab = hydraAcidProjectile;
                    break;
                case UnitId.Sorcerer:
                    visualizerPrefab = (GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redAncientSpiritProjectile : blueAncientSpiritProjectile);
                    break;
                case UnitId.Archer:
                    visualizerPrefab = archerArrow;
                    break;
                case UnitId.Bombard:
                    visualizerPrefab = bombardShot;
                    break;
                case UnitId.Ballista:
                    visualizerPrefab = ballistaProjectile;
                    break;
                case UnitId.Dragonling:
                    visualizerPrefab = dragonlingProjectile;
                    break;
                case UnitId.Huntress:
                    visualizerPrefab = huntressProjectile;
                    break;
                case UnitId.AttackTower:
                    visualizerPrefab = (GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redAttackTowerProjectile : blueAttackTowerProjectile);
                    break;
                case UnitId.KingdomTower:
                    visualizerPrefab = (GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redKingdomTowerProjectile : blueKingdomTowerProjectile);
                    break;
                case UnitId.KingdomCastle:
                    visualizerPrefab = kingdomCastleProjectile;
                    break;
                case UnitId.WindElemental:
                    visualizerPrefab = windElementalProjectile;
                    break;
                case UnitId.FireElemental:
                    visualizerPrefab = fireElementalProjectile;
                    break;
                case UnitId.Phantom:
                    visualizerPrefab = (GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redPhantomProjectile : bluePhantomProjectile);
                    break;
                case UnitId.Gyrocopter:
                    visualizerPrefab = (GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redGyrocopterProjectile : blueGyrocopterProjectile);
                    break;
                case UnitId.ManaTroll:
                    visualizerPrefab = (GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redManaTrollProjectile : blueManaTrollProjectile);
                    break;
                case UnitId.Sniper:
                    visualizerPrefab = (GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redSniperProjectile : blueSniperProjectile);
                    break;
                case UnitId.Trebuchet:
                    visualizerPrefab = trebuchetProjectile;
                    break;
                case UnitId.TitanKiller:
                    visualizerPrefab = GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? redTitanKillerProjectile : blueTitanKillerProjectile;
                    break;
                case UnitId.WitchDoctor:
                    visualizerPrefab = witchDoctorProjectile;
                    break;
                case UnitId.Mortar:
                    visualizerPrefab = mortarProjectile;
                    break;
                // Units with no projectile end here, and returning before the null check keeps
                // them out of the error log.
                default:
                    return null;
            }

            if (null == visualizerPrefab)
            {
                Debug.LogError("Couldn't find projectile prefab for " + unitIdentifier, gameObject);
                visualizerPrefab = fallbackVisualizerPrefab;
            }

            return visualizerPrefab;
        }
    }
}
