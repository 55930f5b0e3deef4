/*
 * Authenticates the device with the server and drives the next step of startup from the result.
 * Send posts device identifiers, platform, build, language, region and the last known session
 * token. The response sets the coordinator's login state, which selects an already-logged-in
 * alert, a ban alert, or continuing to load the meta ruleset with the login payload. The returned
 * session token is stored in PlayerPrefs on every response so the next authentication can send it.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using BestHTTP;
using TiltingPoint;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
	public class LoginWebRequest : QueuedWebAPIRequest
	{
		public LoginWebRequest() : base() {}

		public void Send(string deviceID, string platform, string build)
		{
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			
			request = CreateNewRequest(serverPaths.APIUrl + "authenticate", 
                                       HTTPMethods.Post, 
				                       onRequestFinished,
                                       5d, 20d);
			
			AddPostData(request, "deviceID", deviceID);
			AddPostData(request, "platform", platform);
			AddPostData(request, "build", build);
			AddPostData(request, "osVersion", SystemInfo.operatingSystem);

            // These device identifiers can be null. Substituting empty strings keeps every form
            // field present.
            AddPostData(request, "gaid", TPDeviceInfo.Gaid ?? string.Empty);
            AddPostData(request, "AndroidId", TPDeviceInfo.AndroidId ?? string.Empty);
            AddPostData(request, "idfa", TPDeviceInfo.Idfa ?? string.Empty);
            AddPostData(request, "idfv", TPDeviceInfo.Idfv ?? string.Empty);
			
			AddPostData(request, "deviceModel", SystemInfo.deviceModel);
			AddPostData(request, "language", LocalizationManager.CurrentLanguageCode);
			// Reads the key that onRequestFinished writes. It falls back to an empty string when
			// no earlier login stored a token.
			AddPostData(request, "lastKnownSessionToken", PlayerPrefs.GetString("lastKnownSessionToken", string.Empty));
			AddPostData(request, "buildRegion", "global");

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			LoginPayload loginPayload = JsonConvert.DeserializeObject<LoginPayload>(resp.DataAsText);

			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			// Stored before LoginResult is checked, so it is saved for AlreadyLoggedIn and Banned
			// results too.
			PlayerPrefs.SetString("lastKnownSessionToken", loginPayload.sessionToken);
			
			Player sessionPlayer = loginPayload.Player;

            GameMaster.CurrentEmoteSet = loginPayload.currentEmoteSet;
			
			// Only the strings "AlreadyLoggedIn" and "Banned" block the login. Any other
			// LoginResult counts as a normal login.
			if (loginPayload.LoginResult == "AlreadyLoggedIn")
			{
				pmc.loginState = LoginState.LoggedInDifferentDevice;
			}
			else if (loginPayload.LoginResult == "Banned")
			{
                pmc.loginState = LoginState.Banned;
                pmc.banDays = loginPayload.banDays;
			}
			else
			{
				// Only a normal login copies the clan and session token into the coordinator and
				// sets SDK player properties. Later requests build their URLs from
				// pmc.sessionToken.
				pmc.loginState = LoginState.LoggedIn;
				pmc.playerClan = loginPayload.playerClan;
				pmc.sessionToken = loginPayload.sessionToken;
				TiltingPointSDK.Instance.SetPlayerID(sessionPlayer.PublicProfileID, true);
				
				// Country is reported only when the code is non-null. VictoryPoints is sent as its
				// string form.
				if (sessionPlayer.Info.CountryCode != null)
				{
					TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.Country
						                                       ,sessionPlayer.Info.CountryCode);
				}
				
				TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.InGameName
					                                       ,sessionPlayer.DisplayName);
				TiltingPointSDK.SetPlayerCustomProperty("player_ranking_global"
					                                       ,sessionPlayer.PlayerProgress.VictoryPoints.ToString());
			}
			
			// Runs before the state switch, so the splash progress also shows for blocked logins.
			SplashLoadingUI.instance.ShowInitialLoad (0.35f);
			
			// Both blocked states return early. The ruleset request at the end therefore runs only
			// for LoggedIn.
			switch (pmc.loginState)
			{
			    case LoginState.LoggedInDifferentDevice:
				    TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("AlreadyLoggedInTitle"), 
					                                             ScriptLocalization.Get("AlreadyLoggedIn"), 
					                                             ScriptLocalization.Get("TryAgain"), 
					                                             GameMaster.instance.TryARestart);
				    return;
			    case LoginState.Banned:
                        string banMessage = string.Format(ScriptLocalization.Get("BanTempText"), pmc.banDays, "https://support.example/a/game/?p=web");

					    // A banDays of -1 swaps in the permanent-ban text. Any other value fills
					    // the day count in the temporary text, so 3 gives a three-day message.
					    if (pmc.banDays == -1)
					    {
						    banMessage = string.Format(ScriptLocalization.Get("BanPermText"), "https://support.example/a/game/?p=web");
					    }

					    TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("BanTitle"), 
																banMessage, 
																ScriptLocalization.Get("Ok"), 
																pmc.QuitAppBanned);
				    return;
			}
			
			// The whole login payload is passed on, so the next startup step can still read it
			// after this callback ends.
			CurrentMetaRulesetWebRequest rulesetRequest = new CurrentMetaRulesetWebRequest(loginPayload);
			rulesetRequest.Send();
		}
	}
}
