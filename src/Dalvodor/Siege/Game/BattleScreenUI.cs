using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
#if !UNITY_WEBGL
using System.Linq;
#endif
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using DG.Tweening;
using TMPro;
using Facebook.Unity;

namespace Dalvodor.Siege.Game
{
	public class BattleScreenUI : MonoBehaviour
	{
		public float footerButtonsAspectRatio = 6.07f;
		static Sprite mySprite;

		public bool pendingHeaderUpdate { get; set; }

		int pendingChestSlotUpdate = -1;
		PlayerModelCoordinator pmc;

		#region External Refs
		[Header("Base Refs")]
		public Canvas canvas;
		public OptionsUI optionsUI;
		public LeaderboardUI leaderboardUI;
		public NewsUI newsUI;
		public GameObject newsNotif;
		public GameObject supportNotif;
		public Image achievementButtonImage;
		public RectTransform battleButtonContainer;
		public GameObject battleButtonIcon;
		public RectTransform foregroundContainer;
		#endregion

		#region PlayerInfo

		[Header("PlayerInfo")]
		public Text playerDisplayName;
		public Text playerClanName;
		public TextMeshProUGUI victoryPointAmtLabel;
		public RectTransform victoryPointIcon;
		public Image tierIcon;
		public Image clanIcon;
		public Image clanBorder;
		public Image clanBackground;
		public Image playerAvatar;
		public TextMeshProUGUI victoryPointGainLoss;
		public ReplayUI replayPopup;

		#endregion

		#region Chests

		[Header("Chests")]
		public List<ChestUnlockUI> chests;
		public PopupHandler chestSlotsFullWarning;
		public RectTransform chestSlotFullDialogue;
		#endregion

		#region New Chest
		[Header("Free Chests")]
		public ChestUI freeChest1;
		public ChestUI freeChest2;
		bool freeChestAvailableDisplayed = false;
		public TextMeshProUGUI freeChestTimeLeft;
		public GameObject countdownGameObject;
		public GameObject openNowGameObject;
		public UIScaler freeChest1Scaler;
		public UIScaler freeChest2Scaler;
		public UIBouncer freeChest1Bouncer;
		public UIBouncer freeChest2Bouncer;
		#endregion

		#region Champion Chest

		[Header("Champion Chest")]
		public TextMeshProUGUI championChestTimeLeft;
		public GameObject championCountdownGameObject;
		public Slider championProgressSlider;
		public TextMeshProUGUI championProgressLabel;
		public Image championChestBG;
		public RectTransform championChestShield;
		public ParticleSystem championChestPointEffect;
		public ParticleSystem championChestUpgradeEffect;
		public string championChestPointSound;
		public string championChestUpgradeSound;
		public ChestUI championChest;
		public ChampionChestUI championChestUI;
		public RectTransform championChestAvailableContainer;
		public RectTransform upgradedChampionChestBG;
		public Button championButton;

		bool championChestAvailableDisplayed = false;
		#endregion

		#region Kingdom

		[Header("Kingdom")]
		public KingdomBenefitUI kingdomBonusUI;
		public RectTransform kingdomBonusRectTransform;
		public Image kingdomImage;
		public Image kingdomImageForeground;
		public RectTransform kingdomBorder;
		public RectTransform kingdomImageContainer;
		public List<Image> kingdomButtonForegrounds;
		public List<Button> kingdomButtons;
		public TextMeshProUGUI kingdomName;
		public Sequence changeKingdomPunch;

		#endregion

		#region Settings
		[Header("Settings")]
		public Color readyToOpenColor;
		public Color normalColor;
		public Color victoryPointPosColor;
		public Color victoryPointNegativeColor;
		public RectTransform tierCrownTransform;
		public RectTransform tierCrownShine;
		public Sequence tierXPChange;
		public ParticleSystem tierXPParticle;
		public AnimationCurve tierCrownPunchCurve;
		public AnimationCurve chestFullPopupEase;
		#endregion

		#region TEMP

		private bool pendingChampionChestUpdate;
		private bool pendingChampionChestUpgrade;
		private Vector2 crownStartPos;
		private Vector2 crownShineStartPos;
		private Vector2 gainLossStartPos;
		private CanvasGroup gainLossGroup;
		private RectTransform gainLossRect;
		#endregion


