/*
 * Forwards the WingFlap animation event to the assigned unit visualizer.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class DragonlingAnimationEventHandler : MonoBehaviour
    {
        public UnitVisualizer unitViz;

        public void WingFlap()
        {
            unitViz.WingFlap();
        }
    }
}
