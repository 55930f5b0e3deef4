/*
 * Runs one shared popup with a title, body text and up to three buttons, each bound to a callback
 * the caller supplies. ShowInfo fills the texts, chooses which buttons appear and shows the popup
 * through the PopupHandler. Each button handler runs its callback and then closes the popup. In
 * no-close mode all three buttons are hidden and Close is ignored, so only ActuallyClose can
 * dismiss it.
 */
using System;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class InfoPopupUI : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it refers to whichever instance woke last.
        /// </summary>
        public static InfoPopupUI instance;
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI infoText;
        public PopupHandler disabler;
        private bool noCloseMode;

        public GameObject primaryButton;
        public GameObject secondaryButton;
        public GameObject tertiaryButton;
        public GameObject textBackground;
        public TextMeshProUGUI primaryButtonText;
        public TextMeshProUGUI secondaryButtonText;
        public TextMeshProUGUI tertiaryButtonText;

        /// <summary>
        /// Empty lambdas let the click handlers invoke these without a null check.
        /// </summary>
        private Action onPrimaryButtonClick = () => { };
        private Action onSecondaryButtonClick = () => { };
        private Action onTertiaryButtonClick = () => { };

        private void Awake()
        {
            instance = this;
        }

        void Start ()
        {
            // The popup starts hidden, with no callbacks bound, until ShowInfo is called.
            ActuallyClose();
        }
        
        public void ShowInfo(string info, string title, bool noClose = false, Action primary = null, string primaryText = null, Action secondary = null, string secondaryText = null, Action tertiary = null, string tertiaryText = null)
        {
            // The primary button shows whenever noClose is false, even with no callback; its label
            // then falls back to the localized "Ok" key.
            primaryButtonText.text = primaryText ?? ScriptLocalization.Get("Ok");
            secondaryButtonText.text = secondaryText;
            tertiaryButtonText.text = tertiaryText;
            
            infoText.text = info;
            titleText.text = title;
            noCloseMode = noClose;
            primaryButton.SetActive(!noCloseMode);
            secondaryButton.SetActive(!noCloseMode && secondary != null);
            tertiaryButton.SetActive(!noCloseMode && tertiary != null);

            // A null or empty info string hides the text background, leaving only the title and
            // buttons.
            textBackground.SetActive(!string.IsNullOrEmpty(info));

            onPrimaryButtonClick = () => { };
            onSecondaryButtonClick = () => { };
            onTertiaryButtonClick = () => { };
            if(primary != null)
            {
                // Callbacks from an earlier show are cleared above, so one click runs only the
                // callback given here.
                onPrimaryButtonClick += primary;
            }
            if(secondary != null)
            {
                onSecondaryButtonClick += secondary;
            }
            if(tertiary != null)
            {
                onTertiaryButtonClick += tertiary;
            }

            disabler.Show();
        }

        public void Close()
        {
            // In no-close mode this returns without hiding, so the popup stays up until
            // ActuallyClose or a button click.
            if (noCloseMode)
            {
                return;
            }
            ActuallyClose();
        }

        public void ActuallyClose()
        {
            disabler.Hide();
            onPrimaryButtonClick = () => { };
            onSecondaryButtonClick = () => { };
            onTertiaryButtonClick = () => { };
        }

        public void PrimaryButtonClick()
        {
            // The callback runs before the close, so a popup that the callback opens through
            // ShowInfo is hidden again by the ActuallyClose that follows.
            onPrimaryButtonClick();
            ActuallyClose();
        }

        public void SecondaryButtonClick()
        {
            onSecondaryButtonClick();
            ActuallyClose();
        }

        public void TertiaryButtonClick()
        {
            onTertiaryButtonClick();
            ActuallyClose();
        }
    }
}
