/*
 * Hands an inspector-set clip array to AudioManager's shared name-to-clip dictionary.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class AddClipsToAudioManager : MonoBehaviour
    {
        public AudioIndex[] clips;

        public void AddClips()
        {
            AudioManager.instance.AddClipsToDictionary(clips);
        }
    }

}
