/*
 * Presents a kingdom castle: it colours the archers by team, plays their attack animation, spawns
 * the team's destruction effect and sound, and gives world-space offsets that projectiles use to
 * leave from or strike the castle. Initialize must run before DisplayDeath, because the team side
 * it stores picks the effect.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game {
    public class KingdomCastleVisualizer : MonoBehaviour {

        // Castle attack animation in kingdoms is tied to specific launch points
        public Transform[] projectileLaunchTransforms;
        public Transform projectileTargetTransform;


        public Material[] teamArcherMaterials;
        public SkinnedMeshRenderer[] teamArcherRenderers;

        public Animation[] archerAnimations;

        public Transform deathEffectPositioner;
        public ParticleSystem castleDestructionRed;
        public ParticleSystem castleDestructionBlue;
        public AudioSource audioSource;
        public AudioClip deathEffectClip;

        /// <summary>
        /// 0 selects the red destruction effect and 1 the blue one; any other value spawns no
        /// effect.
        /// </summary>
        protected int TeamSide;

        /// <summary>
        /// Attack is set to play once, on layer 1, at 2.5 times speed, so a cross-fade to it plays
        /// above base-layer animation and then stops.
        /// </summary>
        void Start()
        {
            for (int i = 0; i < archerAnimations.Length; i++)
            {
                archerAnimations[i]["Attack"].wrapMode = WrapMode.Once;
                archerAnimations[i]["Attack"].layer = 1;
                archerAnimations[i]["Attack"].speed = 2.5f;
            }
        }

        /// <summary>
        /// Reads the team side from GameCoordinator, so GameCoordinator.instance must exist. Each
        /// archer renderer gets the shared material at that index, so teamArcherMaterials needs an
        /// entry for every side used.
        /// </summary>
        public void Initialize(int playerIndex)
        {
            TeamSide = GameCoordinator.instance.teamMaterialIndex[playerIndex];
            for (int j = 0; j < teamArcherRenderers.Length; j++)
                teamArcherRenderers[j].sharedMaterial = teamArcherMaterials[TeamSide];

        }

        public void DisplayDeath()
        {
            if (TeamSide == 0)
                Instantiate(castleDestructionRed, deathEffectPositioner.transform.position, deathEffectPositioner.transform.rotation);
            if (TeamSide == 1)
                Instantiate(castleDestructionBlue, deathEffectPositioner.transform.position, deathEffectPositioner.transform.rotation);

            if (null != audioSource && null != deathEffectClip)
            {
                AudioManager.instance.Play3DAudio(audioSource, deathEffectClip);
            }
        }

        public void DisplayAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            // attackIndex picks which archer animates; otherUnit is not used.
            archerAnimations[attackIndex].CrossFade("Attack", 0.05f);
        }

        // get the offset position for the projectile to travel from (relative to self)
        public Vector3 GetProjectileOffset(int damageIndex)
        {
            // This is a world-space difference, not rotated into local axes. A launch point at (2,
            // 5, 1) with the castle at (2, 0, 0) gives (0, 5, 1).
            return projectileLaunchTransforms[damageIndex].position - transform.position;
        }

        // get the offset position for the projectile to travel to when attacking this castle (relative to self)
        public Vector3 GetProjectileTargetOffset()
        {
            return projectileTargetTransform.position - transform.position;
        }
    }
}
