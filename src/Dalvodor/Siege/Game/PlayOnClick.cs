/*
 * Plays the named UI clip through AudioManager.instance, doing nothing when no instance exists.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game {
    public class PlayOnClick : MonoBehaviour {
        public string audioClipName;

        public void PlaySound() {
			if (AudioManager.instance != null)
				AudioManager.instance.PlayUISound(audioClipName);
        }
    }
}
