/*
 * Draws one divider on the challenge progress track, with an optional one-time reward marker and a
 * pop-up that describes that reward. Initialize records the reward and its RewardState, offsets
 * the pop-up horizontally and picks the marker sprite. For an Earned reward it also lights the
 * glow, plays the particle effect and opens the pop-up at once through OnRewardPress. LateUpdate
 * closes an open pop-up on the next mouse release or ended touch, skipping the frame it opened in,
 * and clears the shared rewardPopupVisible flag in ChallengesUI. OnPopupPress opens card or chest
 * details for rewards that are not Earned.
 */
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class ChallengeProgressDivider : MonoBehaviour
	{
		/// <summary>
		/// Hidden shows no reward marker, Unearned shows the plain reward icon, Earned glows and
		/// opens the pop-up, and Collected shows a check mark.
		/// </summary>
		public enum RewardState
		{
			Hidden,
			Unearned,
			Earned,
			Collected,
		}

		public RewardState rewardState { get; set; }
		
		public GameObject dividerIcon;
		public GameObject dividerOneTimeContainer;
		
		public GameObject rewardDisplayPopup;
		public RectTransform rewardDisplayRect;
		public GameObject rewardArtContainer;
		public GameObject glow;
		public ParticleSystem earnRewardEffect;

		public Image dividerRewardIcon;
		public Image rewardDisplayIcon;
		public ChestUI rewardChestPopup;
		public TextMeshProUGUI rewardAmountLabel;
		public TextMeshProUGUI chestAmountLabel;
		public TextMeshProUGUI collectLabel;
		public TextMeshProUGUI nameLabel;

		OneTimeChallengeRewardRule oneTimeReward;
		
		bool isUnlockable;

		/// <summary>
		/// True on the frame the pop-up opens, so LateUpdate does not close it on the same release
		/// that opened it; every LateUpdate clears it at the end.
		/// </summary>
		bool popupEnabledTrigger = true;
		
		/// <summary>
		/// Static, so it affects every divider: while set, Initialize disables the Canvas on the
		/// one-time container.
		/// </summary>
		public static bool DisableRendering;
		
		public void LateUpdate()
		{
			if (rewardDisplayPopup.activeInHierarchy && !popupEnabledTrigger)
			{
				// A release of mouse button 0 or the end of the first touch counts as a tap
				// anywhere on screen.
				if (Input.GetMouseButtonUp(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended))
				{
					ChallengesUI.instance.challengeProgressUI.rewardPopupVisible = false;
					rewardDisplayPopup.SetActive(false);
				}
			}

			popupEnabledTrigger = false;
		}

		public void Initialize(bool showDivider, OneTimeChallengeRewardRule oneTimeReward, int popupOffset, RewardState rewardState)
		{
			this.oneTimeReward = oneTimeReward;
			this.rewardState = rewardState;
			
			dividerIcon.SetActive(showDivider);
			
			// A null reward is treated the same as Hidden.
			if (rewardState == RewardState.Hidden || oneTimeReward == null)
			{
				dividerOneTimeContainer.SetActive(false);
				glow.SetActive(false);
			}
			else
			{
				dividerOneTimeContainer.SetActive(true);
				var popupRect = rewardDisplayPopup.GetComponent<RectTransform>();

				// Each offset step moves the pop-up 24 units along x (an offset of -2 gives -48);
				// y is kept.
				popupRect.anchoredPosition = new Vector2(24 * popupOffset, popupRect.anchoredPosition.y);

				// Reset to white so a rarity tint from an earlier call does not carry over.
				dividerRewardIcon.color = Color.white;

				if (rewardState == RewardState.Collected)
				{
					dividerRewardIcon.sprite = SpriteManager.instance.checkIcon;
					glow.SetActive(false);
				}
				else
				{
					if (oneTimeReward.CardAward != null && oneTimeReward.CardAward.Count > 0)
					{
						CardId cardId = CardId.None;

						foreach (var kvp in oneTimeReward.CardAward)
						{
							cardId = kvp.Key;
							break;
						}

						var cardRule = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
						dividerRewardIcon.sprite = SpriteManager.instance.cardIcon;
						dividerRewardIcon.color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
					}
					else if (oneTimeReward.ChestAwards != null && oneTimeReward.ChestAwards.Count > 0)
					{
						dividerRewardIcon.sprite = SpriteManager.instance.chestIcon;
					}
					else if (oneTimeReward.GemAward > 0)
					{
						dividerRewardIcon.sprite = SpriteManager.instance.gemIcon;
					}
					else if (oneTimeReward.GoldAward > 0)
					{
						dividerRewardIcon.sprite = SpriteManager.instance.goldIcon;
					}

					// Earned rewards show themselves by opening the pop-up immediately.
					if (rewardState == RewardState.Earned)
					{
						glow.SetActive(true);
						earnRewardEffect.Play();
						OnRewardPress();
					}
					else
					{
						glow.SetActive(false);
					}
				}
			}

			if (DisableRendering)
			{
				var canvas = dividerOneTimeContainer.GetComponent<Canvas>();
				canvas.enabled = false;
			}
		}

		public void OnRewardPress()
		{
			// Both visuals are hidden first, and the branch below turns on the one for this reward
			// kind, chosen in order: card, chest, gems, gold.
			rewardChestPopup.gameObject.SetActive(false);
			rewardDisplayIcon.gameObject.SetActive(false);

			if (oneTimeReward.CardAward != null && oneTimeReward.CardAward.Count > 0)
			{
				CardId cardId = CardId.None;

				foreach (var kvp in oneTimeReward.CardAward)
				{
					cardId = kvp.Key;
					break;
				}
				
				rewardDisplayIcon.sprite = SpriteManager.instance.cardSprites[(int)cardId];
				rewardDisplayIcon.gameObject.SetActive(true);
				rewardAmountLabel.text = string.Format("x{0}", oneTimeReward.CardAward[cardId].ToString("N0"));
				nameLabel.text = ScriptLocalization.Get(string.Format("{0}_Name", cardId));
				rewardArtContainer.SetActive(true);
			}
			else if (oneTimeReward.ChestAwards != null && oneTimeReward.ChestAwards.Count > 0)
			{
				// The result of ReplaceChestUI replaces the field, so later presses hide and reuse
				// the new chest view.
				rewardChestPopup = SpriteManager.instance.ReplaceChestUI(oneTimeReward.ChestAwards[0].ChestId, 0, rewardChestPopup);
				rewardChestPopup.transform.parent.gameObject.SetActive(true);
				rewardArtContainer.SetActive(false);
				chestAmountLabel.text = oneTimeReward.ChestAwards.Count > 1 ? string.Format("x{0}", oneTimeReward.ChestAwards.Count) : string.Empty;
				nameLabel.text = ScriptLocalization.Get(string.Format("{0}_Name", oneTimeReward.ChestAwards[0].ChestId));
			}
			else if (oneTimeReward.GemAward > 0)
			{
				rewardDisplayIcon.sprite = SpriteManager.instance.gemCardSprite;
				rewardAmountLabel.text = string.Format("x{0}", oneTimeReward.GemAward.ToString("N0"));
				rewardDisplayIcon.gameObject.SetActive(true);
				rewardArtContainer.SetActive(true);
				nameLabel.text = ScriptLocalization.Get("Gems");
			}
			else if (oneTimeReward.GoldAward > 0)
			{
				rewardDisplayIcon.sprite = SpriteManager.instance.goldCardSprite;
				rewardAmountLabel.text = string.Format("x{0}", oneTimeReward.GoldAward.ToString("N0"));
				rewardDisplayIcon.gameObject.SetActive(true);
				rewardArtContainer.SetActive(true);
				nameLabel.text = ScriptLocalization.Get("Gold");
			}

			// The collect prompt appears only while the reward is Earned.
			collectLabel.gameObject.SetActive(rewardState == RewardState.Earned);

			rewardDisplayPopup.SetActive(true);
			// The pop-up grows from half size to full over 0.3 s.
			rewardDisplayRect.localScale = Vector3.one * 0.5f;
			rewardDisplayRect.DOScale(1, 0.3f).SetEase(Ease.OutBack);

			ChallengesUI.instance.challengeProgressUI.rewardPopupVisible = true;
			// Set after the shared flag, so the LateUpdate that runs this frame leaves the pop-up
			// open.
			popupEnabledTrigger = true;
		}

		public void OnPopupPress()
		{
			// Pressing an Earned reward does nothing here; details are shown only for other states
			// that have a reward.
			if (rewardState == RewardState.Earned || oneTimeReward == null)
			{
				return;
			}

			var pmc = GameMaster.instance.pmc;
			
			if (oneTimeReward.CardAward != null && oneTimeReward.CardAward.Count > 0)
			{
				CardId cardId = CardId.None;

				foreach (var kvp in oneTimeReward.CardAward)
				{
					cardId = kvp.Key;
					break;
				}

				var card = new PublicCard()
				{
					CardId = cardId,
					Level = 0,
				};

				pmc.mainMenu.infoPanel.InitializeCardUI(card);
			}
			else if (oneTimeReward.ChestAwards != null && oneTimeReward.ChestAwards.Count > 0)
			{
				var name = ScriptLocalization.Get(string.Format("{0}_Name", GameMaster.instance.MetaRuleset.GetChestById(oneTimeReward.ChestAwards[0].ChestId).ChestName));

				// When the chest uses the player's tier, it is capped at 8, as in the info popup.
				var playerTier = Mathf.Min(pmc.player.PlayerProgress.Tier, 8);
				var chestTier = oneTimeReward.ChestAwards[0].UsePlayerTier ? playerTier : oneTimeReward.ChestAwards[0].ChestTier;

				pmc.mainMenu.unlockChestPopup.Show(
					pmc,
					name,
					oneTimeReward.ChestAwards[0].ChestId,
					chestTier
				);
			}
		}
	}
}