		void Start()
		{
			Canvas c = GetComponentInParent<Canvas>();
			RectTransform rt = c.gameObject.GetComponent<RectTransform>();
			foregroundContainer.sizeDelta = new Vector2(foregroundContainer.sizeDelta.x, rt.sizeDelta.y - (rt.sizeDelta.x / footerButtonsAspectRatio));

			crownStartPos = tierCrownTransform.anchoredPosition;
			crownShineStartPos = tierCrownShine.anchoredPosition;
			gainLossStartPos = victoryPointGainLoss.GetComponent<RectTransform>().anchoredPosition;
			gainLossGroup = victoryPointGainLoss.GetComponent<CanvasGroup>();
			gainLossRect = victoryPointGainLoss.GetComponent<RectTransform>();

			Color c2 = kingdomImageForeground.color;
			c2.a = 0;
			kingdomImageForeground.color = c2;
		}

		public void Initialize(PlayerModelCoordinator coordinator)
		{
			Debug.Log("**Battle Screen UI Initialized: " + Time.time);

			pmc = coordinator;
			victoryPointGainLoss.gameObject.SetActive(false);
			tierCrownTransform.gameObject.SetActive(false);
			VictoryRewardUI victoryRewardUI = pmc.mainMenu.victoryRewardUI;

			if (victoryRewardUI.visible)
			{
				pendingChestSlotUpdate = victoryRewardUI.openChestSlot;
				if (pendingChestSlotUpdate != -1)
				{
					chests[pendingChestSlotUpdate].Initialize(pmc, null, pendingChestSlotUpdate, false);
				}
				pendingChampionChestUpdate = true;
				pendingHeaderUpdate = true;

				if (pmc.player.ChampionChestRarityBump > victoryRewardUI.ChampionChestRarityBump)
				{
					pendingChampionChestUpgrade = true;
				}

				victoryRewardUI.AnimateRewards(this);
			}
			else
			{
				pendingChampionChestUpdate = false;
				victoryPointAmtLabel.text = pmc.player.PlayerProgress.VictoryPoints.ToString("N0");
			}
			RefreshUI();

			BattleRuleset br = GameMaster.instance.BattleRuleset;
			long seed = br.MatchRuleset.StartGameEndTime / 1000;
			kingdomBonusUI.Initialize(pmc.player.CurrentKingdom, br, (int)seed, false);
			kingdomName.text = ScriptLocalization.Get(pmc.player.CurrentKingdom + "_Name");

			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(DoFreeChestUpdate());
				StartCoroutine(DoChampionChestUpdate());
			}

			battleButtonIcon.SetActive(true);
		}

		public void SetSupportNotifiction(bool show)
		{
			supportNotif.SetActive(show);
		}

		public void CancelPendingChampionChestUpdate()
		{
			pendingChampionChestUpdate = false;
			RefreshUI();
		}

		public float GetGoldIncreaseDuration(int prevGoldAmount)
		{
			//hard coding tutorial duration to avoid weird timing bugs since
			//the backend response may arrive while the victory animations are still animating
			int incBy = pmc.player.PlayerProgress.Gold - prevGoldAmount;
			if (TutorialUI.instance != null)
			{
				if (TutorialUI.activeTutorial == Tutorial.TutorialFirstMetagame ||
					TutorialUI.activeTutorial == Tutorial.TutorialSecondMetagame)
				{
					incBy = GameMaster.instance.MetaRuleset.WonMatchGoldRewardByTier[GameMaster.instance.pmc.player.PlayerProgress.Level];
				}
			}

			if (incBy <= 0)
				return 0;

			//normalize to number of increases
			if (incBy > 15)
			{
				if (incBy <= 1000)
				{
					incBy = 15;
				}
				else if (incBy <= 10000)
				{
					incBy = 30;
				}
				else
				{
					incBy = 50;
				}
			}

			float duration = (HeaderStatAnimationUI.instance.spreadDuration +
				HeaderStatAnimationUI.instance.moveDuration) +
				(HeaderStatAnimationUI.instance.spawnDelayInterval * (float)incBy);

			return duration;
		}

		public void DoGoldIncrease(int prevGoldAmount)
		{
			pendingHeaderUpdate = false;

			int incBy = pmc.player.PlayerProgress.Gold - prevGoldAmount;

			if (incBy > 0)
			{
				HeaderStatAnimationUI.instance.AnimateGoldAmount(incBy,
																	prevGoldAmount,
																	Vector3.zero,
																	null);
			}
		}

