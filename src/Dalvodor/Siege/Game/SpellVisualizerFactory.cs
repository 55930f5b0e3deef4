    /*
     * Maps each CardId to a serialized visualizer prefab, then either clones that prefab or
     * returns it as is. CreateVisualizer clones the prefab at the spell's position and returns the
     * clone. For FireStorm it also spawns a one-off fill effect, and for Blizzard and Protection
     * it hands the card to the clone. CreateDummyVisualizer clones the prefab's GameObject at the
     * world origin with no spell attached. GetSpellVisualizer returns the prefab reference itself
     * without cloning it. The three switches cover different sets of cards, so a new card must be
     * added to each switch that should know about it.
     */
    using System;
    using UnityEngine;
    using Dalvodor.Siege.SharedDataDefinitions;

    namespace Dalvodor.Siege.Game
    {
        public class SpellVisualizerFactory : MonoBehaviour, ISpellVisualizerFactory
        {
            /// <summary>
            /// Component references on prefabs, used by the switches below. Calling Instantiate on
            /// one clones its whole prefab and returns the matching component on the clone.
            /// </summary>
            public ChainLightningVisualization chainVisualizer;
            public TidalWaveVisualization tidalWaveVisualizer;
            public RadiusSpellVisualization coldsnapVisualizer;
            public ArcaneAegisVisualization arcaneAegisVisualizer;
            public RadiusSpellVisualization contagionVisualizer;
            public RadiusSpellVisualization enrageVisualizer;
            public RadiusSpellVisualization fireballVisualizer;
            public RadiusSpellVisualization growVisualizer;
            public RadiusSpellVisualization hasteVisualizer;
            public RadiusSpellVisualization healingRayVisualizer;
            public RadiusSpellVisualization holdTheLineVisualizer;
            public BuildingRadiusSpellVisualization reinforceVisualizer;
            public RadiusSpellVisualization retreatVisualizer;
            public RadiusSpellVisualization shieldBreakVisualizer;
            public SludgeVisualization sludgeVisualizer;
            public ArrowStormVisual arrowStormVisualizer;
            public RadiusSpellVisualization gravityWellVisualizer;
            /// <summary>
            /// Only GetSpellVisualizer uses this field, as its answer for any card its switch does
            /// not list. It is never cloned here.
            /// </summary>
            public RadiusSpellVisualization nullVisualizer;
            public RadiusSpellVisualization wispVisualizer;
            public SpawnMultiUnitsSpellVisualization ninjutsuVisualizer;
            public RadiusSpellVisualization wallVisualizer;
            public FirestormSpellVisualization fireStormVisualizer;
            /// <summary>
            /// A plain GameObject rather than a visualizer. It is cloned at most once per FireStorm
            /// card as a fill effect, and Destroy removes it after a timer.
            /// </summary>
            public GameObject fireStormFillVisualizer;
            public SpawnMultiUnitsSpellVisualization bramblePatchVisualizer;
            public SpawnMultiUnitsSpellVisualization titanKillerVisualizer;
            public PortalVisualization portalVisualizer;
            /// <summary>
            /// Declared as RadiusSpellVisualization, but the Blizzard case casts the clone to
            /// BlizzardVisualization so it can store the card on it.
            /// </summary>
            public RadiusSpellVisualization blizzardVisualizer;
            public ProtectionVisualization protectionVisualizer;
            public SpawnMultiUnitsSpellVisualization landminesVisualizer;
            public HealingCircleVisualization healingCircleVisualizer;
            public BoulderVisualization boulderVisualizer;

            /// <summary>
            /// Clones the prefab for cardId at spell.position with identity rotation and returns
            /// the clone as the spell's visualizer. Any card without a case throws
            /// NotImplementedException, so a new spell card needs a case here before this method
            /// can visualize it.
            /// </summary>
            public ISpellVisualizer CreateVisualizer(CardId cardId, Spell spell)
            {
                switch(cardId)
                {
                    case CardId.ChainLightning:
                        // ToVector3 turns the spell's position into a Unity Vector3. Every case
                        // places its clone at that point.
                        return Instantiate(chainVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.TidalWave:
                        return Instantiate(tidalWaveVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Coldsnap:
                        return Instantiate(coldsnapVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.ArcaneAegis:
                        return Instantiate(arcaneAegisVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Contagion:
                        return Instantiate(contagionVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Enrage:
                        return Instantiate(enrageVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Fireball:
                        return Instantiate(fireballVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Grow:
                        return Instantiate(growVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Haste:
                        return Instantiate(hasteVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.HealingRay:
                        return Instantiate(healingRayVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.HoldTheLine:
                        return Instantiate(holdTheLineVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Reinforce:
                        return Instantiate(reinforceVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Retreat:
                        return Instantiate(retreatVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.ShieldBreak:
                        return Instantiate(shieldBreakVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Sludge:
                        return Instantiate(sludgeVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.ArrowStorm:
                        return Instantiate(arrowStormVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.GravityWell:
                        return Instantiate(gravityWellVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Wisp:
                        return Instantiate(wispVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Ninjutsu:
                        return Instantiate(ninjutsuVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Wall:
                        // The result is cast to SpawnMultiUnitsSpellVisualization before it is
                        // returned as ISpellVisualizer.
                        return Instantiate(wallVisualizer, spell.position.ToVector3(), Quaternion.identity) as SpawnMultiUnitsSpellVisualization;
                    case CardId.FireStorm:
                        // FireStorm spawns two things: a fill effect shared by the whole card, and
                        // the per-spell clone returned at the end of this case.
                        FireStormCard fireStormCard = spell as FireStormCard;

                        // The flag is stored on the card, so repeated calls for the same FireStorm
                        // card create the fill effect only once. Later calls skip this block and
                        // go straight to cloning the per-spell visualizer.
                        if(!fireStormCard.fillEffectInstantiated)
                        {
                            fireStormCard.fillEffectInstantiated = true;
                            // Divides totalCardDuration by 1000 and uses the result both as the
                            // particle duration and as the delay in seconds passed to Destroy. For
                            // example, 6000 gives 6.
                            float fillEffectDuration = fireStormCard.totalCardDuration / 1000L;
                            // The fill effect is placed at the world origin, not at
                            // spell.position.
                            GameObject fillEffect = Instantiate(fireStormFillVisualizer, Vector3.zero, Quaternion.identity);

                            // For owner index 1 the effect is turned 180 degrees about the Y axis,
                            // which points it the opposite way. Every other index keeps the
                            // prefab's facing. TidalWaveVisualization uses the same rule.
                            if(fireStormCard.ownerIndex == 1)
                            {
                                fillEffect.transform.Rotate(new Vector3(0f, 180f, 0f));
                            }

                            // GetComponentInChildren also searches the root object. The particle
                            // duration and the Destroy timer use the same value, so the particles
                            // are set to last as long as the object does.
                            fillEffect.GetComponentInChildren<ParticleDurationModifier>().SetParticleDuration(fillEffectDuration, true);
                            Destroy(fillEffect, fillEffectDuration);
                        }

                        return Instantiate(fireStormVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.BramblePatch:
                        return Instantiate(bramblePatchVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Portal:
                        return Instantiate(portalVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Blizzard:
                        // Blizzard and Protection clones are handed their own card right after
                        // cloning, so each visualizer keeps a typed reference to it.
                        RadiusSpellVisualization blizzardVis = Instantiate(blizzardVisualizer, spell.position.ToVector3(), Quaternion.identity);
                        (blizzardVis as BlizzardVisualization).blizzardCard = spell as BlizzardCard;
                        return blizzardVis;
                    case CardId.Protection:
                        ProtectionVisualization protectionVis = Instantiate(protectionVisualizer, spell.position.ToVector3(), Quaternion.identity);
                        protectionVis.protectionCard = spell as ProtectionCard;
                        return protectionVis;
                    case CardId.Landmines:
                        return Instantiate(landminesVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.HealingCircle:
                        return Instantiate(healingCircleVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    case CardId.Boulder:
                        return Instantiate(boulderVisualizer, spell.position.ToVector3(), Quaternion.identity);
                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Clones a prefab's whole GameObject at the world origin with no spell attached.
            /// Unlike CreateVisualizer, it returns null instead of throwing for cards it does not
            /// list. FireStorm and Blizzard have no case here, so both give null.
            /// </summary>
            public GameObject CreateDummyVisualizer(CardId cardId)
            {
                switch(cardId)
                {
                    case CardId.ChainLightning:
                        // Passing .gameObject makes Instantiate clone and return the GameObject
                        // rather than the component.
                        return Instantiate(chainVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.TidalWave:
                        return Instantiate(tidalWaveVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Coldsnap:
                        return Instantiate(coldsnapVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.ArcaneAegis:
                        return Instantiate(arcaneAegisVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Contagion:
                        return Instantiate(contagionVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Enrage:
                        return Instantiate(enrageVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Fireball:
                        return Instantiate(fireballVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Grow:
                        return Instantiate(growVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Haste:
                        return Instantiate(hasteVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.HealingRay:
                        return Instantiate(healingRayVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.HoldTheLine:
                        return Instantiate(holdTheLineVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Reinforce:
                        return Instantiate(reinforceVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Retreat:
                        return Instantiate(retreatVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.ShieldBreak:
                        return Instantiate(shieldBreakVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Sludge:
                        return Instantiate(sludgeVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.ArrowStorm:
                        return Instantiate(arrowStormVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.GravityWell:
                        return Instantiate(gravityWellVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Wisp:
                        return Instantiate(wispVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Ninjutsu:
                        return Instantiate(ninjutsuVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Wall:
                        return Instantiate(wallVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.BramblePatch:
                        return Instantiate(bramblePatchVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Portal:
                        return Instantiate(portalVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Protection:
                        return Instantiate(protectionVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Landmines:
                        return Instantiate(landminesVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.HealingCircle:
                        return Instantiate(healingCircleVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    case CardId.Boulder:
                        return Instantiate(boulderVisualizer.gameObject, Vector3.zero, Quaternion.identity);
                    default:
                        // Callers must handle null for every card that has no case above.
                        return null;
                }
            }

            /// <summary>
            /// Returns the prefab reference itself, not a clone, so every caller shares the same
            /// object. FireStorm and any other card without a case fall through to nullVisualizer,
            /// so the result is non-null whenever that field is assigned.
            /// </summary>
            public ISpellVisualizer GetSpellVisualizer(CardId cardId)
            {
                switch(cardId)
                {
                    case CardId.ChainLightning:
                        return chainVisualizer;
                    case CardId.TidalWave:
                        return tidalWaveVisualizer;
                    case CardId.Coldsnap:
                        return coldsnapVisualizer;
                    case CardId.ArcaneAegis:
                        return arcaneAegisVisualizer;
                    case CardId.Contagion:
                        return contagionVisualizer;
                    case CardId.Enrage:
                        return enrageVisualizer;
                    case CardId.Fireball:
                        return fireballVisualizer;
                    case CardId.Grow:
                        return growVisualizer;
                    case CardId.Haste:
                        return hasteVisualizer;
                    case CardId.HealingRay:
                        return healingRayVisualizer;
                    case CardId.HoldTheLine:
                        return holdTheLineVisualizer;
                    case CardId.Reinforce:
                        return reinforceVisualizer;
                    case CardId.Retreat:
                        return retreatVisualizer;
                    case CardId.ShieldBreak:
                        return shieldBreakVisualizer;
                    case CardId.Sludge:
                        return sludgeVisualizer;
                    case CardId.ArrowStorm:
                        return arrowStormVisualizer;
                    case CardId.GravityWell:
                        return gravityWellVisualizer;
                    case CardId.Wisp:
                        return wispVisualizer;
                    case CardId.Ninjutsu:
                        return ninjutsuVisualizer;
                    case CardId.Wall:
                        return wallVisualizer;
                    case CardId.BramblePatch:
                        return bramblePatchVisualizer;
                    case CardId.Portal:
                        return portalVisualizer;
                    case CardId.Blizzard:
                        return blizzardVisualizer;
                    case CardId.Protection:
                        return protectionVisualizer;
                    case CardId.Landmines:
                        return landminesVisualizer;
                    case CardId.HealingCircle:
                        return healingCircleVisualizer;
                    case CardId.Boulder:
                        return boulderVisualizer;
                    default:
                        return nullVisualizer;
                }
            }
        }
    }
