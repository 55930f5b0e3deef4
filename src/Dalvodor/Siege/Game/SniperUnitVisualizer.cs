/*
 * Pins a sniper's attack lines to the target's position while it aims, then lets them follow the
 * target when the shot fires. AttackStarted fixes each line's end point before calling the base
 * method. FireAttack releases the lines only if the current target is still alive; otherwise they
 * keep the last fixed point.
 */
using UnityEngine;


using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

using DG.Tweening;

namespace Dalvodor.Siege.Game
{
    public class SniperUnitVisualizer : UnitVisualizer
    {
        public TargetedLineRenderer[] attackLineRenderers;

        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            if (otherUnit != null)
            {
                IUnityUnitVisualizer unityVisualizer = otherUnit as IUnityUnitVisualizer;
                if (unityVisualizer != null)
                {
                    for (int i = 0; i < attackLineRenderers.Length; ++i)
                    {
                        attackLineRenderers[i].useFixedEndPoint = true;
                        attackLineRenderers[i].fixedEndPoint = unityVisualizer.transform.position;
                    }
                }
            }

            base.AttackStarted(attackIndex, otherUnit);
        }

        public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            if (unit.unitAttack.currentTarget.Alive)
            {
                for (int i = 0; i < attackLineRenderers.Length; ++i)
                {
                    attackLineRenderers[i].useFixedEndPoint = false;
                }
            }

            base.FireAttack(attackIndex, otherUnit);
        }
    }
}
