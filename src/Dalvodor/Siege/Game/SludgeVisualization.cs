using System.Collections;
using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Sludge view: the puddle appears when the glob lands, after the card's impact delay, which is
    /// when the card starts slowing units; the card removes it when the puddle dries up.
    /// </summary>
    public class SludgeVisualization : RadiusSpellVisualization
    {
        public override void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            base.InitializeFieldEffect(cardStats, origin);

            fieldEffect.SetActive(false);
            StartCoroutine(ShowPuddleAfter(RealSeconds((cardStats as SludgeCardStat).impactDelay)));
        }

        IEnumerator ShowPuddleAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            if (fieldEffect != null)
            {
                fieldEffect.SetActive(true);
            }
        }
    }
}
