/*
 * Shows the sign-in state held by SocialManager on a sign-in toggle and an achievements button,
 * inside a panel opened and closed through a PopupHandler. The display changes only when
 * SetGPGConnectionState is called.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using System.Collections;
using TMPro;

namespace Dalvodor.Siege.Game {
 
	public class GPGSUI : MonoBehaviour {
		
		public static GPGSUI instance;
		
		public PopupHandler disabler;
		public Color gpSignedInColor, gpSignedOutColor, gpAchSignedOutColor, gpAchSignedInColor;
		public Image gpButtonSprite, gpAchievementsButtonSprite;
		public TextMeshProUGUI gpButtonText;
		public Button GPGSAchievementsButton;
		
		void Awake() {
			instance = this;
		}
		
		/// <summary>
		/// Runs as a coroutine that waits a frame at a time until SocialManager exists, so it works
		/// whichever object is created first.
		/// </summary>
		IEnumerator Start() {
			while(SocialManager.instance == null) {
				yield return null;
			}
			SetGPGConnectionState(SocialManager.instance.sociallyAuthenticated);
		}

		public void Show() {
			disabler.Show();
		}

		public void Hide() {
			disabler.Hide();
		}
		
		public void SetGPGConnectionState(bool isConnected) {
			gpButtonSprite.color = (isConnected) ? gpSignedInColor : gpSignedOutColor;
			gpButtonText.text = (isConnected) ? ScriptLocalization.Get("Connected") : ScriptLocalization.Get("Disconnected");
			GPGSAchievementsButton.interactable = isConnected;
			gpAchievementsButtonSprite.color = (isConnected) ? gpAchSignedInColor : gpAchSignedOutColor;
		}
		
		public void OnGPGButtonPress() {
			// Pressing toggles the state: signing out when authenticated, otherwise starting
			// authentication.
			if(SocialManager.instance.sociallyAuthenticated) {
				SocialManager.instance.LogOutSocial();
			} else {
				SocialManager.instance.DoSocialAuthentication();
			}
		}
		
		public void OnGPAchievementsButtonClick() {
			// Checks again because the button's interactable flag is only refreshed by
			// SetGPGConnectionState.
			if(SocialManager.instance.sociallyAuthenticated) {
				SocialManager.instance.ShowAchievementsUI();
			}
		}		
		
	}
}
