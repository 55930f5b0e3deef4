/*
 * Keeps a static registry of buttons so they can all be switched off together and later restored.
 * Each instance registers in Awake and leaves both lists in OnDestroy. DisableServerButtons turns
 * off only buttons that are currently interactable, records them and fires onUninteractible.
 * EnableServerButtons restores just the recorded buttons, fires onInteractible and clears the
 * record, so buttons disabled elsewhere stay off and a repeated disable adds no duplicates.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace Dalvodor.Siege.Game
{
    [RequireComponent(typeof(Button))]
    public class ButtonLimiter : MonoBehaviour
    {
        Button myButton;
        public static List<ButtonLimiter> buttonCollection = new List<ButtonLimiter>();
        public static List<ButtonLimiter> disabledButtons = new List<ButtonLimiter>();
        
        public Action onInteractible;
        public Action onUninteractible;

        void Awake()
        {
            myButton = GetComponent<Button>();

            buttonCollection.Add(this);
        }

        void OnDestroy()
        {
            buttonCollection.Remove(this);
            // Removing it from the disabled list keeps EnableServerButtons from touching a
            // destroyed button.
            disabledButtons.Remove(this);
        }

        public static void DisableServerButtons(string reason)
        {
            for (int i = 0; i < buttonCollection.Count; ++i)
            {
                var limiter = buttonCollection[i];

                if (limiter.myButton.interactable)
                {
                    limiter.myButton.interactable = false;

                    if (limiter.onUninteractible != null)
                    {
                        limiter.onUninteractible();
                    }

                    disabledButtons.Add(limiter);
                }
            }
        }

        public static void EnableServerButtons()
        {
            for (int i = 0; i < disabledButtons.Count; ++i)
            {
                var limiter = disabledButtons[i];
                limiter.myButton.interactable = true;

                if (limiter.onInteractible != null)
                {
                    limiter.onInteractible();
                }
            }

            disabledButtons.Clear();
        }
    }
}
