/*
 * Adds one sound to the base visualizer: the retract clip, played through the unit's audio source
 * by the shared audio manager.
 */
namespace Dalvodor.Siege.Game
{
    using UnityEngine;

    public class TrebuchetUnitVisualizer : UnitVisualizer
    {
        public AudioClip retractClip;

        public void PlayRetractAudioClip()
        {
            AudioManager.instance.Play3DAudio(audioSource, retractClip);
        }
    }
}
