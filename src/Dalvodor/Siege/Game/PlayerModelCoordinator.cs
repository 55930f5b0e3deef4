/*
 * Keeps the signed-in player's data on the client and connects it to the UI, the analytics SDK and
 * clan chat. Login sends a login request and waits for the splash, both rulesets and the player
 * before loading the menu scene. StartUIFactory then builds the tutorial, main menu and gameplay
 * UIs, opens clan chat and resumes any pending battle. Each later server update goes through
 * RefreshRemotePlayer, which compares the old player with the new one to decide which analytics
 * properties and UI refreshes to send. Clan chat uses one ClanChatConnector: Update pumps it every
 * frame, and every received message goes through HandleSiegeMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.UI;
using DG.Tweening;
using Facebook.Unity;
using I2.Loc;
using TiltingPoint;
using UnityEngine.Purchasing;
namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Lives on a scene object so it can run coroutines and get Update and OnDestroy calls. Most
	/// game actions are sent as web requests here, and the results come back through the public
	/// callbacks.
	/// </summary>
	public class PlayerModelCoordinator : MonoBehaviour, IClanChatEventHandler
    {
		public DemoPlayerModelProvider playerModelProvider;
		public UIFactory uiFactory;
		/// <summary>
		/// Battle to rejoin after login, set by AutoJoinBattle and read once the UIs exist in
		/// StartUIFactory.
		/// </summary>
		string activeBattleToken;
		public bool isReJoiningBattle;
		/// <summary>
		/// Created on first use by ConnectClanChat or GotClanChatToken, and released in OnDestroy.
		/// </summary>
		ClanChatConnector clanChat;
		/// <summary>
		/// Snapshot taken at the start of RefreshRemotePlayer so the new player can be compared
		/// with it.
		/// </summary>
		public Player prevPlayer {get; set;}
		public Player player {get; set;}
		public Clan playerClan {get; set;}
		public MainMenuUI mainMenu {get;set;}
		public GameplayUI gameplayUI {get;set;}
		public TutorialUI tutorialUI {get;set;}
		public SiegeCameraControl siegeCameraControl {get;set;}
		public LoginState loginState { get; set; }
		public int banDays { get; set; }
		public string sessionToken { get; set; }
        /// <summary>
        /// Set when a swap request is sent and cleared by the next RefreshRemotePlayer that gets a
        /// non-null player.
        /// </summary>
        public bool SwapCardOutstanding { get; set; }

		/// <summary>
		/// Cache for GetPrefString, so each card's PlayerPrefs key string is built only once.
		/// </summary>
		Dictionary<CardId, string> cardPrefKeys = new Dictionary<CardId, string>();
		void OnDestroy ()
        {
			// Tears down the chat connector when this object is destroyed, so it no longer runs
			// after its owner is gone.
			if(clanChat != null)
            {
				clanChat.Destroy();
				clanChat = null;
			}
		}
		public void BuildUI() {

			// Runs as a coroutine because StartUIFactory waits across frames for the factory,
			// scene loading, the name choice and the store prices.
			StartCoroutine (StartUIFactory ());
		}
        public void Login()
        {
            Debug.Log("Starting login request " + Time.realtimeSinceStartup);
            // Sends the device identity, platform and game version. The player arrives later
            // through GotRemotePlayer, which the coroutine below waits for.
            new LoginWebRequest().Send(GameMaster.DeviceIdentifier(), GameMaster.GetPlatform(), GameMaster.instance.GameVersion);
            StartCoroutine(WaitForSplashThenLoadThings());
        }
        //called be LoginWebRequest
        public void GotRemotePlayer(Player p)
        {
            Debug.Log("Got remote player " + Time.realtimeSinceStartup);
            player = p;
            // Moves the splash loading bar to its halfway point once the player data has arrived.
            SplashLoadingUI.instance.ShowInitialLoad(.5f);
            // The full set of custom properties is sent only once per install. A PlayerPrefs flag
            // records that it was done, and later changes go through RefreshRemotePlayer.
            if (PlayerPrefs.GetInt("HasSetSwrveProperties", 0) == 0)
            {
                TiltingPointSDK.SetPlayerCustomProperties(new Dictionary<string, string>
                {
                    {"hc_balance", player.PlayerProgress.Gems.ToString()},
                    {"sc_balance", player.PlayerProgress.Gold.ToString()},
                    {"max_level_reached", (player.DisplayLevel()).ToString()},
                    {"current_tier", (player.DisplayTier()).ToString()},
                    {"total_vp", player.PlayerProgress.VictoryPoints.ToString()},
                    {"highest_card_level", (player.PlayerProgress.HighestCardLevel() + 1).ToString()},
                    {"consecutive_wins", player.Stats.CurrentWinStreak.ToString()},
                    {"consecutive_draws", player.Stats.CurrentDrawStreak.ToString()},
                    {"consecutive_losses", player.Stats.CurrentLossStreak.ToString()},
                    {"consecutive_non_wins", player.Stats.CurrentNonWinStreak.ToString()}
                });
                PlayerPrefs.SetInt("HasSetSwrveProperties", 1);
            }

            // The language is re-sent only when the SDK has no value for it or holds a different
            // code, which avoids repeat calls on every login.
            if (!TiltingPointSDK.PlayerProperties.knownProperties.ContainsKey(PlayerProperties.KnownProperties.LanguageCode) ||
                TiltingPointSDK.PlayerProperties.knownProperties[PlayerProperties.KnownProperties.LanguageCode] != LocalizationManager.CurrentLanguageCode) 
            {
                TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.LanguageCode, LocalizationManager.CurrentLanguageCode);
			}

            // These checks are to try and catch situations where the swrve social authentication isnt fully complete
            if (!TiltingPointSDK.PlayerProperties.knownProperties.ContainsKey(PlayerProperties.KnownProperties.InGameName) ||
                TiltingPointSDK.PlayerProperties.knownProperties[PlayerProperties.KnownProperties.InGameName] != p.DisplayName)
            {
                TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.InGameName, player.DisplayName);
            }

            // Social IDs are sent only when the player has linked that account, and only when the
            // SDK's stored value differs.
            if (!string.IsNullOrEmpty(p.Identities.FacebookID))
            {
                if (!TiltingPointSDK.PlayerProperties.knownProperties.ContainsKey(PlayerProperties.KnownProperties.FacebookId) || 
                    TiltingPointSDK.PlayerProperties.knownProperties[PlayerProperties.KnownProperties.FacebookId] != p.Identities.FacebookID) 
                {
                    TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.FacebookId, player.Identities.FacebookID);
                }
            }

            if (!string.IsNullOrEmpty(p.Identities.GooglePlayID))
            {
                if (!TiltingPointSDK.PlayerProperties.knownProperties.ContainsKey(PlayerProperties.KnownProperties.GoogleplayId) ||
                    TiltingPointSDK.PlayerProperties.knownProperties[PlayerProperties.KnownProperties.GoogleplayId] != p.Identities.GooglePlayID)
                {
                    TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.GoogleplayId, player.Identities.GooglePlayID);
                }
            }
        }
        IEnumerator WaitForSplashThenLoadThings()
        {
            if (SplashAnimation.instance != null)
            {
                // Waits for the splash animation to finish first, so the menu scene never loads
                // over it.
                while(SplashAnimation.instance.IsAnimating) { yield return null;}
            }
            // The player field is set by GotRemotePlayer. Both rulesets come from GameMaster. All
            // three must exist before FinishLoadingMenuScene.
            while (GameMaster.instance.MetaRuleset == null || GameMaster.instance.BattleRuleset == null || player == null)
            { //all the things to wait for
                yield return null;
            }
            GameMaster.instance.FinishLoadingMenuScene();
        }
        public void AutoJoinBattle(string battleToken)
        {
            // A non-null token marks a rejoin even when it is empty. StartUIFactory only relays a
            // non-empty token, so an empty string sets isReJoiningBattle to true but starts no
            // battle.
            activeBattleToken = battleToken;
            if (battleToken == null)
            {
                isReJoiningBattle = false;
            }
            else
            {
                isReJoiningBattle = true;
            }
        }
		IEnumerator StartUIFactory()
        {
			// Waits until the UI factory has been assigned and GameMaster has no scene load
			// running.
			while (uiFactory == null || GameMaster.loadInProgress) {
				yield return null;
			}
			// Stops when the login screen's disabler is active, so the UI is not built under that
			// overlay.
			if (LoginUI.instance != null && LoginUI.instance.disabler.activeInHierarchy)
            {
                yield break;
            }
            // A player named "NewPlayer" with no active tutorial has not picked a name yet. The
            // login UI is shown, and the loop below holds the build until the name or the tutorial
            // state changes.
            if (player.currentActiveTutorial == Tutorial.None && player.DisplayName == "NewPlayer" && LoginUI.instance != null)
            {
                LoginUI.instance.Initialize(this);
            }
            while (player.currentActiveTutorial == Tutorial.None && player.DisplayName == "NewPlayer")
            {
                yield return null;
            }
            // If both UIs already exist, this is a repeat call, so nothing is rebuilt.
            if (mainMenu != null && tutorialUI != null)
            {
                yield break; //Enter the main menu!
            }
            Debug.Log("Requesting IAP prices " + Time.realtimeSinceStartup);
            // Store prices must be loaded before the main menu is built. The loop waits until
            // gemStorePrices is filled.
            GameMaster.instance.SetupIAPManager();
            while (GameMaster.instance.gemStorePrices == null)
            {
                yield return null;
            }
            Debug.Log("Got IAP prices " + Time.realtimeSinceStartup);
            SpriteManager.instance.SetCurrentEmoteSet(GameMaster.CurrentEmoteSet);
            
            Debug.Log("Factory Tutorial UI " + Time.realtimeSinceStartup);
            // The factory order matters: the main menu is given this coordinator, and the tutorial
            // UI is built first so it exists when later steps call CheckForTutorialFight.
            tutorialUI = uiFactory.FactoryTutorialUI(this);
            Debug.Log("Factory Main UI " + Time.realtimeSinceStartup);
            mainMenu = uiFactory.FactoryMainMenuUI(this);
            Debug.Log("Factory Game UI " + Time.realtimeSinceStartup);
            gameplayUI = uiFactory.FactoryGameUI();
            if (SplashLoadingUI.instance != null)
            {
                SplashLoadingUI.instance.DoneInitialLoad();
            }

            // Moves the tutorial canvas to the end of its parent's children, so it draws over the
            // menu and gameplay UIs.
            tutorialUI.transform.SetAsLastSibling();

            

            Debug.Log("Social Manager " + Time.realtimeSinceStartup);
            //init the social manager (needs to be done somewhere convienent like here, this is a hack)
            if (!SocialManager.instance.sociallyAuthenticated)
            {
                SocialManager.instance.Initialize();
            }
            Debug.Log("Notification Manager " + Time.realtimeSinceStartup);
            if (NotificationManager.instance != null && !NotificationManager.instance.hasInitialized)
            {
                NotificationManager.instance.Initialize();
            }
            if (!string.IsNullOrEmpty(player.ClanID))
            {
                
                // Need this to come before firing up the clan hub
                Debug.Log("Clan Chat Connection " + Time.realtimeSinceStartup);
                ConnectClanChat();
                // Only an already connected connector has history to replay. On a fresh start
                // ConnectClanChat has only sent the join request, so this block is skipped.
                if (clanChat.state == ClanChatConnector.ConnectionState.Connected)
                {
                    //request message history Hack just resend the last few messages.
                    foreach (SiegeMessage message in clanChat.messageHistory.GetMessageHistory())
                    {
                        HandleSiegeMessage(message);
                        // A heartbeat follows each replayed message, so the clan hub is set ready
                        // for messages after every entry.
                        HandleSiegeMessage(new SiegeMessage() { messageType = SiegeMessageType.HeartBeat });
                    }
                }
                
            }
            
            if (!string.IsNullOrEmpty(activeBattleToken))
            {
                // Gives the stored token to the battle relay with a 60 second range request
                // interval and no cancel option, then loads the relay scene as a non-friendly
                // battle.
                BattleRelayGameCoordinator.RelayTokenReceived(new BattleTokenPayload() { battleToken = activeBattleToken, increaseRangeRequestInterval = 60, isCancelable = false});
                GameMaster.instance.inFriendlyBattle = false;
                GameMaster.instance.LoadBattleRelayScene(false);
            }
            tutorialUI.CheckForTutorialFight();
            // The main menu is activated only when no tutorial is running and no battle is being
            // resumed. Otherwise the tutorial fight or the relay scene takes over.
            if(player.currentActiveTutorial == Tutorial.None && string.IsNullOrEmpty(activeBattleToken))
            {
                Debug.Log("MM Scene activated " + Time.realtimeSinceStartup);
                mainMenu.OnMenuSceneActivated();
            }
            
        }
		private void TryARestart() {
            GameMaster.instance.TryARestart();
        }
		public void QuitAppBanned()
        {
            // Opens the help page in the external browser, then closes the app.
            Application.OpenURL("https://helpdesk.example/a/siege/?p=web");//BAN-URL=
            GameMaster.instance.CloseApp();
        }
		public void RefreshRemotePlayer(Player p, bool refreshHeaderUIs = true)
        {
            // A null update is ignored completely, so SwapCardOutstanding and the stored players
            // stay as they were.
            if (p == null)
            {
                return;
            }
            SwapCardOutstanding = false;
            prevPlayer = player;
			player = p;
			if(prevPlayer.PlayerProgress.Gems != player.PlayerProgress.Gems) { TiltingPointSDK.SetPlayerCustomProperty("hc_balance", player.PlayerProgress.Gems.ToString()); }
			if(prevPlayer.PlayerProgress.Gold != player.PlayerProgress.Gold) { TiltingPointSDK.SetPlayerCustomProperty("sc_balance", player.PlayerProgress.Gold.ToString()); }
			// Level and highest card level are reported only when they go up. The other values are
			// reported on any change.
			if(prevPlayer.PlayerProgress.Level < player.PlayerProgress.Level) { TiltingPointSDK.SetPlayerCustomProperty("max_level_reached", (player.DisplayLevel()).ToString()); }
			if(prevPlayer.PlayerProgress.Tier != player.PlayerProgress.Tier) { TiltingPointSDK.SetPlayerCustomProperty("current_tier", (player.DisplayTier()).ToString()); }
			if(prevPlayer.PlayerProgress.VictoryPoints != player.PlayerProgress.VictoryPoints) { TiltingPointSDK.SetPlayerCustomProperty("total_vp", player.PlayerProgress.VictoryPoints.ToString()); }
			if(prevPlayer.PlayerProgress.HighestCardLevel() < player.PlayerProgress.HighestCardLevel()) { TiltingPointSDK.SetPlayerCustomProperty("highest_card_level", (player.PlayerProgress.HighestCardLevel()+1).ToString()); }
			if(prevPlayer.Stats.CurrentWinStreak != player.Stats.CurrentWinStreak) { TiltingPointSDK.SetPlayerCustomProperty("consecutive_wins", player.Stats.CurrentWinStreak.ToString()); }
			if(prevPlayer.Stats.CurrentDrawStreak != player.Stats.CurrentDrawStreak) { TiltingPointSDK.SetPlayerCustomProperty("consecutive_draws", player.Stats.CurrentDrawStreak.ToString()); }
			if(prevPlayer.Stats.CurrentLossStreak != player.Stats.CurrentLossStreak) { TiltingPointSDK.SetPlayerCustomProperty("consecutive_losses", player.Stats.CurrentLossStreak.ToString()); }
			if(prevPlayer.Stats.CurrentNonWinStreak != player.Stats.CurrentNonWinStreak) { TiltingPointSDK.SetPlayerCustomProperty("consecutive_non_wins", player.Stats.CurrentNonWinStreak.ToString()); }
			// Sends a one-time tier event when HighestTier changes. Its "tier" value is the
			// previous HighestTier plus one, so a change from 2 to 3 sends "3".
			if(prevPlayer.PlayerProgress.HighestTier != player.PlayerProgress.HighestTier) {
				var customEvtData = new Dictionary<string, string>()
				{
					{"tier", (prevPlayer.PlayerProgress.HighestTier+1).ToString()},
				};
				TiltingPointSDK.Instance.TrackCustomEvent("reach_tier_first_time", customEvtData, true);
			}

            // On joining, leaving or switching clan, the clan screen is reset to the browser and
            // the old chat is cleared before the connection is handled.
            if (prevPlayer != null && prevPlayer.ClanID != player.ClanID)
            {
                     if(mainMenu != null && mainMenu.clanScreen != null && mainMenu.clanScreen.clanHub != null)
                     {
                        if (string.IsNullOrEmpty(player.ClanID))
                        {
                            // After leaving a clan, the browser is marked as not yet searched, so
                            // it runs its first search again.
                            mainMenu.clanScreen.clanBrowser.initialSearchMade = false;
                        }
                        mainMenu.clanScreen.clanHub.SetReadyForMessages(false);
                        mainMenu.clanScreen.clanHub.ClearOldMessages();
                        mainMenu.clanScreen.clanHub.Hide();
                        mainMenu.clanScreen.ShowClanBrowser();
                        mainMenu.clanScreen.clanHub.RefreshRemainingDonations();
                        mainMenu.battleScreen.replayPopup.RefreshShareButtons();
                     }
                if (clanChat != null)
                {
                    // A connector that is still active is only disconnected here. A new connection
                    // is started directly only when the connector is already disconnected and the
                    // player is now in a clan.
                    if(clanChat.state != ClanChatConnector.ConnectionState.Disconnected)
                    {
                        clanChat.CarefulDisconnect();
                    }
                    else if (!string.IsNullOrEmpty(player.ClanID))
                    {
                        ConnectClanChat();
                    }
                }
                else if (!string.IsNullOrEmpty(player.ClanID))
                {
                    ConnectClanChat();
                }
            }
            // Drops cached clan data that belongs to a different clan than the player's current
            // one.
            if (playerClan != null && player.ClanID != playerClan.id)
            {
                playerClan = null;
            }
            if(prevPlayer == null || prevPlayer.PlayerProgress.VictoryPoints != p.PlayerProgress.VictoryPoints)
            {
                TiltingPointSDK.SetPlayerCustomProperty("player_ranking_global", p.PlayerProgress.VictoryPoints.ToString());
            }
			if (mainMenu != null)
            {
				// The tier animation starts from the old tier and plays only while the menu is
				// visible.
				if (prevPlayer.PlayerProgress.Tier != player.PlayerProgress.Tier && mainMenu.gameObject.activeInHierarchy) {
					mainMenu.tierUI.DoTierChangeAnimation (this, prevPlayer.PlayerProgress.Tier);
				}
                if (mainMenu != null && mainMenu.clanScreen != null && mainMenu.clanScreen.clanHub != null)
                {
                    mainMenu.clanScreen.clanHub.RefreshRemainingDonations();
                }
				mainMenu.RefreshUIs (refreshHeaderUIs); //these need to go before the pill state. this is so we dont miss the first coin collision
				mainMenu.RefreshPillState();
                mainMenu.RefreshCalloutState();
                

                // Plays the deck change animation when the new player's CurrentDeck differs from
                // the previous one.
                if (prevPlayer.CurrentDeck != player.CurrentDeck && mainMenu != null)
                {
                    mainMenu.deckBuilder.AnimateDeckChange();
                }
            }
        }
        public virtual void GetUpdatedClan()
        {
            if (playerClan != null)
            {
                // Fetches fresh clan info. The result arrives in ClanInfoUpdated.
                new ClanInfoWebRequest().Send(playerClan.id, ClanInfoUpdated);
            }
        }
        void ClanInfoUpdated(ClanInfoPayload payload)
        {
            // Ignores a missing payload, or a payload for a clan the player is no longer in, for
            // example when a request was still open when the player left.
            if (payload == null || player.ClanID != payload.clan.id)
            {//cannot account for the user's current clan
                return;
            }
            playerClan = payload.clan;
            if (null != mainMenu && null != mainMenu.clanScreen)
            {
                mainMenu.clanScreen.clanHub.UpdateOnlineLabel(payload);
                mainMenu.clanScreen.clanHub.RefreshUI(payload);
                mainMenu.clanScreen.clanInfo.RefreshUI(payload);
            }
        }
        public virtual void SetPlayerName(string newName)
        {
            // The result comes back through PlayerNameUpdated or PlayerNameRejected, and both
            // forward it to the login UI.
            SetPlayerNameWebRequest request = new SetPlayerNameWebRequest();
            request.Send(newName);
        }
        public void PlayerNameUpdated(Player p, string newName)
        {
            player = p;
            // The new name is applied to the returned player, saved locally under "Username" and
            // sent to the analytics SDK.
            player.DisplayName = newName;
            PlayerPrefs.SetString("Username", newName);
            LoginUI.instance.PlayerNameAccepted();
            TiltingPointSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.InGameName, player.DisplayName);

            if (mainMenu != null)
            {
                mainMenu.RefreshUIs(true);
            }
        }
        public void PlayerNameRejected(string errorCode)
        {
            LoginUI.instance.PlayerNameRejected(errorCode);
        }
        public PlayerProfile GetPlayerProfile()
        {
            return player.GetPlayerProfile();
        }
        public virtual void SwapCardForCard(CardId newCardId, int cardIndex)
        {
            SwapCardWebRequest swap = new SwapCardWebRequest();
            // Replaces the spell at cardIndex in the current deck, and marks a swap as pending
            // until the next player refresh.
            swap.Send(player.CurrentDeck, CardType.Spell, newCardId, cardIndex);
            SwapCardOutstanding = true;
        }
        public virtual void SwapTroop(CardId troopCardId, int troopIndex)
        {
            SwapCardWebRequest swap = new SwapCardWebRequest();
            swap.Send(player.CurrentDeck, CardType.Troop, troopCardId, troopIndex);
            SwapCardOutstanding = true;
        }
        public virtual void SwitchDeck(int newDeckIndex)
        {
            SwitchDeckWebRequest req = new SwitchDeckWebRequest();
            req.Send(newDeckIndex);
        }
        public void GotMatchReward(ChestSlot newChest)
        {
            // Passes the current player, so prevPlayer and player become the same object. The
            // comparisons find no change, and the call mostly re-runs the menu refreshes and
            // clears SwapCardOutstanding.
            RefreshRemotePlayer(player);
        }
        public void StartOpenChest(int chestSlotIndex)
        {
            new StartUnlockChestWebRequest().Send(chestSlotIndex);
        }
        public void OpenChest(int chestSlotIndex, bool spendGems)
        {
            new OpenChestWebRequest().Send(chestSlotIndex,spendGems);
        }
		public virtual void AddAllCards() {
		}
		public virtual void LevelUpCard(CardId cardId, bool useGems) {
            LevelUpCardWebRequest request = new LevelUpCardWebRequest();
            request.Send(cardId,useGems);
        }
        public TimeSpan TimeToOpenChestSlot(int slotIndex)
        {
			// Returns zero when the player, the progress, the chest list, the slot's chest or the
			// meta ruleset is missing. Otherwise the chest computes its time from the ruleset, the
			// player and the client's UTC time.
			if(player==null || player.PlayerProgress == null || player.PlayerProgress.CurrentChests == null || player.PlayerProgress.CurrentChests[slotIndex] == null)
			{
				return System.TimeSpan.Zero;
			}
			if(GameMaster.instance==null || GameMaster.instance.MetaRuleset == null) { 
				return System.TimeSpan.Zero;
			}
			var chestSlot = player.PlayerProgress.CurrentChests[slotIndex];
			return chestSlot.TimeToOpen(GameMaster.instance.MetaRuleset,player,GameMaster.instance.ClientTimeUTC());
        }
        public virtual void SetPlayerKingdom(KingdomId kingdomId)
        {
            SetKingdomWebRequest setKingdom = new SetKingdomWebRequest();
            setKingdom.Send(kingdomId);
        }
        public void GotDeviceLinkString(string deviceLink)
        {
            OptionsUI.instance.GotDeviceLinkString(deviceLink);
        }
        public void GotDeviceLinkError()
        {
            OptionsUI.instance.GotDeviceLinkError();
        }
        public void PlayAppropriateTrainer()
        {
            if (player == null)
            {
                return;
            }
            // Picks the trainer by the player's current tier. Does nothing before a player has
            // loaded.
            GameMaster.instance.PlayTrainer(player.PlayerProgress.Tier);
        }
        public void ReportAchievements(List<AchievementReportPayload> achievements)
        {
            if (achievements == null)
            {
                return;
            }
            foreach (AchievementReportPayload achievement in achievements)
            {
                // Only entries flagged with new progress are passed to the social manager.
                if (achievement.NewProgress)
                {
                    SocialManager.instance.ReportAchievmenetProgress(achievement);
                }
            }
        }
        #region IClanChatEventHandler implementation
        public void GotClanChatToken(string chatToken, string sessionToken)
        {
            if (clanChat == null)
            {
                clanChat = new ClanChatConnector();
            }
            // A token is used only while the connector is starting up or disconnected. A token
            // that arrives during an active connection is ignored.
            if (clanChat.state == ClanChatConnector.ConnectionState.StartingUp || 
                clanChat.state == ClanChatConnector.ConnectionState.Disconnected)
            {

                // Starts the connection with this coordinator as the event handler, so connection
                // events and messages come back to the methods in this region.
                clanChat.StartConnectionProcess(this, chatToken, sessionToken, player.PublicProfileID);
            }
        }
        public void ConnectClanChat()
        {
            if (clanChat == null)
            {
                clanChat = new ClanChatConnector();
            }
            // Sends the join request only when no connection is active or being set up, so repeat
            // calls and timed retries do not stack requests. The token it leads to is then taken
            // by GotClanChatToken.
            if (clanChat.state == ClanChatConnector.ConnectionState.StartingUp ||
                clanChat.state == ClanChatConnector.ConnectionState.Disconnected)
            {
                new JoinClanChatWebRequest().Send();
            }
        }
        public void GetOldClanMessages()
        {
            // Replays the stored history with a heartbeat after each message, the same way
            // StartUIFactory does.
            if (clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {
                foreach (SiegeMessage message in clanChat.messageHistory.GetMessageHistory())
                {
                    HandleSiegeMessage(message);
                    HandleSiegeMessage(new SiegeMessage() { messageType = SiegeMessageType.HeartBeat });
                }
            }
        }
        public bool SendClanMessage(SiegeMessage message)
        {
            // The clan and sender IDs are set on the message before the connection check, so the
            // caller's message is changed even when the method returns false.
            message.ClanId = player.ClanID;
            message.InitiatingPlayer = player.PublicProfileID;
            if (clanChat != null && clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {
                clanChat.SendMessage(message);
                return true;
            }
            return false;
        }
        public void SendPromoteMessage(Player promotingPlayer, string promoted)
        {
            // Promote, demote, kick and invite messages are built by the cached clan. They are
            // dropped without any notice when chat is not connected.
            if (clanChat != null && clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {

                clanChat.SendMessage(playerClan.GeneratePromotePlayerMessage(promotingPlayer, promoted));
            }
        }
        public void SendDemoteMessage(Player promotingPlayer, string  demoted)
        {
            if (clanChat != null && clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {

                clanChat.SendMessage(playerClan.GenerateDemotePlayerMessage(promotingPlayer, demoted));
            }
        }
        public void SendKickMessage(Player promotingPlayer, string kickedId)
        {
            if (clanChat != null && clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {

                clanChat.SendMessage(playerClan.GenerateKickPlayerMessage(promotingPlayer, kickedId));
            }
        }
        public void SendInviteMessage(Player invitingPlayer, string invitedId)
        {
            if (clanChat != null && clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {

                clanChat.SendMessage(playerClan.GenerateInvitePlayerMessage(invitingPlayer, invitedId));
            }
        }
        // called by Battle asset coordinator to say Battle is ready to start, passes token and resume command
        public void GotCreateFriendlyBattleToken(string friendlyBattleToken, string chatMessage)
        {
            if (clanChat != null && clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {

                // Posts the battle as a "create" message. Its chatGUID holds the battle token,
                // which the invited player's HandleSiegeMessage passes to
                // JoinFriendlyBattleQueuedWebRequest.
                clanChat.SendMessage(new SiegeMessage()
                {
                    messageType = SiegeMessageType.JoinFriendlyBattle,
                    MessageHeader = "create",
                    MessageText = chatMessage,
                    chatGUID = friendlyBattleToken
                });

            }
            else
            {
                // Without a chat connection the battle cannot be announced, so the clan hub
                // cancels it.
                GameMaster.instance.pmc.mainMenu.clanScreen.clanHub.OnFriendlyBattleCancel();
            }
        }
        public void JoinExistingFriendlyBattle(SiegeMessage friendlyBattleMessage)
        {
            if (clanChat != null && clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {
                clanChat.SendMessage(new SiegeMessage()
                {
                    messageType = SiegeMessageType.JoinFriendlyBattle,
                    targetSiegeMessageId = friendlyBattleMessage.targetSiegeMessageId,
                    MessageHeader = "join"
                });
            }
        }
        public void SendFriendlyBattleReplay(string matchGUID, PlayerProfile[] playerProfiles)
        {
            if (clanChat != null && clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {
                // Takes two profiles, index 0 as player one and index 1 as player two. The replay
                // card data is sent as JSON text inside a ShareReplay message.
                ReplayDisplayPayload obj = new ReplayDisplayPayload() 
                {
                    ShareMessage = ScriptLocalization.Get("CheckoutThisReplay"),
                    P1DisplayName = playerProfiles[0].DisplayName,
                    P2DisplayName = playerProfiles[1].DisplayName,
                    P1ClanName = playerProfiles[0].ClanName,
                    P2ClanName = playerProfiles[1].ClanName,
                    P1ClanBackground = playerProfiles[0].ClanBackground,
                    P1ClanBorder = playerProfiles[0].ClanBorder,
                    P1ClanIcon = playerProfiles[0].ClanIcon,
                    P2ClanBackground = playerProfiles[1].ClanBackground,
                    P2ClanBorder = playerProfiles[1].ClanBorder,
                    P2ClanIcon = playerProfiles[1].ClanIcon
                };
                string ser = JsonConvert.SerializeObject(obj);
                if (!string.IsNullOrEmpty(ser))
                {
                    // Goes through SendClanMessage, so the clan and sender IDs are added before
                    // sending.
                    SendClanMessage(new SiegeMessage()
                    {
                        messageType = SiegeMessageType.ShareReplay,
                        ReplayID = matchGUID,
                        MessageText = ser
                    });
                }
            }
        }
        public void ConnectionFailed()
        {
            Debug.LogError("ClanChat connection failed, restarting");
            // Players in a clan have their hub cleared and a new join request sent. The hub
            // accepts messages again once a heartbeat arrives.
            if (!string.IsNullOrEmpty(player.ClanID))
            {
                mainMenu.clanScreen.clanHub.SetReadyForMessages(false);
                mainMenu.clanScreen.clanHub.ClearOldMessages();
                new JoinClanChatWebRequest().Send();
            }
        }
        public void ConnectionError(string error)
        {
            Debug.LogError("ClanChat connection error: " + error);
        }
        public void ConnectionLogMessage(string message)
        {
            Debug.Log("ClanChat: " + message);
        }
        public void HandleSiegeMessage(SiegeMessage message)
        {
            // Historical messages tell the clan hub to scroll to the top once they are shown.
            if (message.isHistoricalMessage && mainMenu != null && mainMenu.clanScreen != null)
            {
                mainMenu.clanScreen.clanHub.snapToTopFlag = true;
            }

            switch (message.messageType) {
            case SiegeMessageType.Chat:
                if (mainMenu != null && mainMenu.clanScreen != null)
                {
                    mainMenu.clanScreen.clanHub.ClanMessageReceived(message);
                }
                break;
            case SiegeMessageType.SystemNotification:
                if (mainMenu != null && mainMenu.clanScreen != null)
                {
                    mainMenu.clanScreen.clanHub.ClanActivityMessageReceived(message);
                }
                break;
            // A heartbeat is what sets the clan hub ready, which is why the replay loops send one
            // after each history entry.
            case SiegeMessageType.HeartBeat:
                    if (mainMenu != null && mainMenu.clanScreen != null)
                    {
                        mainMenu.clanScreen.clanHub.SetReadyForMessages(true);
                    }
                break;
                case SiegeMessageType.PlayerUpdated:
                    // The flag sent is true when the message has a target message ID.
                    new ProcessActionQueueWebRequest().Send(!string.IsNullOrEmpty(message.targetSiegeMessageId));
                break;
            case SiegeMessageType.JoinFriendlyBattle:
                // A join message aimed at this player starts the queued join with the battle
                // token. Any other join message is only shown in the hub.
                if (message.TargetPlayerId == player.PublicProfileID)
                {
                    new JoinFriendlyBattleQueuedWebRequest().Send(message.chatGUID);
                    //Handle joining this battle
                }
                else if (mainMenu != null && mainMenu.clanScreen != null)
                {
                    mainMenu.clanScreen.clanHub.JoinFriendlyBattleReceived(message);
                }
                break;
            case SiegeMessageType.ClanUpdated:
                //pull updated data from the server
                GetUpdatedClan();
                break;
            case SiegeMessageType.DonationRequest:
                if (mainMenu != null && mainMenu.clanScreen != null)
                {
                    mainMenu.clanScreen.clanHub.DonationSentMessageReceived(message);
                }
                break;
            case SiegeMessageType.DisplayClientMessage:
                    if (null != InfoPopupUI.instance)
                    {
                        // The text and header are localization keys, translated before they are
                        // shown.
                        InfoPopupUI.instance.ShowInfo(I2.Loc.ScriptLocalization.Get(message.MessageText), I2.Loc.ScriptLocalization.Get(message.MessageHeader));
                    }
                break;
            case SiegeMessageType.ShareReplay:
                if (mainMenu != null && mainMenu.clanScreen != null)
                {
                    mainMenu.clanScreen.clanHub.ClanReplayMessageReceived(message);
                }
                break;
            default:
                Debug.Log("Unknown siege message type "+message.messageType.ToString());
                break;
            }
        }
        #endregion
        public bool ClanChatIsAvailable()
        {
            if (clanChat != null && clanChat.state == ClanChatConnector.ConnectionState.Connected)
            {
                return true;
            }
            return false;
        }
        void Update ()
        {
            if (clanChat != null)
            {
                // The connector does its work only when called, so this per-frame call drives
                // sending, receiving and state changes.
                clanChat.Process();
            }
        }

		string GetPrefString(CardId card)
        {
			if (!cardPrefKeys.ContainsKey (card))
            {
				// Builds keys from the enum name, for example "CardRelease_" followed by the
				// card's name.
				cardPrefKeys.Add (card, "CardRelease_" + card);
            }
			return cardPrefKeys [card];
		}
        public void CheckForNewCards()
        {
            if (player == null)
            {
                return;
            }
			for (int i = 0; i<GameMaster.instance.MetaRuleset.Cards.Count; i++)
            {
				MetaCardRule card = GameMaster.instance.MetaRuleset.Cards[i];
                if (!SharedConstants.CardTypeValid( card.CardId))
                {
                    continue;
                }
                string playerPrefKey = GetPrefString(card.CardId);
                // A card that is not released yet has its flag removed, so a release date moved
                // later still leads to a popup once the card comes out.
                if (card.ReleaseDate > GameMaster.instance.ClientTimeUTC())
                { //card not released, make sure does not have flag
                    if (PlayerPrefs.HasKey(playerPrefKey))
                    {
                        PlayerPrefs.DeleteKey(playerPrefKey);
                    }
                }
                else if (!PlayerPrefs.HasKey(playerPrefKey))
                { //card has been released has not checked
                    // The popup is skipped, and the flag just set, when the first or the
                    // next-to-last login came after the release. The popup shows only when both
                    // logins were on or before the release date.
                    if (player.Stats.FirstLogin > card.ReleaseDate)
                    {
                        PlayerPrefs.SetInt(playerPrefKey, 1);
                    }
                    else if (player.Stats.NextToLastLogin > card.ReleaseDate)
                    { //catches the edge case of logging in a first time after release
                        PlayerPrefs.SetInt(playerPrefKey, 1);
                    }
                    else
                    {
                        CardReleasePopup.instance.Show(card.CardId);
                        PlayerPrefs.SetInt(playerPrefKey, 1);
                    }
                }
            }
        }
        /// <summary>
        ////Called by the card store UI and offline store building
        ////if storeCardSlot is specified, rarities will be rolled to match slot behavior
        /// </summary>
        /// <returns>The random card for player.</returns>
        public CardId GetRandomCardForPlayer(int storeCardSlot = -1, CardId avoid1=CardId.MAX,CardId avoid2=CardId.MAX)
        {
            // Returns None when the player or ruleset is missing, or, after filtering, when no
            // card is left.
            if(player==null || GameMaster.instance==null || GameMaster.instance.MetaRuleset == null)
            {
                return CardId.None;
            }
            List<CardId> cards = new List<CardId>();
            foreach (MetaCardRule card in GameMaster.instance.MetaRuleset.Cards)
            {
                if (!SharedConstants.CardTypeValid(card.CardId))
                {
                    continue;
                }
                if(SharedConstants.CardComingSoon(card.CardId, card, GameMaster.instance.ClientTimeUTC()))
                {
                    continue;
                }
                // Filters out cards that are invalid, coming soon or above the player's tier, and
                // Heroic cards below the store's minimum Heroic offer tier.
                if (card.AvailableTier > player.PlayerProgress.Tier)
                {
                    continue;
                }
                if (card.Rarity == Rarity.Heroic &&
                    player.PlayerProgress.Tier < GameMaster.instance.MetaRuleset.StoreRules.MinimumHeroicOfferTier)
                {
                    continue;
                }
                if (storeCardSlot != -1)
                {//data in, handle card slot behavior
                    // Slot 0 allows only Common cards, slot 1 only Uncommon, and slots 2 and 3
                    // only Rare, Titan or Heroic. Any other slot number applies no rarity filter.
                    if (storeCardSlot == 0 && card.Rarity != Rarity.Common)
                    {
                        continue;
                    }
                    else if (storeCardSlot == 1 && card.Rarity != Rarity.Uncommon)
                    {
                        continue;
                    }
                    else if (storeCardSlot == 2 || storeCardSlot == 3)
                    {// elite or boss slot
                        if (card.Rarity != Rarity.Rare && card.Rarity != Rarity.Titan && card.Rarity != Rarity.Heroic)
                        {
                            continue;
                        }
                    }
                }
                cards.Add(card.CardId);
            }
            if(avoid1!=CardId.MAX || avoid2 != CardId.MAX)
            {
                // Each avoided card is removed only while more than one card remains. With the
                // list [A, B] and both avoided, A is removed and B stays.
                if (cards.Count > 1)
                {
                    cards.Remove(avoid1);
                }
                if(cards.Count > 1)
                {
                    cards.Remove(avoid2);
                }
            }
            if (cards.Count == 0)
            {
                return CardId.None;
            }
            // Random.Range with integers excludes the maximum, so every index from 0 to Count - 1
            // can be picked.
            return cards[UnityEngine.Random.Range(0, cards.Count)];
        }
        public void RetryClanConnectInSeconds(float seconds)
        {
            StartCoroutine(ClanConnectInSeconds(seconds));
        }
        IEnumerator ClanConnectInSeconds(float seconds)
        {
            // Uses real time, so the delay is the same when Time.timeScale is changed.
            yield return new WaitForSecondsRealtime(seconds);
            ConnectClanChat();
        }
    }
}
