/*
 * Holds inspector-serialized field bundles for the shop's gold, gem and chest rows, plus a popup
 * that previews a shop chest before it is bought. Show looks up the chest in ShopUI.chestUIItems
 * at the given slot. It fills in reward text, minimum card counts per rarity and the gem cost from
 * the meta ruleset at the player's tier, and records whether the player can afford it. It then
 * plays a scale pop-in and a background fade and shows the PopupHandler. OpenWithGemsClick uses
 * the index, shop, pmc and canAfford fields that Show sets, so Show must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;

namespace Dalvodor.Siege.Game {
	[Serializable()]
	public class GoldUIItem {
		public Image goldImage;
		public TextMeshProUGUI goldNameText;
		public TextMeshProUGUI goldAmountText;
		public TextMeshProUGUI gemCostText;
		public Button purchaseButton;
		public GameObject discountSection;
		public TextMeshProUGUI discountText;
	}
	[Serializable()]
	public class GemUIItem {
		public Image gemImage;
		public string gemIAPId;
		public GemId gemID;
		public TextMeshProUGUI gemNameText;
		public TextMeshProUGUI gemAmountText;
		public TextMeshProUGUI realMoneyCostText;
		public Button purchaseButton;
	}
	[Serializable()]
	public class ChestUIItem {
		public ChestUI chestUI;
		public int chestId;
		public TextMeshProUGUI chestNameText;
		public TextMeshProUGUI chestTierText;
		public TextMeshProUGUI gemCostText;
		public GameObject discountSection;
		public TextMeshProUGUI discountText;
		public Button purchaseButton;

		public GameObject chestCountLeft;
		public TextMeshProUGUI chestCountLeftLabel;
	}
	
	public class PopUpCard {
		public GameObject go;
		public Sequence moveSequence;
	}
	
	public class ShopChestPopup : MonoBehaviour {
		public PopupHandler disabler;
		
		public TextMeshProUGUI tierText;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI goldText;
		public TextMeshProUGUI gemsText;
		public TextMeshProUGUI cardsText;
	
		public TextMeshProUGUI uncommonCountText;
		public TextMeshProUGUI rareCountText;
		public TextMeshProUGUI titanCountText;
		public TextMeshProUGUI heroicCountText;
		public TextMeshProUGUI costToOpenText;
		

		public ChestUI chestUI;
		public Image container;
		public AnimationCurve popInAnimCurve;
		public float popInDuration;

		public float fadeInDuration;
		public Image blackBackground;
		
		public GameObject rarityContainer;
		public GameObject rarityPointer;
		public GameObject uncommonContainer;
		public GameObject titanContainer;
		public GameObject rareContainer;
		public GameObject heroicContainer;
		
		int index;

		ShopUI shop;

		/// <summary>
		/// Set only in Show, from the player's gems at that moment.
		/// </summary>
		bool canAfford;
		PlayerModelCoordinator pmc;

		public void Show(PlayerModelCoordinator coordinator, int slotIndex, ShopUI shopUI) {
			pmc = coordinator;
			var player = pmc.player;
			index = slotIndex;
			shop = shopUI;
			var chestItem = shop.chestUIItems[slotIndex];
			var ruleset = GameMaster.instance.MetaRuleset;
			var chestRewardRuleset = ruleset.ChestRewardRuleset;

			goldText.text = chestRewardRuleset.PotentialCoinStringForChest(chestItem.chestId, pmc.player.PlayerProgress.Tier);
			gemsText.text = chestRewardRuleset.PotentialGemStringForChest(chestItem.chestId, pmc.player.PlayerProgress.Tier);
			// The popup is reused across chests, so the gem row's parent is switched on or off
			// each time. An empty gem string hides it rather than leaving a blank entry.
			if (gemsText.text == string.Empty)
			{
				gemsText.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				gemsText.transform.parent.gameObject.SetActive(true);
			}
			cardsText.text = chestRewardRuleset.PotentialCardStringForChest(chestItem.chestId, pmc.player.PlayerProgress.Tier);
			
			// The field is reassigned with the ChestUI that ReplaceChestUI returns.
			chestUI = SpriteManager.instance.ReplaceChestUI(chestItem.chestId, 0, chestUI);
			nameText.text = ScriptLocalization.Get(GameMaster.instance.MetaRuleset.GetChestById(chestItem.chestId).ChestName + "_Name");
			// The tier label uses CappedDisplayTier, while the reward and card-count lookups use
			// the raw PlayerProgress.Tier.
			tierText.text = string.Format(ScriptLocalization.Get("TierNumber"), pmc.player.CappedDisplayTier());

			var tier = pmc.player.PlayerProgress.Tier;
			var rarityConfig = chestRewardRuleset.GetChestById(chestItem.chestId);
			// Titan counts go into legendaryCount and titanCountText, and Heroic counts go into
			// epicCount and heroicCountText.
			var uncommonCount = rarityConfig.MinimumCardCountForRarity(chestItem.chestId, Rarity.Uncommon, tier, ruleset, player, -1);
			var legendaryCount = rarityConfig.MinimumCardCountForRarity(chestItem.chestId, Rarity.Titan, tier, ruleset, player, -1);
			var rareCount = rarityConfig.MinimumCardCountForRarity(chestItem.chestId, Rarity.Rare, tier, ruleset, player, -1);
			var epicCount = rarityConfig.MinimumCardCountForRarity(chestItem.chestId, Rarity.Heroic, tier, ruleset, player, -1);
			uncommonCountText.text = uncommonCount.ToString("N0");
			titanCountText.text = legendaryCount.ToString("N0");
			rareCountText.text = rareCount.ToString("N0");
			heroicCountText.text = epicCount.ToString("N0");
			
			// A rarity entry is visible only when its minimum count is above zero.
			uncommonContainer.SetActive(uncommonCount>0);
			titanContainer.SetActive(legendaryCount>0);
			rareContainer.SetActive(rareCount>0);
			heroicContainer.SetActive(epicCount>0);

			// The whole rarity section and its pointer hide only when all four counts are zero.
			// With 2 uncommon and 0 of every other rarity, the section shows with just the
			// uncommon entry.
			if (rareCount + uncommonCount + legendaryCount + epicCount == 0)
			{
				rarityContainer.SetActive(false);
				rarityPointer.SetActive(false);
			}
			else
			{
				rarityContainer.SetActive(true);
				rarityPointer.SetActive(true);
				
			}
			
			var cost = pmc.player.PlayerProgress.GetChestCost(ruleset, chestItem.chestId);
			costToOpenText.text = cost.ToString();
			// The comparison is >=, so 50 gems against a cost of 50 counts as affordable.
			canAfford = pmc.player.PlayerProgress.Gems >= cost;
			costToOpenText.color = canAfford ? pmc.mainMenu.Shop.canAffordColor : pmc.mainMenu.Shop.cantAffordColor;
			
			// The scale is reset to 0.1 before tweening to 1, so every Show pops in from small
			// even if an earlier Show left it at full size.
			container.GetComponent<RectTransform>().localScale = new Vector3(.1f, .1f, .1f);

			container.GetComponent<RectTransform>().DOScale(1f, popInDuration).SetEase(popInAnimCurve);
			// Only alpha is zeroed and the RGB is kept, so each fade to 0.75 starts from fully
			// transparent.
			var backgroundColor = blackBackground.color;
			backgroundColor.a = 0f;
			blackBackground.color = backgroundColor;
			blackBackground.DOFade(.75f, fadeInDuration).SetEase(Ease.OutQuint);

			disabler.Show();
		}
		
		public void Hide() {
			disabler.Hide();
		}

		/// <summary>
		/// If affordable, the purchase goes to ShopUI.PurchaseChest with the stored slot index and
		/// the popup closes. Otherwise the not-enough-gems popup opens and this one stays open.
		/// </summary>
		public void OpenWithGemsClick() {
			if (canAfford) {
				shop.PurchaseChest (index);
				Hide();
			}
			else {
				NotEnoughGemsPopup.instance.ShowPopup(pmc);
			}
		}
	}
}
