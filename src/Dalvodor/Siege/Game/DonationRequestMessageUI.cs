/*
 * A reusable list entry that shows one clan card-donation request. SetupItemData binds the entry
 * data and fills the header, count and slider. RefreshUI and UpdateButtonUI then work out which of
 * four button states applies to the local player. DonatePress sends a donation only in the
 * CanDonate state; in the other states it shows a floating explanation. A full request is removed
 * through the clan hub, either when it is bound or when its slider animation ends. The clan-join
 * time read in OnEnable blocks donating for a cooldown, and Update re-checks the button once that
 * cooldown has passed.
 */
using System;
using System.Linq;

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using UnityEngine.EventSystems;

using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.Serialization;

namespace Dalvodor.Siege.Game
{
	public class DonationRequestMessageUI : VirtualListEntry
	{
		/// <summary>
		/// Because this flag is static, it turns donating on or off for every entry at once,
		/// including DonateButtonUI's hold-repeat.
		/// </summary>
		public static bool DonationButtonsActive = true;

		public RectTransform tweenTransform;

		public string id { get; set; }
		public string initiatingPlayer { get; set; }

		public Text headerText;
		public RectTransform donationsRemainingContainer;
		public TextMeshProUGUI donationsReceivedText;
		public TextMeshProUGUI donationsRemainingText;
		public TextMeshProUGUI cardsRemainingText;
		public TextMeshProUGUI requestTimestamp;
		public GameObject donateButton;
		public GameObject cardsRemainingContainer;
		public Image cardSprite;
		public Image donationButtonBackground;
		public Slider donationsReceivedSlider;

		public float slideDuration = 0.5f;
		public float donationsTweenDuration = 0.25f;
		public float hideInfoDelay = 3.0f;
		public Ease slideEase = Ease.Linear;

		public Button donationSendButton;
		public Color buttonActiveColor;
		public Color buttonDisabledColor;

		public AnimationCurve donationsTweenEase;

		private DateTime clanChangeTime = DateTime.MinValue;

		private int totalDonated; 
		private int totalAllowed;
		private Tweener sliderTween;
		private CardId requestedCard;
		private DateTime timeSent;
		private DonationButtonState buttonState;

		private DonationRequestEntryData donationData;

		private bool infoDisplayed = false;
		private bool animateIncrease = false;

        public override void SetupItemData(VirtualEntryData data)
        {
			base.SetupItemData(data);
			if(GameMaster.instance == null || GameMaster.instance.pmc == null)
            {
				return;
			}
			donationSendButton.interactable = DonationButtonsActive;

			// When a reused entry was animating, its old data is marked done so that it will not
			// animate again the next time it is bound.
			if(animateIncrease && donationData != null)
            {
				donationData.AnimateIncrease = false;
            }

			// If the earlier data was already full, the view removes that request before binding
			// the new data.
			if(donationData != null && donationData.Message.TotalDonated >= donationData.Message.TotalAllowed)
            {
				Remove();
            }
			
			donationData = data as DonationRequestEntryData;
			
			// New data that is already full and not animating only records its id, so that Remove
			// drops the right message, and all UI binding is skipped.
			if(donationData != null && donationData.Message.TotalDonated >= donationData.Message.TotalAllowed && !donationData.AnimateIncrease)
            {
				id = donationData.Message.id;
				Remove();
				return;
            }
			var message = donationData.Message;
			timeSent = message.Date;
			initiatingPlayer = message.InitiatingPlayer;

			requestedCard = message.CardRequest;
			totalAllowed = message.TotalAllowed;
			totalDonated = message.TotalDonated;
			
			headerText.text = string.Format(ScriptLocalization.Get("DonationRequestHeader"), message.PlayerName, ScriptLocalization.Get(requestedCard+"_Name"));
			donationsReceivedText.text = string.Format("{0}/{1}", message.TotalDonated, message.TotalAllowed);
			// The slider starts at the previous count so the tween below grows from there; for
			// example 2 of 5 starts it at 0.4.
			donationsReceivedSlider.value = (float)donationData.previousDonationCount / totalAllowed;
			RefreshUI();
			SpriteManager.instance.SetCardArt(requestedCard, cardSprite);
			UpdateTimeStamp();

			// Before the kill, the empty OnSlideInterrupt replaces the old callback, so
			// OnSlideComplete cannot remove the earlier request.
			if(sliderTween != null)
            {
				sliderTween.OnComplete(OnSlideInterrupt);
				sliderTween.Kill();
				sliderTween = null;
            }
			id = message.id;
			animateIncrease = donationData.AnimateIncrease;
			if(animateIncrease)
            {
				// For example, going from 2 to 3 of 5 tweens the slider from 0.4 to 0.6 over
				// slideDuration, and OnSlideComplete then runs.
				sliderTween = donationsReceivedSlider.DOValue((float)totalDonated / totalAllowed, slideDuration).SetEase(slideEase).OnComplete(OnSlideComplete);
				sliderTween.Play();
			}
            else
            {
				donationsReceivedSlider.normalizedValue = (float)totalDonated / totalAllowed;
			}
			// The view is reused for other requests, so any open info popup is closed on each
			// bind.
			donationsRemainingContainer.gameObject.SetActive(false);
			infoDisplayed = false;
		}

