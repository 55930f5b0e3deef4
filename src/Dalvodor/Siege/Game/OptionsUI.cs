/*
 * Options screen controller. It loads the saved audio and quality settings into its controls and,
 * when they change, writes them back to PlayerPrefs and applies them to the audio and quality
 * systems. It also runs the Facebook connect button, a device-link popup, a support mail link with
 * its unread badge, and the credits and legal links. Awake sets the static instance, and Show
 * stores the coordinator that the credits button uses later. Start waits for SocialManager before
 * it subscribes to the connectivity callbacks, and OnDestroy removes that subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;
using TMPro;
using DG.Tweening;
using Facebook.Unity;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class OptionsUI : MonoBehaviour
	{
		/// <summary>
		/// Each Awake overwrites this, so it points at the most recently awakened screen.
		/// </summary>
		public static OptionsUI instance;

		public PopupHandler disabler;
		/// <summary>
		/// Only Show sets this, and it stays null until then, so OnCreditsPress needs Show to have
		/// run first.
		/// </summary>
		private PlayerModelCoordinator pmc;

		public Slider sfxSlider;
		public Slider musicSlider;
		public Toggle lowQualityToggle;

		public GameObject deviceLinkPopup;
		public GameObject initialOptions;
		public GameObject oldDeviceLinkSection;
		public GameObject newDeviceLinkSection;
		public GameObject errorSection;
		public TextMeshProUGUI deviceLinkDisplay;
		public InputField deviceLinkInput;
		public TextMeshProUGUI facebookButtonText;
		public TextMeshProUGUI supportBadgeText;

		public ToggleGroup langToggles;
		public GameObject supportBadge;
		public RectTransform pageContainer;
		public GameObject facebookButton;
		public GameObject creditsButton;
		/// <summary>
		/// SupportClick ignores presses until Time.time reaches this value; the starting value of 0
		/// lets the first press through.
		/// </summary>
		private float supportButtonLockUntil = 0f;

		/// <summary>
		/// The open animation that is running, kept so the next PlayOpenTween can kill it.
		/// </summary>
		Sequence openSequence;

		void Awake()
		{
			instance = this;

			this.sfxSlider.value = PlayerPrefs.GetFloat("sfxVolume", 1.0f);
			this.musicSlider.value = PlayerPrefs.GetFloat("musicVolume", 1.0f);
			// Quality level 0 means low quality, so the toggle is on only when 0 is stored; with
			// no stored value the default of 1 leaves it off.
			this.lowQualityToggle.isOn = (PlayerPrefs.GetInt("QualityLevel", 1) == 0);

			//turn off all language options and wait for setup
			langToggles.SetAllTogglesOff();

		}

		public void RefreshUI()
		{
			// The button is hidden only when SocialManager exists and says not to show Facebook;
			// when there is no SocialManager yet, the label is still set from FB.IsLoggedIn.
			if (SocialManager.instance && !SocialManager.instance.shouldDisplayFacebook)
			{
				facebookButton.SetActive(false);
			}
			else
			{
				facebookButtonText.text = ScriptLocalization.Get (FB.IsLoggedIn ? "DisconnectFacebook" : "ConnectToFacebook");
			}
		}

		IEnumerator Start()
		{
			// Polls once per frame until SocialManager has set its instance, because it may be
			// created after this screen.
			while (SocialManager.instance == null)
			{
				yield return null;
			}

			SocialManager.instance.connectivityCallbacks += SetFacebookConnectionState;
			// Applies the current login state once, so the label is right even before any callback
			// fires.
			SetFacebookConnectionState (FB.IsLoggedIn);
		}

		void OnDestroy()
		{
			if (SocialManager.instance != null)
			{
				// Unsubscribes so SocialManager does not keep calling back into a destroyed
				// screen.
				SocialManager.instance.connectivityCallbacks -= SetFacebookConnectionState;
			}
		}

		public void Show(PlayerModelCoordinator coordinator)
		{
			this.pmc = coordinator;
			this.disabler.Show();
			PlayOpenTween ();
		}

		public void Hide()
		{
			this.disabler.Hide();
		}

		public void PlayOpenTween()
		{
			if (openSequence != null)
			{
				// Killing the old sequence stops repeated Show calls from running two scale tweens
				// on the same container.
				openSequence.Kill();
				openSequence = null;
			}

			openSequence = DOTween.Sequence();

			// Starts at 85% size and scales to full size over 0.25 s; the OutBack ease overshoots
			// a little past 1 before it settles.
			pageContainer.localScale = Vector3.one * .85f;


			var openScaleTween = pageContainer.DOScale(1f,.25f).SetEase(Ease.OutBack);

			openSequence.Join(openScaleTween);

			openSequence.Play ();
		}

		public void OnSXFVolumeChange()
		{
			// The value is saved and pushed to AudioManager on every slider change, then
			// RefreshSFXVol applies it.
			PlayerPrefs.SetFloat ("sfxVolume", this.sfxSlider.value);
			AudioManager.instance.sfxVolume = this.sfxSlider.value;
			AudioManager.instance.RefreshSFXVol();
			if (Time.time > 2f) // Avoid playing the sound when the options menu is initializing
				AudioManager.instance.PlayUISound ("Select_Button", false);
		}

		public void OnMusicVolumeChange()
		{
			PlayerPrefs.SetFloat("musicVolume", this.musicSlider.value);
			AudioManager.instance.musicVolume = this.musicSlider.value;
			AudioManager.instance.RefreshMusicVol();
		}

		public void OnQualityChanged()
		{
			StartCoroutine(QualityChangeFrameWait());
		}

		IEnumerator QualityChangeFrameWait() {
			// When the toggle is on, 0 (low) is stored; when it is off, 1 is stored. The level and
			// frame rate are then read back from the stored value: on gives level 0 at 30 fps, off
			// gives level 1 at 60 fps.
			PlayerPrefs.SetInt("QualityLevel", (this.lowQualityToggle.isOn ? 0 : 1));
			QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("QualityLevel", 1), true);

			Application.targetFrameRate = (PlayerPrefs.GetInt("QualityLevel", 1) == 1 ? 60 : 30);

			// Documented Unity behavior: SetQualitySettings does not take effect until the next Update() or LateUpdate()
			yield return null;
		}
			
		/// <summary>
		/// Opens the popup at its first step; after this method and after each section handler
		/// below, exactly one of the four sections is active.
		/// </summary>
		public void ShowDeviceLinkOptions() {
			deviceLinkPopup.SetActive(true);
			initialOptions.SetActive(true);
			oldDeviceLinkSection.SetActive(false);
			newDeviceLinkSection.SetActive(false);
			errorSection.SetActive(false);
		}

		public void HideDeviceLinkOptions() {
			deviceLinkPopup.SetActive(false);
		}

		public void OldDeviceClick() {
			// This method only sends the request and changes no section itself;
			// GotDeviceLinkString and GotDeviceLinkError are the methods that switch the popup to
			// a result.
			new GenerateDeviceLinkWebRequest().Send();
		}

		public void NewDeviceClick() {
			initialOptions.SetActive(false);
			oldDeviceLinkSection.SetActive(false);
			newDeviceLinkSection.SetActive(true);
			errorSection.SetActive(false);
		}

		public void GotDeviceLinkString(string deviceLinkString) {
			initialOptions.SetActive(false);
			oldDeviceLinkSection.SetActive(true);
			newDeviceLinkSection.SetActive(false);
			errorSection.SetActive(false);

			deviceLinkDisplay.text = deviceLinkString;
		}

		public void GotDeviceLinkError() {
			initialOptions.SetActive(false);
			oldDeviceLinkSection.SetActive(false);
			newDeviceLinkSection.SetActive(false);
			errorSection.SetActive(true);
		}

		public void EnterDeviceLinkString() {
			// Sends whatever text was typed, including an empty string, with no check at this
			// point.
			new LinkDeviceWebRequest().Send(deviceLinkInput.text);
		}

		public void FacebookClick()
		{
			// The action is chosen from FB.IsLoggedIn at the moment of the click; the label is
			// updated separately through SetFacebookConnectionState.
			if (FB.IsLoggedIn)
			{
				SocialManager.instance.CallFBLogout();
			}
			else
			{
				SocialManager.instance.CallFBLogin();
			}
		}

		public void SetFacebookConnectionState (bool isConnected)
		{
			facebookButtonText.text = ScriptLocalization.Get (isConnected ? "DisconnectFacebook" : "ConnectToFacebook");
		}

		public void SupportClick()
		{
			// Ignores presses within one second of the last accepted one. For example, presses at
			// 5.0 s and 5.4 s open one mail, and a press at 6.1 s opens another.
			if (Time.time < supportButtonLockUntil) {
				return;
			}
			Debug.Log ("Click!");
			supportButtonLockUntil = Time.time + 1f;
			SendEmail ();
		}
		private void SendEmail()
		{
			Player player = GameMaster.instance.pmc.player;
			string supportEmail = GameMaster.instance.MetaRuleset.askReviewRuleset.supportEmail;
			// Subject and body are escaped separately, so spaces, parentheses and the body's
			// newlines survive inside the mailto query.
			string subject = MyEscapeURL("Customer Support Request From: " + player.DisplayName + " (" + player.PlayerIDHash + ")");
			string body = MyEscapeURL("Player: " + player.DisplayName + " (" + player.PlayerIDHash + ") \n--------------------------------------------------\nPlease describe your issue...\n\n");
			Application.OpenURL("mailto:" + supportEmail + "?subject=" + subject + "&body=" + body);
		}

		// NOTE:  The Unity EscapeURL function encodes spaces as "+", which mail clients don't decode.
		// This version replaces them with "%20".
		string MyEscapeURL (string url)
		{
			return WWW.EscapeURL(url).Replace("+", "%20");
		}

		public void UpdateSupportBadge(int count) {
			Debug.Log("UpdateSupportBadge count = " + count);
			StartCoroutine(UpdateSupportBadgeProcess(count));
		}

		IEnumerator UpdateSupportBadgeProcess(int count) {

			// Waits for each reference in turn, polling once per frame, so a call that arrives
			// before the UI is wired still takes effect; the text is set before the badge object
			// is awaited.
			while (supportBadgeText == null) {
				yield return null;
			}

			supportBadgeText.text = count + "";

			while (supportBadge == null) {
				yield return null;
			}

			// A count of zero or less hides the badge.
			supportBadge.SetActive(count > 0);

			while (GameMaster.instance == null || GameMaster.instance.pmc == null) {
				yield return null;
			}


			// The battle screen's notification is set last, once every link from GameMaster down
			// to battleScreen exists.
			while (GameMaster.instance.pmc.mainMenu == null || GameMaster.instance.pmc.mainMenu.battleScreen == null) {
				yield return null;
			}

			GameMaster.instance.pmc.mainMenu.battleScreen.SetSupportNotifiction(count > 0);
		}

		public void OnCreditsPress() {
			pmc.mainMenu.creditsUI.Enable();
		}
			
		public void OnPrivacyPolicyPress() {
			Application.OpenURL("https://publisher.example/a/siege-titan-wars/?p=web&s=legal&f=privacy-policy&l=en");
		}

		public void OnTermsConditionsPress() {
			Application.OpenURL("https://publisher.example/a/siege-titan-wars/?p=web&s=legal&f=terms-of-service&l=en");
		}
	}
}