		public void DoVictoryPointChange(int oldPoints)
		{
			int changeBy = pmc.player.PlayerProgress.VictoryPoints - oldPoints;
			victoryPointAmtLabel.text = oldPoints.ToString("N0");

			if (changeBy != 0)
			{
				tierCrownShine.anchoredPosition = crownShineStartPos;
				tierCrownTransform.anchoredPosition = crownStartPos;
				tierCrownTransform.localScale = Vector3.one;
				gainLossRect.localScale = Vector3.one;
				gainLossRect.anchoredPosition = gainLossStartPos;
				gainLossGroup.alpha = 0;

				victoryPointGainLoss.gameObject.SetActive(true);
				tierCrownTransform.gameObject.SetActive(true);
				if (tierXPChange != null)
				{
					tierXPChange.Kill();
					tierXPChange = null;
				}
				tierXPChange = DOTween.Sequence();
				if (changeBy > 0)
				{
					victoryPointGainLoss.color = victoryPointPosColor;
					victoryPointGainLoss.text = "+" + changeBy.ToString("N0");

					Tweener scaleCrownUp = tierCrownTransform.DOScale(Vector3.one * 1.25f, .4f).SetEase(tierCrownPunchCurve);
					Tweener moveShineDiaginal = tierCrownShine.DOAnchorPos(new Vector3(50, -35), .4f);
					Tweener scaleCrownBack = tierCrownTransform.DOScale(Vector3.one, .3f).SetEase(Ease.OutBack);

					Tweener fadeGainLossBanner = gainLossGroup.DOFade(1f, .4f);
					Tweener scalePunchLossBanner = gainLossRect.DOPunchScale(Vector3.one * .15f, .4f, 10, 1);
					Tweener moveGainLossBanner = gainLossRect.DOAnchorPosY(30f, .5f).SetRelative(true).SetEase(Ease.OutQuad);
					Tweener fadeGainLossBannerOut = gainLossGroup.DOFade(0f, .5f).SetEase(Ease.OutQuad);

					Tweener lpTween = DOTween.To(() => oldPoints, x => oldPoints = x, pmc.player.PlayerProgress.VictoryPoints, .5f).OnUpdate(
						() =>
						{
							victoryPointAmtLabel.text = string.Format("{0:n0}", oldPoints);
						});

					tierXPChange.AppendCallback(() => tierXPParticle.Play());
					tierXPChange.Append(scaleCrownUp);
					tierXPChange.Join(moveShineDiaginal);
					tierXPChange.Join(fadeGainLossBanner);
					tierXPChange.Join(scalePunchLossBanner);
					tierXPChange.Append(scaleCrownBack);
					tierXPChange.Join(moveGainLossBanner);
					tierXPChange.Join(fadeGainLossBannerOut);
					tierXPChange.Join(lpTween);

					tierXPChange.AppendCallback(() =>
					{
						victoryPointAmtLabel.text = pmc.player.PlayerProgress.VictoryPoints.ToString("N0");
						tierCrownTransform.gameObject.SetActive(false);
					});
				}
				else if (changeBy < 0)
				{
					victoryPointGainLoss.color = victoryPointNegativeColor;
					victoryPointGainLoss.text = changeBy.ToString("N0");
					Tweener scaleCrownUp = tierCrownTransform.DOScale(Vector3.one * 1.25f, .4f).SetEase(tierCrownPunchCurve);
					Tweener shakeCrown = tierCrownTransform.DOShakeAnchorPos(.5f, 5f, 20, 90, false);
					Tweener scaleCrownBack = tierCrownTransform.DOScale(Vector3.one, .3f).SetEase(Ease.OutBack);

					Tweener fadeGainLossBanner = gainLossGroup.DOFade(1f, .4f);
					Tweener scalePunchLossBanner = gainLossRect.DOPunchScale(Vector3.one * .15f, .4f, 10, 1);
					Tweener moveGainLossBanner = gainLossRect.DOAnchorPosY(-30f, .5f).SetRelative(true).SetEase(Ease.OutQuad);
					Tweener fadeGainLossBannerOut = gainLossGroup.DOFade(0f, .5f).SetEase(Ease.OutQuad);

					Tweener lpTween = DOTween.To(() => oldPoints, x => oldPoints = x, pmc.player.PlayerProgress.VictoryPoints, .5f).OnUpdate(
						() =>
						{
							victoryPointAmtLabel.text = string.Format("{0:n0}", oldPoints);
						});

					tierXPChange.Append(scaleCrownUp);
					tierXPChange.Join(fadeGainLossBanner);
					tierXPChange.Join(scalePunchLossBanner);
					tierXPChange.Append(shakeCrown);
					tierXPChange.Join(moveGainLossBanner);
					tierXPChange.Join(fadeGainLossBannerOut);
					tierXPChange.Join(lpTween);
					tierXPChange.Append(scaleCrownBack);
					tierXPChange.AppendCallback(() =>
					{
						victoryPointAmtLabel.text = pmc.player.PlayerProgress.VictoryPoints.ToString("N0");
						tierCrownTransform.gameObject.SetActive(false);
					});
				}
				tierXPChange.Play();
			}
		}

