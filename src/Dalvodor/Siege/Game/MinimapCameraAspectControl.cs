using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class MinimapCameraAspectControl : MonoBehaviour
    {
        public float invertedAspectRatio = 7f;
        // Start is called before the first frame update
        void Start()
        {
            Camera camera = this.GetComponent<Camera>();
            // A height-to-width ratio of 7 gives an aspect of 1/7, for example 120 by 840.
            camera.aspect = 1f / invertedAspectRatio; // x120 / y840

        }
    }
}