		void OnEnable()
        {
			string clanChangeString = "LatestClanJoinTime";
			string clanChangeTimeString;
			clanChangeTimeString = PlayerPrefs.GetString(clanChangeString, DateTime.MinValue.ToString());
			// A missing or unparsable join time falls back to MinValue, which puts the cooldown's
			// end far in the past, so the RecentlyMovedClans state never applies.
			if (!DateTime.TryParse(clanChangeTimeString, out clanChangeTime))
			{
				clanChangeTime = DateTime.MinValue;
			}
		}

		private void Update()
        {
			// Any mouse press closes the info popup. A touch closes it only when it begins while
			// the popup is showing.
			if(Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began && donationsRemainingContainer.gameObject.activeInHierarchy))
            {
                donationsRemainingContainer.gameObject.SetActive(false);
				infoDisplayed = false;
			}
            // This runs only in the cooldown state. Once the cooldown hours have passed,
            // UpdateButtonUI chooses the next state.
            if (buttonState == DonationButtonState.RecentlyMovedClans && clanChangeTime + TimeSpan.FromHours(GameMaster.instance.MetaRuleset.clanRuleset.ClanChangeDonationCooldown) <= GameMaster.instance.ClientTimeUTC())
            {
				UpdateButtonUI();
			}
        }

        public void UpdateTimeStamp()
		{
			if (GameMaster.instance == null || requestTimestamp == null)
			{
				return;
			}
			var timeIn = GameMaster.instance.ClientTimeUTC() - timeSent;

			// The last argument is true once the request is at least an hour old, because a day or
			// more also means an hour or more.
			requestTimestamp.text = UIStringUtils.TimeStringForSeconds(timeIn, true, timeIn.TotalDays >= 1 || timeIn.TotalHours >= 1);
		}

