/*
 * Runs the name entry screen. Initialize stores the player model coordinator and shows the
 * blocking disabler. The login button checks the name length and forwards the name to that
 * coordinator. The result comes back through PlayerNameAccepted, which hides the disabler, or
 * PlayerNameRejected, which shows a localized error.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game {
    public class LoginUI : MonoBehaviour {
        public static LoginUI instance;

        public InputField usernameField;
        public Button loginButton;

        public string defaultUsername;
        public TextMeshProUGUI errorText;

        private PlayerModelCoordinator pmc;
        public GameObject disabler;

        private void Awake() {
            // The first instance wins; a later one returns before clearing its own error text.
            if(instance != null) return;
            instance = this;

            errorText.text = string.Empty;
        }

        public void Initialize(PlayerModelCoordinator playermodelCoordinator) {
            pmc = playermodelCoordinator;
            Show();
        }

        private void Start() {
            // PlayerPrefs returns an empty string when no Username is stored.
            usernameField.text = PlayerPrefs.GetString("Username");
        }

        private void Show() {
            disabler.SetActive(true);
        }

        public void OnLoginButtonClick() {
            string username = usernameField.text;
            // The allowed length is 3 to 16 characters inclusive, so "ab" fails. pmc is set only
            // in Initialize, so that must run first.
            if(username.Length < 3 || username.Length > 16) {
                errorText.text = I2.Loc.ScriptLocalization.Get("NameLengthIssue");
                return;
            }
            errorText.text = string.Empty;

            pmc.SetPlayerName(username);
        }

        public void PlayerNameAccepted() {
            if(TutorialUI.instance != null) TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.PlayerLogin);
            disabler.SetActive(false);
        }

        public void PlayerNameRejected(string errorCode) {
            // errorCode is used directly as the localization key.
            errorText.text = I2.Loc.ScriptLocalization.Get(errorCode);
        }

        public void ValueChanged() {
            string str = usernameField.text;
            // Strips line breaks as the text changes and clears any error shown.
            str = str.Replace("\n", string.Empty);
            str = str.Replace("\r", string.Empty);
            usernameField.text = str;
            errorText.text = string.Empty;
        }
    }
}
