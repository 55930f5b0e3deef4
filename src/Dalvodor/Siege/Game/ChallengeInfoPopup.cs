/*
 * Fills and opens the challenge details popup, then handles its join and reward-detail buttons.
 * Show copies a ChallengeRule's localized texts, guaranteed and top prize totals, entry fee and
 * one-time rewards into the view. It keeps the rule in challengeRule and plays an opening
 * fade-and-scale animation only when the popup is not already displayed. OnJoinPress and
 * OnOneTimeRewardInfoPress read that stored rule, so Show must have run first. Joining hides the
 * popup, flags the progress view to open and sends a join request. Reward presses open the main
 * menu's card info panel or chest popup.
 */
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class ChallengeInfoPopup : MonoBehaviour
	{
		public PopupHandler popupHandler;
		public GameObject joinButtonGemsContainer;
		public RectTransform mainContentContainer;
		
		public Text infoChallengeTitle;
		public Text infoChallengeSubtitle;
		public Text infoChallengeDescription;
		
		public TextMeshProUGUI buttonGemsLabel;
		public Image buttonGemsImage;
		public Image backgroundFade;
		
		[Header("Guaranteed Rewards")]
		public TextMeshProUGUI guaranteedWinsCoinsLabel;
		public TextMeshProUGUI guaranteedWinsCardsLabel;
		public TextMeshProUGUI guaranteedAtWinsLabel;
		
		[Header("Top Rewards")]
		public TextMeshProUGUI topWinsCoinsLabel;
		public TextMeshProUGUI topWinsCardsLabel;
		public TextMeshProUGUI topAtWinsLabel;
		public Image infoChallengeIcon;

		[Header("One Time Rewards")]
		public GameObject challengeInfo1TimeRewardsContainer;
		public Image topOneTimeRewardIcon;
		public ChestUI topOneTimeRewardChest;
		public TextMeshProUGUI topOneTimeRewardLabel;
		public TextMeshProUGUI winsRewardLabel;

		/// <summary>
		/// Parallel per-slot arrays indexed by each one-time reward's position in the rule's list;
		/// each icon's parent is the slot that is shown or hidden as a whole.
		/// </summary>
		public TextMeshProUGUI[] oneTimeRewardAmountLabels;
		public TextMeshProUGUI[] oneTimeRewardAtWinsLabels;
		public Image[] oneTimeRewardIcons;
		public ChestUI[] oneTimeRewardChestUIs;
		
		/// <summary>
		/// Set by Show and read by the join and reward-detail handlers.
		/// </summary>
		public ChallengeRule challengeRule;

		/// <summary>
		/// Running open animation; it is killed before a new one is built so two never overlap.
		/// </summary>
		Sequence openSequence;

		public void Show(ChallengeRule cRule)
		{
			var pmc = GameMaster.instance.pmc;
			var player = pmc.player;
			challengeRule = cRule;

			var langCode = LocalizationManager.CurrentLanguageCode.ToLower();
			
			infoChallengeTitle.text = challengeRule.GetDisplayName(langCode);
			infoChallengeSubtitle.text = challengeRule.GetSubtitle(langCode);
			infoChallengeDescription.text = challengeRule.GetDescription(langCode);

			// The join button appears only when the player is in no challenge (empty state id) and
			// the start date has passed by client UTC time.
			var canSignup = string.IsNullOrEmpty(GameMaster.instance.pmc.player.ChallengeState.id) && cRule.StartDate <= GameMaster.instance.ClientTimeUTC();
			joinButtonGemsContainer.transform.parent.gameObject.SetActive(canSignup);
			// Subtitle and description are hidden when their localized text is empty.
			infoChallengeSubtitle.gameObject.SetActive(!string.IsNullOrEmpty(infoChallengeSubtitle.text));
			infoChallengeDescription.gameObject.SetActive(!string.IsNullOrEmpty(infoChallengeDescription.text));

			// The guaranteed row shows the chest's base gold and card counts at 0 wins; the top
			// row shows the maxima at MaxWins.
			guaranteedWinsCoinsLabel.text = challengeRule.ChestContents.GoldMinBase.ToString("N0");
			guaranteedWinsCardsLabel.text = challengeRule.ChestContents.CardCountBase.ToString("N0");
			guaranteedAtWinsLabel.text = string.Format(ScriptLocalization.Get("AtWins"), 0);
			
			topWinsCoinsLabel.text = challengeRule.MaxGoldAward().ToString("N0");
			topWinsCardsLabel.text = challengeRule.MaxCardsAward().ToString("N0");
			topAtWinsLabel.text = string.Format(ScriptLocalization.Get("AtWins"), challengeRule.MaxWins);
			
			// Same free-entry test as the list entry: a free-first-entry rule that the player's
			// history shows as not yet entered.
			var hasFreeFee = cRule.FirstEntryFree
				&& (!player.ChallengeHistory.ChallengeEntryCount.ContainsKey(cRule.Id)
				|| player.ChallengeHistory.ChallengeEntryCount[cRule.Id] == 0);

			if (hasFreeFee)
			{
				buttonGemsLabel.text = ScriptLocalization.Get("Free");
				buttonGemsLabel.color = pmc.mainMenu.Shop.canAffordColor;
				buttonGemsImage.gameObject.SetActive(false);
			}
			else
			{
				buttonGemsLabel.text = challengeRule.GemEntryFee.ToString("N0");
				buttonGemsLabel.color = player.PlayerProgress.Gems >= challengeRule.GemEntryFee ? pmc.mainMenu.Shop.canAffordColor : pmc.mainMenu.Shop.cantAffordColor;
				buttonGemsImage.gameObject.SetActive(true);
			}

			challengeInfo1TimeRewardsContainer.SetActive(challengeRule.OneTimeRewards.Count > 0);
			// Slot counter; the loop relies on the rule having no more one-time rewards than there
			// are slots in the arrays.
			var showingPopups = 0;
			
			// Special rewards
			foreach (var reward in cRule.OneTimeRewards)
			{
				oneTimeRewardIcons[showingPopups].transform.parent.gameObject.SetActive(true);
				oneTimeRewardAtWinsLabels[showingPopups].text = string.Format(ScriptLocalization.Get("AtWins"), reward.WinsRequired);

				// Reset to white each time, so a rarity tint from an earlier Show does not linger
				// on a non-card reward.
				oneTimeRewardIcons[showingPopups].color = Color.white;
				
				// The reward kind is checked in fixed order (cards, chests, gems, gold), and only
				// the first kind present is shown.
				if (reward.CardAward != null && reward.CardAward.Count > 0)
				{
					CardId cardId = CardId.None;

					// The first key the dictionary enumerates becomes the displayed card.
					foreach (var kvp in reward.CardAward)
					{
						cardId = kvp.Key;
						break;
					}

					var cardRule = GameMaster.instance.MetaRuleset.GetCardRule(cardId);
					oneTimeRewardIcons[showingPopups].sprite = SpriteManager.instance.cardIcon;
					oneTimeRewardAmountLabels[showingPopups].text = string.Format("x{0}", reward.CardAward[cardId]);
					// The card's rarity, used as an index into cardRarityColor, tints the icon.
					oneTimeRewardIcons[showingPopups].color = SpriteManager.instance.cardRarityColor[(int)cardRule.Rarity];
				}
				else if (reward.ChestAwards != null && reward.ChestAwards.Count > 0)
				{
					oneTimeRewardIcons[showingPopups].sprite = SpriteManager.instance.chestIcon;
					oneTimeRewardAmountLabels[showingPopups].text = string.Format("x{0}", reward.ChestAwards.Count);
				}
				else if (reward.GemAward > 0)
				{
					oneTimeRewardIcons[showingPopups].sprite = SpriteManager.instance.gemIcon;
					oneTimeRewardAmountLabels[showingPopups].text = string.Format("x{0}", reward.GemAward);
				}
				else if (reward.GoldAward > 0)
				{
					oneTimeRewardIcons[showingPopups].sprite = SpriteManager.instance.goldIcon;
					oneTimeRewardAmountLabels[showingPopups].text = string.Format("x{0}", reward.GoldAward);
				}

				++showingPopups;
			}

			// Hides slots left over from an earlier, longer reward list.
			for (var i = showingPopups; i < oneTimeRewardIcons.Length; ++i)
			{
				oneTimeRewardIcons[i].transform.parent.gameObject.SetActive(false);
			}
			
			if (cRule.OneTimeRewards != null && cRule.OneTimeRewards.Count > 0)
			{
				// The last reward in the list is the one featured as the top one-time reward.
				var reward = cRule.OneTimeRewards[cRule.OneTimeRewards.Count - 1];
				
				winsRewardLabel.text = string.Format(ScriptLocalization.Get("WinsReward"), reward.WinsRequired);

				// Both visuals are hidden first, and the matching branch below turns on the one it
				// uses.
				topOneTimeRewardChest.transform.parent.gameObject.SetActive(false);
				topOneTimeRewardIcon.gameObject.SetActive(false);
				
				

				if (reward.CardAward != null && reward.CardAward.Count > 0)
				{
					CardId cardId = CardId.None;

					foreach (var kvp in reward.CardAward)
					{
						cardId = kvp.Key;
						break;
					}

					topOneTimeRewardIcon.sprite = SpriteManager.instance.cardSprites[(int)cardId];
					topOneTimeRewardIcon.gameObject.SetActive(true);
					topOneTimeRewardLabel.text = string.Format("x{0}", reward.CardAward[cardId]);
				}
				else if (reward.ChestAwards != null && reward.ChestAwards.Count > 0)
				{
					// ReplaceChestUI returns the chest view for this chest id, and the field is
					// reassigned so later calls work with that view.
					topOneTimeRewardChest = SpriteManager.instance.ReplaceChestUI(reward.ChestAwards[0].ChestId, 0, topOneTimeRewardChest);
					topOneTimeRewardChest.transform.parent.gameObject.SetActive(true);
					// A single chest gets no count text; three chests show "x3".
					topOneTimeRewardLabel.text = reward.ChestAwards.Count > 1 ? string.Format("x{0}", reward.ChestAwards.Count) : string.Empty;
				}
				else if (reward.GemAward > 0)
				{
					topOneTimeRewardIcon.sprite = SpriteManager.instance.gemCardSprite;
					topOneTimeRewardLabel.text = string.Format("x{0}", reward.GemAward);
					topOneTimeRewardIcon.gameObject.SetActive(true);
				}
				else if (reward.GoldAward > 0)
				{
					topOneTimeRewardIcon.sprite = SpriteManager.instance.goldCardSprite;
					topOneTimeRewardLabel.text = string.Format("x{0}", reward.GoldAward);
					topOneTimeRewardIcon.gameObject.SetActive(true);
				}
			}

			// The animation plays only when the popup is newly shown, so refreshing an open popup
			// does not replay it.
			if (!popupHandler.IsDisplayed)
			{
				if (openSequence != null)
				{
					openSequence.Kill();
					openSequence = null;
				}

				openSequence = DOTween.Sequence();
				
				var bgColor = backgroundFade.color;
				bgColor.a = 0;
				backgroundFade.color = bgColor;
				// The background fades from alpha 0 to 0.55 over 0.5 s. Joined to run at the same
				// time, the content scales from 0.85 to 1 over 0.25 s.
				var bgFadeTween = backgroundFade.DOFade(0.55f, 0.5f).SetEase(Ease.OutQuint);
				openSequence.Append(bgFadeTween);

				mainContentContainer.localScale = Vector3.one * 0.85f;
				var scaleUpTween = mainContentContainer.DOScale(1, 0.25f).SetEase(Ease.OutBack);
				openSequence.Join(scaleUpTween);

				openSequence.Play();
			}
			
			popupHandler.Show();
		}

		public void Hide()
		{
			popupHandler.Hide();
		}

		public void OnInfoPopupClosePress()
		{
			Hide();
		}

		public void OnJoinPress()
		{
			var pmc = GameMaster.instance.pmc;
			
			// Only FirstEntryFree and the gem balance are checked here; with too few gems, the
			// not-enough-gems popup is shown and no request is sent.
			if (!challengeRule.FirstEntryFree && pmc.player.PlayerProgress.Gems < challengeRule.GemEntryFee)
			{
				NotEnoughGemsPopup.instance.ShowPopup(pmc);
			}
			else
			{	
				Hide();
				// The progress view is marked as pending to open before the join request goes out.
				ChallengesUI.instance.challengeProgressUI.openPending = true;
				new JoinChallengeWebRequest().Send(challengeRule.Id);
			}
		}

		/// <summary>
		/// Examines the one-time reward at the specified index of the current challenge rule,
		/// and then displays an info popup with info on that reward.
		/// </summary>
		public void OnOneTimeRewardInfoPress(int index)
		{
			// A missing list or an index past its end does nothing.
			if (challengeRule.OneTimeRewards == null || index >= challengeRule.OneTimeRewards.Count)
			{
				return;
			}

			var rule = challengeRule.OneTimeRewards[index];

			var pmc = GameMaster.instance.pmc;
			
			if (rule.CardAward != null && rule.CardAward.Count > 0)
			{
				CardId cardId = CardId.None;

				foreach (var kvp in rule.CardAward)
				{
					cardId = kvp.Key;
					break;
				}

				// A level-0 card is built only to drive the info panel's preview.
				var card = new PublicCard()
				{
					CardId = cardId,
					Level = 0,
				};
				
				pmc.mainMenu.infoPanel.InitializeCardUI(card);
			}
			else if (rule.ChestAwards != null && rule.ChestAwards.Count > 0)
			{
				// The localization key is the chest's ChestName followed by "_Name".
				var name = ScriptLocalization.Get(string.Format("{0}_Name", GameMaster.instance.MetaRuleset.GetChestById(rule.ChestAwards[0].ChestId).ChestName));

				// When the chest follows the player's tier, that tier is capped at 8 (tier 11
				// shows as 8); otherwise the fixed ChestTier is used. Gem and gold rewards open
				// nothing.
				var playerTier = Mathf.Min(pmc.player.PlayerProgress.Tier, 8);
				var chestTier = rule.ChestAwards[0].UsePlayerTier ? playerTier : rule.ChestAwards[0].ChestTier;

				pmc.mainMenu.unlockChestPopup.Show(
					pmc,
					name,
					rule.ChestAwards[0].ChestId,
					chestTier
				);
			}
		}
	}
}
