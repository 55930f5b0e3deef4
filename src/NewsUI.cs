using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;
using SRF;
using UnityEngine.UI;
using I2.Loc;
using Newtonsoft.Json.Linq;
using DG.Tweening;
using Facebook.Unity;

/// <summary>
/// Singleton panel for news and player inbox. Unread state is tracked as minutes since 2001-01-01,
/// stored in PlayerPrefs under "LatestNewsSeen" and "LatestInboxSeen".
/// </summary>
public class NewsUI : MonoBehaviour
{
    public enum Tabs { None, News, Inbox }
    private Tabs currentTab;
    public GameObject NewsItemPrefab;
    public PopupHandler disabler;
    public GameObject newsNotification;
    public GameObject inboxNotification;
    public ScrollRect newsScroll;
    public RectTransform pageContainer;
    public RectTransform newsContentContainer;
    public ScrollRect inboxScroll;
    public RectTransform inboxContentContainer;
    public List<GameObject> tabs;
    public List<GameObject> tabShadows;
    public List<Image> darkBackgroundImages;
    public List<Image> lightBackgroundImages;
    public Color blueLightBackground;
    public Color blueDarkBackground;
    public Color greenLightBackground;
    public Color greenDarkBackground;
    public Image newsTab;
    public Image inboxTab;

    public static NewsUI instance;

    /// <summary>
    /// Set by DisplayInboxMessages when a non-redundant message is newer than the stored marker;
    /// cleared when the Inbox tab is opened.
    /// </summary>
    public bool hasMessages { get; set; }
    public bool hasNews { get; set; }
    /// <summary>
    /// Newest item seen so far, in minutes since 2001-01-01. Zero means nothing has been counted
    /// yet.
    /// </summary>
    public int latestSeenNews { get; set; }
    public int latestSeenInbox { get; set; }

    /// <summary>
    /// Unscaled time of the last fetch request; Update refetches once it is more than 300 seconds
    /// old.
    /// </summary>
    public float lastCheckedNews { get; set; }
    private PlayerModelCoordinator pmc;
    private Sequence openSequence;
    /// <summary>
    /// Last news payload received, replayed by Show so the panel can be built without waiting for a
    /// new request.
    /// </summary>
    private string theNewsJson;

    public void Awake()
    {
        instance = this;
        // Fetches at startup so the notification badge can be set before the panel is ever opened.
        FetchTheNews();
    }

    public void FetchTheNews()
    {
        // In offline mode no request is sent and lastCheckedNews is left unchanged.
        if (GameMaster.instance.offlineMode) { return; }
        lastCheckedNews = Time.unscaledTime;
        new Dalvodor.Siege.Game.GetNewsWebRequest().Send();
    }

    private void Update()
    {
        // Polls every 5 minutes of unscaled time, so pausing time scale does not stop it, and
        // never during a battle.
        if (GameMaster.instance != null && ((Time.unscaledTime - lastCheckedNews) > 300f) && !GameMaster.instance.IsInABattle())
        {
            FetchTheNews();
        }
    }

    public void Show(PlayerModelCoordinator pmc)
    {
        this.pmc = pmc;
        // Opens on Inbox when unread messages exist. SetTab then clears hasMessages, so this order
        // matters.
        SetTab(hasMessages ? Tabs.Inbox : Tabs.News);
        disabler.Show();
        // Both builders check disabler.IsDisplayed, so they must run after disabler.Show() or no
        // items are created.
        DisplayInboxMessages();
        // theNewsJson is null if no news has arrived yet; JObject.Parse would then throw.
        GotTheNews(theNewsJson);
        PlayOpenTween();
    }

    public void Hide()
    {
        if (disabler.IsDisplayed)
        {
            disabler.Hide();
            newsScroll.verticalNormalizedPosition = 1;
            inboxScroll.verticalNormalizedPosition = 1;
            // Refreshes the main-menu badge after tab changes cleared the unread flags.
            GameMaster.instance.pmc.mainMenu.battleScreen.SetNewsNotification();
        }
    }

    public void PlayOpenTween()
    {
        // Kills a sequence still running from an earlier open, so two tweens never fight over the
        // scale.
        if (openSequence != null)
        {
            openSequence.Kill();
            openSequence = null;
        }

        openSequence = DOTween.Sequence();

        // Starts at 85% and overshoots back to full size over 0.25 s.
        pageContainer.localScale = Vector3.one * .85F;
        Tweener containerScaleTween = pageContainer.DOScale(1F, .25F).SetEase(Ease.OutBack);

        openSequence.Join(containerScaleTween);

        openSequence.Play();
    }

