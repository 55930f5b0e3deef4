/*
 * Turns pointer input on a donate button into donation presses. A press followed by a release
 * sends one press. Holding for longer than holdDelay seconds of unscaled time makes Update call
 * DonatePress every frame, as long as the pointer stays down and donation buttons are active.
 * Moving the pointer off the button cancels the press, so the later release sends nothing.
 */
using I2.Loc;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class DonateButtonUI : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerExitHandler
    {
        public DonationRequestMessageUI donationUI;
        private bool pointerDown = false;
        /// <summary>
        /// This large value keeps the hold test false until a real press records its time.
        /// </summary>
        float lastPress = 10000000f;
        float holdDelay = 1f;

        public void OnPointerDown(PointerEventData e)
        {
            pointerDown = true;
            lastPress = Time.unscaledTime;
        }

        public void OnPointer()
        {
            // For example, a press at 5.0 s with holdDelay 1 starts repeating after 6.0 s, once
            // per frame.
            if (lastPress + holdDelay < Time.unscaledTime && DonationRequestMessageUI.DonationButtonsActive)
            {
                donationUI.DonatePress();
            }
        }

        public void OnPointerUp(PointerEventData e)
        {
            if(!pointerDown)
            {
                return;
            }
            // The release sends one more press even after hold-repeats, and it then resets the
            // timer to the large value.
            donationUI.DonatePress();
            lastPress = 10000000f;
            pointerDown = false;
        }

        public void OnPointerExit(PointerEventData e)
        {
            pointerDown = false;
        }

        void Update()
        {
            if(pointerDown)
            {
                OnPointer();
            }
        }
    }
}
