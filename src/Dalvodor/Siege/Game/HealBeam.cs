/*
 * Plain data for one heal beam: an active flag, the time since activation, the line renderer, and
 * the target unit and transform.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    class HealBeam
    {
        public bool active = false;
        public float timeSinceActivation = 0f;

        public LineRenderer line;

        public Unit targetUnit;
        public Transform targetTransform;
    }
}
