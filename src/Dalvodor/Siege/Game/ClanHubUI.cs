using System.Collections.Generic;
using I2.Loc;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Home tab of the player's clan: the clan's name and emblem, and one feed of chat messages,
    /// activity lines, donation requests, friendly battle challenges and shared replays, newest on
    /// top. Messages come from the clan chat through PlayerModelCoordinator.HandleSiegeMessage, and
    /// a message sent again (history is replayed on reconnect) replaces its row by message id.
    /// </summary>
    public class ClanHubUI : VirtualListScroller
    {
        /// <summary>
        /// Row prefab indices in entryPrefabs, one per kind of message.
        /// </summary>
        private const int chatPrefabIndex = 0;
        private const int activityPrefabIndex = 1;
        private const int donationPrefabIndex = 2;
        private const int friendlyBattlePrefabIndex = 3;
        private const int replayPrefabIndex = 4;

        public InputField messageInputField;
        public ClanReplayPopupUI replayPopup;

        public Text clanNameText;
        public Image clanIcon;
        public Image clanBorder;
        public Image clanBackground;
        public TextMeshProUGUI membersOnlineText;
        public GameObject loadingIndicator;

        /// <summary>
        /// Set by ClanUI to the card request panel it builds.
        /// </summary>
        public DonationSelectionUI donationSelectionUI { get; set; }

        /// <summary>
        /// True from the moment this player asks for a friendly battle until the challenge is
        /// taken or cancelled; other battles, replays and the shop are blocked meanwhile.
        /// </summary>
        public bool waitingForFriendlyBattle { get; private set; }

        /// <summary>
        /// True for one frame after the chat field loses focus, so the back press that closed the
        /// keyboard is not taken as a second back press.
        /// </summary>
        public bool inputFieldCanceled { get; private set; }

        /// <summary>
        /// Set for history messages; the next layout scrolls back to the newest message.
        /// </summary>
        public bool snapToTopFlag { get; set; }

        private bool inputFieldWasFocused;

        public void Show()
        {
            gameObject.SetActive(true);
            RefreshList();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void RefreshUI(ClanInfoPayload clanInfoPayload)
        {
            clanNameText.text = clanInfoPayload.clan.Name;
            // The emblem values index straight into the SpriteManager lists, as in ClanInfoUI.
            clanIcon.sprite = SpriteManager.instance.clanIcons[clanInfoPayload.clan.Icon];
            clanBorder.sprite = SpriteManager.instance.clanBorders[clanInfoPayload.clan.Border];
            clanBackground.sprite = SpriteManager.instance.clanBackgrounds[clanInfoPayload.clan.Background];
        }

        public void UpdateOnlineLabel(ClanInfoPayload clanInfoPayload)
        {
            membersOnlineText.text = string.Format("{0}/{1}", clanInfoPayload.onlineCount, clanInfoPayload.members.Count);
        }

        public void ClearOldMessages()
        {
            ClearContents();
        }

        /// <summary>
        /// The chat server marks the end of the history it replays with a heartbeat; until then
        /// the feed shows as loading.
        /// </summary>
        public void SetReadyForMessages(bool isReady)
        {
            loadingIndicator.SetActive(!isReady);
        }

        public void ClanMessageReceived(SiegeMessage message)
        {
            AddMessage(new ChatMessageEntryData { Message = message }, chatPrefabIndex);
        }

        public void ClanActivityMessageReceived(SiegeMessage message)
        {
            AddMessage(new ClanActivityEntryData { Message = message }, activityPrefabIndex);
        }

        public void ClanReplayMessageReceived(SiegeMessage message)
        {
            AddMessage(new ReplayMessageEntryData { Message = message }, replayPrefabIndex);
        }

        /// <summary>
        /// A "create" message is a challenge and gets a row. Any other friendly battle message
        /// means the challenge it names through targetSiegeMessageId was taken, so its row goes;
        /// when that was this player's own challenge, the wait is over.
        /// </summary>
        public void JoinFriendlyBattleReceived(SiegeMessage message)
        {
            if (message.MessageHeader == "create")
            {
                AddMessage(new FriendlyBattleEntryData { Message = message }, friendlyBattlePrefabIndex);
                return;
            }

            foreach (VirtualEntryData entry in entries)
            {
                FriendlyBattleEntryData challenge = entry as FriendlyBattleEntryData;
                if (challenge != null && challenge.Message.targetSiegeMessageId == message.targetSiegeMessageId)
                {
                    entries.Remove(entry);
                    if (challenge.Message.InitiatingPlayer == GameMaster.instance.pmc.player.PublicProfileID)
                    {
                        OnFriendlyBattleCancel();
                    }
                    RefreshList();
                    break;
                }
            }
        }

        /// <summary>
        /// A request is sent again each time a card is donated to it. Its row then animates the
        /// bar from the earlier count, and removes itself once the request is full.
        /// </summary>
        public void DonationSentMessageReceived(SiegeMessage message)
        {
            DonationRequestEntryData request = FindEntry(message.id) as DonationRequestEntryData;
            if (request != null)
            {
                request.previousDonationCount = request.Message.TotalDonated;
                request.AnimateIncrease = message.TotalDonated > request.Message.TotalDonated;
                request.Message = message;
                RefreshList();
                return;
            }

            AddMessage(new DonationRequestEntryData
            {
                Message = message,
                Clan = GameMaster.instance.pmc.playerClan,
                previousDonationCount = message.TotalDonated
            }, donationPrefabIndex);
        }

        public void RemoveDonationMessage(string id)
        {
            DonationRequestEntryData request = FindEntry(id) as DonationRequestEntryData;
            if (request != null)
            {
                entries.Remove(request);
                RefreshList();
            }
        }

        /// <summary>
        /// Donate buttons are switched off while a donation is on its way and on again when the
        /// server's reply has been applied.
        /// </summary>
        public void SetDonateButtonInteractability(bool isInteractable)
        {
            DonationRequestMessageUI.DonationButtonsActive = isInteractable;
            foreach (VirtualListEntry view in boundViews.Values)
            {
                DonationRequestMessageUI donationView = view as DonationRequestMessageUI;
                if (donationView != null)
                {
                    donationView.SetButtonInteractible(isInteractable);
                }
            }
        }

        /// <summary>
        /// The remaining donation gold and the donate buttons depend on the player, so the
        /// request rows are refreshed whenever the player changes.
        /// </summary>
        public void RefreshRemainingDonations()
        {
            foreach (VirtualListEntry view in boundViews.Values)
            {
                DonationRequestMessageUI donationView = view as DonationRequestMessageUI;
                if (donationView != null)
                {
                    donationView.RefreshUI();
                }
            }
        }

        /// <summary>
        /// The gold and XP of each donation reward fly from the row of the request it was given
        /// to; a request without a row on screen shows no animation.
        /// </summary>
        public void AnimateDonationRewards(List<ProcessedAction> processedActions)
        {
            foreach (ProcessedAction action in processedActions)
            {
                foreach (VirtualListEntry view in boundViews.Values)
                {
                    DonationRequestMessageUI donationView = view as DonationRequestMessageUI;
                    if (donationView != null && donationView.id == action.donationRequestID)
                    {
                        donationView.AnimateReward(action.donationGoldReward, action.donationXPReward);
                    }
                }
            }
        }

        public bool HasSharedReplay(string matchGUID)
        {
            foreach (VirtualEntryData entry in entries)
            {
                ReplayMessageEntryData replay = entry as ReplayMessageEntryData;
                if (replay != null && replay.Message.ReplayID == matchGUID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the chat field's text to the clan; text that is only whitespace is not sent.
        /// </summary>
        public void OnSendMessagePress()
        {
            string text = messageInputField.text;
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            if (GameMaster.instance.pmc.SendClanMessage(new SiegeMessage { messageType = SiegeMessageType.Chat, MessageText = text }))
            {
                messageInputField.text = string.Empty;
            }
        }

        /// <summary>
        /// Opens the card request panel, which sends the request when a card is picked.
        /// </summary>
        public void OnRequestDonationPress()
        {
            donationSelectionUI.Show(GameMaster.instance.pmc);
        }

        /// <summary>
        /// Asks the server for a friendly battle token; the challenge goes to the clan chat with
        /// it, carrying the chat field's text as the challenge text and this player's victory
        /// points and tier for the row.
        /// </summary>
        public void OnFriendlyBattlePress()
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            if (waitingForFriendlyBattle)
            {
                pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"), Color.white);
                return;
            }

            SetWaitingForFriendlyBattle(true);

            FriendlyBattleMessagePayload challenge = new FriendlyBattleMessagePayload
            {
                ChallengeText = messageInputField.text,
                InitiatorVictoryPoints = pmc.player.PlayerProgress.VictoryPoints,
                InitiatorTier = pmc.player.PlayerProgress.Tier
            };
            messageInputField.text = string.Empty;

            new CreateFriendlyBattleQueuedWebRequest().Send(JsonConvert.SerializeObject(challenge));
        }

        /// <summary>
        /// Ends the wait for a friendly battle: the player cancelled, the challenge could not be
        /// sent, or it was taken.
        /// </summary>
        public void OnFriendlyBattleCancel()
        {
            SetWaitingForFriendlyBattle(false);
        }

        protected override void LateUpdate()
        {
            bool inputFieldFocused = messageInputField.isFocused;
            inputFieldCanceled = inputFieldWasFocused && !inputFieldFocused;
            inputFieldWasFocused = inputFieldFocused;

            if (snapToTopFlag)
            {
                snapToTopFlag = false;
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0f);
            }

            base.LateUpdate();
        }

        /// <summary>
        /// Battle, watch and shop buttons are greyed out while waiting.
        /// </summary>
        private void SetWaitingForFriendlyBattle(bool isWaiting)
        {
            waitingForFriendlyBattle = isWaiting;
            if (isWaiting)
            {
                FriendlyBattleButtonLimiter.OnStartFriendlyBattleSearching();
            }
            else
            {
                FriendlyBattleButtonLimiter.OnStopFriendlyBattleSearching();
            }
            replayPopup.SetButtonGreyscale(isWaiting);
            RefreshList();
        }

        /// <summary>
        /// A message already in the feed is replaced in place; a new one goes on top.
        /// </summary>
        private void AddMessage(VirtualEntryData entry, int prefabIndex)
        {
            entry.EntryHeight = defaultEntryHeight;
            entry.UiPrefabIndex = prefabIndex;

            VirtualEntryData existing = FindEntry(MessageOf(entry).id);
            if (existing != null)
            {
                entries[entries.IndexOf(existing)] = entry;
                RefreshList();
            }
            else
            {
                AddData(entry, false);
            }
        }

        private VirtualEntryData FindEntry(string messageId)
        {
            if (string.IsNullOrEmpty(messageId))
            {
                return null;
            }
            foreach (VirtualEntryData entry in entries)
            {
                if (MessageOf(entry).id == messageId)
                {
                    return entry;
                }
            }
            return null;
        }

        private static SiegeMessage MessageOf(VirtualEntryData entry)
        {
            if (entry is ChatMessageEntryData) { return (entry as ChatMessageEntryData).Message; }
            if (entry is ClanActivityEntryData) { return (entry as ClanActivityEntryData).Message; }
            if (entry is DonationRequestEntryData) { return (entry as DonationRequestEntryData).Message; }
            if (entry is FriendlyBattleEntryData) { return (entry as FriendlyBattleEntryData).Message; }
            return (entry as ReplayMessageEntryData).Message;
        }
    }
}
