/*
 * Base camera component that holds a camera reference and declares empty virtual hooks for player
 * assignment and shaking.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class BaseCameraControl : MonoBehaviour
    {
        public Camera theCamera;

        public virtual void AssignPlayerIndex(int playerIndex) { }
        public virtual void PlayShake(float duration = 0.5f, float speed = 1, float magnitude = 0.1f) { }
    }
}