		public void EndVictoryRewardSequence()
		{
			CancelPendingChampionChestUpdate();
			pendingChestSlotUpdate = -1;
			SocialManager.instance.DoAppRating();
			SocialManager.instance.DoRequestPushNotifications();
			NotificationManager.instance.RegisterForNotification();
		}

		#region KingdomPunch
		//cycle through kingdoms, start at current kingdom and cycle in given direction
		// adding animation that punches out kingdom border, fades in shaded foreground and punches out background
		public void ChangeKingdom(bool changeForward)
		{
			if (pmc != null && pmc.player != null && pmc.player.PlayerProgress != null && pmc.player.PlayerProgress.AwardedKingdoms.Count <= 1)
			{
				pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("UnlockMoreKingdomsWarning"), Color.white);
				return;
			}

			kingdomUpdateAnimation();

			KingdomId prevKingdom = pmc.player.CurrentKingdom;
			int newKingdomIndex = 0;
			for (int i = 0; i < pmc.player.PlayerProgress.AwardedKingdoms.Count; i++)
			{
				if (pmc.player.PlayerProgress.AwardedKingdoms[i] == prevKingdom)
				{
					newKingdomIndex = i;
					break;
				}
			}

			if (changeForward)
			{
				if ((newKingdomIndex + 1) >= pmc.player.PlayerProgress.AwardedKingdoms.Count)
				{
					newKingdomIndex = 0;
				}
				else
				{
					newKingdomIndex++;
				}
			}
			else
			{
				if (newKingdomIndex == 0)
				{
					newKingdomIndex = pmc.player.PlayerProgress.AwardedKingdoms.Count - 1;
				}
				else
				{
					newKingdomIndex--;
				}
			}

			KingdomId newKingdom;
			newKingdom = pmc.player.PlayerProgress.AwardedKingdoms[newKingdomIndex];

			if ((int)newKingdom < SpriteManager.instance.kingdomBanners.Count)
			{
				kingdomImageForeground.sprite = SpriteManager.instance.kingdomBanners[(int)prevKingdom];
				kingdomImage.sprite = SpriteManager.instance.kingdomBanners[(int)newKingdom];
			}
			else
			{
				kingdomImage.sprite = null;
			}
			kingdomName.text = ScriptLocalization.Get(newKingdom + "_Name");

			BattleRuleset br = GameMaster.instance.BattleRuleset;
			long seed = GameMaster.instance.BattleRuleset.MatchRuleset.StartGameEndTime / 1000;
			kingdomBonusUI.Initialize(newKingdom, br, (int)seed, false);

