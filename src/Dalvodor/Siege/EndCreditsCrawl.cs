/*
 * Scrolls a credits panel upward inside a popup and hides the popup once the text has passed.
 * Enable must run first: it caches the transforms, shows the popup, resets the crawl to y 0 and
 * starts the exit delay that ExitCredits checks. Update moves the panel only while the popup
 * reports it is displayed.
 */
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Dalvodor.Siege {
    public class EndCreditsCrawl : MonoBehaviour {
        public float disallowExitForSeconds = 3;
        public float Speed = 1;
        public PopupHandler disabler;
        private RectTransform t;
        public RectTransform container;
        public RectTransform Bottom;
        private Vector3 lastgoodpos;
        private float allowExitTime;
        RectTransform parentTrans;

        public void Enable() {
            t = GetComponent<RectTransform>();
            parentTrans = (RectTransform)t.parent.GetComponent<RectTransform>();
            disabler.Show();
            // With disallowExitForSeconds 3 and Enable called at Time.time 10, ExitCredits does
            // nothing until Time.time passes 13.
            allowExitTime = Time.time + disallowExitForSeconds;
            t.localPosition = new Vector3(t.localPosition.x, 0, t.localPosition.z);
            lastgoodpos = t.localPosition;
        }
        // Update is called once per frame
        void Update() {
            if (!disabler.IsDisplayed)
                return;
            // Movement continues only while Bottom's world y is below the screen height in pixels;
            // past that point the panel is held at the last position reached before it.
            if (Bottom.position.y < Screen.height) {
                t.localPosition += new Vector3(0, Speed * Time.deltaTime, 0);
                lastgoodpos = t.localPosition;
            }
            else {
                t.localPosition = lastgoodpos;
            }

            // Once the panel has risen past the content height plus the parent's height, this runs
            // every frame, so the popup hides as soon as the exit delay ends.
            if (t.anchoredPosition.y > container.rect.height + parentTrans.rect.height) {
                ExitCredits();
            }
        }

        public void ExitCredits() {
            if (Time.time > allowExitTime) {
                disabler.Hide();
            }
        }

    }
}
