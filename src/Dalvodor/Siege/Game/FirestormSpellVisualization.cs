using System.Collections;
using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One fireball of a FireStorm: it falls onto its spot over the card's impact delay and bursts
    /// when it lands, which is when the card deals its damage. The card removes every fireball
    /// when the storm ends, including those that never fell.
    /// </summary>
    public class FirestormSpellVisualization : RadiusSpellVisualization
    {
        public GameObject impactEffectPrefab;
        public float impactEffectLifetime = 2f;
        public float dropHeight = 20f;

        public override void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            base.InitializeFieldEffect(cardStats, origin);

            StartCoroutine(DropIn(origin.ToVector3(), RealSeconds((cardStats as FireStormCardStat).impactDelay)));
        }

        IEnumerator DropIn(Vector3 landingPosition, float dropDuration)
        {
            float dropProgress = 0f;
            while (dropProgress < dropDuration)
            {
                if (fieldEffect == null)
                {
                    yield break;
                }
                fieldEffect.transform.position = landingPosition + Vector3.up * (dropHeight * (1f - dropProgress / dropDuration));
                yield return null;
                dropProgress += Time.deltaTime;
            }

            if (fieldEffect == null)
            {
                yield break;
            }
            fieldEffect.transform.position = landingPosition;

            GameObject impact = Instantiate(impactEffectPrefab, landingPosition, Quaternion.identity);
            Destroy(impact, impactEffectLifetime);
        }
    }
}
