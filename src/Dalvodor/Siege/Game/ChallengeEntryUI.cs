/*
 * Fills one challenge list entry from a ChallengeRule and the current player's data held by
 * GameMaster, then keeps its countdown label current. Initialize sets the colours, icon, title and
 * prize totals. It also shows the entry fee or a free-entry label, or, while the player is in this
 * challenge, the wins count and loss boxes. It then restarts the once-per-second DoTimerUpdate
 * coroutine for non-standard challenges. OnEnable and OnDisable start and stop that coroutine as
 * the object is shown or hidden, and the coroutine hides the entry once its end time passes.
 * OnEventPressed reads the stored rule and the isDisabled flag set by SetDisabled to choose
 * between an error message, the progress screen and the info popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	
	public class ChallengeEntryUI : MonoBehaviour
	{
		public GameObject timeRemainingContainer;
		public GameObject freeFeeLabel;
		public GameObject entryFeeContainer;
		public GameObject objectiveContainer;
		public GameObject objectiveLossesContainer;
		/// <summary>
		/// Loss markers in order; each box's parent is its slot, so a slot can stay visible and
		/// empty while the box inside it is hidden.
		/// </summary>
		public GameObject[] lossBoxes;

		public Image challengeIcon;
		public Image[] lightTintedImages;
		public Image[] darkTintedImages;
		public Image[] greyoutImages;
		public Text title;
		public TextMeshProUGUI entryFeeLabel;
		public Image gemImage;
		public TextMeshProUGUI timeRemainingLabel;
		public TextMeshProUGUI goldPrizeLabel;
		public TextMeshProUGUI cardPrizeLabel;
		public TextMeshProUGUI winsProgressLabel;

		/// <summary>
		/// Start and end of the challenge window, read every second by DoTimerUpdate.
		/// </summary>
		DateTime endTime;
		DateTime startTime;
		/// <summary>
		/// True for every non-standard challenge; it also decides whether OnEnable restarts the
		/// timer.
		/// </summary>
		bool isTimed;
		/// <summary>
		/// Set by SetDisabled; while true, OnEventPressed only shows an in-progress message.
		/// </summary>
		bool isDisabled;

		
		/// <summary>
		/// The challenge this UI shows information about.
		/// </summary>
		ChallengeRule rule;

		public void Initialize(ChallengeRule challenge)
		{
			var pmc = GameMaster.instance.pmc;
			var player = pmc.player;

			rule = challenge;

			endTime = challenge.EndDate;
			startTime = challenge.StartDate;
			isTimed = !challenge.isStandard;
			timeRemainingContainer.SetActive(isTimed);
			
			// Index 2 is the fallback palette and icon for any Id other than the two named in the
			// switch.
			var lightColor = SpriteManager.instance.challengesLightColors[2];
			var darkColor = SpriteManager.instance.challengesDarkColors[2];
			var icon = SpriteManager.instance.challengeIcons[2];

			switch (challenge.Id)
			{
				case "CHALLENGE_BASIC":
					lightColor = SpriteManager.instance.challengesLightColors[0];
					darkColor = SpriteManager.instance.challengesDarkColors[0];
					icon = SpriteManager.instance.challengeIcons[0];
					break;
				
				case "CHALLENGE_EXPERT":
					lightColor = SpriteManager.instance.challengesLightColors[1];
					darkColor = SpriteManager.instance.challengesDarkColors[1];
					icon = SpriteManager.instance.challengeIcons[1];
					break;
			}

			foreach (var img in darkTintedImages)
			{
				img.color = darkColor;
			}
			
			foreach (var img in lightTintedImages)
			{
				img.color = lightColor;
			}

			challengeIcon.sprite = icon;
			
			var languageCode = LocalizationManager.CurrentLanguageCode.ToLower();
			title.text = challenge.GetDisplayName(languageCode);

			goldPrizeLabel.text = challenge.MaxGoldAward().ToString("N0");
			cardPrizeLabel.text = challenge.MaxCardsAward().ToString("N0");
			
			// Entry is free when the rule allows a free first entry and the player has no recorded
			// entry count for this Id, or a count of zero.
			var hasFreeFee = challenge.FirstEntryFree
				&& (!player.ChallengeHistory.ChallengeEntryCount.ContainsKey(challenge.Id)
				|| player.ChallengeHistory.ChallengeEntryCount[challenge.Id] == 0);
			
			if (hasFreeFee)
			{
				entryFeeLabel.text = ScriptLocalization.Get("FirstEntryFree");
				entryFeeLabel.color = pmc.mainMenu.Shop.canAffordColor;
				gemImage.transform.parent.gameObject.SetActive(false);
				freeFeeLabel.SetActive(true);
			}
			else
			{
				gemImage.transform.parent.gameObject.SetActive(true);
				freeFeeLabel.SetActive(false);
				entryFeeLabel.text = challenge.GemEntryFee.ToString("N0");
				// For example, 40 gems against a fee of 50 gives the can't-afford colour.
				entryFeeLabel.color = player.PlayerProgress.Gems >= challenge.GemEntryFee ? pmc.mainMenu.Shop.canAffordColor : pmc.mainMenu.Shop.cantAffordColor;
			}

			// While the player is in this challenge, the fee panel is swapped for the objective
			// panel.
			var playerInChallenge = player.ChallengeState != null && player.ChallengeState.id == challenge.Id;
			entryFeeContainer.SetActive(!playerInChallenge);
			objectiveContainer.SetActive(playerInChallenge);
			
			if (playerInChallenge)
			{
				// A MaxLosses of zero hides the loss row entirely.
				if (challenge.MaxLosses != 0)
				{
					var lossesToShow = 0;
					
					// Example with Losses 1, MaxLosses 3 and five boxes: box 0 is shown, boxes 1
					// and 2 are hidden inside visible slots, and boxes 3 and 4 are hidden along
					// with their slots. The loop also stops at the array length if Losses exceeds
					// it.
					for (var i = 0; i < player.ChallengeState.Losses && i < lossBoxes.Length; ++i)
					{
						lossBoxes[i].SetActive(true);
						lossBoxes[i].transform.parent.gameObject.SetActive(true);
						++lossesToShow;
					}

					for (var i = lossesToShow; i < lossBoxes.Length; ++i)
					{
						lossBoxes[i].SetActive(false);
						lossBoxes[i].transform.parent.gameObject.SetActive(i < challenge.MaxLosses);
					}
					
					objectiveLossesContainer.SetActive(true);
				}
				else
				{
					objectiveLossesContainer.SetActive(false);
				}

				winsProgressLabel.text = player.ChallengeState.Wins.ToString("N0");
			}

			// Stopping first keeps repeated Initialize calls from stacking timers. Unity cannot
			// start a coroutine on an inactive object, so in that case OnEnable starts it later.
			StopAllCoroutines();
			
			if (isTimed && gameObject.activeInHierarchy)
			{
				StartCoroutine(DoTimerUpdate());
			}
		}

		/// <summary>
		/// Used when another challenge has been joined and we can only view the progress of the one we've entered.
		/// </summary>
		public void SetDisabled(bool isDisabled)
		{
			if (isDisabled)
			{
				foreach (var img in greyoutImages)
				{
					img.material = SpriteManager.instance.grayscaleMat;
				}
			}
			else
			{
				foreach (var img in greyoutImages)
				{
					img.material = null;
				}
			}

			this.isDisabled = isDisabled;
		}

		void OnDisable()
		{
			StopAllCoroutines();
		}
		void OnEnable()
		{
			if (isTimed)
			{
				StartCoroutine(DoTimerUpdate());
			}
		}

		public void OnEventPressed()
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null)
			{
				return;
			}

			var pmc = GameMaster.instance.pmc;
			var minLvlForChallenges = GameMaster.instance.CurrentChallenges.minPlayerLevel;

			if (pmc.player.PlayerProgress.Level < minLvlForChallenges)
			{
				// The message shows the threshold plus one; for example, minPlayerLevel 4 is shown
				// as 5 to a player at Level 3.
				pmc.mainMenu.ShowFloatingText(string.Format(ScriptLocalization.Get("ChallengeLvlTooLowErr"), minLvlForChallenges + 1), Color.white);
				return;
			}
			
			if (isDisabled)
			{
				pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ChallengeInProgressErr"), Color.white);
				return;
			}

			// Pressing the challenge the player is already in opens the progress view; any other
			// challenge opens the info popup.
			if (rule.Id == pmc.player.ChallengeState.id)
			{
				ChallengesUI.instance.challengeProgressUI.openPending = true;
				ChallengesUI.instance.ShowChallengeProgress(false);
			}
			else
			{
				ChallengesUI.instance.infoPopup.Show(rule);
			}
		}

		/// <summary>
		/// Waits for GameMaster to exist, then refreshes once a second. Before StartDate it counts
		/// down to the start, then to EndDate. After EndDate it deactivates the entry, and the
		/// resulting OnDisable stops this loop.
		/// </summary>
		IEnumerator DoTimerUpdate()
		{
			while (true)
			{
				while (GameMaster.instance == null)
				{
					yield return null;
				}

				var utcNow = GameMaster.instance.ClientTimeUTC();

				if (utcNow < startTime)
				{
					timeRemainingLabel.text = string.Format(ScriptLocalization.Get("StartsIn"), UIStringUtils.TimeStringForSeconds(startTime - utcNow));
				}
				else if (utcNow < endTime)
				{
					timeRemainingLabel.text = string.Format(ScriptLocalization.Get("EndsIn"), UIStringUtils.TimeStringForSeconds(endTime - utcNow));
				}
				else
				{
					gameObject.SetActive(false);
				}
				
				yield return new WaitForSeconds(1f);
			}
		}
	}
}
