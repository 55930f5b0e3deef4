/*
 * Runs the replay browser popup, which has two tabs: the player's own matches and featured matches
 * between other players. Initialize or LoadReplayHeaders requests headers from the server.
 * OnReplaysLoaded then rebuilds the ReplayDisplayItem list and puts each header in a tab by
 * whether the local player appears in it. The static viewedBattles map is loaded from PlayerPrefs
 * in Awake, written by SaveViewedBattles and shared with the display items. Sharing runs through
 * ShowSharePopup, which remembers an item index, and OnSharePress, which checks the input and
 * sends the replay as a clan message.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ReplayUI : MonoBehaviour
    {
        public ReplayDisplayItem replayPrefab;
        public PopupHandler disabler;
        public GameObject replayDisplay;
        public GameObject featuredDisplay;
        public RectTransform replaysContainer;
        public RectTransform featuredContainer;
        public Button replaysButton;
        public Button featuredButton;
        public RectTransform myReplayTabRect;
        public RectTransform featuredReplayTabRect;
        public RectTransform pageContainer;
        public float footerButtonsAspectRatio = 6.07f;
        public GameObject noplayerreplays;
        public GameObject nofeaturedreplays;
        public GameObject leftTopEdge;
        public GameObject rightTopEdge;
        public GameObject shareReplayPopup;
        public List<Image> lightRecolorTargets;
        public List<Image> darkRecolorTargets;
        public InputField replayShareMessage;
        public Color featureReplayLightColor;
        public Color featureReplayDarkColor;
        public Color selfReplayLightColor;
        public Color selfReplayDarkColor;

        /// <summary>
        /// The map is static so every ReplayDisplayItem can read it. It maps a match GUID to the
        /// UTC time the replay was first watched.
        /// </summary>
        public static Dictionary<string, DateTime> viewedBattles = new Dictionary<string, DateTime>();

        PlayerModelCoordinator pmc;
        Sequence openSequence;
        /// <summary>
        /// Index into replayDisplayItems for the share popup; it stays -1 until ShowSharePopup sets
        /// it.
        /// </summary>
        int selectedReplayIndex = -1;

        /// <summary>
        /// Null until Initialize first runs past the offline check. OnReplaysLoaded and
        /// OnSharePress use it without a null check; the Select methods and RefreshShareButtons
        /// check for null.
        /// </summary>
        public List<ReplayDisplayItem> replayDisplayItems { get; set; }

        public void Awake()
        {
            // A stored JSON map replaces the empty default; with nothing stored, the empty
            // dictionary stays.
            string viewedBattlesJson = PlayerPrefs.GetString("viewedBattles", string.Empty);
            if (!string.IsNullOrEmpty(viewedBattlesJson))
            {
                viewedBattles = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(viewedBattlesJson);
            }
        }

        public void Start()
        {
            // Resize button bar based on current screen aspect ratio
            Canvas c = GetComponentInParent<Canvas>();
            RectTransform canvasRect = c.gameObject.GetComponent<RectTransform>();

            RectTransform rect = GetComponent<RectTransform>();
            // Height becomes the canvas height minus the footer height implied by the aspect
            // ratio. On a 1080 x 1920 canvas this is 1920 - 1080 / 6.07 ≈ 1742.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, canvasRect.sizeDelta.y - (canvasRect.sizeDelta.x / footerButtonsAspectRatio));
        }

        public void Initialize(PlayerModelCoordinator pmc)
        {
            // In offline mode nothing is fetched and the item list is not recreated.
            if (GameMaster.instance.offlineMode) { return; }
            this.pmc = pmc;
            if (pmc != null && pmc.player != null)
            {
                // OnReplaysLoaded clears and refills replayDisplayItems, so it depends on the list
                // created below.
                new FetchReplayHeaders().Send(pmc.player.PublicProfileID, OnReplaysLoaded);
            }

            if (replayDisplayItems != null)
            {
                for (int i = 0; i < replayDisplayItems.Count; i++)
                {
                    Destroy(replayDisplayItems[i].gameObject);
                }
            }
            replayDisplayItems = new List<ReplayDisplayItem>();

            // Each Initialize opens on the featured tab.
            SelectFeatured();
        }

        public static void SaveViewedBattles()
        {
            // Expired keys are collected first and removed afterwards, because removing from a
            // Dictionary while enumerating it throws.
            List<string> oldBattles = new List<string>();
            foreach (KeyValuePair<string, DateTime> kvp in viewedBattles)
            {
                // Remove if older than 1 week
                if (kvp.Value < GameMaster.instance.ClientTimeUTC() - System.TimeSpan.FromDays(7))
                {
                    oldBattles.Add(kvp.Key);
                }
            }
            foreach (string s in oldBattles)
            {
                viewedBattles.Remove(s);
            }
            // The pruned map is written back to the same PlayerPrefs key that Awake reads.
            PlayerPrefs.SetString("viewedBattles", Newtonsoft.Json.JsonConvert.SerializeObject(viewedBattles));
        }


        public void Show()
        {
            // Each opening fetches the headers again and rebuilds the list. The main menu scroll
            // stays locked while the popup is open, and Hide unlocks it with the same offset.
            Initialize(GameMaster.instance.pmc);
            GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -100);
            disabler.Show();
        }

        public void Hide()
        {
            GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -100);
            disabler.Hide();
        }

        public void LoadReplayHeaders()
        {
            if (GameMaster.instance.offlineMode) { return; }
            if (pmc != null && pmc.player != null)
            {
                new FetchReplayHeaders().Send(pmc.player.PublicProfileID, OnReplaysLoaded);
            }
        }

        public void OnReplaysLoaded(List<BattleHeader> replayHeaders)
        {
            for (int i = 0; i < replayDisplayItems.Count; i++)
            {
                Destroy(replayDisplayItems[i].gameObject);
            }
            // Old cards are destroyed and the list emptied first, so repeated loads do not
            // duplicate cards.
            replayDisplayItems.Clear();

            // Both empty-state placeholders start visible, and each is hidden as soon as one card
            // lands in its tab.
            nofeaturedreplays.SetActive(true);
            noplayerreplays.SetActive(true);
            foreach (BattleHeader header in replayHeaders)
            {
                // A header where the local player is in neither slot becomes a featured card; any
                // header that includes the player becomes one of their own replays.
                if (header.players[0].PlayerProfileID != pmc.player.PublicProfileID && header.players[1].PlayerProfileID != pmc.player.PublicProfileID)
                {
                    nofeaturedreplays.SetActive(false);
                    ReplayDisplayItem replayItem = Instantiate(replayPrefab, featuredContainer);
                    // Scale is set to one after parenting, so every card starts at unit scale
                    // before itemAnimateIn changes it.
                    replayItem.transform.localScale = Vector3.one;
                    replayItem.Initialize(header, pmc, true);
                    replayDisplayItems.Add(replayItem);
                }
                else
                {
                    noplayerreplays.SetActive(false);
                    ReplayDisplayItem replayItem = Instantiate(replayPrefab, replaysContainer);
                    replayItem.transform.localScale = Vector3.one;
                    replayItem.Initialize(header, pmc, false);
                    replayDisplayItems.Add(replayItem);
                }
            }
            // Ending with SelectFeatured switches to the featured tab and plays the entry
            // animation for every new card.
            SelectFeatured();
        }

        public void ResetUI()
        {
            // Hide runs only when the popup is open, so a reset does not touch the scroll lock or
            // the handler while the popup is closed.
            if (disabler.IsDisplayed)
            {
                Hide();
            }
        }

        public void RefreshUI()
        {
            // Both lists scroll back to their start whenever a tab is selected.
            replaysContainer.anchoredPosition = Vector2.zero;
            featuredContainer.anchoredPosition = Vector2.zero;

            RefreshShareButtons();
        }

        public void SelectReplays()
        {
            foreach (Image i in lightRecolorTargets)
            {
                i.color = selfReplayLightColor;
            }
            foreach (Image i in darkRecolorTargets)
            {
                i.color = selfReplayDarkColor;
            }
            leftTopEdge.SetActive(true);
            rightTopEdge.SetActive(false);
            // Every card in both tabs replays its entry animation, including cards in the hidden
            // tab.
            for (int i = 0; replayDisplayItems != null && i < replayDisplayItems.Count; i++)
            {
                replayDisplayItems[i].itemAnimateIn();
            }
            // The active tab's button is made non-interactive, so only the other tab can be
            // pressed.
            replaysButton.interactable = false;
            featuredButton.interactable = true;
            replayDisplay.gameObject.SetActive(true);
            featuredDisplay.gameObject.SetActive(false);
            // Moving the other tab's button group to the first sibling draws it behind the active
            // one, because earlier UI siblings render first.
            featuredButton.transform.parent.SetAsFirstSibling();
            RefreshUI();
        }

        public void SelectFeatured()
        {
            foreach (Image i in lightRecolorTargets)
            {
                i.color = featureReplayLightColor;
            }
            foreach (Image i in darkRecolorTargets)
            {
                i.color = featureReplayDarkColor;
            }
            leftTopEdge.SetActive(false);
            rightTopEdge.SetActive(true);
            for (int i = 0; replayDisplayItems != null && i < replayDisplayItems.Count; i++)
            {
                replayDisplayItems[i].itemAnimateIn();
            }
            replaysButton.interactable = true;
            featuredButton.interactable = false;
            replayDisplay.gameObject.SetActive(false);
            featuredDisplay.gameObject.SetActive(true);
            replaysButton.transform.parent.SetAsFirstSibling();
            RefreshUI();
        }

        public void RefreshShareButtons()
        {
            if (replayDisplayItems == null)
            {
                return;
            }

            foreach (ReplayDisplayItem rdi in replayDisplayItems)
            {
                rdi.RefreshShareButton();
            }
        }
        public void ShowSharePopup(int replayIndex)
        {
            // The index comes from ReplayDisplayItem.OnSharePress through IndexOf, which returns
            // -1 for an item not in the list. OnSharePress below ignores values outside the list.
            selectedReplayIndex = replayIndex;
            shareReplayPopup.SetActive(true);
            replayShareMessage.text = string.Empty;

            // Animate share popup
            if (openSequence != null)
            {
                openSequence.Kill();
                openSequence = null;
            }
            openSequence = DOTween.Sequence();

            // Fade in
            Image bg = shareReplayPopup.GetComponent<Image>();
            // The scale tween targets the popup's first child, so the panel must be child 0.
            Transform rt = shareReplayPopup.transform.GetChild(0);

            Color c = bg.color;
            c.a = 0;
            bg.color = c;
            Tweener fade = bg.DOFade(0.75f, 0.5f).SetEase(Ease.OutQuint);
            openSequence.Append(fade);


            rt.localScale = Vector3.one * 0.85f;

            // Join starts the scale from 0.85 to 1 together with the 0.5 s fade to 0.75, so the
            // whole sequence lasts 0.5 s.
            Tweener scale = rt.DOScale(1, 0.25f).SetEase(Ease.OutBack);
            openSequence.Join(scale);

            openSequence.Play();
        }
        public void HideSharePopup()
        {
            shareReplayPopup.SetActive(false);
        }

        public void OnSharePress()
        {
            if (GameMaster.instance != null && GameMaster.instance.pmc != null)
            {
                PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                // A missing or stale selection returns before any lookup into replayDisplayItems.
                if (selectedReplayIndex < 0 || selectedReplayIndex >= replayDisplayItems.Count) { return; }

                if (string.IsNullOrEmpty(pmc.player.ClanID))
                {
                    // Player is not in a clan - show warning pop-up
                    pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("ReplayNotInClanError"), Color.white);
                    return;
                }
                else if (pmc.mainMenu.clanScreen.clanHub.HasSharedReplay(replayDisplayItems[selectedReplayIndex].header.matchGUID))
                {
                    // Replay has already been shared - show warning pop-up
                    pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("ReplayAlreadySharedError"), Color.white);
                    return;
                }
                else if (string.IsNullOrEmpty(replayShareMessage.text.Trim()))
                {
                    // Message is empty warning
                    pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("EmptyMessageWarning"), Color.white);
                    return;
                }

                // Slot 0 of the header always becomes P1 and slot 1 becomes P2, whichever side the
                // local player was on.
                ReplayDisplayPayload p = new ReplayDisplayPayload
                {
                    ShareMessage = replayShareMessage.text.Trim(),
                    P1DisplayName = replayDisplayItems[selectedReplayIndex].header.players[0].DisplayName,
                    P2DisplayName = replayDisplayItems[selectedReplayIndex].header.players[1].DisplayName,
                    P1ClanName = replayDisplayItems[selectedReplayIndex].header.players[0].ClanName,
                    P2ClanName = replayDisplayItems[selectedReplayIndex].header.players[1].ClanName,
                    P1ClanBackground = replayDisplayItems[selectedReplayIndex].header.players[0].ClanBackground,
                    P1ClanBorder = replayDisplayItems[selectedReplayIndex].header.players[0].ClanBorder,
                    P1ClanIcon = replayDisplayItems[selectedReplayIndex].header.players[0].ClanIcon,
                    P2ClanBackground = replayDisplayItems[selectedReplayIndex].header.players[1].ClanBackground,
                    P2ClanBorder = replayDisplayItems[selectedReplayIndex].header.players[1].ClanBorder,
                    P2ClanIcon = replayDisplayItems[selectedReplayIndex].header.players[1].ClanIcon
                };
                string replayJsonPayload = Newtonsoft.Json.JsonConvert.SerializeObject(p);
                if (!string.IsNullOrEmpty(replayJsonPayload))
                {
                    // The match GUID travels as ReplayID, while the JSON payload carries the
                    // message, the names and the clan emblems for display.
                    pmc.SendClanMessage(new SiegeMessage
                    {
                        messageType = SiegeMessageType.ShareReplay,
                        ReplayID = replayDisplayItems[selectedReplayIndex].header.matchGUID,
                        MessageText = replayJsonPayload
                    });
                }
                // The popup closes and the menu scrolls to the clan page right after the send.
                HideSharePopup();

                pmc.mainMenu.ScrollToClanPage();
            }
        }

    }
}
