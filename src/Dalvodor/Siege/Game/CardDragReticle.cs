/*
 * Holds a card-drag reticle's warning flag, warning object and main reticle references, with no
 * behaviour.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class CardDragReticle : MonoBehaviour
    {
        public bool showingWarning;
        public GameObject warning;

        public GameObject mainReticle;
        public ParticleSystem mainReticleParticles;
    }
}
