/*
 * Fills a kingdom bonus panel from GameMaster's current battle ruleset. It loads the localized
 * description template, formats it with the start-game time and the kingdom's stats, and picks the
 * icon by kingdom index. The percentage stats are truncated to whole numbers. Kingdoms without a
 * case throw.
 */
using System;
using Dalvodor.Siege.Game;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;

public class KingdomBonusUI : MonoBehaviour
{
	public TextMeshProUGUI bonusDescription;

	public Image bonusIcon;

	public void Initialize(KingdomId kingdomId)
	{
		BattleRuleset ruleset = GameMaster.instance.BattleRuleset;
		KingdomRule keyVal = ruleset.GetKingdomRule(kingdomId);
		// StartGameEndTime is divided by 1000, so 60000 is shown as 60.
		long startGameSeconds = ruleset.MatchRuleset.StartGameEndTime / 1000;
		bonusDescription.text = I2.Loc.ScriptLocalization.Get(kingdomId + "_Description");
		bonusIcon.sprite = SpriteManager.instance.kingdomBenefitIcons[(int)kingdomId];
		switch (kingdomId)
		{
			case KingdomId.AncientRuins:
				bonusDescription.text = string.Format(bonusDescription.text, startGameSeconds,
					(int)(keyVal.Stats["healthMultiplierIncrease"] / 10));
				break;
			case KingdomId.Desert:
				bonusDescription.text = string.Format(bonusDescription.text, startGameSeconds,
					(int)(keyVal.Stats["damageMultiplierIncrease"] / 10));
				break;
			case KingdomId.Necropolis:
                var dayNightCycleTickSeconds = keyVal.Stats["tickDuration"] / 1000;
				var manaIncreasPerCyclePerialm  = keyVal.Stats["manaIncreasePerTick"];
				bonusDescription.text = string.Format(bonusDescription.text, startGameSeconds, dayNightCycleTickSeconds, manaIncreasPerCyclePerialm);
				break;
			case KingdomId.Woodlands:
				bonusDescription.text = string.Format(bonusDescription.text, startGameSeconds,
					(int)(keyVal.Stats["speedMultiplierIncrease"] / 10));
				break;
			case KingdomId.Volcano:
				bonusDescription.text = string.Format(bonusDescription.text, startGameSeconds,
					(int)(keyVal.Stats["damageMultiplierIncrease"] / 10));
				break;
			default:
				throw new System.NotImplementedException();
		}
	}
}
