// Stand-in for SRF (the SRDebugger framework's helpers): the DestroyChildren extension.
using UnityEngine;

namespace SRF
{
    public static class SRFTransformExtensions
    {
        /// <summary>
        /// Destroys the game object of every child of the transform.
        /// </summary>
        public static void DestroyChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
                Object.Destroy(transform.GetChild(i).gameObject);
        }
    }
}
