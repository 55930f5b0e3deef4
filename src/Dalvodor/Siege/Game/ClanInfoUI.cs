/// Displays the clan info for the currently open clan.
/// 

using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using System.Linq;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Row data for one member in the clan info list, built by RefreshMemberList. Index is the
    /// one-based position after sorting by victory points.
    /// </summary>
    public class ClanMemberEntry : VirtualEntryData
    {
        public ClanRank Rank;
        public PlayerProfile Member;
        public ClanInfoPayload ClanInfo;
        public PlayerModelCoordinator Pmc;
        public int Index;
    }

    /// <summary>
    /// Clan detail panel. It fills its header from a ClanInfoPayload and lists members through the
    /// inherited virtual list. It toggles the join, leave, settings and message buttons by the
    /// viewer's relation to the clan.
    /// </summary>
    public class ClanInfoUI : VirtualListScroller
    {
        public ClanMemberEntryUI memberEntryPrefab;

        public Text clanNameText;
        public Text descriptionText;

        public Image icon;
        public Image background;
        public Image border;

        public TextMeshProUGUI clanCodeText;
        public TextMeshProUGUI locationText;
        public TextMeshProUGUI clanTypeText;
        public TextMeshProUGUI scoreText;
        public TextMeshProUGUI membersOnlineText;
        public TextMeshProUGUI donationsText;
        public TextMeshProUGUI requiredTierText;

        public GameObject messageButton;
        public GameObject settingsButton;
        public GameObject joinButton;
        public GameObject leaveButton;
        public GameObject messageUI;

        public Text messageTitle;
        public InputField messageContent;

        public RectTransform mainContentContainer;
        public Image backgroundFade;

        public RectTransform messageScaleRect;

        /// <summary>
        /// Set by Show. RefreshUI and the press handlers read it, so Show must run before them.
        /// </summary>
        private PlayerModelCoordinator pmc;
        private ClanInfoPayload clanInfo;
        /// <summary>
        /// Recipient id for the next SendMessage, stored by ShowMessageUI.
        /// </summary>
        private string messageTargetId;

        private Sequence openSequence;
        private Tweener messageOpenTween;

        /// <summary>
        /// Stores pmc before calling RefreshUI, because RefreshUI does nothing while pmc is null.
        /// </summary>
        public void Show(PlayerModelCoordinator pmc, ClanInfoPayload clanInfoPayload)
        {
            this.pmc = pmc;
            gameObject.SetActive(true);
            RefreshUI(clanInfoPayload);
            // Any running open animation is killed first, so repeated Show calls do not stack
            // tweens.
            if (openSequence != null)
            {
                openSequence.Kill(false);
                openSequence = null;
            }
            openSequence = DOTween.Sequence();
            // Alpha is reset to 0 so the fade always starts transparent and reaches 0.55 after
            // half a second.
            var color = backgroundFade.color;
            color.a = 0f;
            backgroundFade.color = color;
            Tweener fade = backgroundFade.DOFade(0.55f, 0.5f).SetEase(Ease.OutQuint);
            openSequence.Append(fade);
            mainContentContainer.localScale = Vector3.one * 0.85f;
            Tweener scaleTween = mainContentContainer.DOScale(1f, 0.25f).SetEase(Ease.OutBack);
            // Join runs the 0.85-to-1 scale in parallel with the fade instead of after it.
            openSequence.Join(scaleTween);
            openSequence.Play();
        }
        
        public void RefreshUI(ClanInfoPayload clanInfoPayload)
        {
            if (pmc != null)
            {
                clanInfo = clanInfoPayload;
                
                clanNameText.text = clanInfo.clan.Name;
                descriptionText.text = clanInfo.clan.Description;
                clanCodeText.text = clanInfo.clan.ClanTag;
                // International clans use one fixed key. Other clans build the key as the location
                // type name, an underscore, then the location.
                if (clanInfo.clan.LocationType == ClanLocationType.International)
                { 
                    locationText.text = ScriptLocalization.Get("_International");
                }
                else
                {
                    locationText.text = ScriptLocalization.Get(string.Format("{0}_{1}", clanInfo.clan.LocationType.ToString(), clanInfo.clan.Location));
                }
                // The recruitment label's key is Recruitment plus the enum's integer value.
                clanTypeText.text = ScriptLocalization.Get(string.Format("Recruitment{0}", (int)clanInfo.clan.Recruitment));
                scoreText.text = clanInfo.clan.Score.ToString("N0");
                // Shows online members over the total, e.g. 7 online of 30 members reads 7/30.
                membersOnlineText.text = string.Format("{0}/{1}", clanInfo.onlineCount, clanInfo.members.Count);

                RefreshMemberList();

                if (pmc.player.ClanID == clanInfo.clan.id)
                {
                    // The leave and rank-gated buttons only update while the panel is active in
                    // the hierarchy. The clan hub refresh below runs either way.
                    if (gameObject.activeInHierarchy)
                    {
                        leaveButton.gameObject.SetActive(true);
                        joinButton.gameObject.SetActive(false);

                        ClanRank playerRank = clanInfo.clan.Members[pmc.player.PublicProfileID];
                        // Settings and message buttons appear only for Leader or Moderator rank.
                        settingsButton.SetActive(playerRank == ClanRank.Leader || playerRank == ClanRank.Moderator);
                        messageButton.SetActive(playerRank == ClanRank.Leader || playerRank == ClanRank.Moderator);
                    }
                    // Show the clan hub UI for the specific player
                    pmc.mainMenu.clanScreen.clanHub.RefreshUI(clanInfoPayload);
                }
                else
                {
                    // If the player isn't in this clan and they're not in a clan at all.
                    if (string.IsNullOrEmpty(pmc.player.ClanID))
                    {
                        // Example: a public clan with 49 members and minimum tier 2 shows Join to
                        // a viewer at tier 3 and level 2. At 50 members, or with the viewer at
                        // level 1, Join stays hidden.
                        leaveButton.gameObject.SetActive(false);
                        // Allow players to join the clan if there's space and their progress means they can join the clan.
                        if ((clanInfo.members.Count < 50) 
                            && ((clanInfo.clan.Recruitment == ClanRecruitmentType.Public 
                            || clanInfo.clan.Recruitment == ClanRecruitmentType.Private) && pmc.player.PlayerProgress.Tier >= clanInfo.clan.MinimumTier)
                            && pmc.player.PlayerProgress.Level >= 2)
                        {
                            joinButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            joinButton.gameObject.SetActive(false);
                        }
                        settingsButton.SetActive(false);
                        messageButton.SetActive(false);
                    }
                    else
                    {
                        // The viewer is in a different clan, so all four buttons are hidden.
                        joinButton.gameObject.SetActive(false);
                        leaveButton.gameObject.SetActive(false);
                        settingsButton.SetActive(false);
                        messageButton.SetActive(false);
                    }
                }

                // Check if the player has a pending clan invitation.
                CheckForClanInvitation();

                // The clan's Icon, Border and Background values are indices into the SpriteManager
                // lists.
                icon.sprite = SpriteManager.instance.clanIcons[clanInfoPayload.clan.Icon];
                border.sprite = SpriteManager.instance.clanBorders[clanInfoPayload.clan.Border];
                background.sprite = SpriteManager.instance.clanBackgrounds[clanInfoPayload.clan.Background];

                donationsText.text = clanInfo.clan.DonationsCount.ToString("N0");
                // MinimumTier is shown plus one, e.g. a stored 0 displays as 1.
                requiredTierText.text = (clanInfo.clan.MinimumTier + 1).ToString("N0");
            }
        }

        /// <summary>
        /// Hides the join button when the viewer's inbox holds a clan invite for the displayed
        /// clan. RefreshUI calls it after its own join-button logic, so the invite takes
        /// precedence. It reads clanInfo, which RefreshUI sets first.
        /// </summary>
        public void CheckForClanInvitation()
        {
            if (pmc != null)
            {
                foreach (PlayerInboxEntry entry in pmc.player.Inbox.entries)
                {
                    if (entry.EntryType == InboxEntryType.ClanInvite 
                        && entry.ClanID == clanInfo.clan.id)
                    {
                        joinButton.gameObject.SetActive(false);
                    }
                }
            }
        }

        public void RefreshMemberList()
        {
            // Old rows are cleared before a new entry list is built and handed to Initialize.
            ClearContents();

            var members = clanInfo.members.ToArray();
            // Highest victory points come first. LINQ ordering is stable, so ties keep payload
            // order.
            var sortedMembers = members.OrderByDescending((m) => m.VictoryPoints);

            var entries = new System.Collections.Generic.List<VirtualEntryData>();
            // Positions are one-based: the top scorer gets Index 1, the next gets 2.
            int index = 1;
            foreach (PlayerProfile member in sortedMembers)
            {
                // Each member's rank is looked up in clan.Members by their profile id.
                ClanMemberEntry entry = new ClanMemberEntry()
                {
                    Rank = clanInfo.clan.Members[member.PlayerProfileID],
                    Member = member,
                    ClanInfo = clanInfo,
                    Pmc = pmc,
                    Index = index,
                    EntryHeight = defaultEntryHeight
                };
                entries.Add(entry);
                index++;
            }

            Initialize(entries);
        }

        public void Hide()
        {
            // Hiding also closes the message composer and clears its text.
            ClearContents();
            gameObject.SetActive(false);

            HideMessageUI();
        }

        public void OnClanOptionsPress()
        {
            pmc.mainMenu.clanScreen.ShowClanOptions();
        }

        public void OnBrowseClansPress()
        {
            pmc.mainMenu.clanScreen.ShowClanBrowser();
        }

        /// <summary>
        /// A viewer without a clan who is invited joins directly, whatever the recruitment type.
        /// Public clans are joined at once, and private clans ask for confirmation before applying.
        /// Other recruitment types do nothing. Any viewer with a non-empty ClanID gets the leave
        /// confirmation instead.
        /// </summary>
        public void OnClanJoinLeavePress()
        {
            if (string.IsNullOrEmpty(pmc.player.ClanID))
            {
                if (clanInfo.clan.InvitedPlayers != null 
                    && clanInfo.clan.InvitedPlayers.Contains(pmc.player.PublicProfileID))
                {
                    JoinClan();
                }
                else if (clanInfo.clan.Recruitment == ClanRecruitmentType.Public)
                {
                    JoinClan();
                }
                else if (clanInfo.clan.Recruitment == ClanRecruitmentType.Private)
                {
                    InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("ClanApplicationInfo"), ScriptLocalization.Get("ClanApplicationTitle"), false,
                                                   () => { return; }, ScriptLocalization.Get("No"),
                                                   () => { ApplyToClan(); }, ScriptLocalization.Get("Yes"));
                }
            }
            else
            {
                InfoPopupUI.instance.ShowInfo(string.Empty, ScriptLocalization.Get("ClanLeaveTitle"), false,
                                               () => { return; }, ScriptLocalization.Get("No"),
                                               () => { LeaveClan(); }, ScriptLocalization.Get("Yes"));
            }
        }

        /// <summary>
        /// Applying sends the same join request as JoinClan, then hides Join and shows the
        /// application confirmation.
        /// </summary>
        public void ApplyToClan()
        {
            JoinClan();
            joinButton.gameObject.SetActive(false);
            InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("ClanApplicationConfirmation"), ScriptLocalization.Get("ClanApplicationTitle"));
        }

        public void JoinClan()
        {
            // No callback is passed, so nothing in this panel reacts to the request's result.
            new JoinClanWebRequest().Send(clanInfo.clan.id, null);
        }

        /// <summary>
        /// Leaving sends a LeaveClan message through the coordinator, then clears the hub's old
        /// messages.
        /// </summary>
        public void LeaveClan()
        {
            SiegeMessage leaveMsg = new SiegeMessage
            {
                messageType = SiegeMessageType.LeaveClan
            };
            pmc.SendClanMessage(leaveMsg);

            pmc.mainMenu.clanScreen.clanHub.ClearOldMessages();
        }

        public void OnReturnPress()
        {
            this.Hide();
        }

        public void SendMessage()
        {
            string messageContents = messageContent.text;
            // Whitespace-only input counts as empty and shows an error popup instead of sending.
            if (!string.IsNullOrEmpty(messageContents.Trim()))
            {
                // The rank comes from the viewer's own clan (playerClan), not from the displayed
                // clanInfo.
                ClanRank playerRank = pmc.playerClan.Members[pmc.player.PublicProfileID];
                // The header is the localized MessageTitle format filled with the sender's rank
                // name and display name.
                string header = string.Format(ScriptLocalization.Get("MessageTitle"), ScriptLocalization.Get(string.Format("ClanRank{0}", (int)playerRank)), pmc.player.DisplayName);

                // TargetPlayerId is the id stored by ShowMessageUI. It is an empty string when the
                // composer was opened without a target.
                SiegeMessage siegeMessage = new SiegeMessage
                {
                    messageType = SiegeMessageType.SendClanMessage,
                    MessageText = messageContents,
                    MessageHeader = header,
                    TargetPlayerId = messageTargetId 
                };
                pmc.SendClanMessage(siegeMessage);

                InfoPopupUI.instance.ShowInfo(string.Empty, ScriptLocalization.Get("MessageSent"));
                HideMessageUI();
            }
            else
            {
                InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("MessageEmptyContents"), ScriptLocalization.Get("MessageEmptyHeader"));
            }
        }

        /// <summary>
        /// Opens the composer for an optional recipient. The previous open tween is killed, so the
        /// 0.85-to-1 pop restarts from its start scale.
        /// </summary>
        public void ShowMessageUI(string targetPlayerId = "")
        {
            messageTargetId = targetPlayerId;
            messageUI.SetActive(true);
            if (messageOpenTween != null)
            {
                messageOpenTween.Kill();
                messageOpenTween = null;
            }
            messageScaleRect.localScale = Vector3.one * 0.85f;
            messageOpenTween = messageScaleRect.DOScale(1f, 0.25f).SetEase(Ease.OutBack);
        }

        public void HideMessageUI()
        {
            // Clearing the text makes the next open start with an empty field.
            messageContent.text = string.Empty;
            messageUI.SetActive(false);
        }
    }
}