    private void SetTab(Tabs theTab)
    {
        // Returns early when the tab is already selected, so reopening on the same tab skips the
        // marker save and the recolouring.
        if (currentTab.Equals(theTab)) { return; }

        currentTab = theTab;

        newsScroll.gameObject.SetActive(false);
        inboxScroll.gameObject.SetActive(false);
        // Badges are restored for both tabs first; the chosen tab then hides its own.
        newsNotification.SetActive(hasNews);
        inboxNotification.SetActive(hasMessages);

        switch (theTab)
        {

            case Tabs.News:
                newsScroll.gameObject.SetActive(true);
                newsNotification.SetActive(false);
                // The marker is saved only when there was unread news and a nonzero timestamp, so
                // a zero never overwrites a stored value.
                if (hasNews && latestSeenNews != 0)
                {
                    PlayerPrefs.SetInt("LatestNewsSeen", latestSeenNews);
                }
                hasNews = false;

                // Each call moves an object to the front of the sibling list, so the last one
                // moved is drawn furthest back. Here tab 1 ends up behind tab 0.
                tabs[0].transform.SetAsFirstSibling();
                tabShadows[0].transform.SetAsFirstSibling();
                tabs[1].transform.SetAsFirstSibling();
                tabShadows[1].transform.SetAsFirstSibling();
                foreach (Image image in darkBackgroundImages)
                {
                    image.color = blueDarkBackground;
                }
                foreach (Image image in lightBackgroundImages)
                {
                    image.color = blueLightBackground;
                }

                break;

            case Tabs.Inbox:
                inboxScroll.gameObject.SetActive(true);
                inboxNotification.SetActive(false);
                if (hasMessages && latestSeenInbox != 0)
                {
                    PlayerPrefs.SetInt("LatestInboxSeen", latestSeenInbox);
                }
                hasMessages = false;

                // Same as above in reverse order, so tab 0 ends up behind tab 1.
                tabs[1].transform.SetAsFirstSibling();
                tabShadows[1].transform.SetAsFirstSibling();
                tabs[0].transform.SetAsFirstSibling();
                tabShadows[0].transform.SetAsFirstSibling();
                foreach (Image image in darkBackgroundImages)
                {
                    image.color = greenDarkBackground;
                }
                foreach (Image image in lightBackgroundImages)
                {
                    image.color = greenLightBackground;
                }
                break;
        }
    }

    public void NewsTabClick()
    {
        SetTab(Tabs.News);
    }

    public void InboxTabClick()
    {
        SetTab(Tabs.Inbox);
    }

    /// <summary>
    /// Rebuilds the inbox list only while the panel is shown, but always recomputes hasMessages for
    /// the badge.
    /// </summary>
    public void DisplayInboxMessages()
    {
        Player player = GameMaster.instance.pmc.player;
        if (disabler.IsDisplayed) {
            for (int i = 0; i < inboxContentContainer.childCount; i++) {
                // The "EmptyLabel" child is kept; every other child is destroyed before
                // rebuilding.
                if (inboxContentContainer.GetChild(i).gameObject.name != "EmptyLabel")
                {
                    Destroy(inboxContentContainer.GetChild(i).gameObject);
                }
            }
        }

        DateTime historicDate = new DateTime(2001, 1, 1);

        // Starts from the stored marker, so a message only counts as unread if its minute value is
        // larger.
        latestSeenInbox = PlayerPrefs.GetInt("LatestInboxSeen", 0);

        foreach (PlayerInboxEntry message in player.Inbox.entries) {

            DateTime resultDate = message.Created;
            // Converts the timestamp to whole minutes since 2001-01-01, e.g. 2001-01-02 00:30
            // gives 1470. It fits in an int until about the year 5084.
            TimeSpan messageDate = new TimeSpan(resultDate.Ticks - historicDate.Ticks);
            int minutesMessageCreated = (int)messageDate.TotalMinutes;

            if (minutesMessageCreated > latestSeenInbox)
            {
                latestSeenInbox = minutesMessageCreated;
                // An invite to the clan the player is already in still advances the marker but
                // does not light the badge.
                if (!IsRedundantClanInviteMessage(message))
                {
                    hasMessages = true;
                }
            }

            if (disabler.IsDisplayed && !IsRedundantClanInviteMessage(message)) {
                //cool, take the message, and make a GameObject

                GameObject newInboxItem = Instantiate(NewsItemPrefab, inboxContentContainer);
                newInboxItem.transform.localScale = Vector3.one;
                NewsItem itemUI = newInboxItem.GetComponent<NewsItem>();

                switch (message.EntryType)
                {
                    case InboxEntryType.ClanInvite:
                        DisplayClanInviteMessage(message, itemUI);
                        break;
                    case InboxEntryType.JoinClanRequest:
                        DisplayJoinClanRequest(message, itemUI, player);
                        break;
                    case InboxEntryType.ClanMessage:
                    case InboxEntryType.ClanMessageDirect:
                        DisplayClanMessage(message, itemUI);
                        break;
                    case InboxEntryType.CustomerServiceMessage:
                        DisplayCustomerServiceMessage(message, itemUI);
                        break;
                    case InboxEntryType.KickNotification:
                        DisplayKickNotification(message, itemUI);
                        break;
                    case InboxEntryType.PrestigeAward:
                        DisplayPrestigeAwardMessage(message, itemUI);
                        break;
                }
            }

            // Redundant invites are never shown; a remove request is sent for each one every time
            // this runs.
            if (IsRedundantClanInviteMessage(message))
            {
                RemoveInboxMessage(message.id);
            }
        }
        GameMaster.instance.pmc.mainMenu.battleScreen.SetNewsNotification();
    }

