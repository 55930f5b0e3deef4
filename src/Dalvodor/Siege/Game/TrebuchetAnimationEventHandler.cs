/*
 * Passes a Retract call to the assigned trebuchet visualizer, which plays its retract sound.
 */
namespace Dalvodor.Siege.Game {
    using UnityEngine;

    public class TrebuchetAnimationEventHandler : MonoBehaviour {
        public TrebuchetUnitVisualizer unitViz;

        public void Retract() {
            unitViz.PlayRetractAudioClip();
        }
    }
}
