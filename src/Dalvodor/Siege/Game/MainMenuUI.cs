/*
 * Drives the main menu: it builds five page screens (shop, deck builder, battle, clan, challenges)
 * side by side inside one horizontal ScrollRect and moves between them by swipe or footer button,
 * tweening the scroll's normalized x in steps of 0.25 per page. InitializeMenuUI must run first,
 * since it creates every page and popup, sets pmc and picks the start page, and most other methods
 * read pmc.player and the page fields it fills. currentTierPage is the shared state:
 * ChangeTierPage updates it and the footer highlight, MoveTierPageT animates the scroll, and
 * OnCanvasScrollComplete resets other pages, hides off-screen canvases and runs pending shop
 * scrolls. Header XP, gold and gem labels, badge pills and callouts are refreshed from player data
 * and PlayerPrefs flags.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TiltingPoint;
using TMPro;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Update returns early until pmc and pmc.mainMenu are set, which InitializeMenuUI does when it
	/// registers this object on the coordinator.
	/// </summary>
	public class MainMenuUI : MonoBehaviour, IGameUI
	{
		// constants
		public float scrollInputRegionYMax = 0.935f;
		public int minScrollDist = 100;             // must have moved this far to trigger scroll event
		public float buttonSelectedSize = 1.2f;
		public float buttonTweenDuration = 0.15f;
		public Ease buttonTweenEase = Ease.InOutBounce;

		public static int startingPage = -1;    // if a scene (ex. battle) wants the main menu to start UI in a particular state,
												// it can set this value (ex. tab index 2 for battle tab)
		public const float SwipeScrollTime = 0.8f;
		private bool scrollLock = false;

		private const int CanvasCount = 5;

		// swiping
		public float horizontalSwipeAngle = 30f;
		/// <summary>
		/// Tolerance in normalized scroll units; within it MoveTierPageT treats the scroll as
		/// already on the target page and finishes without a tween.
		/// </summary>
		private float moveThreshold = 0.0005f;
		/// <summary>
		/// Normalized scroll x captured when a drag is classified as horizontal; later drag offsets
		/// are applied relative to it.
		/// </summary>
		private float startingScrollX;
		/// <summary>
		/// Set once a drag passes minScrollDist, so its direction is classified only once per
		/// press; cleared on release.
		/// </summary>
		private bool swipeLock;
		private bool swipeIsHorizontal;
		/// <summary>
		/// Copy of mainMenuHorizontalLocked taken at the end of the previous ScrollInputProcessor
		/// call; a release changes page only if the lock was off then.
		/// </summary>
		private bool horizontalLockTrigger;
		/// <summary>
		/// Pending shop scroll targets set by the Goto*Shop methods; OnCanvasScrollComplete applies
		/// them and then clears all three.
		/// </summary>
		private bool scrollToGems;
		private bool scrollToGemsSlow;
		private bool scrollToGold;
		public AnimationCurve canvasScrollEaseCurve;
		/// <summary>
		/// Current page tween; killed when a new one starts, or when a press begins during a page
		/// change.
		/// </summary>
		private Tweener canvasScrollTween;

		// modal
		public UnityEngine.UI.ScrollRect[] childScrollRects { get; set; }

		// UI
		[Header("Prefabs")]
		public DeckBuildingUI deckBuilderPrefab;

		public BattleScreenUI battleScreenPrefab;

		public ShopUI shopPrefab;
		public ChallengesUI challengesScreenPrefab;
		public ClanUI clanScreenPrefab;

		public ChestPopupUI chestPopupUIPrefab;
		public LevelUpUI levelUpUIPrefab;
		public CardLevelUpUI cardLevelUpUIPrefab;
		public VictoryRewardUI victoryRewardUIPrefab;
		public DebugReplayUI debugReplayPrefab;

		[Header("Base Refs")]
		public InfoPanelUI infoPanel;
		public PlayerProfileUI playerProfileUI;
		public EndCreditsCrawl creditsUI;
		public HeaderStatAnimationUI headerUI;
		public TierUI tierUI;
		public UnlockChestPopup unlockChestPopup;
		public SpecialOfferCarouselUI launchCarousel;

		public TextMeshProUGUI xpText;
		public Slider xpSlider;
		public TextMeshProUGUI goldText;
		public TextMeshProUGUI gemsText;
		public TextMeshProUGUI levelText;
		public RectTransform menuContainer;

		public TextMeshProUGUI[] pillLabels;
		public RectTransform[] pills;

		public UnityEngine.UI.RectMask2D screenmask;

		public MainMenuFooterButtonUI[] pageButtons;

		public DeckBuildingUI deckBuilder { get; private set; }

		public BattleScreenUI battleScreen { get; private set; }

		public ShopUI Shop { get; private set; }

		public ChallengesUI challengeUI { get; private set; }

		public ClanUI clanScreen { get; private set; }

		public ChestPopupUI chestPopupUI { get; private set; }

		public LevelUpUI levelUpUI { get; private set; }

		public CardLevelUpUI cardLeveUpUI { get; private set; }

		public VictoryRewardUI victoryRewardUI { get; private set; }

		/// <summary>
		/// Index of the visible page, 0 shop to 4 challenges; it indexes pageButtons, and 0.25
		/// times it is that page's normalized scroll x.
		/// </summary>
		public int currentTierPage { get; set; }
		// Page index of the clan page, where the clan browser lives (pages: 0 shop, 1 deck builder, 2 battle, 3 clan, 4 challenges)
		public enum TierPage { Browse = 3 }

		/// <summary>
		/// True between the SDK pause and resume notifications; while true the back key is ignored.
		/// </summary>
		public bool SwrveOfferVisible { get; private set; }
		/// <summary>
		/// Kept so OnDestroy can unsubscribe the same delegate that InitializeMenuUI added.
		/// </summary>
		private System.Action<TiltingPointSDK.StateChangeActions, string> appStateChanged;

		// Settings
		[Header("Settings")]
		private Vector3 mouseDownPosition;

		private Vector3 mouseUpPosition;

		public ScrollRect scroll;
		public GameObject specialShopOffer;
		public GameObject specialChallengeCallout;
		public GameObject[] clanCalloutObjects;
		public PlayerModelCoordinator pmc { get; set; }
		public int screenWidth = 1280;
		public int screenHeight = 1136;
		/// <summary>
		/// Sentinel until the first Update after initialization stores the unscaled time;
		/// ScrollInputProcessor ignores input until startDelay seconds after that.
		/// </summary>
		private float startTime = 10000000;
		private float startDelay = 3.0f; // Prevents input from registering on startup. This should be done better, but seeing as its essentially a bugfix, we don't need "good code" here.

		/// <summary>
		/// When set, the XP methods measure the bar against the previous level's requirement, and
		/// the level-up popup opens after the bar tween.
		/// </summary>
		public bool levelUpPending { get; set; }

		public bool cardLevelUpPending { get; set; }

		public bool cardLevelingUp { get; set; }

		//XP bar slider stuff
		public List<int> xpDiffs = new List<int>();

		/// <summary>
		/// XP value the bar animates from; IncrementXPUI starts each tween here and adds the amount
		/// afterwards, and RefreshXp(true) shows it.
		/// </summary>
		public int prevXP { get; set; }

		public int gainedXP { get; set; }

		#region Floating Text Stuff

		public GameObject floatingTextPrefab;
		public Sequence goldAmountTextSequence; // The sequence that moves the gold amount text
		public float floatingTextHeight;        // The amount of units to move the floating text
		public float moveDuration;              // The time it takes to move the floating text
		public AnimationCurve floatingTextEaseCurve; // Animation curve for how the text eases while moving
		public AnimationCurve floatingTextScaleEaseCurve; // Animation curve for how the text eases while scale up
		/// <summary>
		/// Realtime of the last floating text shown; a new one is dropped until moveDuration
		/// seconds have passed.
		/// </summary>
		private float lastFloatingTextTime;

		#endregion Floating Text Stuff

		/// <summary>
		/// Derived by SetScrollLock from its handler list; while true, Update skips swipe handling.
		/// </summary>
		public bool lockTouchScroll { get; set; }
		/// <summary>
		/// While true, a horizontal drag neither moves the page scroll nor disables child scroll
		/// views, and a release cannot change page.
		/// </summary>
		public bool mainMenuHorizontalLocked { get; set; }

		public bool shopScrollPending { get; set; }

		public bool newsFetched { get; set; } //set when NewsFeedManager is finished fetching to check when splash needs to hide
		public PopupHandler genericBlocker;
		public bool socialAuthDone { get; set; }

		//Store button stuff
		private bool specialShopOfferShow = false;

		private Tweener xpSliderTween;

		private bool _shopHasBundleOffer;

		public bool ShopHasBundleOffer
		{
			get
			{
				return _shopHasBundleOffer;
			}
			// Setting true is forced to false when this store rotation is already recorded under
			// LastBundlelOfferStore, so a bundle offer is flagged once per rotation; any other
			// assignment records the rotation and updates the shop button. Example: with 7 stored,
			// setting true at rotation 7 gives false, while setting it at rotation 8 gives true
			// and stores 8.
			set
			{
				if (value && PlayerPrefs.GetInt("LastBundlelOfferStore", 0) == pmc.player.StoreContents.RotationCount)
				{
					_shopHasBundleOffer = false;
					return;
				}
				PlayerPrefs.SetInt("LastBundlelOfferStore", pmc.player.StoreContents.RotationCount);
				_shopHasBundleOffer = value;
				SetSpecialOfferVisibility();
			}
		}

		private bool _shopHasSpecialOffer;

		public bool ShopHasSpecialOffer
		{
			get
			{
				return _shopHasSpecialOffer;
			}
		}

		/// <summary>
		/// Remembers per offer track which offer id was last flagged, under LastSpecialOfferStore_
		/// plus trackId. Flagging the same offer again sets the flag false without touching
		/// visibility, while clearing erases the stored id so that offer can be flagged again. With
		/// no current offer for the track, the flag is simply set as given.
		/// </summary>
		public void SetHasSpecialOffer(bool hasOffer, string trackId)
		{
			CurrentOffer currentOffer = pmc.player.OfferState.GetCurrentOffer(trackId);
			if (currentOffer != null)
			{
				if (hasOffer)
				{
					if (PlayerPrefs.GetString(string.Format("LastSpecialOfferStore_{0}", trackId), string.Empty) == currentOffer.Offer)
					{
						_shopHasSpecialOffer = false;
						return;
					}
					PlayerPrefs.SetString(string.Format("LastSpecialOfferStore_{0}", trackId), currentOffer.Offer);
				}
				else
				{
					PlayerPrefs.SetString(string.Format("LastSpecialOfferStore_{0}", trackId), string.Empty);
				}
			}
			_shopHasSpecialOffer = hasOffer;
			SetSpecialOfferVisibility();
		}

		/// <summary>
		/// Must run before any refresh or navigation method, since they read pmc.player and the
		/// page fields set here.
		/// </summary>
		public void InitializeMenuUI(PlayerModelCoordinator coordinator, UnityEngine.Camera cam)
		{
			this.screenmask.enabled = false;
			pmc = coordinator;
			pmc.mainMenu = this;

			HideSpecialShopOffer();
			HideSpecialChallengeCallout();

			if (AudioManager.instance != null)
			{
				AudioManager.instance.PlayNewMusic(AudioManager.instance.mainMenuMusic);
			}

			// popups
			Debug.Log("Factory ChestPopup UI " + Time.realtimeSinceStartup);
			// Popups are parented to this object with zero sizeDelta and anchoredPosition, so each
			// rect matches its anchors inside the menu.
			chestPopupUI = Instantiate(chestPopupUIPrefab);
			RectTransform CPUIrect = chestPopupUI.GetComponent<RectTransform>();
			chestPopupUI.transform.SetParent(this.transform);
			chestPopupUI.transform.localScale = Vector3.one;
			CPUIrect.sizeDelta = Vector2.zero;
			CPUIrect.anchoredPosition = Vector2.zero;

			Debug.Log("Factory levelUpUI " + Time.realtimeSinceStartup);
			levelUpUI = Instantiate(levelUpUIPrefab);
			RectTransform LUUIrect = levelUpUI.GetComponent<RectTransform>();
			levelUpUI.transform.SetParent(this.transform);
			levelUpUI.transform.localScale = Vector3.one;
			LUUIrect.sizeDelta = Vector2.zero;
			LUUIrect.anchoredPosition = Vector2.zero;

			Debug.Log("Factory cardLeveUpUI " + Time.realtimeSinceStartup);
			cardLeveUpUI = Instantiate(cardLevelUpUIPrefab);
			RectTransform CLUUIrect = cardLeveUpUI.GetComponent<RectTransform>();
			cardLeveUpUI.transform.SetParent(this.transform);
			cardLeveUpUI.transform.localScale = Vector3.one;
			CLUUIrect.sizeDelta = Vector2.zero;
			CLUUIrect.anchoredPosition = Vector2.zero;

			Debug.Log("Factory infoPanel UI " + Time.realtimeSinceStartup);
			// Needs cardLeveUpUI, so it comes after that popup is created.
			infoPanel.InitializeInfoPanel(coordinator, cardLeveUpUI);

			//main menu pages
			Debug.Log("Factory Shop UI " + Time.realtimeSinceStartup);
			// Pages are added to menuContainer in page-index order (shop 0, deck builder 1, battle
			// 2, clan 3, challenges 4), and the container's HorizontalLayoutGroup places them left
			// to right in that order.
			Shop = Instantiate(shopPrefab);
			Shop.transform.SetParent(menuContainer);
			Shop.transform.localScale = Vector3.one;
			Shop.Initialize(coordinator);

			Debug.Log("Factory deckBuilder UI " + Time.realtimeSinceStartup);
			deckBuilder = Instantiate(deckBuilderPrefab);
			deckBuilder.transform.SetParent(menuContainer);
			deckBuilder.transform.localScale = Vector3.one;

			Debug.Log("Factory victoryRewardUI " + Time.realtimeSinceStartup);
			victoryRewardUI = Instantiate(victoryRewardUIPrefab);
			// Parented to this object's parent rather than the menu, with worldPositionStays false
			// so its own local layout values are kept.
			victoryRewardUI.transform.SetParent(this.transform.parent, false);

			Debug.Log("Factory battleScreen UI " + Time.realtimeSinceStartup);
			battleScreen = Instantiate(battleScreenPrefab);
			battleScreen.transform.SetParent(menuContainer);
			battleScreen.transform.localScale = Vector3.one;

			newsFetched = false;

			Debug.Log("Factory clanScreen UI " + Time.realtimeSinceStartup);
			clanScreen = Instantiate(clanScreenPrefab);
			clanScreen.transform.SetParent(menuContainer);
			clanScreen.transform.localScale = Vector3.one;
			clanScreen.Initialize(coordinator);

			Debug.Log("Factory challengeUI " + Time.realtimeSinceStartup);
			this.challengeUI = Instantiate(challengesScreenPrefab);
			this.challengeUI.transform.SetParent(menuContainer);
			this.challengeUI.transform.localScale = Vector3.one;
			this.challengeUI.Initialize();

			// Header values are filled before the deck builder, reward and battle screens are
			// initialized.
			RefreshXp();
			RefreshGold();
			RefreshGems();

			Debug.Log("Init deckBuilder UI " + Time.realtimeSinceStartup);
			deckBuilder.Initialize(pmc);

			Debug.Log("Init victoryRewardUI " + Time.realtimeSinceStartup);
			victoryRewardUI.Initialize(pmc.player);

			Debug.Log("Init battleScreen UI " + Time.realtimeSinceStartup);
			battleScreen.Initialize(pmc);

			// modal
			childScrollRects = menuContainer.gameObject.GetComponentsInChildren<ScrollRect>(true);

			// menu setup
			menuContainer.anchorMax = new Vector2(5, 1);
			// With anchorMax x of 5, zero offsets make the container five viewport widths wide,
			// one per page, so each page sits 0.25 apart in normalized scroll x; for example, page
			// 3 sits at 0.75.
			menuContainer.offsetMax = Vector2.zero;
			menuContainer.offsetMin = Vector2.zero;
			// A start page requested by another scene is used once and then reset; otherwise the
			// battle page (2) shows first.
			if (MainMenuUI.startingPage != -1)
			{
				SetToPage(MainMenuUI.startingPage);
				MainMenuUI.startingPage = -1;
			}
			else
			{
				SetToPage(2);
			}

			if (SplashLoadingUI.instance != null)
				SplashLoadingUI.instance.DoneInitialLoad();

			if (TutorialUI.instance != null)
				TutorialUI.instance.RegisterMainMenuUI(this, pmc);

			RefreshPillState();

			// The layout group gets half a second to place the pages before it is switched off.
			StartCoroutine(WaitAndDisableHorizontalLayout());
			StartCoroutine(DisableSplash());

			// Defaulting camera 0 to disabled
			if (SiegeCameraControl.siegeCameras != null && SiegeCameraControl.siegeCameras.Length > 0 && SiegeCameraControl.siegeCameras[0] != null)
				SiegeCameraControl.siegeCameras[0].theCamera.gameObject.SetActive(false);

			// Defaulting camera 1 to disabled
			if (SiegeCameraControl.siegeCameras != null && SiegeCameraControl.siegeCameras.Length > 1 && SiegeCameraControl.siegeCameras[1] != null)
				SiegeCameraControl.siegeCameras[1].theCamera.gameObject.SetActive(false);

			RefreshCalloutState();
			RefreshSpecialChallengeCallout(GameMaster.instance.CurrentChallenges.Challenges);

			// Draft reward choices still pending are replayed as successful free-chest opens so
			// the chest popup presents them; any are queued only when the first entry has card
			// choices.
			if (pmc.player.PendingDraftRewards != null && pmc.player.PendingDraftRewards.Count > 0 && pmc.player.PendingDraftRewards[0].CardRewardChoices != null
				&& pmc.player.PendingDraftRewards[0].CardRewardChoices.Count > 0)
			{
				List<ChestOpenPayload> chestOpens = new List<ChestOpenPayload>();
				foreach (ChestReward chestReward in pmc.player.PendingDraftRewards)
				{
					chestOpens.Add(new ChestOpenPayload()
					{
						Succeeded = true,
						Player = pmc.player,
						ChestId = GameMaster.instance.MetaRuleset.GetChestIDByName("Free"),
						Tier = pmc.player.PlayerProgress.Tier,
						Reward = chestReward
					});
				}
				chestPopupUI.QueueRewards(new List<CardRewardObject>(), chestOpens, pmc.player, null);
			}

			// Pause shows the blocker and hides the tier UI; resume hides the blocker.
			TiltingPointSDK.OnAppStateChange += appStateChanged = (preferredAction, reason) => {
				switch (preferredAction)
				{
				case TiltingPointSDK.StateChangeActions.Pause:
					SwrveOfferVisible = true;
					ShowGenericBlocker();
					tierUI.Hide();
					break;
				case TiltingPointSDK.StateChangeActions.Resume:
					SwrveOfferVisible = false;
					HideGenericBlocker();
					break;
				}
			};
		}

		public bool IsShowingShop()
		{
			return this.currentTierPage == 0;
		}

		/// <summary>
		/// In online mode, if the news fetch or social auth is not done, it waits one frame, then
		/// clears the splash screen's stayActive flag.
		/// </summary>
		private IEnumerator DisableSplash()
		{
			if (!GameMaster.instance.offlineMode)
			{
				if (!(newsFetched && socialAuthDone))
				{
					yield return null;
				}
			}

			SplashLoadingUI.instance.stayActive = false;
		}

		public void OnMenuSceneActivated()
		{
			// Skipped while rejoining a battle.
			if (!GameMaster.instance.pmc.isReJoiningBattle)
				StartCoroutine(WaitAndSendMainMenuLoadEvents());
		}

		/// <summary>
		/// Waits while a new card release popup is pending, then notifies the social manager only
		/// when no tutorial is active.
		/// </summary>
		private IEnumerator WaitAndSendMainMenuLoadEvents()
		{
			while ((CardReleasePopup.instance != null) &&
				(CardReleasePopup.instance.pendingNewCardReleasePopup))
				yield return null;

			if (TutorialUI.activeTutorial == Tutorial.None)
				SocialManager.instance.OnMainMenuLoaded();
		}

		/// <summary>
		/// After 0.5 s the layout group is turned off so page positions stay fixed while the scroll
		/// moves; then the deck builder is reset and only the current page's canvas is kept
		/// enabled.
		/// </summary>
		private IEnumerator WaitAndDisableHorizontalLayout()
		{
			yield return new WaitForSeconds(0.5f);
			menuContainer.GetComponent<HorizontalLayoutGroup>().enabled = false;

			deckBuilder.ResetUI();
			DisableInactivePages();
		}

		/// <summary>
		/// EnableAllPages reverses this during swipes and page tweens, so neighbouring pages render
		/// while they slide in.
		/// </summary>
		private void DisableInactivePages()
		{
			Shop.canvas.enabled = (currentTierPage == 0);
			deckBuilder.canvas.enabled = (currentTierPage == 1);
			battleScreen.canvas.enabled = (currentTierPage == 2);
			clanScreen.canvas.enabled = (currentTierPage == 3);
			challengeUI.canvas.enabled = (currentTierPage == 4);
		}

		private void EnableAllPages()
		{
			Shop.canvas.enabled = true;
			deckBuilder.canvas.enabled = true;
			battleScreen.canvas.enabled = true;
			clanScreen.canvas.enabled = true;
			challengeUI.canvas.enabled = true;
		}

		/// <summary>
		/// Re-renders every page that exists and, unless told not to, the header; the info panel
		/// only when it is showing.
		/// </summary>
		public void RefreshUIs(bool refreshHeaderUIs = true)
		{
			if (refreshHeaderUIs)
			{
				RefreshXp();
				RefreshGold();
				RefreshGems();
			}

			if (deckBuilder != null)
			{
				deckBuilder.RefreshUI(true);
			}

			if (infoPanel != null && infoPanel.disabler.IsDisplayed)
			{
				infoPanel.RefreshUI();
			}

			if (battleScreen != null)
			{
				battleScreen.RefreshUI();
			}

			if (Shop != null)
			{
				Shop.RefreshShopContents(pmc.player.StoreContents, pmc.player.StoreDealState, false);
			}

			if (clanScreen != null)
			{
				clanScreen.RefreshUI();
			}

			if (challengeUI != null)
			{
				challengeUI.RefreshUI(GameMaster.instance.CurrentChallenges.Challenges);
			}
		}

		IEnumerator RefreshUIInternal()
		{
			yield return null;
			RefreshUIs();
		}

		/// <summary>
		/// Defers RefreshUIs by one frame via a coroutine.
		/// </summary>
		public void RefreshUINextFrame()
		{
			StartCoroutine(RefreshUIInternal());
		}

		public void OnBrowseTabPress()
		{
			pmc.mainMenu.clanScreen.ShowClanBrowser();
		}

		#region IGameUI interface

		public void InitializeGameUI(ICommandForwarder commandForwarder, UnityEngine.Camera cam, GameSimulationContext context)
		{

		}

		#endregion IGameUI interface

		void OnDestroy()
		{
			TiltingPointSDK.OnAppStateChange -= appStateChanged;
		}

		void Start()
		{
			currentTierPage = 2;
			PopCurrentPageButton();

			if (BattleTransitionUI.instance != null)
				BattleTransitionUI.instance.HideUI();
		}

		void Update()
		{
			if (pmc == null || pmc.mainMenu == null)
				return;

			// Captures the time of the first update after initialization, which starts the input
			// delay.
			if (startTime == 10000000)
				startTime = Time.unscaledTime;

			// Swipe
			if (!lockTouchScroll && pmc.player != null && pmc.player.currentActiveTutorial == Tutorial.None)
				ScrollInputProcessor();

			// Android Back-Button handling
			if (Input.GetKeyDown(KeyCode.Escape) && !SwrveOfferVisible)
			{
				// Back is ignored during a tutorial, so it cannot close the game from a tutorial popup
				if (TutorialUI.instance != null && TutorialUI.activeTutorial != Tutorial.None)
					return;

				// This handles priority of where the back button should go
				if (BackButtonComponent.ActivateBackButton())
					return;

				// drafts
				// drafts need to behave like loading so that this doesn't confict
				if (LoadingUI.instance.disablerObject.enabled || BattleTransitionUI.instance.mainCanvas.enabled)
				{
					// While loading or the battle transition is up, the back press is only
					// recorded on the loading UI.
					LoadingUI.instance.backbuttonhit = true;
					return;
				}

				// clans
				// Check if the command center chat is actively being used
				if (clanScreen.clanHub.messageInputField.isFocused || this.clanScreen.clanHub.inputFieldCanceled)
					return;

				// if all else fails, the back button will show a "Really go to the homescreen?" popup
				InfoPopupUI.instance.ShowInfo(I2.Loc.ScriptLocalization.Get("Close_Application_Message"),
					I2.Loc.ScriptLocalization.Get("Close_Application_Title"), false,
					GameMaster.instance.CloseApp, I2.Loc.ScriptLocalization.Get("Yes"),
					InfoPopupUI.instance.Close, I2.Loc.ScriptLocalization.Get("No"));
			}
		}

		/// <summary>
		/// Fills the bar as experience over the requirement for the current level, which is
		/// ProgressionRules at index Level; displayed level 20 shows a full bar and the max label.
		/// Example: 150 XP with 300 needed gives 0.5 and "150 / 300". With usePrev, prevXP is shown
		/// and, during a pending level-up, the previous level's requirement is used.
		/// </summary>
		public void RefreshXp(bool usePrev = false)
		{
			levelText.text = pmc.player.DisplayLevel().ToString();

			if (pmc.player.DisplayLevel() == 20)
			{
				xpSlider.value = 1;
				xpText.text = ScriptLocalization.Get("MaxedOut");
				return;
			}

			List<int> xpForEachLevel = GameMaster.instance.MetaRuleset.ProgressionRules;
			int xpForNext = xpForEachLevel[pmc.player.PlayerProgress.Level];
			int cur = pmc.player.PlayerProgress.Experience;

			if (usePrev)
			{
				cur = prevXP;
				if (levelUpPending)
				{
					xpForNext = xpForEachLevel[Mathf.Max(0, pmc.player.PlayerProgress.Level - 1)];
				}
			}

			// Multiplying by 1f forces float division; integer division would give 0 for any
			// partly filled bar.
			float ratio = 1f * cur / xpForNext;
			xpSlider.value = ratio;

			xpText.text = cur.ToString("N0") + " / " + xpForNext.ToString("N0");
		}

		public void IncrementXPText()
		{
		}

		/// <summary>
		/// Animates the bar over 0.5 s from prevXP to prevXP + amount, both over the current
		/// requirement, then advances prevXP. During a pending level-up the bar fills completely
		/// against the previous level's requirement, and the label shows the raw Level. Example:
		/// prevXP 100, amount 50, 300 needed: the bar goes from 0.333 to 0.5 while the text counts
		/// from 100 toward 150.
		/// </summary>
		public void IncrementXPUI(int amount)
		{
			levelText.text = pmc.player.DisplayLevel().ToString();

			if (pmc.player.DisplayLevel() == 20)
			{
				xpSlider.value = 1;
				xpText.text = ScriptLocalization.Get("MaxedOut");
				return;
			}

			List<int> xpForEachLevel = GameMaster.instance.MetaRuleset.ProgressionRules;
			int xpForNext = xpForEachLevel[pmc.player.PlayerProgress.Level];

			int xp = prevXP + amount;

			if (levelUpPending)
			{
				levelText.text = pmc.player.PlayerProgress.Level.ToString();
				xpForNext = xpForEachLevel[Mathf.Max(0, pmc.player.PlayerProgress.Level - 1)];
				xp = xpForNext;
			}

			float fillAmount = (float)xp / (float)xpForNext;        //New xp value

			xpSlider.value = (float)prevXP / (float)xpForNext;      //Current xp value

			// A running tween is completed first, so its end logic runs and the bar reaches its
			// target before the new tween starts.
			if (xpSliderTween != null)
			{
				xpSliderTween.Complete();
				xpSliderTween.Kill();
				xpSliderTween = null;
			}
			xpText.text = prevXP.ToString("N0") + " / " + xpForNext.ToString("N0");
			// On completion, once no queued increments remain in xpDiffs the bar snaps to real
			// values, and a pending level-up opens the level-up popup.
			xpSliderTween = xpSlider.DOValue(fillAmount, 0.5f).OnUpdate(() => { xpText.text = ((int)(xpForNext * xpSlider.value)).ToString("N0") + " / " + xpForNext.ToString("N0"); }).OnComplete(() => { if (xpDiffs.Count == 0) { RefreshXp(); } if (levelUpPending) { ShowLevelUpUI(); } });
			prevXP += amount;

			// xpDiffs acts as a queue of increments still to animate; each call drops its head.
			if (xpDiffs.Count > 0)
				xpDiffs.RemoveAt(0);
		}

		public void ShowLevelUpUI()
		{
			levelUpUI.Initialize(pmc.player.PlayerProgress.Level);
			battleScreen.RefreshUI();
		}

		public void RefreshGold()
		{
			if (battleScreen.pendingHeaderUpdate) //Need to wait until card to update gold
				return;
			goldText.text = string.Format("{0}", pmc.player.PlayerProgress.Gold.ToString("N0"));
		}

		/// <summary>
		/// Shows a given amount with thousands separators, independent of the player's stored
		/// total.
		/// </summary>
		public void SetGoldUI(int amount)
		{
			goldText.text = string.Format("{0}", amount.ToString("N0"));
		}

		public void RefreshGems()
		{
			gemsText.text = string.Format("{0}", pmc.player.PlayerProgress.Gems.ToString("N0"));
		}

		public void SetGemUI(int amount)
		{
			gemsText.text = string.Format("{0}", amount.ToString("N0"));
		}


		#region Input

		/// <summary>
		/// Handles one frame of pointer input: a press records the start, a drag past minScrollDist
		/// is classified once as horizontal or not, horizontal drags move the page scroll directly,
		/// and a release either moves one page or snaps back.
		/// </summary>
		void ScrollInputProcessor()
		{
			if (startTime + startDelay > Time.unscaledTime)
				return;

			if (Input.GetKeyDown(KeyCode.Mouse0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
			{
				// start of swipe
				mouseDownPosition = Input.mousePosition;

				// Pressing during a page tween stops it where it is, so the new drag starts from
				// that position.
				if (changingPages && canvasScrollTween != null)
				{
					canvasScrollTween.Kill();
					canvasScrollTween = null;
				}


			}
			else if (Input.GetKeyUp(KeyCode.Mouse0) || (Input.touchCount > 0 && (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)))
			{
				//swiping is done, decide where to snap to
				mouseUpPosition = Input.mousePosition;

				// Moving a page needs a horizontal drag, no lock on the previous frame, more than
				// minScrollDist pixels of travel and a neighbour page; dragging left goes to the
				// higher index.
				if ((swipeIsHorizontal) && (!horizontalLockTrigger) && (mouseUpPosition.x < mouseDownPosition.x) && (Mathf.Abs(mouseUpPosition.x - mouseDownPosition.x) > minScrollDist) && (currentTierPage < 4))
				{
					// swipe left (page changes to the right)
					MoveTierPageT(currentTierPage + 1);
					ChangeTierPage(currentTierPage + 1);
					changingPages = true;
				}
				else if ((swipeIsHorizontal) && (!horizontalLockTrigger) && (mouseUpPosition.x > mouseDownPosition.x) && (Mathf.Abs(mouseUpPosition.x - mouseDownPosition.x) > minScrollDist) && (currentTierPage > 0))
				{
					// swipe right (page changes to the left)
					MoveTierPageT(currentTierPage - 1);
					ChangeTierPage(currentTierPage - 1);
					changingPages = true;
				}
				else
				{
					// Otherwise the scroll springs back to the current page.
					MoveTierPageT(currentTierPage);
				}

				swipeLock = false;
                swipeIsHorizontal = false;

                // Child scroll views are switched back on at release, whatever the outcome.
                SetScrollRectsEnabled(true);
			}
			else if (Input.GetKey(KeyCode.Mouse0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved))
			{
				if (!swipeLock)
				{
					if ((Input.mousePosition - mouseDownPosition).magnitude > minScrollDist)
					{
						swipeLock = true;

						// A vertical drag leaves swipeIsHorizontal false, so the child scroll
						// views keep handling it.
						if (Vector2.Angle(new Vector2(1, 0), (Input.mousePosition - mouseDownPosition).normalized) < horizontalSwipeAngle || Vector2.Angle(new Vector2(-1, 0), (Input.mousePosition - mouseDownPosition).normalized) < horizontalSwipeAngle)
						{
							// horizontal swipe
							EnableAllPages();
							swipeIsHorizontal = true;
							// Resetting the reference point makes the page follow the drag from
							// here, instead of jumping by the distance already travelled.
							mouseDownPosition = Input.mousePosition;
							startingScrollX = scroll.normalizedPosition.x;

							if (!mainMenuHorizontalLocked)
							{
								// disabling scrollrects prevents them from firing onEndDrag events on pointer up
								SetScrollRectsEnabled(false);
							}
						}
					}
				}

				if (swipeLock && swipeIsHorizontal)
				{
					if (!this.mainMenuHorizontalLocked)
					{
						EnableAllPages();
						// Dragging a full screen width shifts normalized x by 0.25, one page: from
						// page 2 (0.5), dragging one width to the left gives 0.75, page 3. Clamp01
						// keeps it between the first and last page.
						float horizontalPosition = Mathf.Clamp01(startingScrollX - (((Input.mousePosition.x - mouseDownPosition.x) / Screen.width) * 0.25f));
						scroll.normalizedPosition = new Vector2(horizontalPosition, scroll.normalizedPosition.y);
					}
				}
			}

			horizontalLockTrigger = this.mainMenuHorizontalLocked;
		}

		/// <summary>
		/// Blocked while a friendly battle is pending; otherwise sets a shop scroll target that
		/// OnCanvasScrollComplete applies once the shop is reached, and closes the info panel.
		/// </summary>
		public void GotoGemShop()
		{
			if (this.clanScreen.clanHub.waitingForFriendlyBattle)
			{
                ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"));
				return;
			}

			this.scrollToGems = true;
			ScrollToShopPage();
			infoPanel.OnClosePress();
		}

		public void GotoGemShopSlow()
		{
			if (this.clanScreen.clanHub.waitingForFriendlyBattle)
			{
                ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"));
				return;
			}

			this.scrollToGemsSlow = true;
			ScrollToShopPage();
			infoPanel.OnClosePress();
		}

		public void GotoGoldShop()
		{
			if (this.clanScreen.clanHub.waitingForFriendlyBattle)
			{
                ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"));
				return;
			}

			this.scrollToGold = true;
			ScrollToShopPage();
			infoPanel.OnClosePress();
		}
		#endregion

		#region Refresh and Scrolling

		public bool changingPages { get; set; }

		/// <summary>
		/// Tweens the scroll to 0.25 × page over SwipeScrollTime with the ease curve, replacing any
		/// running tween; if already within moveThreshold it calls OnCanvasScrollComplete at once.
		/// It does nothing while scrollLock is set, and it only moves the view, since
		/// ChangeTierPage updates currentTierPage separately.
		/// </summary>
		public void MoveTierPageT(int page)
		{
			if (scrollLock)
			{
				return;
			}
			if ((scroll.normalizedPosition.x + moveThreshold < 0.25f * page) || (scroll.normalizedPosition.x - moveThreshold > 0.25f * page))
			{
				if (canvasScrollTween != null)
				{
					canvasScrollTween.Kill();
				}
				//If our scroll is larger than the threshold, tween it in.
				canvasScrollTween = DOTween.To(() => { return scroll.normalizedPosition; }, x => { scroll.normalizedPosition = x; }, new Vector2(0.25f * page, 1.0f), SwipeScrollTime).SetEase(canvasScrollEaseCurve).OnComplete(() => OnCanvasScrollComplete());
				canvasScrollTween.Play();
			}
			else
			{
				//If our scroll os less than the threshold just call it done.
				OnCanvasScrollComplete();
			}
		}

		/// <summary>
		/// Skips the scroll view named SpecialOfferUIScroll, so it keeps working during swipes.
		/// </summary>
		public void SetScrollRectsEnabled(bool enabled)
		{
			if (childScrollRects == null)
			{
				return;
			}

			for (int i = 0; i < childScrollRects.Length; ++i)
			{
				if (childScrollRects[i].name == "SpecialOfferUIScroll")
				{
					continue;
				}
				childScrollRects[i].enabled = enabled;
			}
		}

		public void OnCanvasScrollComplete()
		{
			scrollLock = false;
			//This method is called as our swipe INTO whatever screen we are swiping to is complete.
			if (changingPages)
			{
				// After an actual page change every other page is reset; the arrival page is
				// passed as the one to skip, so its state is kept.
				changingPages = false;
				ResetUIs(currentTierPage);
			}

			DisableInactivePages();
			// Pending shop targets run once the scroll has settled, and all three are cleared
			// whichever page was reached; they also run when already on the shop, because
			// MoveTierPageT completes at once there.
			if (scrollToGems) { Shop.ScrollToGemsSlow(); }
			if (scrollToGold) { Shop.ScrollToGold(); }
			if (scrollToGemsSlow) { Shop.ScrollToGemsSlow(); }
			scrollToGems = false;
			scrollToGold = false;
			scrollToGemsSlow = false;

			if (currentTierPage == 0)
			{
				Shop.OnScrollToComplete();
			}
		}

		/// <summary>
		/// Jumps without animation; used for the first page shown.
		/// </summary>
		private void SetToPage(int pageIndex)
		{
			scroll.normalizedPosition = new Vector2(0.25f * pageIndex, 1);
			ChangeTierPage(pageIndex);
			DisableInactivePages();
		}

		/// <summary>
		/// All canvases are enabled first, so pages passed on the way are drawn during the tween.
		/// </summary>
		private void ScrollToPage(int pageIndex)
		{
			EnableAllPages();
			MoveTierPageT(pageIndex);
			ChangeTierPage(pageIndex);
			changingPages = true;
		}

		/// <summary>
		/// Unlike the other ScrollTo methods, it has no same-page check, so a shop scroll target
		/// still gets applied when the shop is already showing.
		/// </summary>
		public void ScrollToShopPage(bool goSlow = false)
		{
			if (this.clanScreen.clanHub.waitingForFriendlyBattle)
			{
                ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"));
				return;
			}

			ScrollToPage(0);
			shopScrollPending = false;
		}

		public void ScrollToDeckBuildingPage()
		{
			if (this.clanScreen.clanHub.waitingForFriendlyBattle)
			{
                ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"));
				return;
			}

			if (this.currentTierPage == 1)
				return;

			ScrollToPage(1);
		}

		public void ScrollToBattlePage()
		{
			if (this.clanScreen.clanHub.waitingForFriendlyBattle)
			{
                ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"));
				return;
			}

			if (this.currentTierPage == 2)
				return;

			ScrollToPage(2);
		}

		public void ScrollToClanPage()
		{
			if (this.clanScreen.clanHub.waitingForFriendlyBattle)
			{
                ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"));
				return;
			}

			if (this.currentTierPage == 3)
				return;

			ScrollToPage(3);
		}

		public void ScrollToChallengesPage()
		{
			if (this.clanScreen.clanHub.waitingForFriendlyBattle)
			{
                ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"));
				return;
			}

			if (this.currentTierPage == 4)
				return;

			ScrollToPage(4);
		}


		/// <summary>
		/// Does nothing for the current page. Otherwise it moves the footer highlight, refreshes
		/// the clan callout and records what the player has now seen: entering the shop stores the
		/// store rotation and clears the shop badge and offer flags, and entering challenges stores
		/// the ids of the non-standard challenges active now.
		/// </summary>
		public void ChangeTierPage(int newPage)
		{
			if (newPage != this.currentTierPage)
			{
				UnpopCurrentPageButton();
				this.currentTierPage = newPage;
				PopCurrentPageButton();
                RefreshCalloutState();

				if (newPage == 0)
				{
					HideSpecialShopOffer();
					PlayerPrefs.SetInt("StoreRotation", pmc.player.StoreContents.RotationCount);
					pills[0].gameObject.SetActive(false);
					_shopHasSpecialOffer = false;
					_shopHasBundleOffer = false;
				}
				else if (newPage == 4)
				{
					HideSpecialChallengeCallout();
					List<string> currentlySeenChallenges = new List<string>();
					foreach (ChallengeRule challenge in GameMaster.instance.CurrentChallenges.Challenges)
					{
						if (!challenge.isStandard && challenge.StartDate <= GameMaster.instance.ClientTimeUTC() && challenge.EndDate >= GameMaster.instance.ClientTimeUTC())
						{
							currentlySeenChallenges.Add(challenge.Id);
						}
					}
					// Saved as a JSON string list, which RefreshSpecialChallengeCallout reads to
					// decide whether an unseen challenge exists.
					PlayerPrefs.SetString("LastSeenChallenges", JsonConvert.SerializeObject(currentlySeenChallenges));
				}
			}
		}

		public void UnpopCurrentPageButton()
		{
			pageButtons[currentTierPage].DeactivateSelectionVisuals();
		}

		public void PopCurrentPageButton()
		{
			pageButtons[currentTierPage].ActivateSelectionVisuals();
		}

		/// <summary>
		/// Resets the deck builder, battle and shop pages except the one given, runs the clan
		/// browser's default search if it is shown and has not searched yet, closes the info panel,
		/// and refreshes badges and callouts.
		/// </summary>
		public void ResetUIs(int ignorePageIndex = -1)
		{
			if (ignorePageIndex != 1)
				deckBuilder.ResetUI();
			if (ignorePageIndex != 2)
				battleScreen.ResetUI();
			if (ignorePageIndex != 0)
				Shop.ResetUI();
			if (clanScreen.clanBrowser.gameObject.activeInHierarchy && !clanScreen.clanBrowser.initialSearchMade)
				clanScreen.clanBrowser.RunDefaultSearch(string.Empty);
			infoPanel.OnClosePress();

			RefreshPillState();
            RefreshCalloutState();
		}

        /// <summary>
        /// Each caller holds at most one entry, and scrolling stays locked while any entry remains;
        /// callers that pass no ID share -50.
        /// </summary>
        private List<int> scrollLocks = new List<int>(); //IDs for callers that want to lock the scrolling
        public void SetScrollLock(bool isLocked, int handlerID = -50)
        {
            if (isLocked && !scrollLocks.Contains(handlerID))
            {
                scrollLocks.Add(handlerID);
            }
            if (!isLocked && scrollLocks.Contains(handlerID))
            {
                scrollLocks.Remove(handlerID);
            }
            lockTouchScroll = scrollLocks.Count > 0;
            // The page ScrollRect itself is disabled too, so it cannot be dragged while locked.
            scroll.enabled = !lockTouchScroll;
        }
        #endregion

        #region NEW STUFF

        /// <summary>
        /// Clan callouts show only from level 2 until the clan page is first viewed; being on page
        /// 3 at level 2 or above sets ClanScreenSeen to 1 and hides them from then on.
        /// </summary>
        public void RefreshCalloutState()
        {
            if (PlayerPrefs.GetInt("ClanScreenSeen", 0) == 1
                || pmc.player.PlayerProgress.Level < 2)
            {
                foreach (GameObject go in clanCalloutObjects)
                {
                    go.SetActive(false);
                }
            }
            else if (pmc.player.PlayerProgress.Level >= 2
                && currentTierPage == 3 && PlayerPrefs.GetInt("ClanScreenSeen", 0) == 0)
            {
                PlayerPrefs.SetInt("ClanScreenSeen", 1);
                foreach (GameObject go in clanCalloutObjects)
                {
                    go.SetActive(false);
                }
            }
            else if (pmc.player.PlayerProgress.Level >= 2 && PlayerPrefs.GetInt("ClanScreenSeen", 0) == 0)
            {
                foreach (GameObject go in clanCalloutObjects)
                {
                    go.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Pill 1 counts valid cards that can be upgraded, pill 0 shows "1" when the store has
        /// rotated since the last visit unless the special offer is shown, and pill 3 shows unread
        /// clan messages when that pill exists.
        /// </summary>
        public void RefreshPillState()
        {
            int upgradableCards = 0;
            foreach (Card card in pmc.player.PlayerProgress.Cards)
            {
                if (SharedConstants.CardTypeValid(card.CardId) && card.CanUpgrade(GameMaster.instance.MetaRuleset))
                { upgradableCards++; }
            }

            if (upgradableCards == 0)
            {
                pills[1].gameObject.SetActive(false);
            }
            else
            {
                pills[1].gameObject.SetActive(true);
                pillLabels[1].text = upgradableCards.ToString();
            }

            int storeRotation = PlayerPrefs.GetInt("StoreRotation", 0);
            if (storeRotation == pmc.player.StoreContents.RotationCount || specialShopOfferShow)
            {
                pills[0].gameObject.SetActive(false);
            }
            else
            {
                pills[0].gameObject.SetActive(true);
                pillLabels[0].text = "1";
            }

            if (pills.Length > 3)
            {
                int clanMessages = PlayerPrefs.GetInt("UnreadClanMessages", 0);
                // Viewing the clan page, or being under level 2, hides this badge and zeroes the
                // stored unread count.
                if (currentTierPage == 3 || pmc.player.PlayerProgress.Level < 2)
                {
                    this.pmc.mainMenu.pills[3].gameObject.SetActive(false);
                    PlayerPrefs.SetInt("UnreadClanMessages", 0);
                }
                else if (clanMessages != 0)
                {
                    this.pmc.mainMenu.pills[3].gameObject.SetActive(true);
                    this.pmc.mainMenu.pillLabels[3].text = clanMessages.ToString();
                }
                else
                {
                    this.pmc.mainMenu.pills[3].gameObject.SetActive(false);
                }
            }
        }

        public void ShowTierUI()
        {
            tierUI.Show(pmc, false);
        }

        public void ShowFloatingText(string text)
        {
            ShowFloatingText(text, Color.white);
        }

        /// <summary>
        /// Spawns text over the menu that rises by floatingTextHeight over moveDuration while
        /// fading in and growing to 2.2, then in its last 0.7 s shrinks to 2.0 and fades out,
        /// destroying itself at the end. Calls within moveDuration of the previous one are dropped.
        /// </summary>
        public void ShowFloatingText(string text, Color textColor)
        {
            if (lastFloatingTextTime + moveDuration < Time.realtimeSinceStartup)
            {
                GameObject floatText = Instantiate(floatingTextPrefab) as GameObject;
                floatText.transform.SetParent(this.transform);
                // Starts invisible at zero scale; the fade-in tween's start triggers the grow.
                floatText.transform.localScale = Vector3.zero;
                floatText.transform.position = this.transform.position;
                floatText.GetComponent<CanvasGroup>().alpha = 0;
                floatText.GetComponent<Canvas>().overrideSorting = true;


                TextMeshProUGUI floatTextTextComponent = floatText.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                floatTextTextComponent.color = textColor;
                floatTextTextComponent.text = text;

                goldAmountTextSequence = DOTween.Sequence();
                Tween moveTween = floatText.transform.DOMoveY(floatingTextHeight, moveDuration).SetRelative(true).SetEase(floatingTextEaseCurve);
                goldAmountTextSequence.Append(moveTween);
                Tween fadeTween = floatText.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetEase(floatingTextScaleEaseCurve).OnPlay(() => { floatText.transform.DOScale(2.2f, 0.6f).SetEase(floatingTextScaleEaseCurve); });

                goldAmountTextSequence.Join(fadeTween);
                Tween animateScaleDown = floatText.transform.DOScale(2.0f, 0.5f).SetEase(Ease.Linear);
                // Inserted relative to the sequence length at this point, so these tweens start
                // 0.7 s before the move ends.
                goldAmountTextSequence.Insert(goldAmountTextSequence.Duration() - 0.7f, animateScaleDown);
                Tween fadeCompleteTween = floatText.GetComponent<CanvasGroup>().DOFade(0, 0.5f).OnComplete(() => { Destroy(floatText.gameObject); });
                goldAmountTextSequence.Insert(goldAmountTextSequence.Duration() - 0.7f, fadeCompleteTween);

                lastFloatingTextTime = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// The offer highlight is suppressed while on the shop page; elsewhere it follows the
        /// bundle and special offer flags.
        /// </summary>
        private void SetSpecialOfferVisibility()
        {
            if (currentTierPage == 0)
            {
                HideSpecialShopOffer();
                return;
            }


            if (_shopHasBundleOffer || _shopHasSpecialOffer)
            {
                ShowSpecialShopOffer();
            }
            else
            {
                HideSpecialShopOffer();
            }
        }

        /// <summary>
        /// Showing the offer hides the shop's new-rotation badge and turns the footer button gold;
        /// RefreshPillState keeps that badge hidden while specialShopOfferShow is set.
        /// </summary>
        private void ShowSpecialShopOffer()
        {
            specialShopOfferShow = true;

            pills[0].gameObject.SetActive(false);

            pageButtons[0].MakeGold();

            specialShopOffer.SetActive(true);
        }

        private void HideSpecialShopOffer()
        {
            specialShopOfferShow = false;

            pageButtons[0].MakeUnGold();

            specialShopOffer.SetActive(false);
        }

		/// <summary>
		/// Shows the challenges callout when any active non-standard challenge is missing from the
		/// saved LastSeenChallenges list and the player meets the minimum level. Example: with "a"
		/// saved and "a" and "b" active, the callout shows; after visiting page 4 both are saved
		/// and it hides.
		/// </summary>
		public void RefreshSpecialChallengeCallout(List<ChallengeRule> challenges)
		{
			string challengesString = PlayerPrefs.GetString("LastSeenChallenges", string.Empty);
			List<string> seenChallenges = new List<string>();
			if (!string.IsNullOrEmpty(challengesString))
			{
				seenChallenges = JsonConvert.DeserializeObject<List<string>>(challengesString);
			}
			bool showCallout = false;

			foreach (ChallengeRule challenge in challenges)
			{
				// Active means StartDate <= now <= EndDate in client UTC time; standard challenges
				// never trigger the callout.
				if (!challenge.isStandard && challenge.StartDate <= GameMaster.instance.ClientTimeUTC() && challenge.EndDate >= GameMaster.instance.ClientTimeUTC())
				{
					bool contains = false;
					foreach (string prevSeenId in seenChallenges)
					{
						if (prevSeenId == challenge.Id)
						{
							contains = true;
							break;
						}
					}
					if (!contains)
					{
						showCallout = true;
						break;
					}
				}
			}

			if (showCallout && pmc.player.PlayerProgress.Level >= GameMaster.instance.CurrentChallenges.minPlayerLevel)
			{
				ShowSpecialChallengeCallout();
			}
			else
			{
				HideSpecialChallengeCallout();
			}
		}

        private void ShowSpecialChallengeCallout()
        {
            pageButtons[4].MakeGold();

            specialChallengeCallout.SetActive(true);
        }

        private void HideSpecialChallengeCallout()
        {
            pageButtons[4].MakeUnGold();

            specialChallengeCallout.SetActive(false);
        }

        /// <summary>
        /// Also shown by the SDK pause notification and hidden on resume.
        /// </summary>
        public void ShowGenericBlocker()
        {
            genericBlocker.Show();
        }

        public void HideGenericBlocker()
        {
            genericBlocker.Hide();
        }

        #endregion
    }
}
