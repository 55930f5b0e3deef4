/*
 * Serves as the shared source of UI art: a scene instance registers itself as the static instance
 * in Awake, and callers fetch sprites, materials, colors and chest prefabs through it. Several
 * lookups index inspector-filled lists by an enum value or a fixed slot, so list order has to
 * match those values. Card art and chest replacement read rules from GameMaster.instance, so that
 * must exist before those calls.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Basically acts as a skin manager. Use this as a static entry point to get
	/// icons, sprites, or materials for UI elements.
	/// </summary>
	public class SpriteManager : MonoBehaviour
	{
		/// <summary>
		/// Values are cast to int to index buttonSprites, so that list needs one sprite per value
		/// in this order, Teal at 0 through Red at 10.
		/// </summary>
		public enum ButtonSprite
		{
			Teal,
			TealSmall,
			Grey,
			StandardBlue,
			StandardBlueSmall,
			LightBlue,
			Purple,
			Purchase,
			Reward,
			Orange,
			Red,
		}

		public static SpriteManager instance;
		/// <summary>
		/// Static, so the chosen set is shared by every instance and outlives any single instance;
		/// an empty or unrecognized code falls back to the default emotes list.
		/// </summary>
		private static string _currentEmoteSet = string.Empty;
		public List<Sprite> currentEmotes
		{
			get
			{
				switch(_currentEmoteSet)
				{
				case "HW": return emotes_hw;
				case "VD": return emotes_vd;
				case "SM": return emotes_sm;
				case "SH": return emotes_sh;
				default: return emotes;
				}
			}
			private set {}
		}
		public void SetCurrentEmoteSet(string emoteSet)
		{
			_currentEmoteSet = emoteSet;
		}

		/// <summary>
		/// Serializable so entries can be filled in the inspector; each entry pairs a card with a
		/// material that overrides the default on its art.
		/// </summary>
		[System.Serializable]
		public class CardMaterial
		{
			public CardId cardId;
			public Material cardMaterial;
		}
		
		public List<Sprite> cardSprites;
		public List<CardMaterial> cardMaterials;
		public Sprite titanBorderSprite;
		public Sprite heroicTitanBorderSprite;
		public Material heroicTitanBorderMaterial;
		public List<ChestUI> chestPrefabs;
		public List<ChestUI> prestigeChestPrefabs;
		public List<Sprite> kingdomBanners;
		public List<Sprite> kingdomBenefitIcons;
		public List<Sprite> tierIcons;
		public List<Sprite> goldPackageSprites;
		public List<Sprite> gemPackageSprites;
		public List<Sprite> clanIcons;
		public List<Sprite> clanBorders;
		public List<Sprite> clanBackgrounds;
		public List<Sprite> clanSearchBackgrounds;
		public List<Sprite> buttonSprites;
		public List<Sprite> leaderboardSprites;
		public List<Sprite> emotes;
		public List<Sprite> emotes_hw;
		public List<Sprite> emotes_sm;
		public List<Sprite> emotes_vd;
		public List<Sprite> emotes_sh;
		public Sprite goldCardSprite;
		public Sprite gemCardSprite;
		public Sprite goldIcon;
		public Sprite gemIcon;
		public Sprite cardIcon;
		public Sprite chestIcon;
		public Sprite checkIcon;
		public Color[] cardRarityColor;
		public Color[] cardHighlightColor;
		public List<Sprite> cardRarityBorder;
		public List<Material> cardRarityMaterial;
		
		public Sprite selectedDeckSprite;
		public Sprite unselectedDeckSprite;
		public Sprite selectedLBFilterSprite;
		public Sprite unselectedLBFilterSprite;
		
		
		public Sprite normalUpgradeArrow;
		public Sprite upgradeUpgradeArrow;
		public Sprite newCardUpgradeArrow;
		public Sprite normalUpgradeBG;
		public Sprite upgradeUpgradeBG;
		public Sprite newCardUpgradeBG;
		public Material grayscaleMat;
		
		public Sprite GPGSSprite;
		public Sprite goldFooterButton;
		public Sprite selectionFooterButton;

		public Color XPBarNormal;
		public Color XPBarUpgrade;
		public Color XPBarNewCard;

		public Color[] challengesLightColors;
		public Color[] challengesDarkColors;
		public Sprite[] challengeIcons; // In order: Basic, Expert, other
		
		/// <summary>
		/// Instance is overwritten unconditionally, so the last instance to wake is the one all
		/// static callers reach.
		/// </summary>
		private void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Rarity 0 uses chestPrefabs[0] without a ruleset lookup; other rarities use the chest's
		/// ChestPrefabIndex, and the Prestige chest instead picks from prestigeChestPrefabs by
		/// prestigeTier. The new chest takes the old one's parent, local transform and sibling
		/// index, then the old one is destroyed, so the caller must drop its reference to
		/// oldChestUI.
		/// </summary>
		public ChestUI ReplaceChestUI(int rarity, int prestigeTier, ChestUI oldChestUI)
		{
			int prefabId = 0;
			if(rarity > 0)
			{
				prefabId = GameMaster.instance.MetaRuleset.GetChestById(rarity).ChestPrefabIndex;
			}
			ChestUI prefab = chestPrefabs[prefabId];
			if(rarity == GameMaster.instance.MetaRuleset.GetChestIDByName("Prestige"))
			{
				prefab = prestigeChestPrefabs[prestigeTier];
			}

			ChestUI chest = Object.Instantiate<ChestUI>(prefab);
			RectTransform newChestR = chest.GetComponent<RectTransform>();
			RectTransform oldChestR = oldChestUI.GetComponent<RectTransform>();
			
			newChestR.SetParent(oldChestR.parent);
			newChestR.localPosition = oldChestR.localPosition;
			newChestR.localRotation = oldChestR.localRotation;
			newChestR.localScale = oldChestR.localScale;
			// Matching the sibling index keeps draw order and the slot in any layout group.
			newChestR.SetSiblingIndex(oldChestR.GetSiblingIndex());
			
			Destroy(oldChestUI.gameObject);
			
			return chest;
		}

		public Sprite GetButtonSprite(ButtonSprite id)
		{
			return buttonSprites[(int)id];
		}
		
		public void SetCardArt(CardId cardId, Image cardArt)
		{
			SetCardArt(cardId, cardArt, null, null);
		}
		
		public void SetCardArt(CardId cardId, Image cardArt, Image border)
		{
			SetCardArt(cardId, cardArt, border, null);
		}
		
		/// <summary>
		/// Card art is indexed by the CardId value. The first entry for this card with a non-null
		/// material wins; otherwise the material is reset to null so a reused Image does not keep
		/// another card's override.
		/// </summary>
		public void SetCardArt(CardId cardId, Image cardArt, Image border, Image titanBorder)
		{
			cardArt.sprite = cardSprites[(int)cardId];
			bool foundOverrideMaterial = false;
			foreach(CardMaterial cm in cardMaterials)
			{
				if(cm.cardId == cardId && cm.cardMaterial != null)
				{
					cardArt.material = cm.cardMaterial;
					foundOverrideMaterial = true;
					break;
				}
			}
			if(!foundOverrideMaterial)
			{
				cardArt.material = null;
			}

			// The rarity value indexes cardRarityBorder, cardRarityMaterial and cardRarityColor
			// together, so the three must share one order.
			CardRule rule = GameMaster.instance.BattleRuleset.GetCardRule(cardId);
			if(border != null)
			{
				border.sprite = cardRarityBorder[(int)rule.Rarity];
				border.material = cardRarityMaterial[(int)rule.Rarity];
				border.color = cardRarityColor[(int)rule.Rarity];
			}
			
			if(titanBorder == null)
			{
				return;
			}
			
			// Set the titan border appropriately.
			bool isTitanCard = false;
			// A card counts as a titan only when it spawns a unit whose stats contain isTitan with
			// a nonzero first value.
			if((UnitId)rule.SpawnsUnit != UnitId.None)
			{
				UnitRule unitRule = GameMaster.instance.BattleRuleset.GetUnitRule(rule.SpawnsUnit);
				if(unitRule.Stats.ContainsKey("isTitan"))
				{
					isTitanCard = unitRule.Stats["isTitan"][0] != 0;
				}
			}
			
			// Hidden first so a reused border that showed a titan earlier is turned off for a
			// non-titan card.
			titanBorder.gameObject.SetActive(false);
			if(isTitanCard)
			{	
				titanBorder.gameObject.SetActive(true);
				if (rule.Rarity == Rarity.Heroic)
				{
					titanBorder.sprite = heroicTitanBorderSprite;
					// Heroic titans take the color in slot 3 of cardRarityColor.
					titanBorder.color = cardRarityColor[3];
					titanBorder.material = heroicTitanBorderMaterial;
				}
				else
				{
					titanBorder.sprite = titanBorderSprite;
					titanBorder.color = Color.white;
					titanBorder.material = null;
				}
			}
		}		
		
		/// <summary>
		/// Any id other than the two listed falls to the third icon.
		/// </summary>
		public Sprite GetChallengeIcon(string id)
		{
			switch (id)
			{
			case "CHALLENGE_BASIC":
				return challengeIcons[0];
			case "CHALLENGE_EXPERT":
				return challengeIcons[1];
			default:
				return challengeIcons[2];
			}
		}
	}
}
