/*
 * A toggle that shows and sets the game's localization language. When enabled, it waits one frame
 * and then turns its Toggle on only if the current language code equals Language. It raises the
 * initialize flag while doing so, so the change callback this causes is ignored. When a user turns
 * the toggle on, it shows the loading screen, switches the language, reports it as a player
 * property and asks the game to restart.
 */
using System.Collections;
using I2.Loc;
using TiltingPoint;
using static TiltingPoint.PlayerProperties;
using UnityEngine;
using Toggle = UnityEngine.UI.Toggle;

namespace Dalvodor.Siege.Game
{
    public class LanguageSwitch : MonoBehaviour
    {
        public string Language;
        bool initialize;

        void OnEnable()
        {
            StartCoroutine(WaitAFrame());
        }

        IEnumerator WaitAFrame()
        {
            yield return null;
            initialize = true;
            if (string.Equals(LocalizationManager.CurrentLanguageCode, Language))
            {
                GetComponent<Toggle>().isOn = true;
            }
            else
            {
                GetComponent<Toggle>().isOn = false;
            }

            initialize = false;
        }

        public void LanguageToggleChange(bool on)
        {
            // Turn-offs, changes raised during the one-frame sync and picks of the language
            // already active all do nothing.
            if (on && !initialize && Language != LocalizationManager.CurrentLanguageCode)
            {
                SplashLoadingUI.instance.ShowInitialLoad(0);
                LocalizationManager.CurrentLanguageCode = Language;
                TiltingPointSDK.SetPlayerKnownProperty(KnownProperties.LanguageCode, Language);
                GameMaster.instance.TryARestart();
            }
        }
    }
}