			pmc.SetPlayerKingdom(newKingdom);
		}
		#endregion


		public void RefreshUI()
		{
			achievementButtonImage.sprite = SpriteManager.instance.GPGSSprite;
			for (int i = 0; i < chests.Count; ++i)
			{
				if (pendingChestSlotUpdate == i)
					continue;

				InitializeChestSlot(i);
			}

			playerDisplayName.text = pmc.player.GetDisplayName();

			if (pmc.playerClan != null)
			{
				playerClanName.text = pmc.playerClan.Name;
				clanIcon.sprite = SpriteManager.instance.clanIcons[pmc.playerClan.Icon];
				clanBorder.sprite = SpriteManager.instance.clanBorders[pmc.playerClan.Border];
				clanBackground.sprite = SpriteManager.instance.clanBackgrounds[pmc.playerClan.Background];
			}
			else
			{
				playerClanName.text = ScriptLocalization.Get("No Clan");
				clanIcon.sprite = SpriteManager.instance.clanIcons[0];
				clanBorder.sprite = SpriteManager.instance.clanBorders[0];
				clanBackground.sprite = SpriteManager.instance.clanBackgrounds[0];
			}

			int tier = Mathf.Clamp(pmc.player.PlayerProgress.Tier, 0, SpriteManager.instance.tierIcons.Count - 1);
			tierIcon.sprite = SpriteManager.instance.tierIcons[tier];

			KingdomId chosenKingdom = pmc.player.CurrentKingdom;

			if (chosenKingdom < (KingdomId)SpriteManager.instance.kingdomBanners.Count)
			{
				kingdomImage.sprite = SpriteManager.instance.kingdomBanners[(int)chosenKingdom];
			}
			else
			{
				kingdomImage.sprite = null;
			}

			foreach (Button button in kingdomButtons)
			{
				ButtonLimiter limiter = button.GetComponent<ButtonLimiter>();
				limiter.onInteractible = OnKingdomButtonsInteractible;
				limiter.onUninteractible = OnKingdomButtonsUninteractible;
			}

			if (pmc != null && pmc.player != null &&
					pmc.player.PlayerProgress != null && pmc.player.PlayerProgress.AwardedKingdoms.Count <= 1)
			{
				foreach (Button button in kingdomButtons)
				{
					button.GetComponent<Image>().material = SpriteManager.instance.grayscaleMat;
				}
				foreach (Image i in kingdomButtonForegrounds)
				{
					i.material = SpriteManager.instance.grayscaleMat;
				}
			}
			else
			{
				foreach (Button button in kingdomButtons)
				{
					button.GetComponent<Image>().material = null;
				}
				foreach (Image i in kingdomButtonForegrounds)
				{
					i.material = null;
				}
			}

			MetaRuleset mRules = GameMaster.instance.MetaRuleset;

			freeChest1 = SpriteManager.instance.ReplaceChestUI(0, 0, freeChest1);
			freeChest2 = SpriteManager.instance.ReplaceChestUI(0, 0, freeChest2);

			countdownGameObject.SetActive(pmc.player.FreeChestCount == 0);
			openNowGameObject.SetActive(!(pmc.player.FreeChestCount == 0));

			if (pmc.player.FreeChestCount >= 1)
			{
				freeChest1 = SpriteManager.instance.ReplaceChestUI(mRules.GetChestIDByName("Free"), 0, freeChest1);

				if (!freeChest1Scaler.playing && freeChest1.gameObject.activeInHierarchy)
				{
					freeChest1Scaler.Play();
				}
				if (!freeChest1Bouncer.playing && freeChest1.gameObject.activeInHierarchy)
				{
					freeChest1Bouncer.Play();
				}

				if (pmc.player.FreeChestCount == 2)
				{
					if (!freeChest2Scaler.playing && freeChest2.gameObject.activeInHierarchy)
					{
						freeChest2Scaler.Play();
					}
					if (!freeChest2Bouncer.playing && freeChest2.gameObject.activeInHierarchy)
					{
						freeChest2Bouncer.Play();
					}

					freeChest2 = SpriteManager.instance.ReplaceChestUI(mRules.GetChestIDByName("Free"), 0, freeChest2);
				}
				else
				{
					if (freeChest2Scaler.playing)
						freeChest2Scaler.Reset();
					if (freeChest2Bouncer.playing)
						freeChest2Bouncer.Reset();
				}

				freeChestAvailableDisplayed = true;
			}
			else
			{
				if (freeChest1Scaler.playing)
					freeChest1Scaler.Reset();
				if (freeChest1Bouncer.playing)
					freeChest1Bouncer.Reset();

				if (freeChest2Scaler.playing)
					freeChest2Scaler.Reset();
				if (freeChest2Bouncer.playing)
					freeChest2Bouncer.Reset();

				freeChestAvailableDisplayed = false;
			}

			RefreshChampionChest();

			if (mySprite != null)
			{
				playerAvatar.sprite = mySprite;
			}

			optionsUI.RefreshUI();
			newsUI.DisplayInboxMessages();

			if (SocialManager.instance != null && SocialManager.instance.myFBProfile != null && SocialManager.instance.myFBProfile.profilePic != null)
			{
				SetPlayerAvatarSprite(SocialManager.instance.myFBProfile.profilePic);
			}
		}

		#region KingdomPunch

		public void kingdomUpdateAnimation()
		{
			Color c = kingdomImageForeground.color;
			c.a = 1;
			kingdomImageForeground.color = c;
			kingdomUpdateAnimationOver();

			changeKingdomPunch = DOTween.Sequence();

			kingdomBorder.localScale = Vector3.one;
			kingdomImageContainer.localScale = Vector3.one;
			kingdomBonusRectTransform.localScale = Vector3.one;
			kingdomName.gameObject.transform.localScale = Vector3.one;

			Tween borderTween = kingdomBorder.DOPunchScale(new Vector3(.02f, .02f, .02f), .3f, 0, 1);
			Tween imageTween = kingdomImageContainer.DOPunchScale(new Vector3(.02f, .02f, .02f), .3f, 0, 1);
			Tween bonusImageTween = kingdomBonusRectTransform.DOPunchScale(new Vector3(.1f, .1f, .1f), .3f, 0, 1);
			Tween textTween = kingdomName.gameObject.transform.DOPunchScale(new Vector3(.1f, .1f, .1f), .3f, 0, 1);
			Tween fadeTween = kingdomImageForeground.DOFade(0, .2f);

			changeKingdomPunch.Append(borderTween);
			changeKingdomPunch.Join(fadeTween);
			changeKingdomPunch.Join(imageTween);
			changeKingdomPunch.Join(textTween);
			changeKingdomPunch.Insert(.05f, bonusImageTween);
		}

		public void kingdomUpdateAnimationOver()
		{
			if (changeKingdomPunch != null)
			{
				changeKingdomPunch.Kill();
				changeKingdomPunch = null;
			}
		}

		#endregion

		#region chests

		public void InitializeChestSlot(int slotIndex, bool showEffects = false)
		{
			if (slotIndex == pendingChestSlotUpdate)
				pendingChestSlotUpdate = -1;

			ChestSlot chestSlot = pmc.player.PlayerProgress.CurrentChests[slotIndex];
			chests[slotIndex].Initialize(pmc, chestSlot, slotIndex, showEffects);
		}

		public void RefreshChampionChest(bool playPunchEffect = false)
		{
			MetaRuleset mRules = GameMaster.instance.MetaRuleset;
			VictoryRewardUI rewards = pmc.mainMenu.victoryRewardUI;

			// Handle incoming rewards
			if (playPunchEffect)
			{
				if (pendingChampionChestUpgrade &&
					rewards.ChampionChestPoints >= mRules.ChestRewardRuleset.ChampionUpgradePointsRequired[rewards.ChampionChestRarityBump])
				{
					rewards.ChampionChestPoints = 0;
					pendingChampionChestUpgrade = false;

					championChestShield.DOPunchScale(Vector3.one * .2f, .25f, 10, 1).Play();
					championChestUpgradeEffect.Play();

					// handle upgrades in challenge ui at same time as main ui
					if (ChallengesUI.instance.challengeProgressUI != null)
					{
						ChallengesUI.instance.challengeProgressUI.championChestShield.DOPunchScale(Vector3.one * .2f, .25f, 10, 1).Play();
						ChallengesUI.instance.challengeProgressUI.championChestUpgradeEffect.Play();
					}

					AudioManager.instance.PlayUISound(championChestUpgradeSound);
				}
				else
				{
					championChestShield.DOPunchScale(Vector3.one * .15f, .2f, 10, 1).Play();
					championChestPointEffect.Play();

					// handle upgrades in challenge ui at same time as main ui
					if (ChallengesUI.instance.challengeProgressUI != null)
					{
						ChallengesUI.instance.challengeProgressUI.championChestShield.DOPunchScale(Vector3.one * .15f, .2f, 10, 1).Play();
						ChallengesUI.instance.challengeProgressUI.championChestPointEffect.Play();
					}

					AudioManager.instance.PlayUISound(championChestPointSound);
				}
			}

			int champRarityBump = pendingChampionChestUpgrade ? rewards.ChampionChestRarityBump : pmc.player.ChampionChestRarityBump;
			int points = pendingChampionChestUpdate ? rewards.ChampionChestPoints : pmc.player.ChampionChestPoints;
			int chests = pendingChampionChestUpdate ? rewards.ChampionChestCount : pmc.player.ChampionChestCount;

			// logic is too complex to break into a computed variable- we write an if/else block
			int maxPoints;
			if (champRarityBump < mRules.ChestRewardRuleset.ChampionUpgradePointsRequired.Count)
				maxPoints = mRules.ChestRewardRuleset.ChampionUpgradePointsRequired[champRarityBump];
			else
			{
				points = mRules.ChestRewardRuleset.ChampionUpgradePointsRequired[mRules.ChestRewardRuleset.ChampionUpgradePointsRequired.Count - 1];
				maxPoints = points;
			}

			championCountdownGameObject.SetActive(chests == 0);

			if (chests >= 1 || (pmc.player.NextChampionChest - GameMaster.instance.ClientTimeUTC()).TotalSeconds <= 0)
			{
				championChestAvailableDisplayed = true;
				championChestAvailableContainer.gameObject.SetActive(true);

				int chestID = GameMaster.instance.MetaRuleset.GetChestIDByName("Champion1") + champRarityBump;
				championChest = SpriteManager.instance.ReplaceChestUI(chestID, 0, championChest);

				// keep champion chest in challenge ui at same skin
				if (ChallengesUI.instance.challengeProgressUI != null)
				{
					ChallengesUI.instance.challengeProgressUI.championChest = SpriteManager.instance.ReplaceChestUI(chestID, 0, ChallengesUI.instance.challengeProgressUI.championChest);
				}

				upgradedChampionChestBG.gameObject.SetActive(true);
			}
			else
			{
				championChestAvailableContainer.gameObject.SetActive(false);
				championChestAvailableDisplayed = false;
				upgradedChampionChestBG.gameObject.SetActive(false);
			}

			championProgressLabel.text = string.Format("{0}/{1}", points, maxPoints);
			championProgressSlider.normalizedValue = (float)points / maxPoints;

			// refresh progress info in challenge UI at same time as main ui
			if (ChallengesUI.instance.challengeProgressUI != null)
			{
				ChallengesUI.instance.challengeProgressUI.championProgressLabel.text = championProgressLabel.text;
				ChallengesUI.instance.challengeProgressUI.championProgressSlider.normalizedValue = championProgressSlider.normalizedValue;
			}
		}

		public void StartOpenChest(int chestIndex)
		{
			// Clicked on an empty chest
			ChestSlot chestSlot = pmc.player.PlayerProgress.CurrentChests[chestIndex];

			if (chestSlot == null)
			{
				return;
			}

			if (pmc.player.PlayerProgress.CurrentChests[chestIndex].IsUnlocked(GameMaster.instance.MetaRuleset, pmc.player, GameMaster.instance.ClientTimeUTC()))
			{
				pmc.OpenChest(chestIndex, false);
			}
			else
			{
				bool startedUnlocking = false;
				foreach (ChestSlot slot in pmc.player.PlayerProgress.CurrentChests)
				{
					if (slot == null)
					{
						continue;
					}

					if (slot.IsUnlocking && !slot.IsUnlocked(GameMaster.instance.MetaRuleset, pmc.player, GameMaster.instance.ClientTimeUTC()))
					{
						startedUnlocking = true;
						break;
					}
				}

				int gemsToOpen = chestSlot.GemsToOpen(GameMaster.instance.MetaRuleset, pmc.player, GameMaster.instance.ClientTimeUTC());
				pmc.mainMenu.unlockChestPopup.Show(pmc,
													  ScriptLocalization.Get(GameMaster.instance.MetaRuleset.GetChestById(chestSlot.Rarity).ChestName + "_Name"),
													  chestSlot.Rarity,
													  chestSlot.Tier,
													  gemsToOpen, // gemsToOpen
													  startedUnlocking,
													  true,
													  () => { pmc.StartOpenChest(chestIndex); },
													  () => {
														  if (pmc.player.PlayerProgress.Gems >= gemsToOpen)
														  {
															  OpenChestWithGems(chestIndex);
															  pmc.mainMenu.unlockChestPopup.Hide();
														  }
														  else
														  {
															  NotEnoughGemsPopup.instance.ShowPopup(pmc);
														  }
													  },
													  () => pmc.TimeToOpenChestSlot(chestIndex));
			}
		}

		public void OpenChestWithGems(int chestIndex)
		{
			// Clicked on an empty chest
			ChestSlot chestSlot = pmc.player.PlayerProgress.CurrentChests[chestIndex];
			if (chestSlot == null)
			{
				return;
			}

			TimeSpan ts = pmc.TimeToOpenChestSlot(chestIndex);

			if (ts > TimeSpan.Zero)
			{
				pmc.OpenChest(chestIndex, true);
			}
		}

		public void ShowChestSlotsFullWarning()
		{
			chestSlotsFullWarning.Show();
			chestSlotFullDialogue.localScale = new Vector3(0, 0, 0);
			chestSlotFullDialogue.DOScale(new Vector3(1, 1, 1), .4f).SetEase(chestFullPopupEase);
		}

		public void HideChestSlotsFullWarning()
		{
			chestSlotsFullWarning.Hide();
		}
		#endregion chests

		#region Battle

		public void TryStartBattle()
		{
			if (pmc.player.EmptyChestSlots() == 0 && GameMaster.instance.MetaRuleset.ShowChestFullWarning)
			{
				ShowChestSlotsFullWarning();
			}
			else
			{
				StartBattle();
			}
		}

		public void StartBattle()
		{
			HideChestSlotsFullWarning();
			StartCoroutine(DoStartBattle());
		}

		IEnumerator DoStartBattle()
		{
			float delay = 0;
			if (BattleTransitionUI.instance != null)
			{
				battleButtonIcon.SetActive(false);
				delay = BattleTransitionUI.instance.TransitionToLoading(battleButtonIcon.transform.position);
			}

			yield return new WaitForSeconds(delay);

			if(TutorialUI.activeTutorial == Tutorial.TutorialSecondMatch)
			{
				GameMaster.instance.PlayTutorial(1);
			}
			else
			{
				GameMaster.instance.inFriendlyBattle = false;
				GameMaster.instance.LoadBattleRelayScene(false);
			}

		}
		#endregion battle

		IEnumerator DoFreeChestUpdate()
		{
			while (true)
			{
				if (GameMaster.instance == null || pmc == null || pmc.player == null)
				{
					break;
				}

				TimeSpan nextFreeIn = pmc.player.NextFreeChest - GameMaster.instance.ClientTimeUTC();
				if (nextFreeIn.TotalSeconds < 0)
				{
					if (!freeChestAvailableDisplayed)
					{
						RefreshUI();
					}

					yield return new WaitForSeconds(1f);
				}

				if (canvas.enabled && freeChestTimeLeft == null)
				{
					break;
				}

				freeChestTimeLeft.text = UIStringUtils.TimeStringForSeconds(nextFreeIn, true);

				yield return new WaitForSeconds(1f);
			}
		}

		IEnumerator DoChampionChestUpdate()
		{
			while (true)
			{
				if (GameMaster.instance == null || pmc == null || pmc.player == null)
				{
					break;
				}

				TimeSpan nextFreeIn = pmc.player.NextChampionChest - GameMaster.instance.ClientTimeUTC();
				if (nextFreeIn.TotalSeconds < 0)
				{
					if (!championChestAvailableDisplayed)
					{
						RefreshUI();
					}

					yield return new WaitForSeconds(1f);
				}

				if (championChestTimeLeft == null)
				{
					break;
				}

				championChestTimeLeft.text = UIStringUtils.TimeStringForSeconds(nextFreeIn, true);
				yield return new WaitForSeconds(1f);
			}
		}

		public void OpenFreeChestButtonClick()
		{
			if (!GameMaster.instance.offlineMode)
			{
				if(pmc.player.FreeChestCount >= 1)
				{
					OpenFreeChestWebRequest request = new OpenFreeChestWebRequest();
					request.Send();
				}
			}
		}
		public void OpenChampionChestButtonClick()
		{
			if (pmc.player.ChampionChestCount >= 1 || (pmc.player.NextChampionChest - GameMaster.instance.ClientTimeUTC()).TotalSeconds <= 0)
			{
				championChestUI.Show(pmc);
			}
		}

		void OnDestroy()
		{
			StopAllCoroutines();
		}

		public void OpenOptions()
		{
			optionsUI.Show(pmc);
		}

		public void CloseOptions()
		{
			optionsUI.Hide();
		}

		public void OpenLeaderboard()
		{
			leaderboardUI.Show(pmc);
		}

		public void CloseLeaderboard()
		{
			leaderboardUI.Hide();
		}

		public void OpenMyProfile()
		{
			PlayerProfile pp = pmc.player.GetPlayerProfile();
			Clan playerClan = pmc.playerClan;
			if (playerClan != null)
			{
				pp.ClanBackground = playerClan.Background;
				pp.ClanBorder = playerClan.Border;
				pp.ClanIcon = playerClan.Icon;
			}

			OpenProfile(pp);
		}

		public void OpenProfile(PlayerProfile profile)
		{
			pmc.mainMenu.playerProfileUI.Show(profile);
		}

		public void ViewProfile(string playerProfileID)
		{
			PublicProfileWebRequest request = new PublicProfileWebRequest();
			request.Send(playerProfileID, OpenProfile);
		}

		public void CloseProfile()
		{
			pmc.mainMenu.playerProfileUI.Hide();
		}

		public void ShowAchievements()
		{
			GPGSUI.instance.Show();
		}

		public void ResetUI()
		{
			CloseOptions();
			CloseProfile();
			CloseLeaderboard();

			replayPopup.ResetUI();
		}

		public void ShowTierUI()
		{
			pmc.mainMenu.ShowTierUI();
		}

		public void ShowNewsUI()
		{
			newsUI.Show(pmc);
		}

		public void SetPlayerAvatarSprite(Sprite sp)
		{
			mySprite = sp;
			playerAvatar.sprite = sp;
		}

		public void SetNewsNotification()
		{
			newsNotif.SetActive(false);
			if (newsUI.hasMessages || newsUI.hasNews)
			{
				newsNotif.SetActive(true);
			}
		}

		public void OnKingdomButtonsInteractible()
		{
			if (pmc != null && pmc.player != null && pmc.player.PlayerProgress != null && pmc.player.PlayerProgress.AwardedKingdoms.Count > 1)
			{
				foreach (Button button in kingdomButtons)
				{
					button.GetComponent<Image>().material = null;
				}
				foreach (Image i in kingdomButtonForegrounds)
				{
					i.material = null;
				}
			}
		}

		public void OnKingdomButtonsUninteractible()
		{
			foreach (Button button in kingdomButtons)
			{
				button.GetComponent<Image>().material = SpriteManager.instance.grayscaleMat;
			}
			foreach (Image i in kingdomButtonForegrounds)
			{
				i.material = SpriteManager.instance.grayscaleMat;
			}
		}
	}
}
