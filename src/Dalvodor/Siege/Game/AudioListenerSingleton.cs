/*
 * Exposes the last-awakened instance statically; AudioManager measures 3D sound distances from its
 * position.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class AudioListenerSingleton : MonoBehaviour
    {
        public static AudioListenerSingleton instance;
        
        void Awake()
        {
            instance = this;
        }
    }
}