		public void RefreshUI()
        {
			if(GameMaster.instance == null || GameMaster.instance.pmc == null)
            {
				return;
			}

			var pmc = GameMaster.instance.pmc;
			var rules = GameMaster.instance.MetaRuleset;

			// On the player's own request, the donate button and card count are hidden and the
			// button state is left as it was.
			if(initiatingPlayer != pmc.player.PublicProfileID)
            {
				donateButton.SetActive(true);
				cardsRemainingContainer.SetActive(true);

				var userCard = pmc.player.PlayerProgress.GetCardById(requestedCard, false);

				if (pmc.player.HasCard(requestedCard))
				{
					var str = userCard.ProgressBarDisplayText(rules);

					// The part before the first slash is wrapped in colour and size tags; "12/20"
					// becomes "<color=#FFB7FCFF><size=28>12</size ></color >/20". With no slash
					// the index is 0, so the tags enclose nothing.
					var slashIndex = Mathf.Max(0, str.IndexOf("/"));
					str = str.Insert(slashIndex, "</size ></color >");
					str = str.Insert(0, "<color=#FFB7FCFF><size=28>");
					cardsRemainingText.text = str;
				}
				else
				{
					cardsRemainingText.text = string.Format(ScriptLocalization.Get("NotUnlocked"), ScriptLocalization.Get(requestedCard+"_Name"));
				}
				UpdateButtonUI();
			}
			else
			{
				donateButton.SetActive(false);
				cardsRemainingContainer.SetActive(false);
			}
            
            // Gold still allowed today is the tier's limit minus the gold earned today, shown next
            // to the limit; a limit of 500 with 120 earned shows 380 and 500.
            donationsRemainingText.text = string.Format(ScriptLocalization.Get("DonationGoldRemaining"), (rules.clanRuleset.donationLimitByTier[pmc.player.PlayerProgress.Tier]
                - pmc.player.Stats.DonationGoldEarnedToday),
                rules.clanRuleset.donationLimitByTier[pmc.player.PlayerProgress.Tier]);
        }

		public void AddDonationReceived()
		{
			// This changes only the local count and its text, not the bound message.
			++totalDonated;
			donationsReceivedText.text = string.Format(ScriptLocalization.Get("DonationsReceived"), totalDonated, totalAllowed);
		}

