/*
 * Applies one team side to a unit visualizer. It sets the team material on the unit's renderer and
 * takes damage and death colors from whichever visualizer factory the game coordinator carries. It
 * also picks side-specific windup, attack, unit, spawn and death effects, with side 0 taking red
 * effects and any other side blue.
 */
namespace Dalvodor.Siege.Game
{
    using UnityEngine;

    public class UnitTeamColor : MonoBehaviour
    {
        public Material[] teamMaterial;
      
        public EffectPlayer[] redWindupEffects;
        public EffectPlayer[] blueWindupEffects;

        public EffectPlayer[] redAttackEffects;
        public EffectPlayer[] blueAttackEffects;

        public ParticleSystem[] unitEffect;
        public ParticleSystem[] spawnEffect;
        public ParticleSystem[] deathEffect;

        public void SetTeamColor(UnitVisualizer unitV, int teamSide)
        {
            if (null != unitV.teamRenderer)
            {
                // teamSide indexes teamMaterial directly, so it must be a valid index, while the
                // effect choice below treats every nonzero side as blue.
                unitV.teamRenderer.sharedMaterial = teamMaterial[teamSide];
            }
            // If neither factory type is found, fixed colors are used: black for damage and a
            // translucent grey for death.
            UnitVisualizerFactory factory = GameCoordinator.instance.unitVisualizerFactory.GetComponent<UnitVisualizerFactory>();
            if(factory != null){
                unitV.damageColor = factory.damageColor[teamSide];
                unitV.deathColor = factory.deathColor;
            }else{
                ResourceLoadingUnitVisualizerFactory resFactory = GameCoordinator.instance.unitVisualizerFactory.GetComponent<ResourceLoadingUnitVisualizerFactory>();
                if(resFactory != null){
                    unitV.damageColor = resFactory.damageColor[teamSide];
                    unitV.deathColor = resFactory.deathColor;
                }else{
                    unitV.damageColor = Color.black;
                    unitV.deathColor = new Color(0.25f, 0.25f, 0.25f, 0.6f);
                }
            }


            // A set is swapped only when both sides have entries; otherwise the visualizer keeps
            // what it had.
            if (redWindupEffects.Length > 0 && blueWindupEffects.Length > 0)
            {
                if (teamSide == 0)
                {
                    unitV.attackWindupEffects = redWindupEffects;
                }
                else
                {
                    unitV.attackWindupEffects = blueWindupEffects;
                }
            }

            if (redAttackEffects.Length > 0 && blueAttackEffects.Length > 0)
            {
                if (teamSide == 0)
                {
                    unitV.attackEffects = redAttackEffects;
                }
                else
                {
                    unitV.attackEffects = blueAttackEffects;
                }
            }

            // These arrays need two or more entries to be indexed by side; with one or none the
            // visualizer's current effect stays in place.
            if (unitEffect.Length > 1)
            {
                unitV.unitEffect = unitEffect[teamSide];
            }

            if (spawnEffect.Length > 1)
            {
                unitV.spawnEffect = spawnEffect[teamSide];
            }

            if (deathEffect.Length > 1)
            {
                unitV.deathEffect = deathEffect[teamSide];
            }
        }
    }
}
