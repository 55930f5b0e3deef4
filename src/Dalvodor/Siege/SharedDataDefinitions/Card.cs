/*
 * Holds a player's copy of one card (its id, owned quantity and zero-based level) and turns card
 * and unit rule data into display strings for upgrade checks, stat rows and progress bars. Upgrade
 * checks take the required copy count from MetaRuleset.CardLevelCounts, indexed by the card's
 * rarity and the next display level. UpgradeForStat and UpgradeForUnitStat pass those checks
 * first. They then render a stat at the current and next level through GetCardStatValue or
 * GetUnitStatValue and reduce the two strings to a numeric difference. In both formatters most
 * rows return null for an absent or zero stat, divide stored values by 1000, scale rates and
 * durations by MatchRuleset.GameSpeedMultiplier, and fill localized templates from
 * I2.Loc.ScriptLocalization. GetUpcomingCards lists the cards whose release date is after a given
 * time.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Each rule lookup takes its ruleset as an argument instead of keeping one, so the same Card
	/// can be evaluated against whatever MetaRuleset or BattleRuleset the caller passes.
	/// </summary>
	public class Card
	{
		/// <summary>
		/// Pulls the first signed number out of a formatted stat string so two levels can be
		/// subtracted. It matches an optional sign, then digits, spaces or apostrophes, then an
		/// optional '.' or ',' and the final digits. "+25%" matches "+25", and "1,5" matches whole,
		/// which covers cultures where string.Format writes a comma.
		/// </summary>
		private const string regexmatch = @"[-+]?[0-9' ']*[\.,]?[0-9]+";

		/// <summary>
		/// Bounds for the radius row, compared against radius / 1000. Below 1.1 gets the
		/// normal-size label, below 2.1 the large label, and anything else the giant label.
		/// </summary>
		private const float normalSizeThreshold = 1.1f;

		/// <summary>
		/// Exclusive upper bound of the large band: a stored radius of 2100 gives 2.1 and is
		/// labelled giant.
		/// </summary>
		private const float largeSizeThreshold = 2.1f;

		public CardId CardId { get; set; }

		/// <summary>
		/// Copies held toward the next level. CanUpgrade and the progress bar compare it against
		/// CardLevelCounts, and nothing in this class reduces it.
		/// </summary>
		public int Quantity { get; set; }

		/// <summary>
		/// Zero-based. Every stat array is indexed with this value, and with Level + 1 for upgrade
		/// previews, while the player-facing number is DisplayLevel.
		/// </summary>
		public int Level { get; set; }

		public int TotalReceived { get; set; }

		/// <summary>
		/// Converts the zero-based Level to the shown level, so Level 0 displays as 1 and Level 19
		/// as 20.
		/// </summary>
		public int DisplayLevel()
		{
			return Level + 1;
		}

		/// <summary>
		/// Only an exact display level of 20 (Level 19) counts as the cap.
		/// </summary>
		public bool IsMaxLevel()
		{
			if (DisplayLevel() == 20)
				return true;

			return false;
		}

		/// <summary>
		/// Looks up the card's rarity in the meta rules and compares Quantity with the count listed
		/// for the level after the current display level. Example: Level 4 displays as 5, so the
		/// requirement is CardLevelCounts[rarity][6]; with Quantity 30 and a requirement of 50 it
		/// returns false.
		/// </summary>
		public bool CanUpgrade(MetaRuleset rules)
		{
			// Returning here at the cap skips the CardLevelCounts lookup at index 21.
			if (IsMaxLevel())
				return false;

			MetaCardRule cardRule = rules.GetCardRule(CardId);

			int numberRequired = rules.CardLevelCounts[cardRule.Rarity][DisplayLevel() + 1];
			if (Quantity < numberRequired)
				return false;

			return true;
		}

		/// <summary>
		/// Gives the change in one card-level stat between the current and next level, for an
		/// upgrade preview. It returns an empty string when the card is maxed, lacks enough copies
		/// or has no such stat. It also returns empty when both levels render the same text,
		/// including when both are null.
		/// </summary>
		public string UpgradeForStat(string stat, MetaRuleset metaRules, BattleRuleset battleRules)
		{
			if (IsMaxLevel())
				return string.Empty;

			if (!CanUpgrade(metaRules))
				return string.Empty;

			// The battle-side rule holds the per-level stat arrays; the meta rule that CanUpgrade
			// reads supplies only the rarity here.
			CardRule cardRule = battleRules.GetCardRule(CardId);
			if (!cardRule.Stats.ContainsKey(stat))
				return string.Empty;

			// Both levels go through the same formatter as the stat row, so the difference is
			// taken between display strings rather than raw stored values. For example, a plain
			// stat of 120000 and 132000 renders as "120" and "132".
			string first = GetCardStatValue(stat, cardRule, Level, battleRules.MatchRuleset);
			string second = GetCardStatValue(stat, cardRule, Level + 1, battleRules.MatchRuleset);

			if (first == second)
				return string.Empty;

			decimal diffResult, firstResult;

			// A null side is matched against an empty string, which gives an empty match whose
			// Value fails to parse.
			Match regexResult = Regex.Match(second ?? string.Empty, regexmatch);
			Match firstResultText = Regex.Match(first ?? string.Empty, regexmatch);
			// The decimal.TryParse overload used here reads the current culture, the same culture
			// string.Format used to write the values. Example: "120" and "132" parse to 120 and
			// 132, and the result is "12".
			bool secondParse = decimal.TryParse(regexResult.Value, out diffResult);
			bool firstParse = decimal.TryParse(firstResultText.Value, out firstResult);

			// When either side has no digits, such as a movement-speed or targeting label, the
			// next-level text is returned unchanged so the preview shows the new label.
			if (secondParse && firstParse)
				return string.Format("{0}", (diffResult - firstResult));
			else
				return second;
		}

		/// <summary>
		/// Same preview for a stat of the unit this card spawns, evaluated at the card's level. It
		/// returns empty when the card cannot be upgraded or spawns no unit.
		/// </summary>
		public string UpgradeForUnitStat(string stat, MetaRuleset metaRules, BattleRuleset battleRules)
		{
			if (IsMaxLevel())
				return string.Empty;

			if (!CanUpgrade(metaRules))
				return string.Empty;

			CardRule cardRule = battleRules.GetCardRule(CardId);
			// A card whose SpawnsUnit is UnitId.None has no unit rule to read.
			if ((UnitId)cardRule.SpawnsUnit == UnitId.None)
				return string.Empty;

			UnitRule unitRule = battleRules.GetUnitRule(cardRule.SpawnsUnit);
			// Level, not DisplayLevel, is passed because the unit stat arrays use the card's
			// zero-based index.
			return GetUnitStatUpgradeValue(stat, unitRule, Level, battleRules.MatchRuleset);
		}

		/// <summary>
		/// Compares the formatted unit stat at cardLevel with cardLevel + 1. It returns their
		/// numeric difference, or the next-level text when either side is non-numeric. It returns
		/// empty when the stat is absent or the text is unchanged. The arrays must have an entry at
		/// cardLevel + 1; UpgradeForUnitStat calls this only after CanUpgrade has excluded the
		/// maxed level.
		/// </summary>
		public static string GetUnitStatUpgradeValue(string stat, UnitRule unitRule, int cardLevel, MatchRuleset matchRules)
		{
			// The isGrave row displays maxHealth, so its delta is computed from maxHealth. That
			// means it goes through the maxHealth case, which hides GroupShield, Raygun, Shielder
			// and zero health.
			if (stat == "isGrave")
				stat = "maxHealth";

			if (!unitRule.Stats.ContainsKey(stat))
				return string.Empty;

			string first = GetUnitStatValue(stat, unitRule, cardLevel, matchRules);
			string second = GetUnitStatValue(stat, unitRule, cardLevel + 1, matchRules);

			if (first == second)
				return string.Empty;

			decimal diffResult, firstResult;

			// Same extraction and subtraction as UpgradeForStat. For example, maxHealth rendered
			// as "480" then "528" gives "48".
			Match regexResult = Regex.Match(second ?? string.Empty, regexmatch);
			Match firstResultText = Regex.Match(first ?? string.Empty, regexmatch);
			bool secondParse = decimal.TryParse(regexResult.Value, out diffResult);
			bool firstParse = decimal.TryParse(firstResultText.Value, out firstResult);

			if (secondParse && firstParse)
				return string.Format("{0}", (diffResult - firstResult));
			else
				return second;
		}

		/// <summary>
		/// Renders one unit stat at a given level as display text, or null to hide the row. Many
		/// rows also hide themselves for particular UnitIds or when a related stat is zero. Several
		/// rows are keyed by one stat but display another key's value, and some of those keys are
		/// read without a presence check, so the rule must contain them.
		/// </summary>
		public static string GetUnitStatValue(string statName, UnitRule unitRule, int cardLevel, MatchRuleset matchRules)
		{
			if (!unitRule.Stats.ContainsKey(statName))
				return null;

			switch (statName)
			{
				case "maxHealth":
					// GroupShield and Raygun never show health, and neither does Shielder or any
					// unit at 0 health. Example: 480000 shows as "480".
					if (unitRule.UnitId == UnitId.GroupShield || unitRule.UnitId == UnitId.Raygun)
						return null;

					if (unitRule.Stats[statName][cardLevel] == 0 || unitRule.UnitId == UnitId.Shielder)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "attackRange":
					if (unitRule.UnitId == UnitId.BerserkerPirate || unitRule.UnitId == UnitId.Empress)
						return null;

					// Ninja's range comes from attackRange2 instead of attackRange. It is shown
					// only if the unit deals damage and has both attackRange2 and radius.
					if (unitRule.UnitId == UnitId.Ninja)
					{
						if (unitRule.Stats.ContainsKey("damage") && unitRule.Stats["damage"][cardLevel] > 0)
						{
							if (unitRule.Stats.ContainsKey("attackRange2") && unitRule.Stats.ContainsKey("radius"))
							{
								// Range is measured from the unit's edge, attackRange2 minus
								// radius. Example: 6000 - 1000 = 5000 is over 3000, so the row
								// shows "5"; 3500 - 1000 = 2500 shows the localized range label.
								float range = unitRule.Stats["attackRange2"][cardLevel] - unitRule.Stats["radius"][cardLevel];

								if (range > 3000f)
									return string.Format("{0}", (range / 1000f));
								else
									return I2.Loc.ScriptLocalization.Get("CardInfo_Range");
							}
							else
							{
								return null;
							}
						}
						else
						{
							return null;
						}
					}

					// Other units read radius without a presence check, so a unit with attackRange
					// must also have radius. Example: 5500 - 500 = 5000 gives "5".
					float mainRange = unitRule.Stats[statName][cardLevel] - unitRule.Stats["radius"][cardLevel];

					// The threshold is exclusive: an edge range of exactly 3000 falls through to
					// the label below.
					if (mainRange > 3000f)
						return string.Format("{0}", (mainRange / 1000f));

					// A short range is shown as the localized range label only for units that deal
					// damage; otherwise the row is hidden.
					if (unitRule.Stats.ContainsKey("damage") && unitRule.Stats["damage"][cardLevel] > 0)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Range");
					else
						return null;

				case "minimumSearchRadius":
					// Spitter never shows a minimum search radius, and a zero value is hidden for
					// every unit.
					if (unitRule.Stats[statName][cardLevel] == 0 || unitRule.UnitId == UnitId.Spitter)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "movementSpeed":
					// Speed is bucketed into four labels: below 4100 slow, below 6900 normal,
					// below 9500 fast, and 9500 or more very fast. For example, 5000 is normal and
					// 6900 is fast. GetCardStatValue uses the same bands for wispBaseMoveSpeed.
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					if (unitRule.Stats[statName][cardLevel] < 4100)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Move_Slow");

					if (unitRule.Stats[statName][cardLevel] < 6900)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Move_Normal");

					if (unitRule.Stats[statName][cardLevel] < 9500)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Move_Fast");

					if (unitRule.Stats[statName][cardLevel] >= 9500)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Move_VeryFast");

                    return null;

				case "attackDuration":
					// Six units never show attack duration, and values under 10 are hidden for
					// every unit.
					if (unitRule.UnitId == UnitId.Shielder || unitRule.UnitId == UnitId.Empress || unitRule.UnitId == UnitId.Diver
						|| unitRule.UnitId == UnitId.Assassin || unitRule.UnitId == UnitId.BerserkerPirate || unitRule.UnitId == UnitId.Warlock)
						return null;

					if (unitRule.Stats[statName][cardLevel] < (10))
						return null;

					// Mermaid shows attackDuration2 instead when it is positive. The value is
					// seconds with one decimal, so 1200 becomes "1.2" inside the CountdownSeconds
					// template. Unlike the rows that use TruncateZeros, it is not divided by
					// GameSpeedMultiplier.
					if (unitRule.UnitId == UnitId.Mermaid && unitRule.Stats.ContainsKey("attackDuration2") && (unitRule.Stats["attackDuration2"][cardLevel] > 0))
						return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:F1}", (unitRule.Stats["attackDuration2"][cardLevel] / 1000f)));
					else
						return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:F1}", (unitRule.Stats[statName][cardLevel] / 1000f)));

				case "canAttackFlying":
					// The targeting label appears only for units that deal damage. Sapper and
					// Swamper get the buildings label and Grave the non-buildings label before the
					// stat itself is read. After that, a stat of 0 means ground only and any other
					// value means ground and air.
					if (!unitRule.Stats.ContainsKey("damage") || unitRule.Stats["damage"][cardLevel] == 0)
						return null;

					if (unitRule.UnitId == UnitId.Sapper || unitRule.UnitId == UnitId.Swamper)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Target_Buildings");

					if (unitRule.UnitId == UnitId.Grave)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Target_NonBuildings");

					if (unitRule.Stats[statName][cardLevel] == 0)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Target_Ground");

					return I2.Loc.ScriptLocalization.Get("CardInfo_Target_GroundAir");

				case "prioritySearchRadius":
					// Hidden for units without damage, for a zero radius, and for Mermaid, Sapper,
					// Ninja and Swamper. Grave, Uberfreak and Rayshield each get their own
					// priority label; every other unit gets the generic one.
					if (!unitRule.Stats.ContainsKey("damage") || unitRule.Stats["damage"][cardLevel] == 0)
						return null;

					if (unitRule.Stats[statName][cardLevel] == 0 || unitRule.UnitId == UnitId.Mermaid
						|| unitRule.UnitId == UnitId.Sapper || unitRule.UnitId == UnitId.Ninja)
						return null;

					if (unitRule.UnitId == UnitId.Grave)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Priority_Far");

					if (unitRule.UnitId == UnitId.Uberfreak)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Priority_Titans");

					if (unitRule.UnitId == UnitId.Rayshield)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Priority_Flying");

					if (unitRule.UnitId == UnitId.Swamper)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_Priority");

				case "radius":
					// Example: 800 gives 0.8 and the normal label, 1500 gives 1.5 and the large
					// label, and 2100 or more gives the giant label.
					float unitVisualRadius = unitRule.Stats[statName][cardLevel] / 1000f;

					if (unitVisualRadius < normalSizeThreshold)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Radius_Normal");

					if (unitVisualRadius < largeSizeThreshold)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Radius_Large");

					return I2.Loc.ScriptLocalization.Get("CardInfo_Radius_Giant");

				case "damageVsBuilding":
					// Hidden for Grave, when the value equals plain damage, or when it is zero.
					// Example: damage 100000 with damageVsBuilding 300000 shows "300".
					if (unitRule.UnitId == UnitId.Grave)
						return null;

					if (unitRule.Stats.ContainsKey("damage") && unitRule.Stats[statName][cardLevel] == unitRule.Stats["damage"][cardLevel])
						return null;

					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "damageVsTitan":
					// Unlike damageVsBuilding, this row is also hidden when the unit has no damage
					// stat, and Sapper is the excluded unit instead of Grave.
					if (unitRule.UnitId == UnitId.Sapper)
						return null;

					if (!unitRule.Stats.ContainsKey("damage") || unitRule.Stats[statName][cardLevel] == unitRule.Stats["damage"][cardLevel])
						return null;

					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "damage":
					// Hidden for four units and for zero damage. Mermaid shows secondaryDamage
					// when it is positive. A positive splashRadius or lineLength hides this row
					// because those rows display the damage value themselves.
					if (unitRule.UnitId == UnitId.Sapper || unitRule.UnitId == UnitId.Empress || unitRule.UnitId == UnitId.Siren
						|| unitRule.UnitId == UnitId.Spitter)
						return null;

					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					if (unitRule.UnitId == UnitId.Mermaid && unitRule.Stats.ContainsKey("secondaryDamage") && unitRule.Stats["secondaryDamage"][cardLevel] > 0)
						return string.Format("{0}", (unitRule.Stats["secondaryDamage"][cardLevel] / 1000f));

					if (unitRule.Stats.ContainsKey("splashRadius") && unitRule.Stats["splashRadius"][cardLevel] > 0)
						return null;

					if (unitRule.Stats.ContainsKey("lineLength") && unitRule.Stats["lineLength"][cardLevel] > 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				// The row is keyed by the splash stat but displays damage, so splash damage
				// appears under this row and not under damage. Example: damage 80000 with any
				// nonzero splashRadius shows "80".
				case "splashRadius":
					if (unitRule.UnitId == UnitId.Sapper)
						return null;

					if (!unitRule.Stats.ContainsKey("damage") || unitRule.Stats["damage"][cardLevel] == 0)
						return null;

					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats["damage"][cardLevel] / 1000f));

				// Same hand-off as splashRadius, for line attacks: the row appears only when
				// lineLength is nonzero and shows damage / 1000.
				case "lineLength":
					if (!unitRule.Stats.ContainsKey("damage") || unitRule.Stats["damage"][cardLevel] == 0)
						return null;

					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats["damage"][cardLevel] / 1000f));

				case "numberOfAttacks":
					// A raw count without the / 1000 scaling, shown only for MonkeyKing and
					// SeaKing.
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					if (unitRule.UnitId != UnitId.MonkeyKing && unitRule.UnitId != UnitId.SeaKing)
						return null;

					return string.Format("{0}", unitRule.Stats[statName][cardLevel]);

				// Shows knockback distance as speed / 1000 times knockbackDuration / 1000; 4000
				// and 500 give 4 × 0.5 = "2". Five units hide it, as does a missing or zero
				// duration.
				case "knockbackSpeed":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					if (!unitRule.Stats.ContainsKey("knockbackDuration") || unitRule.Stats["knockbackDuration"][cardLevel] == 0)
						return null;

					if (unitRule.UnitId == UnitId.Hornspitter || unitRule.UnitId == UnitId.Crusher || unitRule.UnitId == UnitId.Empress
						|| unitRule.UnitId == UnitId.Uberfreak || unitRule.UnitId == UnitId.Uberroller)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f) * (unitRule.Stats["knockbackDuration"][cardLevel] / 1000f));

				// Renders the same kind of product as knockbackSpeed but pairs with
				// knockbackVelocity, so it appears only for units that carry both
				// knockbackDuration and knockbackVelocity.
				case "knockbackDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					if (!unitRule.Stats.ContainsKey("knockbackVelocity") || unitRule.Stats["knockbackVelocity"][cardLevel] == 0)
						return null;

					if (unitRule.UnitId == UnitId.Hornspitter || unitRule.UnitId == UnitId.Crusher || unitRule.UnitId == UnitId.Empress
						|| unitRule.UnitId == UnitId.Uberfreak || unitRule.UnitId == UnitId.Uberroller)
						return null;

					return string.Format("{0}", (unitRule.Stats["knockbackVelocity"][cardLevel] / 1000f) * (unitRule.Stats[statName][cardLevel] / 1000f));

				case "isFlying":
					// A flag: only exactly 1 shows the flying label, and any other value hides the
					// row.
					if (unitRule.Stats[statName][cardLevel] == 1)
						return I2.Loc.ScriptLocalization.Get("CardInfo_isFlying");

					return null;

				case "millihealthRegeneratedPerSecond":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// The rate is multiplied by GameSpeedMultiplier / 1000, rounded to a whole
					// number, and given a trailing "/" before it goes into CountdownSeconds with a
					// leading "+". Example: 2000 at multiplier 1500 gives 2 × 1.5 = 3, so the
					// template receives "3/".
					return "+" + string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), (string.Format("{0:0}", (unitRule.Stats[statName][cardLevel] / 1000f) * (matchRules.GameSpeedMultiplier / 1000f)) + "/"));

				case "millihealthRemovedPerSecond":
					// Raygun and Volcano hide this row.
					if (unitRule.UnitId == UnitId.Raygun || unitRule.UnitId == UnitId.Volcano)
						return null;

					// Both zero checks run before the division below, so it never divides by zero
					// and never shows a drain without health.
					if (unitRule.Stats[statName][cardLevel] == 0 || !unitRule.Stats.ContainsKey("maxHealth") || unitRule.Stats["maxHealth"][cardLevel] == 0)
						return null;

					// maxHealth divided by the removal rate; both are in thousandths, so the scale
					// cancels. Example: 500000 / 25000 = 20, shown with at most one decimal in the
					// CountdownSeconds template.
					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:0.#}", (float)(unitRule.Stats["maxHealth"][cardLevel]) / (float)(unitRule.Stats[statName][cardLevel])));

				case "healMultiplier":
					if (unitRule.UnitId == UnitId.Empress)
						return null;

					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Percentage from thousandths: 250 gives "25%". Empress hides this row.
					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f * 100f + "%"));

				case "manaGainedPerSecond":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Rate times game speed, formatted to three decimals and trimmed. Example: 500
					// at multiplier 1000 gives "0.500", trimmed to "0.5", then wrapped as "+" plus
					// the template around "0.5/".
					return string.Format("{0}", "+" + string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), (TruncateZeros(string.Format("{0:0.000}", (unitRule.Stats[statName][cardLevel] / 1000f) * (matchRules.GameSpeedMultiplier / 1000f))) + "/")));

				// This row and the marker rows after it work as flags: a nonzero value shows a
				// fixed localized ability description, and the number itself is not displayed.
				case "blinkTargetDistance":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_NinjaBlink");

				case "isShieldKnight":
					// isShieldKnight needs exactly 1; any other value, including 2, hides the row.
					if (unitRule.Stats[statName][cardLevel] != 1)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_ShieldKnightRange");

				case "chargeActivationRange":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_MinotaurCharge");

				case "iceProjectileSpeed":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_HydraHeads");

				case "whirlwindAttackDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_WindEleWhirl");

				case "healDamageWindupDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_MartyrJudgement");

				case "eruptAttackDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_FireEleEmpower");

				case "isHuntress":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_HuntressWhirl");

				case "isHealer":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_HealerHeal");

				case "manaPatchCount":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_ManaTrollStorm");

				case "triggerTickDuration":
					// There is no value check, so any unit that has the stat gets the stealth
					// label, even at zero.
					return I2.Loc.ScriptLocalization.Get("CardInfo_Landmines_Stealth");

				case "crystallizeEffectDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Durations are divided by game speed, the inverse of the per-second rates.
					// Example: 3000 at multiplier 1500 gives 2, formatted "2.00" and trimmed to
					// "2".
					return string.Format("{0}", string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
                        (TruncateZeros(string.Format("{0:0.00}", (unitRule.Stats[statName][cardLevel] / 1000f) / (matchRules.GameSpeedMultiplier / 1000f))))));

                case "healDamage":
                    if (unitRule.Stats[statName][cardLevel] == 0)
                        return null;

                    return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "healTargetCount":
                    if (unitRule.Stats[statName][cardLevel] == 0)
                        return null;

                    // A raw target count, not divided by 1000.
                    return string.Format("{0}", unitRule.Stats[statName][cardLevel]);

				case "isGrave":
					// Reached only when isGrave is passed in directly, since
					// GetUnitStatUpgradeValue remaps it; maxHealth is checked for presence before
					// it is read.
					if (unitRule.Stats[statName][cardLevel] == 0 || !unitRule.Stats.ContainsKey("maxHealth"))
						return null;

					return string.Format("{0}", (unitRule.Stats["maxHealth"][cardLevel] / 1000f));

				case "spawnInMilliseconds":
					// Spawn interval in seconds adjusted by game speed, like the other duration
					// rows; Raygun and GroupShield hide it.
					if (unitRule.Stats[statName][cardLevel] == 0 || unitRule.UnitId == UnitId.Raygun || unitRule.UnitId == UnitId.GroupShield)
						return null;

					return string.Format("{0}", string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(TruncateZeros(string.Format("{0:0.00}", (unitRule.Stats[statName][cardLevel] / 1000f) / (matchRules.GameSpeedMultiplier / 1000f))))));

				case "moveSpeedMultiplierDecrease":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Negative percentage from thousandths: 300 gives "-30%".
					return string.Format("{0}", "-" + (unitRule.Stats[statName][cardLevel] / 1000f) * 100f + "%");

				case "unitsPerSpawn":
					// A raw count, hidden for Mermaid, Spider and Raygun.
					if (unitRule.Stats[statName][cardLevel] == 0 || unitRule.UnitId == UnitId.Mermaid || unitRule.UnitId == UnitId.Spider || unitRule.UnitId == UnitId.Raygun)
						return null;

					return string.Format("{0}", unitRule.Stats[statName][cardLevel]);

				case "spawnedUnitLevel":
					if (unitRule.Stats[statName][cardLevel] == 0 || unitRule.UnitId == UnitId.Mermaid)
						return null;

					return string.Format("{0}", unitRule.Stats[statName][cardLevel]);

				case "empowerRangeMultiplier":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_ManaTrollEmpower");

				case "stompCooldownDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_ManaTrollStomp");

				case "fearEffectDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(TruncateZeros(string.Format("{0:0.00}", (unitRule.Stats[statName][cardLevel] / 1000f) / (matchRules.GameSpeedMultiplier / 1000f))))));

				case "maxSpinAttacks":
					// Keyed by the spin count but displays secondaryDamage / 1000, and only when
					// that is nonzero.
					if (unitRule.Stats[statName][cardLevel] == 0 || !unitRule.Stats.ContainsKey("secondaryDamage") || unitRule.Stats["secondaryDamage"][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats["secondaryDamage"][cardLevel] / 1000f));

				case "berserkTriggerHealthPercent":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_RageOrcBerserk");

				case "isCorruptedWarrior":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return I2.Loc.ScriptLocalization.Get("CardInfo_CorruptedWarriorResurrect");

				case "berserkDamageMultiplier":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Positive percentage: 500 gives "+50%".
					return string.Format("{0}", "+" + ((unitRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "corruptedDamagePerTick":
					// The tick duration must be present and positive before it is used as a
					// divisor.
					if (unitRule.Stats[statName][cardLevel] == 0 || !unitRule.Stats.ContainsKey("corruptedTickDuration") || unitRule.Stats["corruptedTickDuration"][cardLevel] <= 0)
						return null;

					// Per-tick damage converted to per second: damage / 1000 divided by (speed /
					// 1000 × tick / 1000). Example: 50000 per tick, tick 500, multiplier 1000
					// gives 50 / 0.5 = "100/".
					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(string.Format("{0:0}", (unitRule.Stats[statName][cardLevel] / 1000f) / ((matchRules.GameSpeedMultiplier / 1000f) * (unitRule.Stats["corruptedTickDuration"][cardLevel] / 1000f))) + "/"));

                case "stoneCooldownDuration":
                    if (unitRule.Stats[statName][cardLevel] == 0)
                        return null;

                    return I2.Loc.ScriptLocalization.Get("CardInfo_GorgonStone");

                case "stoneEffectDuration":
                    if (unitRule.Stats[statName][cardLevel] == 0)
                        return null;

                    return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				// The explosion rows show their own value / 1000 and hide at zero.
				case "explosionDamage":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "explosionDamageVsBuilding":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "explosionTitanDamage":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "explosionRadius":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "spawnEffectDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), (unitRule.Stats[statName][cardLevel] / 1000f));

				// This row and the next show whenever the stat exists, with no zero check, so zero
				// renders as "0".
				case "lineAttackLength":
					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "lineDurationUntilDamage":
					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "tauntJumpDistance":
					// Always shows the taunt description while the stat exists, whatever its
					// value.
					return I2.Loc.ScriptLocalization.Get("CardInfo_MonkeyKing_Taunt");

				case "lineJumpDistance":
					// Gated on this stat and secondaryDamage but displays damage, which is read
					// without a presence check.
					if (unitRule.Stats[statName][cardLevel] == 0 || !unitRule.Stats.ContainsKey("secondaryDamage") || unitRule.Stats["secondaryDamage"][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats["damage"][cardLevel] / 1000f));

				case "spinTickDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Displays secondaryDamageVsTitan rather than its own value; that key is read
					// without a presence check. weaponAppearDuration below does the same.
					return string.Format("{0}", (unitRule.Stats["secondaryDamageVsTitan"][cardLevel] / 1000f));

				case "weaponAppearDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats["secondaryDamageVsTitan"][cardLevel] / 1000f));

				case "weaponRegenDuration":
					// Always shows the axe-cooldown description while the stat exists.
					return I2.Loc.ScriptLocalization.Get("CardInfo_TitanKiller_AxeCD");

				case "weaponCooldownDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), (unitRule.Stats[statName][cardLevel] / 1000f));

				case "manualSpawnCount":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "retreatMaxY":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Keyed by retreatMaxY but shows attackDuration2 / 1000 in the
					// CountdownSeconds template; attackDuration2 is read without a presence check.
					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), (unitRule.Stats["attackDuration2"][cardLevel] / 1000f));

				case "projectileSplashRadius":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Shows damage / 1000 rather than the projectile splash value.
					return string.Format("{0}", (unitRule.Stats["damage"][cardLevel] / 1000f));

				case "burnDamagePerTick":
					if (unitRule.Stats[statName][cardLevel] == 0 || !unitRule.Stats.ContainsKey("burnTickDuration") || unitRule.Stats["burnTickDuration"][cardLevel] == 0)
						return null;

					// The per-tick value is divided by the tick duration first and then scaled by
					// game speed. Example: 40000 / 500 = 80, times 1000 / 1000, gives "80/".
					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(string.Format("{0:0}", ((unitRule.Stats[statName][cardLevel] / unitRule.Stats["burnTickDuration"][cardLevel]) * (matchRules.GameSpeedMultiplier / 1000f))) + "/"));

				case "burnDamagePerTickVsTitans":
					if (unitRule.Stats[statName][cardLevel] == 0 || !unitRule.Stats.ContainsKey("burnTickDuration") || unitRule.Stats["burnTickDuration"][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(string.Format("{0:0}", ((unitRule.Stats[statName][cardLevel] / unitRule.Stats["burnTickDuration"][cardLevel]) * (matchRules.GameSpeedMultiplier / 1000f))) + "/"));

				case "damageMultiplierIncrease":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((unitRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "burnConeMaxAngle":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// The two cone rows show range values, attackRange3 for burn and attackRange2
					// for freeze, not the angle itself.
					return string.Format("{0}", (unitRule.Stats["attackRange3"][cardLevel] / 1000f));

				case "freezeConeMaxAngle":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats["attackRange2"][cardLevel] / 1000f));

				case "triggerTimerDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Whole seconds, not adjusted for game speed: 6000 gives "6". The later
					// cooldown and duration rows that use "{0:0}" follow the same pattern.
					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:0}", (unitRule.Stats[statName][cardLevel] / 1000f)));

				case "healCooldownDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:0}", (unitRule.Stats[statName][cardLevel] / 1000f)));

				case "healRadius":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "healWindupDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Shows damage / 1000 rather than the windup value.
					return string.Format("{0}", (unitRule.Stats["damage"][cardLevel] / 1000f));

				case "whirlwindKnockinRadius":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				case "stormDamageDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// The storm and mana-patch rows each display another key: secondaryDamage
					// here, then secondaryDamageVsTitan and secondaryDamageVsBuilding.
					return string.Format("{0}", (unitRule.Stats["secondaryDamage"][cardLevel] / 1000f));

				case "stormTotalDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats["secondaryDamageVsTitan"][cardLevel] / 1000f));

				case "manaPatchRadius":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats["secondaryDamageVsBuilding"][cardLevel] / 1000f));

				case "stormCooldownDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:0}", (unitRule.Stats[statName][cardLevel] / 1000f)));

				case "empowerCooldown":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:0}", (unitRule.Stats[statName][cardLevel] / 1000f)));

				case "empowerMultiplier":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((unitRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "maximumEmpowerSteps":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// A raw step count, not divided by 1000.
					return string.Format("{0}", unitRule.Stats[statName][cardLevel]);

				case "spinCoolDownDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:0}", (unitRule.Stats[statName][cardLevel] / 1000f)));

				case "berserkDuration":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:0}", (unitRule.Stats[statName][cardLevel] / 1000f)));

				case "berserkMoveSpeedMultiplier":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((unitRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "monkeyKingRecover":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					// Shows the healMultiplier stat as a percentage (250 gives "25%");
					// healMultiplier is read without a presence check.
					return string.Format("{0}", ((unitRule.Stats["healMultiplier"][cardLevel]) / 1000f * 100f) + "%");

				case "damageTakenMultiplierDecrease":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "-" + ((unitRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

                case "damageTakenByTitansMultiplierDecrease":
					// Hornspitter hides both the titan and building damage-taken rows.
					if (unitRule.Stats[statName][cardLevel] == 0 || unitRule.UnitId == UnitId.Hornspitter)
						return null;

					return string.Format("{0}", "-" + ((unitRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

                case "damageTakenByBuildingsMultiplierDecrease":
					if (unitRule.Stats[statName][cardLevel] == 0 || unitRule.UnitId == UnitId.Hornspitter)
						return null;

					return string.Format("{0}", "-" + ((unitRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "corruptedHealingReduced":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "-" + ((unitRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "moveSpeedAuraMultiplierIncrease":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((unitRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "hasteEffectRadius":
					if (unitRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));

				default:
                    // A stat without its own case shows its value / 1000 with no zero check, so
                    // zero renders as "0".
                    return string.Format("{0}", (unitRule.Stats[statName][cardLevel] / 1000f));
			}
		}

		/// <summary>
		/// Card-level counterpart of GetUnitStatValue for spell and card stats. Unlike the unit
		/// version, a missing key or a zero value is filtered before the switch. Every case,
		/// including maxForks and the default, therefore sees only a nonzero value of its own key.
		/// </summary>
		public static string GetCardStatValue(string statName, CardRule cardRule, int cardLevel, MatchRuleset matchRules)
		{
			if (!cardRule.Stats.ContainsKey(statName))
				return null;

			if (cardRule.Stats[statName][cardLevel] == 0)
				return null;

			switch (statName)
			{
				case "spawnCount":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", cardRule.Stats[statName][cardLevel]);

				case "effectDuration":
					// Five cards hide their duration, and ShieldBreak shows the "Permanent" label.
					// Other cards show seconds divided by game speed: 4000 at multiplier 1000
					// gives "4".
					if (cardRule.CardId == CardId.Retreat || cardRule.CardId == CardId.ChainLightning || cardRule.CardId == CardId.HealingCircle || cardRule.CardId == CardId.Protection || cardRule.CardId == CardId.Boulder)
						return null;

					if (cardRule.CardId == CardId.ShieldBreak)
						return I2.Loc.ScriptLocalization.Get("Permanent");

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), 
						(TruncateZeros(string.Format("{0:0.00}", (cardRule.Stats[statName][cardLevel] / 1000f) / (matchRules.GameSpeedMultiplier / 1000f)))));

				case "spellRadius":
					// Shown only for cards that spawn no unit (SpawnsUnit 0) and are not one of
					// five listed cards.
					if (cardRule.SpawnsUnit != 0 || cardRule.CardId == CardId.Grow || cardRule.CardId == CardId.HoldTheLine || 
						cardRule.CardId == CardId.ChainLightning || cardRule.CardId == CardId.Portal || cardRule.CardId == CardId.Protection)
						return null;

					return string.Format("{0}", (cardRule.Stats[statName][cardLevel] / 1000f));

				case "damageVsBuilding":
					if (cardRule.Stats.ContainsKey("damage") && cardRule.Stats[statName][cardLevel] == cardRule.Stats["damage"][cardLevel])
						return null;

					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (cardRule.Stats[statName][cardLevel] / 1000f));

				case "damageVsTitan":
					// Also hidden when the card has no damage stat or the value equals plain
					// damage, since there is nothing extra to show.
					if (!cardRule.Stats.ContainsKey("damage") || cardRule.Stats[statName][cardLevel] == cardRule.Stats["damage"][cardLevel])
						return null;

					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (cardRule.Stats[statName][cardLevel] / 1000f));

				case "damagePerTick":
					if (cardRule.Stats[statName][cardLevel] == 0 || !cardRule.Stats.ContainsKey("tickDuration") || cardRule.Stats["tickDuration"][cardLevel] <= 0)
						return null;

					// Per-tick damage converted to per second. Example: 100000 per tick,
					// tickDuration 500 and multiplier 1000 give 100 / (1 × 0.5) = "200/".
					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(string.Format("{0:0}", (cardRule.Stats[statName][cardLevel] / 1000f) / ((matchRules.GameSpeedMultiplier / 1000f) * (cardRule.Stats["tickDuration"][cardLevel] / 1000f))) + "/"));

				case "titanDamagePerTick":
					if (cardRule.Stats[statName][cardLevel] == 0 || !cardRule.Stats.ContainsKey("tickDuration") || cardRule.Stats["tickDuration"][cardLevel] <= 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(string.Format("{0:0}", (cardRule.Stats[statName][cardLevel] / 1000f) / ((matchRules.GameSpeedMultiplier / 1000f) * (cardRule.Stats["tickDuration"][cardLevel] / 1000f))) + "/"));

				case "returnDelay":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), 
						(TruncateZeros(string.Format("{0:0.00}", (cardRule.Stats[statName][cardLevel] / 1000f) / (matchRules.GameSpeedMultiplier / 1000f)))));

				case "knockbackDuration":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					if (!cardRule.Stats.ContainsKey("knockbackSpeed") || cardRule.Stats["knockbackSpeed"][cardLevel] == 0)
						return null;

					// Product of speed and duration scaled by 1000000, with one decimal: 4000 ×
					// 500 / 1000000 gives "2.0".
					return string.Format("{0:F1}", (cardRule.Stats["knockbackSpeed"][cardLevel] * cardRule.Stats[statName][cardLevel] / 1000000f));

				case "knockbackSpeed":
					if (cardRule.Stats[statName][cardLevel] == 0 || cardRule.CardId == CardId.Fireball || cardRule.CardId == CardId.GravityWell || cardRule.CardId == CardId.FireStorm 
						|| cardRule.CardId == CardId.Boulder)
						return null;

					// Shows the raw stored speed with no scaling; Fireball, GravityWell, FireStorm
					// and Boulder hide it.
					return string.Format("{0}", cardRule.Stats[statName][cardLevel]);

				case "titanKnockbackFactor":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					if (!cardRule.Stats.ContainsKey("knockbackFactor") || cardRule.Stats["knockbackFactor"][cardLevel] == 0)
						return null;

					// Titan knockback as a percentage of regular knockback: 500 × 100 / 1000 gives
					// "50%". The zero check on knockbackFactor guards the division.
					return string.Format("{0}", (cardRule.Stats[statName][cardLevel] * 100 / cardRule.Stats["knockbackFactor"][cardLevel] + "%"));

				case "puddleDuration":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), 
						(TruncateZeros(string.Format("{0:0.00}", (cardRule.Stats[statName][cardLevel] / 1000f) / (matchRules.GameSpeedMultiplier / 1000f)))));

				case "attackSpeedMultiplierIncrease":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "attackSpeedMultiplierDecrease":
					if (cardRule.Stats[statName][cardLevel] == 0 || cardRule.CardId == CardId.Blizzard)
						return null;

					return string.Format("{0}", "-" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "moveSpeedMultiplierIncrease":
					// Hidden when the card also raises attack speed (attackSpeedMultiplierIncrease
					// greater than 0) or when the card is Wisp.
					if (cardRule.Stats[statName][cardLevel] == 0 || (cardRule.Stats.ContainsKey("attackSpeedMultiplierIncrease") && (cardRule.Stats["attackSpeedMultiplierIncrease"][cardLevel] > 0) || cardRule.CardId == CardId.Wisp))
						return null;

					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "moveSpeedMultiplierDecrease":
					if (cardRule.Stats[statName][cardLevel] == 0 || cardRule.CardId == CardId.Blizzard)
						return null;

					return string.Format("{0}", "-" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "healMultiplier":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "maxForks":
					return string.Format("{0}", cardRule.Stats[statName][cardLevel]);

				case "damageMultiplier":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "damageMultiplierIncrease":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "numberOfWaves":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", cardRule.Stats[statName][cardLevel]);

				case "defaultGrowScale":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					// The grow scales are stored in tenths of a percent, so they are divided by
					// 10: 250 gives "+25%".
					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 10f + "%"));

				case "titanGrowScale":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 10f + "%"));

				case "siegeGrowScale":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 10f + "%"));

				case "unitsPerSpawn":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", cardRule.Stats[statName][cardLevel]);

				case "spawnedUnitLevel":
					if (cardRule.Stats[statName][cardLevel] == 0 || cardRule.CardId == CardId.BramblePatch || cardRule.CardId == CardId.Landmines)
						return null;

					return string.Format("{0}", cardRule.Stats[statName][cardLevel]);

				case "spawnInMilliseconds":
					if (cardRule.Stats[statName][cardLevel] == 0 || cardRule.CardId == CardId.CorruptedPool || cardRule.CardId == CardId.Tentacle)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), 
						(TruncateZeros(string.Format("{0:0.00}", (cardRule.Stats[statName][cardLevel] / 1000f) / (matchRules.GameSpeedMultiplier / 1000f)))));

				case "wispBaseMoveSpeed":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					// Same four speed bands as the unit movementSpeed row: 5000 is normal.
					if (cardRule.Stats[statName][cardLevel] < 4100)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Move_Slow");

					if (cardRule.Stats[statName][cardLevel] < 6900)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Move_Normal");

					if (cardRule.Stats[statName][cardLevel] < 9500)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Move_Fast");

					if (cardRule.Stats[statName][cardLevel] >= 9500)
						return I2.Loc.ScriptLocalization.Get("CardInfo_Move_VeryFast");

                    return null;

				case "damageGrowMultiplier":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "healthGrowMultiplier":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "fireballCount":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", cardRule.Stats[statName][cardLevel]);

				case "damageTakenMultiplierDecrease":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "-" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f + "%"));

				case "damageTakenByTitansMultiplierDecrease":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "-" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f + "%"));

				case "damageTakenByBuildingsMultiplierDecrease":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "-" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f + "%"));

				case "hpPercentReduction":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "-" + ((cardRule.Stats[statName][cardLevel] / 1000f * 100f + "%")));

				case "maxMoveSpeedMultiplierDecrease":
					if (!cardRule.Stats.ContainsKey("moveSpeedMultiplierDecrease") || cardRule.Stats["moveSpeedMultiplierDecrease"][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(TruncateZeros(string.Format("{0:0.00}", ((cardRule.Stats[statName][cardLevel]) / cardRule.Stats["moveSpeedMultiplierDecrease"][cardLevel]) / (matchRules.GameSpeedMultiplier / 1000f)))));

				case "freezeDamage":
					// freezeDamage and freezeDamageVsTitans are hidden for Blizzard; the
					// isBlizzardDamage rows below show those same values for cards that set the
					// flag.
					if (cardRule.Stats[statName][cardLevel] == 0 || cardRule.CardId == CardId.Blizzard)
						return null;

					return string.Format("{0}", cardRule.Stats[statName][cardLevel] / 1000f);

				case "freezeDamageVsTitans":
					if (cardRule.Stats[statName][cardLevel] == 0 || cardRule.CardId == CardId.Blizzard)
						return null;

					return string.Format("{0}", cardRule.Stats[statName][cardLevel] / 1000f);

				case "isBlizzardDamage":
					if (cardRule.Stats[statName][cardLevel] == 0 || !cardRule.Stats.ContainsKey("freezeDamage") || cardRule.Stats["freezeDamage"][cardLevel] == 0)
						return null;

					return string.Format("{0}", cardRule.Stats["freezeDamage"][cardLevel] / 1000f);

				case "isBlizzardDamageVsTitan":
					if (cardRule.Stats[statName][cardLevel] == 0 || !cardRule.Stats.ContainsKey("freezeDamageVsTitans") || cardRule.Stats["freezeDamageVsTitans"][cardLevel] == 0)
						return null;

					return string.Format("{0}", cardRule.Stats["freezeDamageVsTitans"][cardLevel] / 1000f);

				case "freezeDuration":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					// freezeDuration and circleDuration are plain seconds and, unlike
					// effectDuration, are not divided by game speed: 2500 gives "2.5".
					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(TruncateZeros(string.Format("{0:0.00}", (cardRule.Stats[statName][cardLevel] / 1000f)))));

				case "circleDuration":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(TruncateZeros(string.Format("{0:0.00}", (cardRule.Stats[statName][cardLevel] / 1000f)))));

				case "healthPerSecond":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					// Healing rate multiplied by game speed and rounded: 10000 at multiplier 1500
					// gives "15/".
					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(string.Format("{0:0}", ((cardRule.Stats[statName][cardLevel] / 1000f) * (matchRules.GameSpeedMultiplier / 1000f))) + "/"));

				case "healthPerSecondTitan":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"),
						(string.Format("{0:0}", ((cardRule.Stats[statName][cardLevel] / 1000f) * (matchRules.GameSpeedMultiplier / 1000f))) + "/"));

				case "armorAdd":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (cardRule.Stats[statName][cardLevel] / 1000f));

				case "maxRadius":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (cardRule.Stats[statName][cardLevel] / 1000f));

				case "minRadius":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", (cardRule.Stats[statName][cardLevel] / 1000f));

				case "millimultiplierHealingReduced":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "-" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				case "damageIncreasePerTick":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					// Percentage growth per tick from thousandths, so 50 gives "+5% / " inside the
					// CountdownSeconds template.
					return string.Format(I2.Loc.ScriptLocalization.Get("CountdownSeconds"), (string.Format("{0:0}", ("+" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "% / "))));

				case "maxDamageIncrease":
					if (cardRule.Stats[statName][cardLevel] == 0)
						return null;

					return string.Format("{0}", "+" + ((cardRule.Stats[statName][cardLevel]) / 1000f * 100f) + "%");

				default:
                    // As in the unit formatter, a stat without its own case shows its value /
                    // 1000; here it is always nonzero because of the early filter.
                    return string.Format("{0}", (cardRule.Stats[statName][cardLevel] / 1000f));
			}
		}

		/// <summary>
		/// Fill fraction toward the next level: Quantity over the same requirement CanUpgrade uses,
		/// so 30 of 50 gives 0.6. The result is not clamped, so 75 of 50 gives 1.5. A card at the
		/// cap returns a full bar without a table lookup.
		/// </summary>
		public float ProgressBarValue(MetaRuleset rules)
		{
			if (DisplayLevel() == 20)
				return 1f;

			MetaCardRule cardRule = rules.GetCardRule(CardId);

			int numberToLevelUp = rules.CardLevelCounts[cardRule.Rarity][DisplayLevel() + 1];

			// Multiplying by 1f makes this a float division; integer division would give 0 for any
			// partial progress.
			return Quantity / (numberToLevelUp * 1f);
		}

		/// <summary>
		/// Shows progress as "30/50" style text, or at the cap the localized MaxedOut text followed
		/// by the held quantity in parentheses.
		/// </summary>
		public string ProgressBarDisplayText(MetaRuleset rules)
		{
			if (DisplayLevel() == 20)
				return I2.Loc.ScriptLocalization.Get("MaxedOut") + " (" + Quantity + ")";

			MetaCardRule cardRule = rules.GetCardRule(CardId);

			int numberToLevelUp = rules.CardLevelCounts[cardRule.Rarity][DisplayLevel() + 1];

			return Quantity + "/" + numberToLevelUp;
		}

		/// <summary>
		/// Strips trailing '0' characters and then one trailing '.', so "2.50" becomes "2.5" and
		/// "2.00" becomes "2". Callers pass fixed-decimal text, since a whole number such as "100"
		/// would lose its zeros too. Empty or null input is returned unchanged.
		/// </summary>
		private static string TruncateZeros(string myNumber)
		{
			while (!string.IsNullOrEmpty(myNumber) && myNumber[myNumber.Length - 1] == '0')
			{
				myNumber = myNumber.Remove(myNumber.Length - 1);
			}
			if (!string.IsNullOrEmpty(myNumber) && myNumber[myNumber.Length - 1] == '.')
			{
				myNumber = myNumber.Remove(myNumber.Length - 1);
			}
			return myNumber;
		}

		/// <summary>
		/// Returns a list of cards released after the given time, ordered chronologically
		/// </summary>
		public static List<CardId> GetUpcomingCards(MetaRuleset ruleset, DateTime utcTime, CardType cardType = CardType.Any)
		{
			List<CardId> cards = new List<CardId>();

			// GetRange copies the list, so sorting leaves ruleset.Cards in its original order.
			var sortedCards = ruleset.Cards.GetRange(0, ruleset.Cards.Count);
			// List.Sort is not stable, so cards that share a release date may come out in either
			// order.
			sortedCards.Sort((a, b) => a.ReleaseDate.CompareTo(b.ReleaseDate));

			foreach(var card in sortedCards)
			{
				// CardType.Any turns off the type filter.
				if (cardType != CardType.Any && card.CardType != cardType)
					continue;

				// The comparison is strict, so a card released exactly at utcTime is not included.
				if (card.ReleaseDate > utcTime)
					cards.Add(card.CardId);
			}

			return cards;
		}
	}
}
