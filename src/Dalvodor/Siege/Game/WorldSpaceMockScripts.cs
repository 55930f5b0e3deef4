/*
 * Connects card spells to their Unity visuals and animates some of them. The factory maps each
 * card id to a component reference held in a field. It either clones that reference at the spell's
 * position or returns the reference itself, and only the lookup path has a fallback for unmatched
 * cards. The tidal wave visual spawns a scaled field effect and slides it each frame along the
 * knockback direction. It destroys its own object when a removal leaves no field or unit effect. A
 * per-frame rotator and a coordinator subclass that holds a main player complete the file.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Dalvodor.Siege.Game
{	
	public class MockSpellVisualizerFactory : MonoBehaviour, ISpellVisualizerFactory
	{
		public MockChainLightningVisualization chainVisualizer;
		public MockTidalWaveVisualization tidalWaveVisualizer;
		public RadiusSpellVisualization coldsnapVisualizer;
		public ArcaneAegisVisualization arcaneAegisVisualizer;
		public RadiusSpellVisualization contagionVisualizer;
		public MockRadiusSpellVisualization enrageVisualizer;
		public MockRadiusSpellVisualization fireballVisualizer;
		public RadiusSpellVisualization growVisualizer;
		public MockRadiusSpellVisualization hasteVisualizer;
		public MockRadiusSpellVisualization healingRayVisualizer;
		public BuildingRadiusSpellVisualization holdTheLineVisualizer;
		public BuildingRadiusSpellVisualization reinforceVisualizer;
		public MockRadiusSpellVisualization retreatVisualizer;
		public MockRadiusSpellVisualization shieldBreakVisualizer;
		public SludgeVisualization sludgeVisualizer;
		public ArrowStormVisual arrowStormVisualizer;
		public MockRadiusSpellVisualization gravityWellVisualizer;
		/// <summary>
		/// Returned by GetSpellVisualizer for any card without a case; CreateVisualizer never uses
		/// it.
		/// </summary>
		public MockRadiusSpellVisualization nullVisualizer;

		/// <summary>
		/// Clones the field matching the card at the spell's position with no rotation. The clone's
		/// component type implements ISpellVisualizer, so it is returned directly.
		/// </summary>
		public ISpellVisualizer CreateVisualizer(CardId cardId, Spell spell)
		{
			switch (cardId)
			{
				case CardId.ChainLightning:
					return GameObject.Instantiate(chainVisualizer, spell.position.ToVector3(), Quaternion.identity);
				case CardId.TidalWave:
					return GameObject.Instantiate(tidalWaveVisualizer, spell.position.ToVector3(), Quaternion.identity);
				case CardId.Coldsnap:
					return GameObject.Instantiate(coldsnapVisualizer, spell.position.ToVector3(), Quaternion.identity);
				case CardId.ArcaneAegis:
					return GameObject.Instantiate(arcaneAegisVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.Contagion:
                    return GameObject.Instantiate(contagionVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.Enrage:
                    return GameObject.Instantiate(enrageVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.Fireball:
                    return GameObject.Instantiate(fireballVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.Grow:
                    return GameObject.Instantiate(growVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.Haste:
                    return GameObject.Instantiate(hasteVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.HealingRay:
                    return GameObject.Instantiate(healingRayVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.HoldTheLine:
                    return GameObject.Instantiate(holdTheLineVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.Reinforce:
                    return GameObject.Instantiate(reinforceVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.Retreat:
                    return GameObject.Instantiate(retreatVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.ShieldBreak:
                    return GameObject.Instantiate(shieldBreakVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.Sludge:
                    return GameObject.Instantiate(sludgeVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.ArrowStorm:
                    return GameObject.Instantiate(arrowStormVisualizer, spell.position.ToVector3(), Quaternion.identity);
                case CardId.GravityWell:
                    return GameObject.Instantiate(gravityWellVisualizer, spell.position.ToVector3(), Quaternion.identity);
            }

            // Cards without a case throw here instead of falling back to nullVisualizer as the
            // lookup method does.
            throw new ArgumentOutOfRangeException("cardId");
		}

		/// <summary>
		/// Returns the referenced components themselves without instantiating, so nothing is placed
		/// in the scene; use CreateVisualizer for a positioned copy.
		/// </summary>
		public ISpellVisualizer GetSpellVisualizer(CardId cardId)
		{
			switch (cardId)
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
            }

			return nullVisualizer;
		}
	}

    public class MockTidalWaveVisualization : MonoBehaviour, ISpellVisualizer
    {
        public GameObject fieldEffectPrefab;
        public GameObject unitEffectPrefab;
        public float fieldEffectDurationOffset;
        public float unitEffectDurationOffset;

        private GameObject fieldEffect;
        /// <summary>
        /// Keyed by unit; removing a unit destroys its effect object and drops its key.
        /// </summary>
        private Dictionary<Unit, GameObject> unitEffects = new Dictionary<Unit, GameObject>();
        private TidalWaveCardStat tidalStats;

        public float targetReticleRadius = 2f;

        public void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            // The `as` cast gives null unless cardStats is a TidalWaveCardStat, and the next line
            // then dereferences it, so callers must pass tidal wave stats.
            tidalStats = cardStats as TidalWaveCardStat;
            fieldEffect = GameObject.Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
            // Each stat is divided by 1000 to get a scale factor, e.g. width 3000, height 1500 and
            // shapeRadius 500 give scale (3, 1.5, 0.5).
            fieldEffect.transform.localScale = new Vector3(tidalStats.width / 1000f, tidalStats.height / 1000f, tidalStats.shapeRadius / 1000f);
        }

        public void InitializeUnitEffect(Unit unit)
        {
        }

        public void RemoveFieldEffectNow()
        {
            // Unity's overloaded null check is also true for an object already destroyed
            // elsewhere, so a double destroy is skipped.
            if (fieldEffect != null)
            {
                Destroy(fieldEffect);
                fieldEffect = null;
            }

            // Checking after the removal lets the instance remove itself as soon as its last
            // effect is gone.
            DestroyIfNoEffectsRemain();
        }

        public void RemoveUnitEffectNow(Unit unit)
        {
            GameObject unitEffect;
            // An unknown unit is a no-op here, but the self-destroy check below still runs.
            if (unitEffects.TryGetValue(unit, out unitEffect))
            {
                if (unitEffect != null)
                {
                    Destroy(unitEffect);
                }
                // The key is dropped even when its object was already destroyed, so Count stays
                // accurate for the check in DestroyIfNoEffectsRemain.
                unitEffects.Remove(unit);
            }

            DestroyIfNoEffectsRemain();
        }

        public void DestroyIfNoEffectsRemain()
        {
            // Both conditions must hold, so removing the field effect while unit effects remain
            // keeps this object alive.
            if (fieldEffect == null && unitEffects.Count == 0)
            {
                Destroy(gameObject);
            }
        }

        public void Update()
        {
            if (fieldEffect != null)
            {
                // The knockback vector is multiplied by speed in fixed point and converted to a
                // world vector. Scaling it by deltaTime turns it into per-second movement.
                // tidalStats is set whenever fieldEffect is, so it is never read here before
                // InitializeFieldEffect.
                Vector3 direction = ((Vector2Fixed)(tidalStats.knockbackVector * (long)tidalStats.speed)).ToVector3();
                fieldEffect.transform.position += direction * Time.deltaTime;
            }
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }	

    public class TransformRotator : MonoBehaviour
    {
        public Vector3 rotationSpeed;
        /// <summary>
        /// Cached in Start, which Unity calls before the first Update.
        /// </summary>
        Transform trans;

        void Start()
        {
            trans = transform;
        }

        void Update()
        {
            // Euler angles are in degrees, so rotationSpeed (0, 90, 0) turns the object a quarter
            // turn per second about y.
            trans.localEulerAngles += rotationSpeed * Time.deltaTime;
        }
    }	

    public class NetworkPlayerModelCoordinator : PlayerModelCoordinator
    {
        /// <summary>
        /// A plain auto-property with no checks; it stays null until some caller assigns it.
        /// </summary>
        public SharedDataDefinitions.Player MainPlayer { get; set; }
    }
}
