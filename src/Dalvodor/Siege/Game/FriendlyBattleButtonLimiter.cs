/*
 * Greys out a set of images on every live instance at once while a friendly battle search runs.
 * Awake registers each instance in a shared static list and OnDestroy removes it. The static start
 * and stop calls walk that list and call SetDisabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {

    public class FriendlyBattleButtonLimiter : MonoBehaviour {
        public Image[] greyscaleOnDisable;
        /// <summary>
        /// Shared by all instances, so a destroyed object leaves the list only through OnDestroy.
        /// </summary>
        public static List<FriendlyBattleButtonLimiter> buttonCollection = new List<FriendlyBattleButtonLimiter>();

        void Awake() {
            buttonCollection.Add(this);
        }
        private void OnDestroy() {
            buttonCollection.Remove(this);
        }
        public void SetDisabled(bool isDisabled) {
            foreach(var image in greyscaleOnDisable) {
                if(image != null) {
                    // Null restores the image's default material; the grayscale material comes
                    // from the shared SpriteManager instance.
                    image.material = isDisabled ? SpriteManager.instance.grayscaleMat : null;
                }
            }
        }

        public static void OnStartFriendlyBattleSearching() {
            foreach(var button in buttonCollection) {
                button.SetDisabled(true);
            }
        }
        public static void OnStopFriendlyBattleSearching() {
            foreach(var button in buttonCollection) {
                button.SetDisabled(false);
            }
        }

    }
}
