/*
 * Shows a countdown on a unit that carries a spawn-and-die effect. Init reads the effect's delay
 * and finds the unit's CountdownVisualizer, coloured 0 or 1 by team material index. UpdateEffect
 * passes the elapsed fraction; for example, 750 of 3000 ms gives 0.25.
 */
using UnityEngine;


using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SpawnUnitAndDieVisualizer : UnitEffectVisualizer
    {
        public long spawnInMilliseconds { get; set; }

        private CountdownVisualizer countDownEffect;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            SpawnUnitAndDieEffect effect = unit.GetUnitEffect<SpawnUnitAndDieEffect>();
            if (effect != null)
            {
                spawnInMilliseconds = effect.stat.spawnInMilliseconds;
            }

            IUnityUnitVisualizer unityVisualizer = unit.unitVisualizer as IUnityUnitVisualizer;
            if(unityVisualizer != null)
            {
                countDownEffect = unityVisualizer.gameObject.GetComponent<CountdownVisualizer>();
                if (countDownEffect != null)
                {
                    countDownEffect.Init(GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0 ? 0 : 1);
                }
            }
        }

        public override void UpdateEffect(Unit unit, long accumulatedMilliseconds)
        {
            // A unit whose visual has no CountdownVisualizer shows nothing.
            if (countDownEffect != null)
            {
                countDownEffect.UpdateCountDown(accumulatedMilliseconds / (float)spawnInMilliseconds);
            }
        }
    }
}