		public void DonatePress()
		{
			if(GameMaster.instance == null || GameMaster.instance.pmc == null)
            {
				return;
			}
			var pmc = GameMaster.instance.pmc;
			// Only CanDonate sends anything; every other listed state explains itself with
			// floating text.
			switch (buttonState)
			{
				case DonationButtonState.CanDonate:
                    if (DonationButtonsActive)
                    {
						SendAddDonation();
					}
					break;
				case DonationButtonState.DailyDonationCapHit:
					pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("DonationGoldLimit"),Color.white);
					break;
				case DonationButtonState.NoCardsToDonate:
					pmc.mainMenu.ShowFloatingText(string.Format(ScriptLocalization.Get("NoCardsToDonate"), ScriptLocalization.Get(requestedCard + "_Name")), Color.white);
					break;
				case DonationButtonState.RecentlyMovedClans:
					// The remaining cooldown is the join time plus the cooldown hours minus the
					// current time; for example, joining 2 hours ago with a 24-hour cooldown
					// leaves 22 hours.
					var cooldownFromMove = clanChangeTime + TimeSpan.FromHours(GameMaster.instance.MetaRuleset.clanRuleset.ClanChangeDonationCooldown) - GameMaster.instance.ClientTimeUTC();
					pmc.mainMenu.ShowFloatingText(string.Format(ScriptLocalization.Get("ClanChangeDonationWarning"), UIStringUtils.TimeStringForSeconds(cooldownFromMove,true, true)), Color.white);
					break;
				default:
					break;
			}
		}

		public void SendAddDonation()
		{
			// A request whose count equals its allowance is never sent again.
			if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.mainMenu == null ||
				totalDonated == totalAllowed)
            {
				return;
            }
			var pmc = GameMaster.instance.pmc;
			
			var msg = new SiegeMessage()
            {
				messageType = SiegeMessageType.DonateCardToRequest,
				CardRequest = requestedCard,
				targetSiegeMessageId = id
			};
            // Donate buttons across the whole hub are turned off only when the send reports
            // success.
            if (pmc.SendClanMessage(msg))
            {
				pmc.mainMenu.clanScreen.clanHub.SetDonateButtonInteractability(false);
			}
		}

		public void SetButtonInteractible(bool isInteractible)
		{
			donationSendButton.interactable = isInteractible;
			// Enabling the button works out its colour again from the current state, while
			// disabling always greys it.
			if(isInteractible)
            {
				UpdateButtonUI();
			}
            else
            {
				donationButtonBackground.color = buttonDisabledColor;
            }
		}

		public void UpdateButtonUI()
        {
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			var pmc = GameMaster.instance.pmc;
			if(initiatingPlayer == pmc.player.PublicProfileID)
            {
				return;
            }

			var rules = GameMaster.instance.MetaRuleset;
			var userCard = pmc.player.PlayerProgress.GetCardById(requestedCard, false);
			var cardRule = rules.GetCardRule(requestedCard);
			// States are checked in order: join cooldown, then the daily cap, then card ownership.
			// A player at the cap who lacks the card therefore sees the cap message.
			if (clanChangeTime + TimeSpan.FromHours(GameMaster.instance.MetaRuleset.clanRuleset.ClanChangeDonationCooldown) > GameMaster.instance.ClientTimeUTC())
			{
				buttonState = DonationButtonState.RecentlyMovedClans;
				donationButtonBackground.color = buttonDisabledColor;
			}
			else if (!pmc.player.CanDonateCard(rules, cardRule.Rarity))
            {
				buttonState = DonationButtonState.DailyDonationCapHit;
				donationButtonBackground.color = buttonDisabledColor;
			}
			else if (!pmc.player.HasCard(requestedCard) || userCard.Quantity <= 0)
            {
				buttonState = DonationButtonState.NoCardsToDonate;
				donationButtonBackground.color = buttonDisabledColor;
			}
			else
            {
				buttonState = DonationButtonState.CanDonate;
				donationButtonBackground.color = buttonActiveColor;
			}
		}

		public void OnSlideComplete()
        {
			// A request that is full when its animation ends is removed, and the flag is cleared
			// so a rebind does not animate it again.
			if(totalDonated >= totalAllowed)
            {
				Remove();
            }
			if (donationData != null)
			{
				donationData.AnimateIncrease = false;
			}
		}

		public void OnSlideInterrupt()
        {
			
        }

		public void Remove()
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			ClanHubUI clanHub = GameMaster.instance.pmc.mainMenu.clanScreen.clanHub;
			
			// The data is cleared before removal so that a later rebind does not find the old full
			// data and call Remove again.
			donationData = null;
			clanHub.RemoveDonationMessage(id);
		}

		public void AnimateReward(int goldReward, int xpReward)
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;

			if (HeaderStatAnimationUI.instance != null)
			{
				// The animation starts from the balance without the reward; gold 1000 with a
				// reward of 50 starts from 950.
				var oldGold = pmc.player.PlayerProgress.Gold - goldReward;
				if (goldReward > 0)
				{
					HeaderStatAnimationUI.instance.AnimateGoldAmount(goldReward, oldGold, donateButton.transform.position, null);
				}

				// XP animates whatever the reward is, at a fixed x of -0.2 and the donate button's
				// height.
				HeaderStatAnimationUI.instance.AnimateXP(xpReward, new Vector3(-0.2f, donateButton.transform.position.y), pmc.mainMenu.prevXP);
			}
		}

		public void OnInfoPress()
        {
			// The popup toggles, and only opening it plays the scale-in.
			donationsRemainingContainer.gameObject.SetActive(!infoDisplayed);
			if (!infoDisplayed)
            {
				TweenInDonationsContainer(donationsRemainingContainer);
            }
			infoDisplayed = !infoDisplayed;
			
		}

		public void TweenInDonationsContainer(RectTransform messageRect)
		{
			// Layout is forced first so the rect's size is current before the scale goes from 0.25
			// to 1.
			Canvas.ForceUpdateCanvases();
			
			var finalSize = messageRect.sizeDelta; 
			messageRect.localScale = Vector3.one * 0.25f;

			messageRect.DOScale(Vector3.one, donationsTweenDuration).SetEase(donationsTweenEase);
		}

    }
}
