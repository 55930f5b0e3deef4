/*
 * Holds one fireball's moving transform and its main and level-up particle systems.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class FireElementalFireballVisualizer : MonoBehaviour
    {
        public Transform fireballTrans;

        public ParticleSystem mainEffect;
        public ParticleSystem levelUpEffect;
    }
}
