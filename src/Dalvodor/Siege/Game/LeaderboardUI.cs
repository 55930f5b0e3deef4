/*
 * Runs a leaderboard popup with player, clan, friends and last-season views, plus a filter bar for
 * the player and clan views. Changing the view or filter through the guarded properties recolors
 * the tabs and calls QueryLB. QueryLB clears the banner and list, then either draws cached
 * last-season results or sends a web request. Replies come back through the Got… handlers, which
 * put row 0 in the first-place banner and the rest in the scrolling list. Last-season results are
 * fetched once and cached, while the leader shine tween and particles run from Show until Hide.
 */
using DG.Tweening;
using Facebook.Unity;
using I2.Loc;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class LeaderboardUI : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake, so it holds whichever instance woke last.
		/// </summary>
		public static LeaderboardUI instance;

		public PopupHandler disabler;
		public SmartListScroller smartLeaderboardList;
		public Image[] filterButtonImages;
		public TextMeshProUGUI[] tabButtonTexts;
		public TextMeshProUGUI title;
		public Image[] leaderboardTabImages;
		public Image[] leaderboardTabForegrounds;
		public BattleScreenUI battleScreenUi;
		public GameObject filterArea;
		public GameObject facebookArea;
		public GameObject lastSeasonPreviewArea;
		public GameObject lastReasonReturnButton;
		public Transform[] tabShadows;
		public RectTransform pageContainer;
		public List<Image> darkBackgroundImages;
		public List<Image> lightBackgroundImages;
		public List<LeaderboardEntryUI> lastSeasonEntries;
		public List<Color> lightBackgrounds;
		public List<Color> darkBackgrounds;
		public GameObject[] HideIfEmpty;
		public Text FirstName;
		public TextMeshProUGUI FirstVP;
		public RectTransform topLeaderShineRect;

		/// <summary>
		/// Used as a sibling index so the selected tab and its shadow draw above the other tab
		/// objects.
		/// </summary>
		private const int lastTabObjectIndex = 7;
		/// <summary>
		/// Number of last-season preview rows, so lastSeasonEntries needs at least this many slots.
		/// </summary>
		private const int lastSeasonPreviewCount = 3;
		/// <summary>
		/// Anchored x the shine rect is reset to each time LeaderShine builds its sequence.
		/// </summary>
		public float startingTweenPos = -93f;

		public SpriteManager.ButtonSprite selectedFilterSprite;
		public SpriteManager.ButtonSprite deselectedFilterSprite = SpriteManager.ButtonSprite.StandardBlue;

		public Sequence topLeaderShineSequence;
		/// <summary>
		/// Null until last-season data has been received, and Show only requests it while it is
		/// still null.
		/// </summary>
		JArray lastSeasonResults;
		private LeaderboardView _view;
		private LeaderboardFilter _filter;
		/// <summary>
		/// Cleared by QueryLB and set from row 0 of a reply, then read by ShowFirstPlaceInfo.
		/// </summary>
		[System.NonSerialized]
		public string FirstPublicProfileID;

        public string FirstClanID;

		/// <summary>
		/// Assigning the current value does nothing, while any other value recolors the tabs and
		/// starts a new query.
		/// </summary>
		private LeaderboardView currentView
		{
			get { return _view; }
			set {
				if (value == _view)
					return;
				_view = value;
				SetViewColors();
				QueryLB();
			}
		}

		/// <summary>
		/// Works like currentView: an unchanged value is ignored, and a new one updates the button
		/// sprites and re-queries.
		/// </summary>
		private LeaderboardFilter CurrentFilter
		{
			get { return _filter; }
			set {
				if (value == _filter)
					return;
				_filter = value;
				SetFilterGreyscale();
				QueryLB();
			}
		}

		/// <summary>
		/// Assumes filter enum values 0 to 2 line up with the indices in filterButtonImages.
		/// </summary>
		void SetFilterGreyscale() {
			for (int filterButtoni = 0; filterButtoni < 3; filterButtoni++)
			{
				LeaderboardFilter currentFilter = (LeaderboardFilter)filterButtoni;

				if (currentFilter == _filter)
				{
					filterButtonImages[filterButtoni].sprite = SpriteManager.instance.GetButtonSprite(selectedFilterSprite);
				}
				else
				{
					filterButtonImages[filterButtoni].sprite = SpriteManager.instance.GetButtonSprite(deselectedFilterSprite);
				}
			}
		}

		/// <summary>
		/// Indexes tabs and both color lists by the view's integer value, so each list needs an
		/// entry for every view, including LastSeason.
		/// </summary>
		void SetViewColors()
		{
			filterArea.SetActive(_view == LeaderboardView.Player || _view == LeaderboardView.Clans);

			for (int i = 0; i < 3; i++)
			{
				if (leaderboardTabImages[i] == null)
					continue;

				LeaderboardView currentView = (LeaderboardView)i;

				if (currentView == _view)
				{
					// The selected tab and its shadow move to the back of the sibling order so
					// they draw on top, while unselected shadows go to index 0 behind everything.
					tabShadows[i].SetSiblingIndex(lastTabObjectIndex);
					leaderboardTabImages[i].transform.SetSiblingIndex(lastTabObjectIndex);
				}
				else
				{
					tabShadows[i].SetSiblingIndex(0);
				}
			}

			foreach (var image in darkBackgroundImages)
			{
				image.color = darkBackgrounds[(int)_view];
			}

			foreach (var image in lightBackgroundImages)
			{
				image.color = lightBackgrounds[(int)_view];
			}

			// From index 1 onward, tabs hide in LastSeason, which leaves only the first tab and
			// the return button.
			for (int i = 1; i < leaderboardTabImages.Length; i++)
			{
				leaderboardTabImages[i].gameObject.SetActive(_view != LeaderboardView.LastSeason);
			}

			lastReasonReturnButton.SetActive(_view == LeaderboardView.LastSeason);
		}

		void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// The reply handlers set only one of the two IDs for a given view, so normally only one
		/// branch runs.
		/// </summary>
		public void ShowFirstPlaceInfo() 
		{
			if(!string.IsNullOrEmpty(FirstPublicProfileID))
				battleScreenUi.ViewProfile(FirstPublicProfileID);

			if(!string.IsNullOrEmpty(FirstClanID))
			{
				GameMaster.instance.pmc.mainMenu.ScrollToClanPage();
				var getClanWebRequest = new ClanInfoWebRequest();
                getClanWebRequest.Send(FirstClanID, clanInfoPayload => {
					GameMaster.instance.pmc.mainMenu.clanScreen.ShowClanInfo(clanInfoPayload);
				});
			}
		}

		/// <summary>
		/// Because the setters skip unchanged values, the explicit calls below make sure colors and
		/// a query happen even when reopening with the same view and filter.
		/// </summary>
		public void Show(PlayerModelCoordinator coordinator)
		{
			CurrentFilter = LeaderboardFilter.Global;
			currentView = LeaderboardView.Player;
			SetViewColors();
			SetFilterGreyscale();
			QueryLB();
			
			LeaderShine();
			// The reply is stored through GotLastSeasonData, so later opens reuse the cache.
			if(lastSeasonResults == null)
				new LastSeasonLeaderboadWebRequest().Send();

			disabler.Show();
			PlayOpenTween();
		}

		public void Hide()
		{
			disabler.Hide();
			
			// Stops the looping shine started by LeaderShine, and the particles are stopped and
			// cleared so none stay visible.
			if(topLeaderShineSequence != null)
				topLeaderShineSequence.Kill();

			leaderParticles.Stop();
			leaderParticles.Clear();
		}

		Sequence openSequence;
		/// <summary>
		/// Kills any running open sequence so repeated opens do not stack. It then scales the page
		/// from 0.85 to 1 over 0.25 seconds, and OutBack makes it overshoot slightly before
		/// settling.
		/// </summary>
		public void PlayOpenTween()
		{
			if (openSequence != null) {
				openSequence.Kill();
				openSequence = null;
			}
			openSequence = DOTween.Sequence();

			pageContainer.localScale = Vector3.one * 0.85f;
			var secondRowTween = pageContainer.DOScale(1f, 0.25f);
			secondRowTween.SetEase(Ease.OutBack);
			openSequence.Join(secondRowTween);
			openSequence.Play();
		}

		public void SetFilter(int filter)
		{
			CurrentFilter = (LeaderboardFilter)filter;
		}

		public void SetNowViewing(int nowView)
		{
			currentView = (LeaderboardView)nowView;
		}

		/// <summary>
		/// Resets the banner, first-place IDs and preview, and hides HideIfEmpty objects until data
		/// arrives, so an empty or missing reply leaves them hidden. LastSeason draws from the
		/// cache with no request, while Player also redraws the preview from the cache before
		/// requesting.
		/// </summary>
		void QueryLB()
		{
			smartLeaderboardList.ClearContents();
			FirstName.text = string.Empty;
			FirstVP.text = string.Empty;
			FirstPublicProfileID = string.Empty;
			FirstClanID = string.Empty;
			lastSeasonPreviewArea.SetActive(false);
			foreach (var item in HideIfEmpty)
			{
				item.SetActive(false);
			}

			if (currentView == LeaderboardView.LastSeason) 
			{
				ShowLastSeason();
			}
			else if (currentView == LeaderboardView.Player) 
			{
				ShowTopLastSeason();
				new LeaderboadWebRequest().Send(currentView, CurrentFilter, GameMaster.instance.pmc.player);
				title.text = ScriptLocalization.Get("LeaderboardTitle");
			}
			else 
			{
				new LeaderboadWebRequest().Send(currentView, CurrentFilter, GameMaster.instance.pmc.player);
				title.text = ScriptLocalization.Get("LeaderboardTitle");
			}
			
		}

		/// <summary>
		/// Drops replies that come in while the popup is hidden, replies with no rows, and replies
		/// whose dataView no longer matches the current view. Rank is position plus one, so the
		/// server's row order sets the ranks: with 10 rows, rank 1 fills the banner and ranks 2 to
		/// 10 go to the list. int.Parse throws if the points value is not numeric.
		/// </summary>
		public void GotLeaderboardData(JArray lbDataToDisplay, LeaderboardView dataView)
		{
			if (!disabler.IsDisplayed)
				return;

			if (lbDataToDisplay.Count == 0)
				return;

			title.text = ScriptLocalization.Get("LeaderboardTitle");
			foreach (var item in HideIfEmpty)
			{
				item.SetActive(true);
			}
			if (currentView == dataView)
			{
				// Clan rows use different JSON keys for name, score and ID than player rows.
				string nameKey = (currentView == LeaderboardView.Clans) ? "Name" : "DisplayName";
				string victoryPointsKey = (currentView == LeaderboardView.Clans) ? "Score" : "VictoryPoints";
				string idKey = (currentView == LeaderboardView.Clans) ? "id" : "PublicProfileID";
				List<LeaderboardEntryData> newItemDatas = new List<LeaderboardEntryData>();
				for (int i = 0; i < lbDataToDisplay.Count; i++)
				{
					JToken rankToken = lbDataToDisplay[i];
					LeaderboardEntryData newData = new LeaderboardEntryData
					{
						name = rankToken.Value<string>(nameKey),
						victoryPoints = int.Parse(rankToken.Value<string>(victoryPointsKey)),
						rank = (i + 1),
						Id = rankToken.Value<string>(idKey),
						lbViewType = currentView
					};
					if (i == 0)
					{
						FirstName.text = newData.name;
						FirstVP.text = newData.victoryPoints.ToString();

						if(currentView == LeaderboardView.Clans)
							FirstClanID = newData.Id;
						else
							FirstPublicProfileID = newData.Id;
					}
					else
					{
						newItemDatas.Add(newData);
					}
				}
				smartLeaderboardList.Initialize(newItemDatas, battleScreenUi);
			}
		}

		/// <summary>
		/// Like GotLeaderboardData, replies that arrive after the popup is hidden, or once the
		/// Friends view is no longer current, are dropped.
		/// </summary>
		public void GotFriendLeaderboardData(JArray lbDataToDisplay)
		{
			if (!disabler.IsDisplayed || currentView != LeaderboardView.Friends)
				return;

			if (lbDataToDisplay.Count == 0)
				return;

			title.text = ScriptLocalization.Get("LeaderboardTitle");
			foreach (var item in HideIfEmpty)
			{
				item.SetActive(true);
			}

			List<LeaderboardEntryData> newItemDatas = new List<LeaderboardEntryData>();
			for (int i = 0; i < lbDataToDisplay.Count; i++)
			{
				JToken rankToken = lbDataToDisplay[i];
				LeaderboardEntryData newData = new LeaderboardEntryData
				{
					name = rankToken.Value<string>("DisplayName"),
					victoryPoints = int.Parse(rankToken.Value<string>("VictoryPoints")),
					rank = (i + 1),
					Id = rankToken.Value<string>("PublicProfileID"),
					lbViewType = currentView
				};

				// A profile picture is attached only when the row's Facebook ID matches an entry
				// in SocialManager's friend map.
				string facebookId = rankToken.Value<string>("FacebookID");
				if (!string.IsNullOrEmpty(facebookId)
				    && SocialManager.instance.myFriends.ContainsKey(facebookId))
				{
					newData.image = SocialManager.instance.myFriends[facebookId].profilePic;
				}
				if (i == 0)
				{
					FirstName.text = newData.name;
					FirstVP.text = newData.victoryPoints.ToString();
					FirstPublicProfileID = newData.Id;
				}
				else
				{
					newItemDatas.Add(newData);
				}
			}
			smartLeaderboardList.Initialize(newItemDatas, battleScreenUi);
		}

		/// <summary>
		/// Caches the results and tries the preview, which only appears if the Player view is
		/// current.
		/// </summary>
		public void GotLastSeasonData(JArray lbDataToDisplay) {
			lastSeasonResults = lbDataToDisplay;
			ShowTopLastSeason();
		}
		
		/// <summary>
		/// Fills up to three preview slots and hides the extras. For example, with 2 results, slots
		/// 0 and 1 are shown and slot 2 is hidden.
		/// </summary>
		public void ShowTopLastSeason() {
			if (lastSeasonResults == null)
				return;
			if (lastSeasonResults.Count == 0)
				return;

			if (currentView != LeaderboardView.Player)
				return;

			foreach (var item in HideIfEmpty)
			{
				item.SetActive(true);
			}

			string nameKey = (currentView == LeaderboardView.Clans) ? "Name" : "DisplayName";
			string victoryPointsKey = (currentView == LeaderboardView.Clans) ? "Score" : "VictoryPoints";
			string idKey = (currentView == LeaderboardView.Clans) ? "id" : "PublicProfileID";

			for (int i = 0; i < lastSeasonPreviewCount; i++)
			{
				if (i < lastSeasonResults.Count) {
					JToken rankToken = lastSeasonResults[i];
					LeaderboardEntryData newData = new LeaderboardEntryData
					{
						name = rankToken.Value<string>(nameKey),
						victoryPoints = int.Parse(rankToken.Value<string>(victoryPointsKey)),
						rank = (i + 1),
						Id = rankToken.Value<string>(idKey),
						lbViewType = currentView
					};

					lastSeasonEntries[i].SetupItemData(newData, i);
					lastSeasonEntries[i].gameObject.SetActive(true);
				}
				else {
					lastSeasonEntries[i].gameObject.SetActive(false);
				}
				
			}
			lastSeasonPreviewArea.SetActive(true);
		}

		/// <summary>
		/// Builds the full last-season list from the cache without a network call, with row 0 going
		/// to the banner as with live data.
		/// </summary>
		public void ShowLastSeason()
		{
			if (!disabler.IsDisplayed)
				return;

			if (lastSeasonResults == null)
				return;
			if (lastSeasonResults.Count == 0)
				return;
			foreach (var item in HideIfEmpty)
			{
				item.SetActive(true);
			}
			title.text = ScriptLocalization.Get("LastSeason");
			string nameKey = (currentView == LeaderboardView.Clans) ? "Name" : "DisplayName";
			string victoryPointsKey = (currentView == LeaderboardView.Clans) ? "Score" : "VictoryPoints";
			string idKey = (currentView == LeaderboardView.Clans) ? "id" : "PublicProfileID";
			List<LeaderboardEntryData> newItemDatas = new List<LeaderboardEntryData>();
			
			for (int i = 0; i < lastSeasonResults.Count; i++)
			{
				JToken rankToken = lastSeasonResults[i];
				LeaderboardEntryData newData = new LeaderboardEntryData
				{
					name = rankToken.Value<string>(nameKey),
					victoryPoints = int.Parse(rankToken.Value<string>(victoryPointsKey)),
					rank = (i + 1),
					Id = rankToken.Value<string>(idKey),
					lbViewType = currentView
				};
				if (i == 0)
				{
					FirstName.text = newData.name;
					FirstVP.text = newData.victoryPoints.ToString();
					FirstPublicProfileID = newData.Id;
				}
				else
				{
					newItemDatas.Add(newData);
				}
			}
			smartLeaderboardList.Initialize(newItemDatas, battleScreenUi);
		}


		public ParticleSystem leaderParticles;
		public AnimationCurve leaderShineCurve;

		/// <summary>
		/// Builds an endlessly looping sequence: wait 2 seconds, slide the shine to x 1015 over 0.5
		/// seconds along leaderShineCurve, then wait 2 seconds. Each loop restarts from
		/// startingTweenPos.
		/// </summary>
		public void LeaderShine() {
			leaderParticles.Play();

			topLeaderShineSequence = DOTween.Sequence().SetLoops(-1, LoopType.Restart);
			topLeaderShineRect.anchoredPosition = new Vector2(startingTweenPos, topLeaderShineRect.anchoredPosition.y);
			var topLeaderShineBeginTween = topLeaderShineRect.DOAnchorPosX(1015f, 0.5f).SetEase(leaderShineCurve);
			topLeaderShineSequence.AppendInterval(2);
			topLeaderShineSequence.Append(topLeaderShineBeginTween);
			topLeaderShineSequence.AppendInterval(2);
		}

		/// <summary>
		/// Only asks for login when the Facebook SDK is initialized and the user is not yet logged
		/// in.
		/// </summary>
		public void FacebookClick()
		{
			if(FB.IsInitialized && !FB.IsLoggedIn)
				SocialManager.instance.CallFBLogin();
		}

		/// <summary>
		/// Each frame keeps the Facebook prompt visible only in the Friends view while the SDK is
		/// initialized and logged out. SetActive is called only when the state actually changes.
		/// </summary>
		private void Update()
		{
			if(!FB.IsInitialized)
			{
				if(facebookArea.activeSelf)
					facebookArea.SetActive(false);
			}
			else if(facebookArea.activeSelf != (_view == LeaderboardView.Friends && !FB.IsLoggedIn))
			{
				facebookArea.SetActive(_view == LeaderboardView.Friends && !FB.IsLoggedIn);
			}
		}

		/// <summary>
		/// Back from LastSeason returns to view 0 through the setter, which re-queries, while from
		/// any other view it closes the popup.
		/// </summary>
		public void OnBackButtonPress() {
			if (currentView == LeaderboardView.LastSeason) {
				SetNowViewing(0);
			}
			else {
				Hide();
			}
		}
	}
}