    /// <summary>
    /// True for a clan invite whose ClanID equals the player's current ClanID.
    /// </summary>
    private bool IsRedundantClanInviteMessage(PlayerInboxEntry message)
    {
        return message.EntryType.Equals(InboxEntryType.ClanInvite) && message.ClanID == GameMaster.instance.pmc.player.ClanID;
    }

    private void DisplayClanInviteMessage(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        string headerText = string.Format(ScriptLocalization.Get("ClanInviteHeader"), message.ClanName);
        string bodyText = string.Format(ScriptLocalization.Get("ClanInviteMessage"), message.ClanName, message.PlayerName);
        newInboxItem.Setup(message.Created, headerText, bodyText, ScriptLocalization.Get("Accept"), () =>
        {
            // The player must leave their current clan first; otherwise the join request is sent
            // together with the message id.
            if (!String.IsNullOrEmpty(pmc.player.ClanID))
            {
                InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("JoinClanFail_InClan"), ScriptLocalization.Get("JoinClanFail_Header"));
            }
            else
            {
                new JoinClanWebRequest().Send(message.ClanID, message.id);
            }
        }, ScriptLocalization.Get("Decline"), () =>
        {
            RemoveInboxMessage(message.id, false);
        }, 0, 0, 0, message.ClanID);
    }

    private void DisplayKickNotification(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        string headerText = ScriptLocalization.Get("KickNotificationTitle");
        string bodyText = string.Format(ScriptLocalization.Get("KickNotification"), message.ClanName, message.PlayerName);
        string callToActionText = ScriptLocalization.Get("Accept");
        Action callToActionAction = () =>
        {
            RemoveInboxMessage(message.id, false);
        };
        newInboxItem.Setup(message.Created, headerText, bodyText, callToActionText, callToActionAction);
    }

    private void DisplayCustomerServiceMessage(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        string headerText = ExtractLocalizedMessage.Extract(message.UserHeading);
        string bodyText = ExtractLocalizedMessage.Extract(message.UserText);

        // Award values are captured here so the Accept handler animates the amounts shown on this
        // item.
        int goldReceived = message.GoldAward;
        int expReceived = message.ExperienceAward;
        int gemsReceived = message.GemAward;
        bool hasChestAward = message.ChestAward != 0;

        newInboxItem.Setup(message.Created, headerText, bodyText, ScriptLocalization.Get("Accept"), () =>
        {
            // Animations are skipped when the header UI or pmc is missing, but the message is
            // still removed.
            if (HeaderStatAnimationUI.instance != null && pmc != null) {
                if (goldReceived > 0) {
                    HeaderStatAnimationUI.instance.AnimateGoldAmount(goldReceived, pmc.player.PlayerProgress.Gold, newInboxItem.goldRewardText.transform.position, null);
                }
                if (gemsReceived > 0) {
                    HeaderStatAnimationUI.instance.AnimateGemAmount(gemsReceived, pmc.player.PlayerProgress.Gems, newInboxItem.gemRewardText.transform.position);
                }
                if (expReceived > 0) {
                    HeaderStatAnimationUI.instance.AnimateXP(expReceived, newInboxItem.xpRewardText.transform.position, pmc.mainMenu.prevXP);
                }                
                if (hasChestAward)
                {
                    pmc.mainMenu.chestPopupUI.Initialize(message.ChestAward, message.ChestAwardTier);
                }
            }
            RemoveInboxMessage(message.id, hasChestAward);
            // The panel is closed so the chest popup opened above is not hidden behind it.
            if (hasChestAward)
            {
                Hide();
            }
        }, null, null, expReceived, goldReceived, gemsReceived, "", message.ChestAward);
    }

    private void DisplayPrestigeAwardMessage(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        // ChestAwardTier doubles as the prestige tier in the localisation key, e.g. tier 2 gives
        // "PrestigeTier_2".
        string prestigeTierText = ScriptLocalization.Get($"PrestigeTier_{message.ChestAwardTier}");
        string bodyText = string.Format(ScriptLocalization.Get("PrestigeRewardDescription"), prestigeTierText);

        newInboxItem.Setup(message.Created, ScriptLocalization.Get("PrestigeRewardTitle"), bodyText, ScriptLocalization.Get("Accept"), () =>
        {
            pmc.mainMenu.chestPopupUI.Initialize(message.ChestAward, message.ChestAwardTier);
            RemoveInboxMessage(message.id, true);
            Hide();
        }, null, null, 0, 0, 0, "", message.ChestAward);
    }

    private void DisplayJoinClanRequest(PlayerInboxEntry message, NewsItem newInboxItem, Player player)
    {
        string headerText = string.Format(ScriptLocalization.Get("JoinRequestHeader"), message.PlayerName);
        string bodyText = string.Format(ScriptLocalization.Get("JoinRequest"), message.PlayerName);
        newInboxItem.Setup(message.Created, headerText, bodyText, ScriptLocalization.Get("Accept"), () =>
        {
            GameMaster.instance.pmc.SendInviteMessage(player, message.PlayerPublicProfileID);
            RemoveInboxMessage(message.id, false);
        }, ScriptLocalization.Get("Decline"), () =>
        {
            RemoveInboxMessage(message.id, false);
        }, 0, 0, 0, "", 0, 0, message.PlayerPublicProfileID);
    }

    private void DisplayClanMessage(PlayerInboxEntry message, NewsItem newInboxItem)
    {
        // Falls back to Member when the sender is not found in the player's clan roster.
        ClanRank rank = ClanRank.Member;
        if (GameMaster.instance.pmc.playerClan != null && GameMaster.instance.pmc.playerClan.Members.ContainsKey(message.PlayerPublicProfileID))
        {
            rank = GameMaster.instance.pmc.playerClan.Members[message.PlayerPublicProfileID];
        }
        string headerText = string.Format(ScriptLocalization.Get("MessageTitle"), ScriptLocalization.Get(string.Format("ClanRank{0}", (int)rank)), message.PlayerName);
        newInboxItem.Setup(message.Created, headerText, message.UserText);
    }

    private void RemoveInboxMessage(string messageid, bool hasChestReward = false)
    {
        new RemoveInboxMessageRequest().Send(messageid, hasChestReward);
    }

    /// <summary>
    /// Parses the news JSON, drops items by start and end date, platform and build, updates the
    /// unread flag, and builds items only while the panel is shown.
    /// </summary>
    public void GotTheNews(string json)
    {
        theNewsJson = json;
        DateTime historicDate = new DateTime(2001, 1, 1);
        if (disabler.IsDisplayed)
        {
            newsContentContainer.DestroyChildren();
        }

        hasNews = false;
        // Expects a top-level "news" array; a missing key throws here.
        JObject o = JObject.Parse(json);
        var newsArray = o["news"].Children().ToList();

        // Reloads the stored marker so each parse compares against the saved value, not the last
        // computed one.
        latestSeenNews = PlayerPrefs.GetInt("LatestNewsSeen", 0);

        foreach (JToken news in newsArray)
        {
            string content = null;
            string headlineContent = null;
            string buttonTxt = null;
            string buttonDoTxt = null;

            string lang = LocalizationManager.CurrentLanguageCode.ToLower();
            DateTime date = (DateTime)news["date"];
            DateTime now = GameMaster.instance.ClientTimeUTC();

            if (DateTime.Compare(now, date) < 0)
            {
                // The news item hasn't started to show yet.
                continue;
            }

            // An item with no "endDate" expires 365 days after its start date.
            DateTime endDate = date.AddDays(365);
            JToken endDateToken = news["endDate"];
            if (endDateToken != null)
            {
                endDate = (DateTime)news["endDate"];
            }

            if (DateTime.Compare(now, endDate) >= 0)
            {
                // This news item has passed its expire date.
                continue;
            }

            JToken platformToken = news["platform"];
            string platform = String.Empty;
            if (platformToken != null)
            {
                platform = ((string)platformToken).ToLower();
                // In the editor every platform filter is ignored, so all items appear. "all"
                // matches any platform.
                if (GameMaster.GetPlatform() != "EDITOR" && platform != "all" && platform != GameMaster.GetPlatform().ToLower())
                {
                    // We shouldn't show ths news as it's not intended for our platform.
                    continue;
                }
            }

            JToken buildToken = news["build"];
            string build = String.Empty;
            if (buildToken != null)
            {
                build = ((string)buildToken).ToLower();
                // Outside the editor, items marked "chinaonly" are always skipped.
                if (GameMaster.GetPlatform() != "EDITOR" && build == "chinaonly")
                {
                    // This news item is only for the China build.
                    continue;
                }
            }

            TimeSpan messageDate = new TimeSpan(date.Ticks - historicDate.Ticks);
            int minutesMessageCreated = (int)messageDate.TotalMinutes;

            // Expired and filtered items were skipped above, so they never raise the unread badge.
            if (minutesMessageCreated > latestSeenNews)
            {
                latestSeenNews = minutesMessageCreated;
                hasNews = true; 
            }

            if (disabler.IsDisplayed)
            {
                var newsItemArray = news["languages"].Children().ToList();

                foreach (JToken newsItem in newsItemArray)
                {
                    string newsItemLanguage = (string)(newsItem["language"]);
                    // Later matches overwrite earlier ones, so whichever "en" or current-language
                    // entry comes last in the array is used.
                    if (newsItemLanguage == "en" || newsItemLanguage == lang) //if we don't find a "lang" or an "en" version, the news item never gets displayed.
                    {
                        headlineContent = (string)newsItem["headline"];
                        content = (string)newsItem["text"];

                        JToken buttonTextToken = newsItem["button"];
                        JToken buttonLinkToken = newsItem["link"];

                        // A button is added only when both the label and the link are present.
                        if (buttonTextToken != null && buttonLinkToken != null)
                        {
                            buttonTxt = (string)buttonTextToken;
                            buttonDoTxt = (string)buttonLinkToken;
                        }

                    }
                }

                if (headlineContent != null)
                {
                    Debug.Log("News Item: " + headlineContent);
                    GameObject newNewsItem = Instantiate(NewsItemPrefab, newsContentContainer);
                    newNewsItem.transform.localScale = Vector3.one;
                    NewsItem newsItemUI = newNewsItem.GetComponent<NewsItem>();
                    if (buttonTxt != null)
                    {
                        newsItemUI.Setup(date, headlineContent, content, buttonTxt, ()=>{
                            Application.OpenURL(buttonDoTxt);
                        });
                    }
                    else
                    {
                        newsItemUI.Setup(date, headlineContent, content);
                    }

                }
            }
        }


     


        // The Facebook item is shown only while the SDK is initialised and the page has not been
        // visited yet.
        if (FB.IsInitialized) {
            int hasVisitedFB = PlayerPrefs.GetInt("hasVisitedFB", 0);
            int hasViewedFB = PlayerPrefs.GetInt("hasViewedFB", 0);

            // Only show until they've visited the page
            if (hasVisitedFB == 0) {
                // Still make them give one notification glow
                if (disabler.IsDisplayed)
                {
                    GameObject newNewsItem = Instantiate(NewsItemPrefab, newsContentContainer);
                    newNewsItem.transform.localScale = Vector3.one;
                    NewsItem newsItemUI = newNewsItem.GetComponent<NewsItem>();
                    newsItemUI.Setup(DateTime.MinValue, ScriptLocalization.Get("LikeOnFBTitle"), ScriptLocalization.Get("LikeOnFBMessage"),
                        ScriptLocalization.Get("LikeOnFBButton"),
                        () => {
                            PlayerPrefs.SetInt("hasVisitedFB", 1);
                            Application.OpenURL("https://www.facebook.com/examplegamepage/");
                            Destroy(newNewsItem);
                        });
                }

                // The badge lights only the first time, because hasViewedFB is set to 1 right
                // after.
                if (hasViewedFB == 0)
                {
                    hasNews = true;
                }

                PlayerPrefs.SetInt("hasViewedFB", 1);
            }
        }





        //Set our notification


        GameMaster.instance.pmc.mainMenu.newsFetched = true;
        // Flags the main menu that news has arrived, then refreshes its badge.
        GameMaster.instance.pmc.mainMenu.battleScreen.SetNewsNotification();
    }
}
