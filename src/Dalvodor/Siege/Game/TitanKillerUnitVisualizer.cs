/*
 * Keeps the titan killer's weapon meshes in step with its attacks. Two flags select one of three
 * looks: axe in hand, axe on back with knife, or knife alone. Attack starts and fires update the
 * flags and then refresh the meshes. Hiding turns every weapon off without touching the flags.
 * Death moves the weapon meshes to a death shader and color before the base death sequence runs.
 */
namespace Dalvodor.Siege.Game
{
    using UnityEngine;

    public class TitanKillerUnitVisualizer : UnitVisualizer
    {
        public MeshRenderer axeMeshHand;
        public MeshRenderer axeMeshBack;
        public MeshRenderer knifeMesh;

        private bool hasAxe;
        private bool holdingAxe;

        public override void Init(Unit unit)
        {
            base.Init(unit);
            // A fresh unit carries the axe on its back with the knife shown.
            hasAxe = true;
            holdingAxe = false;
            SetAxeVisibility();

            // The weapons share the team renderer's material, so they show the same team look.
            axeMeshHand.sharedMaterial = teamRenderer.sharedMaterial;
            axeMeshBack.sharedMaterial = teamRenderer.sharedMaterial;
            knifeMesh.sharedMaterial = teamRenderer.sharedMaterial;
        }

        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            // Starting attack 2 puts the axe in hand. Any other attack start only lowers it and
            // leaves hasAxe as it was, so a unit with no axe stays knife-only.
            if (attackIndex == 2)
            {
                hasAxe = true;
                holdingAxe = true;
            }
            else
            {
                holdingAxe = false;
            }
            SetAxeVisibility();
            base.AttackStarted(attackIndex, otherUnit);
        }

        public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            // After attack 2 fires the unit has no axe and shows only the knife, until attack 3
            // fires and puts the axe back in its hand.
            if (attackIndex == 2)
            {
                hasAxe = false;
                holdingAxe = false;
            }
            else if (attackIndex == 3)
            {
                hasAxe = true;
                holdingAxe = true;
            }
            SetAxeVisibility();
            base.FireAttack(attackIndex, otherUnit);
        }

        public override void AttackInterrupted(int attackIndex)
        {
            base.AttackInterrupted(attackIndex);
            // Only the flag is reset here; the meshes keep their state until SetAxeVisibility next
            // runs.
            this.holdingAxe = false;
        }

        /// <summary>
        /// holdingAxe is ignored while hasAxe is false.
        /// </summary>
        private void SetAxeVisibility()
        {
            if (hasAxe)
            {
                if (holdingAxe)
                {
                    axeMeshHand.enabled = true;
                    axeMeshBack.enabled = false;
                    knifeMesh.enabled = false;
                }
                else
                {
                    axeMeshHand.enabled = false;
                    axeMeshBack.enabled = true;
                    knifeMesh.enabled = true;
                }
            }
            else
            {
                axeMeshHand.enabled = false;
                axeMeshBack.enabled = false;
                knifeMesh.enabled = true;
            }
        }

        public override void HideUnit()
        {
            base.HideUnit();
            // UnhideUnit rebuilds the meshes from the flags, which hiding leaves unchanged.
            axeMeshHand.enabled = false;
            axeMeshBack.enabled = false;
            knifeMesh.enabled = false;
        }

        public override void UnhideUnit()
        {
            base.UnhideUnit();
            SetAxeVisibility();
        }

        public override void RunDeathSequence()
        {
            // The weapon materials last as long as the unit's fade. For example, sinkDelay 1,
            // deathAnimMultiplier 2 and sinkDuration 1.5 give 2.0 s. If the listed audio condition
            // holds and the first death clip lasts 3 s, the extra 1.5 s is added, for 3.5 s.
            float fadeDeathDelay = sinkDelay / deathAnimMultiplier + sinkDuration;
            var audioCleanup = GetComponent<AudioCleanUp>();
            if (audioCleanup != null && audioCleanup.shouldIgnoreDestruction && onDeathAudioClips.Length > 0 && onDeathAudioClips[0] != null && sinkTransform != transform)
            {
                fadeDeathDelay += Mathf.Max(onDeathAudioClips[0].length - sinkDuration, 0f);
            }
            // Each .material access gives the renderer its own instance, so the shader and color
            // change affect only this unit, and that instance is destroyed after the delay.
            axeMeshHand.material.shader = Shader.Find("Custom/Unlit-Alpha");
            axeMeshHand.material.SetColor(UnitVisualizer.colorHash, deathColor);
            Destroy(axeMeshHand.material, fadeDeathDelay);
            axeMeshBack.material.shader = Shader.Find("Custom/Unlit-Alpha");
            axeMeshBack.material.SetColor(UnitVisualizer.colorHash, deathColor);
            Destroy(axeMeshBack.material, fadeDeathDelay);
            knifeMesh.material.shader = Shader.Find("Custom/Unlit-Alpha");
            knifeMesh.material.SetColor(UnitVisualizer.colorHash, deathColor);
            Destroy(knifeMesh.material, fadeDeathDelay);
            base.RunDeathSequence();
        }
    }
}
