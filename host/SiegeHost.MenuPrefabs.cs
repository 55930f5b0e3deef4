// The start: the parts of the main menu's popups and pages that the menu jobs (12 to 24) reach, as
// the project's prefab assets would hold them: the arrays the code indexes (by chest id, rarity,
// slot), the nested objects it walks up to, the row prefabs of its lists and the viewports those
// lists lay rows out in. Everything else is left to the engine's blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalvodor.Siege.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Siege.Host
{
    public partial class SiegeHost
    {
        /// <summary>Enough entries for every chest id, rarity, reward kind and slot the menu indexes.</summary>
        const int MenuArtCount = 32;

        /// <summary>The popups and page parts of the main menu prefab that the menu jobs use.</summary>
        static void MenuScreenPrefabs(MainMenuUI mainMenu)
        {
            GameObject menu = mainMenu.gameObject;
            // the header's gold, gem and XP counters belong to the menu they sit in
            mainMenu.headerUI.mainMenu = mainMenu;
            mainMenu.headerUI.goldRewardApplySound = HeaderSounds[0];
            mainMenu.headerUI.gemRewardApplySound = HeaderSounds[1];
            // each counter's text sits in its box inside the counter, which the header punches
            foreach (string counter in new[] { "xpText", "goldText", "gemsText" })
            {
                TextMeshProUGUI text = PrefabChild(PrefabChild(PrefabChild(mainMenu.headerUI.gameObject, counter), "Box"), "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
                typeof(MainMenuUI).GetField(counter).SetValue(mainMenu, text);
            }
            mainMenu.chestPopupUIPrefab = ChestPopupPrefab();
            // the card level-up popup hides by deactivating itself (its handler hides the menu's
            // copy on Awake; the info panel activates it, and a close of a hidden one is ignored)
            CardLevelUpUI cardLevelUp = EngineLoop.CreatePrefab("CardLevelUpUI", typeof(CardLevelUpUI), typeof(PopupHandler)).GetComponent<CardLevelUpUI>();
            cardLevelUp.disabler = cardLevelUp.GetComponent<PopupHandler>();
            cardLevelUp.disabler.disabler = cardLevelUp.gameObject;
            cardLevelUp.disabler.disableType = UIDisableType.GameObjectDeactivate;
            mainMenu.cardLevelUpUIPrefab = Screen(cardLevelUp);
            mainMenu.levelUpUIPrefab = Screen<LevelUpUI>(EngineLoop.CreatePrefab("LevelUpUI", typeof(LevelUpUI)));
            mainMenu.infoPanel = Screen<InfoPanelUI>(PrefabChild(menu, "InfoPanelUI", typeof(InfoPanelUI)));
            mainMenu.unlockChestPopup = Screen<UnlockChestPopup>(PrefabChild(menu, "UnlockChestPopup", typeof(UnlockChestPopup)));

            // a profile shows the deck's 4 troops and 8 spells
            PlayerProfileUI profile = Screen<PlayerProfileUI>(PrefabChild(menu, "PlayerProfileUI", typeof(PlayerProfileUI)));
            profile.warriorCards = PrefabChildren<ProfileCardUI>(profile.gameObject, "Troop", 4, typeof(CanvasGroup));
            profile.spellCards = PrefabChildren<ProfileCardUI>(profile.gameObject, "Spell", 8, typeof(CanvasGroup));
            mainMenu.playerProfileUI = profile;

            // the battle page: four chest slots, the champion chest screen, the news and the leaderboard
            BattleScreenUI battle = mainMenu.battleScreenPrefab;
            Fill(battle, "chests", 4);
            foreach (ChestUnlockUI slot in battle.chests) Screen(slot);
            battle.championChestUI = Screen<ChampionChestUI>(PrefabChild(battle.gameObject, "ChampionChestUI", typeof(ChampionChestUI)));
            OwnPopups(battle);
            Screen(battle.optionsUI);

            // the shop: its gold packs, gem packs and chests (silver, gold, magic), with their popups
            ShopUI shop = mainMenu.shopPrefab;
            OwnPopups(shop);
            shop.chestPopup = Screen<ShopChestPopup>(PrefabChild(shop.gameObject, "ShopChestPopup", typeof(ShopChestPopup)));
            shop.purchaseCoinsPopup = Screen<PurchaseCoinsPopup>(PrefabChild(shop.gameObject, "PurchaseCoinsPopup", typeof(PurchaseCoinsPopup)));
            shop.purchaseCoinsPopup.shop = shop;
            shop.goldUIItems = Items<GoldUIItem>(shop.gameObject, "Gold", 3);
            shop.gemUIItems = Items<GemUIItem>(shop.gameObject, "Gems", 6);
            shop.chestUIItems = Items<ChestUIItem>(shop.gameObject, "Chest", 3);
            for (int i = 0; i < shop.chestUIItems.Length; i++) shop.chestUIItems[i].chestId = i + 2;
            // the first offer carousel scrolls the card of the shop's offer track
            shop.specialOfferCarouselA = PrefabChild(shop.gameObject, "SpecialOfferCarouselA", typeof(SpecialOfferCarouselUI)).GetComponent<SpecialOfferCarouselUI>();
            shop.specialOfferCarouselA.infiniteScroll = PrefabChild(shop.specialOfferCarouselA.gameObject, "Scroll", typeof(UnityEngine.UI.Extensions.UI_InfiniteScroll), typeof(ScrollRect)).GetComponent<UnityEngine.UI.Extensions.UI_InfiniteScroll>();
            ScrollRect offerScroll = shop.specialOfferCarouselA.infiniteScroll.GetComponent<ScrollRect>();
            offerScroll.content = (RectTransform)PrefabChild(offerScroll.gameObject, "Content").transform;
            SpecialOfferUI offerCard = PrefabChild(offerScroll.content.gameObject, "SpecialOffer", typeof(SpecialOfferUI)).GetComponent<SpecialOfferUI>();
            offerCard.trackId = "shopa1";
            offerCard.carousel = shop.specialOfferCarouselA;
            shop.specialOfferCarouselA.specialOfferContainers = new[] { offerCard };

            // the news and inbox popup, and the leaderboard with its row prefab and viewport
            NewsUI news = Screen(battle.newsUI);
            news.NewsItemPrefab = NewsItemPrefab();
            LeaderboardUI leaderboard = Screen(battle.leaderboardUI);
            leaderboard.battleScreenUi = battle;
            SmartListScroller rows = PrefabChild(leaderboard.gameObject, "Rows", typeof(SmartListScroller)).GetComponent<SmartListScroller>();
            rows.leaderboardEntryUIPrefab = EngineLoop.CreatePrefab("LeaderboardEntryUI", typeof(LeaderboardEntryUI)).GetComponent<LeaderboardEntryUI>();
            rows.itemHeight = 100f;
            rows.scrollRect = PrefabChild(rows.gameObject, "Scroll", typeof(ScrollRect)).GetComponent<ScrollRect>();
            rows.scrollRect.viewport = Viewport(rows.scrollRect.gameObject);
            rows.scrollRect.content = (RectTransform)PrefabChild(rows.scrollRect.viewport.gameObject, "Content").transform;
            leaderboard.smartLeaderboardList = rows;

            // the tier screen: its rows and season reset markers, listed in the content of its scroll view
            TierUI tiers = Screen<TierUI>(PrefabChild(menu, "TierUI", typeof(TierUI)));
            tiers.tierEntryPrefab = Screen<TierEntryUI>(EngineLoop.CreatePrefab("TierEntryUI", typeof(TierEntryUI)));
            tiers.seasonResetMarkerPrefab = EngineLoop.CreatePrefab("SeasonResetMarkerUI", typeof(SeasonResetMarkerUI)).GetComponent<SeasonResetMarkerUI>();
            tiers.scroll = PrefabChild(tiers.gameObject, "Scroll", typeof(ScrollRect)).GetComponent<ScrollRect>();
            tiers.scroll.viewport = Viewport(tiers.scroll.gameObject);
            tiers.scroll.content = tiers.tierEntryContainer = (RectTransform)PrefabChild(tiers.scroll.viewport.gameObject, "Content", typeof(VerticalLayoutGroup)).transform;
            mainMenu.tierUI = tiers;

            mainMenu.clanScreenPrefab = ClanScreenPrefab();

            // the challenges page's info popup, which the page reopens whenever it shows
            ChallengesUI challenges = mainMenu.challengesScreenPrefab;
            if (challenges.challengeInfoPopupPrefab == null)
            {
                challenges.challengeInfoPopupPrefab = Screen<ChallengeInfoPopup>(EngineLoop.CreatePrefab("ChallengeInfoPopup", typeof(ChallengeInfoPopup)));
            }

            // the options screen's device link popup and its sections start hidden
            OptionsUI options = battle.optionsUI;
            options.deviceLinkPopup = PrefabChild(options.gameObject, "DeviceLink");
            options.deviceLinkPopup.SetActive(false);
            options.initialOptions = PrefabChild(options.deviceLinkPopup, "Choice");
            options.oldDeviceLinkSection = PrefabChild(options.deviceLinkPopup, "OldDevice");
            options.newDeviceLinkSection = PrefabChild(options.deviceLinkPopup, "NewDevice");
            options.errorSection = PrefabChild(options.deviceLinkPopup, "Error");
        }

        /// <summary>
        /// The clan page and the panels it makes: the hub with one row prefab per kind of clan
        /// message, the clan browser, the clan info with its member rows, the creation and options
        /// forms and the card request panel.
        /// </summary>
        static ClanUI ClanScreenPrefab()
        {
            ClanUI clan = Screen<ClanUI>(EngineLoop.CreatePrefab("ClanUI", typeof(ClanUI)));
            clan.lockedScreenPrefab = EngineLoop.CreatePrefab("LockedClanLabel", typeof(LockedClanLabel)).GetComponent<LockedClanLabel>();
            ClanHubUI hub = Screen<ClanHubUI>(EngineLoop.CreatePrefab("ClanHubUI", typeof(ClanHubUI)));
            hub.entryPrefabs = new VirtualListEntry[]
            {
                Row<ClanMessageUI>(), Row<ClanJoinLeaveMessageUI>(), Row<DonationRequestMessageUI>(), Row<FriendlyBattleMessageUI>(), Row<ClanReplayMessageUI>()
            };
            VirtualList(hub);
            // the replay popup a shared replay's info button opens shows both players' decks
            hub.replayPopup = PrefabChild(hub.gameObject, "ClanReplayPopupUI", typeof(ClanReplayPopupUI)).GetComponent<ClanReplayPopupUI>();
            Fill(hub.replayPopup, "replayProfiles", 2);
            foreach (ReplayProfileUIItem profile in hub.replayPopup.replayProfiles)
            {
                Fill(profile, "warriorCards", GameConstants.unitsInDeck);
                Fill(profile, "spellCards", 8);
            }
            hub.replayPopup.gameObject.SetActive(false);
            clan.clanHubPrefab = hub;

            BrowseClansUI browser = Screen<BrowseClansUI>(EngineLoop.CreatePrefab("BrowseClansUI", typeof(BrowseClansUI)));
            browser.entryPrefabs = new VirtualListEntry[] { Row<ClanEntryUI>(), Row<AdvancedOptionsUI>() };
            VirtualList(browser);
            clan.browseClansPrefab = browser;

            ClanInfoUI info = Screen<ClanInfoUI>(EngineLoop.CreatePrefab("ClanInfoUI", typeof(ClanInfoUI)));
            info.entryPrefabs = new VirtualListEntry[] { Row<ClanMemberEntryUI>() };
            VirtualList(info);
            clan.clanInfoPrefab = info;

            clan.clanCreationPrefab = Screen<ClanCreationOptionsUI>(EngineLoop.CreatePrefab("ClanCreationUI", typeof(ClanCreationOptionsUI)));
            clan.clanOptionsPrefab = Screen<ClanCreationOptionsUI>(EngineLoop.CreatePrefab("ClanOptionsUI", typeof(ClanCreationOptionsUI)));

            // the card request panel lists owned cards in a grid, with the selection panel among them
            DonationSelectionUI request = Screen<DonationSelectionUI>(EngineLoop.CreatePrefab("DonationSelectionUI", typeof(DonationSelectionUI)));
            request.cardUIContainer = (RectTransform)PrefabChild(request.gameObject, "Cards", typeof(GridLayoutGroup)).transform;
            request.cardSelectionUI = (RectTransform)PrefabChild(request.cardUIContainer.gameObject, "Selection", typeof(CanvasGroup)).transform;
            request.requestButton = PrefabChild(request.gameObject, "RequestButton");
            request.timeTilNextDonationText = PrefabChild(request.gameObject, "NextRequest", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            clan.cardRequestPrefab = request;

            // the page's panels start hidden; the page shows the one the player's state calls for
            foreach (Component panel in new Component[] { clan.lockedScreenPrefab, hub, browser, info, clan.clanCreationPrefab, clan.clanOptionsPrefab, request })
            {
                panel.gameObject.SetActive(false);
            }
            return clan;
        }

        /// <summary>A row prefab of a virtual list.</summary>
        static T Row<T>() where T : VirtualListEntry
        {
            return Screen<T>(EngineLoop.CreatePrefab(typeof(T).Name, typeof(T)));
        }

        /// <summary>A virtual list's viewport (tall enough for a screen of rows) and its content.</summary>
        static void VirtualList(VirtualListScroller list)
        {
            list.viewport = Viewport(list.gameObject);
            list.content = (RectTransform)PrefabChild(list.viewport.gameObject, "Content").transform;
        }

        static RectTransform Viewport(GameObject owner)
        {
            RectTransform viewport = (RectTransform)PrefabChild(owner, "Viewport").transform;
            viewport.sizeDelta = new Vector2(1080f, 1600f);
            return viewport;
        }

        /// <summary>
        /// A news or inbox entry: each reward text sits in a holder with its icon, and the reward
        /// chest sits two levels down, in its frame inside the reward area.
        /// </summary>
        static GameObject NewsItemPrefab()
        {
            NewsItem item = EngineLoop.CreatePrefab("NewsItem", typeof(NewsItem)).GetComponent<NewsItem>();
            item.xpRewardText = PrefabChild(PrefabChild(item.gameObject, "XpReward"), "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            item.goldRewardText = PrefabChild(PrefabChild(item.gameObject, "GoldReward"), "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            item.gemRewardText = PrefabChild(PrefabChild(item.gameObject, "GemReward"), "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            item.chestRewardChestUI = PrefabChild(PrefabChild(PrefabChild(item.gameObject, "ChestReward"), "Frame"), "Chest", typeof(ChestUI)).GetComponent<ChestUI>();
            return item.gameObject;
        }

        /// <summary>The sounds the header times its reward counters by (their clips are blank).</summary>
        static readonly string[] HeaderSounds = { "GoldRewardApply", "GemRewardApply" };

        /// <summary>The audio manager's clip list: a blank clip for each sound the menu looks up by name (the header's, and the options' button sound).</summary>
        static AudioManager MenuSounds(AudioManager audio)
        {
            List<AudioIndex> clips = HeaderSounds.Concat(new[] { "Select_Button" }).Select(name => new AudioIndex(name, new AudioClip { name = name })).ToList();
            audio.audioIndexList = new List<AudioIndexList> { new AudioIndexList("Menu", clips, clips.Count, false) };
            return audio;
        }

        /// <summary>A screen part: popups of its own and its art arrays filled.</summary>
        static T Screen<T>(GameObject go) where T : Component
        {
            return Screen(go.GetComponent<T>());
        }

        static T Screen<T>(T screen) where T : Component
        {
            OwnPopups(screen);
            FillArrays(screen, MenuArtCount);
            return screen;
        }

        /// <summary>
        /// Rows of a [Serializable] item list (the shop's packs and chests): each item's art
        /// fields hold parts of a child of the owner.
        /// </summary>
        static T[] Items<T>(GameObject owner, string name, int count) where T : class, new()
        {
            T[] items = new T[count];
            for (int i = 0; i < count; i++)
            {
                T item = new T();
                GameObject row = PrefabChild(owner, name + i);
                foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (f.FieldType == typeof(GameObject)) f.SetValue(item, PrefabChild(row, f.Name));
                    else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(item, PrefabChild(row, f.Name, f.FieldType).GetComponent(f.FieldType));
                }
                items[i] = item;
            }
            return items;
        }

        /// <summary>The chest opening popup: its effects and sounds per chest id, reward kind and rarity, and the row of a draft's choices.</summary>
        static ChestPopupUI ChestPopupPrefab()
        {
            ChestPopupUI popup = EngineLoop.CreatePrefab("ChestPopupUI", typeof(ChestPopupUI)).GetComponent<ChestPopupUI>();
            popup.draftButtonParent = (RectTransform)PrefabChild(popup.gameObject, "DraftButtons").transform;
            OwnPopups(popup);
            FillArrays(popup, MenuArtCount);
            return popup;
        }

        /// <summary>
        /// Gives each PopupHandler field of the screen that is still empty a handler of its own
        /// that shows and hides its own canvas, as each popup in the project's prefabs has. (A
        /// blank handler would share the one blank canvas with every other blank, so showing one
        /// popup would show them all.) prefab: the screen is part of a prefab (else a scene
        /// object); returns the screen.
        /// </summary>
        static T OwnPopups<T>(T screen, bool prefab = true) where T : Component
        {
            for (Type t = screen.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType != typeof(PopupHandler) || f.GetValue(screen) != null) continue;
                    GameObject holder = prefab ? PrefabChild(screen.gameObject, f.Name, typeof(Canvas), typeof(PopupHandler))
                        : Child(screen.gameObject, f.Name, typeof(Canvas), typeof(PopupHandler));
                    PopupHandler handler = holder.GetComponent<PopupHandler>();
                    handler.canvasDisabler = holder.GetComponent<Canvas>();
                    handler.disableType = UIDisableType.CanvasDisable;
                    f.SetValue(screen, handler);
                }
            }
            return screen;
        }

        /// <summary>
        /// Fills every still-empty array or list field of the component whose elements are art
        /// (children or blank assets) or sound names (empty strings) with count entries.
        /// </summary>
        static void FillArrays(Component owner, int count)
        {
            for (Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    Type element = f.FieldType.IsArray ? f.FieldType.GetElementType()
                        : f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) ? f.FieldType.GetGenericArguments()[0] : null;
                    object value = f.GetValue(owner);
                    if (element == null || (value != null && ((ICollection)value).Count > 0)) continue;
                    if (element == typeof(string))
                    {
                        string[] names = new string[count];
                        for (int i = 0; i < count; i++) names[i] = string.Empty;
                        if (f.FieldType.IsArray) f.SetValue(owner, names);
                        else f.SetValue(owner, new System.Collections.Generic.List<string>(names));
                    }
                    else if (typeof(UnityEngine.Object).IsAssignableFrom(element) || element == typeof(Color))
                    {
                        Fill(owner, f.Name, count);
                    }
                }
            }
        }
    }
}
