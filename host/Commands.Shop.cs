// The start: commands of the tier screen and chest info (15), the shop's bundles (16) and the
// smaller buttons of the options screen, the offer card, the news popup and the not-enough-gems
// popup. Each presses what the game's own screen offers and prints what it then shows.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Siege.Host
{
    public partial class Commands
    {
        static void RegisterShop(Commands c)
        {
            // the tier screen (the battle page's tier button) and the chest info presses
            c.Add("tiers", "", "opens the tier screen (MainMenuUI.ShowTierUI) and shows its rows", a =>
            {
                // ShowTierUI is called only when the tier screen is not already displayed, so the
                // command can be repeated with the screen open and still just prints its rows.
                if (!RequireMenu().tierUI.disabler.IsDisplayed) RequireMenu().ShowTierUI();
                c.PrintTiers();
            });
            c.Add("tierchest", "<tier> [battle|battleinfo]", "presses a prestige tier's chest, its battle chest or the battle chest's info button on the tier screen", a =>
            {
                // TierRow fails unless the tier screen is open and the row is a prestige tier, so
                // none of the presses below can reach a row without chests.
                TierEntryUI row = TierRow(IntArg(a, 0, "tierchest <tier> [battle|battleinfo]"));
                // With no second word the press is the prestige chest; the word is lowercased, so
                // "Battle" and "battle" match alike.
                string press = a.Length > 1 ? a[1].ToLowerInvariant() : "chest";
                if (press == "chest") row.OnChestPress();
                else if (press == "battle") row.OnBattleChestPress();
                else if (press == "battleinfo")
                {
                    // The battle chest's info shows the tier screen's own info panel rather than
                    // the unlock popup, so this branch prints that panel and returns before
                    // PrintChestInfo.
                    row.OnBattleChestInfoPress();
                    // The slider value is formatted with the invariant culture, so a rate of a
                    // quarter prints as 0.25 on every locale.
                    c.Print("battle chest info: " + (RequireMenu().tierUI.prestigeBattleChestInfo.IsDisplayed ? "shown, drop rate " + row.dropRateSlider.value.ToString(CultureInfo.InvariantCulture) : "not shown"));
                    return;
                }
                else throw new CommandError("usage: tierchest <tier> [battle|battleinfo]");
                // PrintChestInfo prints nothing when the press left the unlock popup closed.
                c.PrintChestInfo();
            });
            c.Add("championinfo", "<current|next>", "taps the champion chest and presses the info button of its current or next chest", a =>
            {
                string which = Arg(a, 0, "championinfo <current|next>").ToLowerInvariant();
                // The word is checked before anything is tapped, so a wrong word presses no
                // button.
                if (which != "current" && which != "next") throw new CommandError("usage: championinfo <current|next>");
                BattleScreenUI battle = RequireMenu().battleScreen;
                // The chest is tapped only when its popup is closed, then checked again: if one
                // tap did not open it, the command stops with an error.
                if (!battle.championChestUI.disabler.IsDisplayed) battle.OpenChampionChestButtonClick();
                if (!battle.championChestUI.disabler.IsDisplayed) throw new CommandError("the champion chest is not ready: its popup does not open");
                // Only the next chest needs its container checked; the current chest's info is
                // pressed as is.
                if (which == "current") battle.championChestUI.OnCurrentChestInfoPress();
                else if (!battle.championChestUI.nextChestContainer.gameObject.activeSelf) throw new CommandError("the champion chest is the top one: no next chest shows");
                else battle.championChestUI.OnNextChestInfoPress();
                c.PrintChestInfo();
            });

            // the shop's bundles
            c.Add("buybundle", "", "taps the shop's card bundle (slot 3) and presses its buy button (paid with gems)", a =>
            {
                ShopUI shop = RequireMenu().Shop;
                // Slot 3 is the bundle's card. The three checks go from shown, to face up, to
                // still for sale, and each failure gets its own message.
                if (!shop.cardButtons[3].gameObject.activeSelf) throw new CommandError("the shop shows no card bundle");
                if (!shop.cardButtons[3].interactable) throw new CommandError("the shop's cards are face down or turning");
                if (!shop.cardButtons[3].enabled) throw new CommandError("the bundle is sold out: its card takes no taps");
                // PopupCard picks slot 3 first, so PurchaseSlot buys that card.
                shop.PopupCard(3);
                shop.PurchaseSlot();
            });
            c.Add("buytierbundle", "", "presses the buy button of the shop's tier bundle offer: the purchase goes to the store", a =>
            {
                ShopUI shop = RequireMenu().Shop;
                // The offer must be shown before its button is pressed.
                if (!shop.tierBundleContainer.activeSelf) throw new CommandError("the shop shows no tier bundle offer");
                shop.OnTierBundlePurchasePress();
            });

            // the smaller buttons
            c.Add("optionsbutton", "<credits|privacy|terms|support>", "opens the options screen and presses its credits, privacy policy, terms or support button", a =>
            {
                string button = Arg(a, 0, "optionsbutton <credits|privacy|terms|support>").ToLowerInvariant();
                // The word is checked before Options() is called, so a wrong word does nothing to
                // the screens.
                if (!new[] { "credits", "privacy", "terms", "support" }.Contains(button)) throw new CommandError("usage: optionsbutton <credits|privacy|terms|support>");
                OptionsUI options = Options();
                if (button == "credits")
                {
                    options.OnCreditsPress();
                    // Only the credits press prints a result, read from the credits screen's
                    // disabler right after the press.
                    c.Print("credits: " + (RequireMenu().creditsUI.disabler.IsDisplayed ? "rolling" : "not shown"));
                }
                else if (button == "privacy") options.OnPrivacyPolicyPress();
                else if (button == "terms") options.OnTermsConditionsPress();
                else options.SupportClick();
            });
            c.Add("offerlink", "", "presses the link button of the shop's special offer card", a =>
            {
                SpecialOfferUI card = OfferCard();
                // The link button's own object being active is the test that the card offers a
                // link.
                if (!card.specialOfferLinkButton.activeSelf) throw new CommandError("the offer card shows no link button");
                card.OnLinkPress();
            });
            c.Add("newsclan", "<item>", "presses the clan button of an item of the open news popup (a clan invite's clan, a join request's sender)", a =>
            {
                NewsUI news = RequireMenu().battleScreen.newsUI;
                // The popup must already be open; this command does not open it.
                if (!news.disabler.IsDisplayed) throw new CommandError("the news popup is not open (news, inbox)");
                // The inbox's items are used when the inbox scroll is active, otherwise the news
                // items, so the item numbers follow whichever list the popup shows.
                List<NewsItem> items = Items(news.inboxScroll.gameObject.activeSelf ? news.inboxContentContainer : news.newsContentContainer);
                int item = IntArg(a, 0, "newsclan <item>");
                // Items are counted from 1: with 3 items, 4 fails with "1..3", and an empty list
                // fails for any number with "1..0".
                if (item < 1 || item > items.Count) throw new CommandError("the popup shows items 1.." + items.Count);
                // An item's clan button is there only when its disabler object is active.
                if (!items[item - 1].ClanInfoButtonDisabler.activeSelf) throw new CommandError("that item has no clan button");
                items[item - 1].DoClanInfoButton();
            });
            c.Add("visitstore", "", "presses the visit-store button of the not-enough-gems popup (the shop's gem packs)", a =>
            {
                // RequireMenu runs before the popup's static instance is read, and again after the
                // press to read the page the menu ends on.
                RequireMenu();
                if (NotEnoughGemsPopup.instance == null || !NotEnoughGemsPopup.instance.disabler.IsDisplayed) throw new CommandError("the not-enough-gems popup is not open");
                NotEnoughGemsPopup.instance.VisitStoreButtonclick();
                // The page name comes from Pages, indexed by the menu's currentTierPage.
                c.Print("menu page: " + Pages[RequireMenu().currentTierPage]);
            });
        }

        /// <summary>A row of the open tier screen (listed from the top tier down), or a CommandError.</summary>
        static TierEntryUI TierRow(int tier)
        {
            TierUI screen = RequireMenu().tierUI;
            if (!screen.disabler.IsDisplayed) throw new CommandError("the tier screen is not open (tiers)");
            // Passing true takes inactive rows too, so the count matches every row the list holds.
            List<TierEntryUI> rows = screen.tierEntryContainer.GetComponentsInChildren<TierEntryUI>(true).ToList();
            if (tier < 1 || tier > rows.Count) throw new CommandError("the tier screen shows tiers 1.." + rows.Count);
            // Rows are listed from the top tier down, so tier 1 is the last row: with 20 rows,
            // tier 1 is rows[19] and tier 20 is rows[0].
            TierEntryUI row = rows[rows.Count - tier];
            // Only rows with the prestige chest background count as chest rows.
            if (!row.prestigeChestRewardBackground.activeSelf) throw new CommandError("tier " + tier + " shows no chests (only the prestige tiers do)");
            return row;
        }

        void PrintTiers()
        {
            TierUI screen = RequireMenu().tierUI;
            int playerTier = RequirePlayer().player.PlayerProgress.Tier;
            // The row count seeds a countdown, since the first row listed is the highest tier.
            int rows = screen.tierEntryContainer.GetComponentsInChildren<TierEntryUI>(true).Length;
            // the rows and markers in the list's order (GetComponent would give a blank row a marker)
            foreach (MonoBehaviour part in screen.tierEntryContainer.GetComponentsInChildren<MonoBehaviour>(true).Where(x => x is TierEntryUI || x is SeasonResetMarkerUI))
            {
                TierEntryUI row = part as TierEntryUI;
                // A season reset marker prints its victory points and does not use up a tier
                // number.
                if (row == null)
                {
                    Print("  season reset to " + ((SeasonResetMarkerUI)part).vpLabel.text + " victory points");
                    continue;
                }
                // The post-decrement gives the first row the full count: with 20 rows the rows
                // print as 20, 19, and so on down to 1.
                int tier = rows--;
                // Cards the row marks as coming soon are flagged after their id; a row with no
                // cards prints no cards part.
                string cards = row.cards.Count == 0 ? "" : ", cards " + string.Join(" ", row.cards.Select(x => x.cardId + (row.comingSoonCards.Contains(x) ? " (coming soon)" : "")));
                string chests = row.prestigeChestRewardBackground.activeSelf ? ", prestige chest and battle chest (tierchest " + tier + ")" : "";
                // The player's Tier is compared with tier - 1: with a Tier of 4, row 5 is marked
                // yours, rows 6 and up locked, and rows 1 to 4 get no mark.
                Print(string.Format("tier {0}{1}: {2} victory points{3}{4}", tier, tier - 1 == playerTier ? " (yours)" : tier - 1 > playerTier ? " (locked)" : "", row.requiredVictoryPoints.text, cards, chests));
            }
        }

        /// <summary>The unlock popup as a chest's info press shows it: the chest and what it can give.</summary>
        void PrintChestInfo()
        {
            UnlockChestPopup popup = RequireMenu().unlockChestPopup;
            // When the popup is not displayed the method prints nothing, so callers can call it
            // after any press.
            if (!popup.myCanvas.IsDisplayed) return;
            // Each rarity's guaranteed count is listed only when its container is shown; with none
            // shown the "at least" part is left out.
            List<string> least = new List<string>();
            if (popup.uncommonContainer.activeSelf) least.Add(popup.uncommonCountText.text + " uncommon");
            if (popup.rareContainer.activeSelf) least.Add(popup.rareCountText.text + " rare");
            if (popup.titanContainer.activeSelf) least.Add(popup.titanCountText.text + " titan");
            if (popup.heroicContainer.activeSelf) least.Add(popup.heroicCountText.text + " heroic");
            // The gems value is printed as "none" when the gems text's parent is hidden, and the
            // bonus cards print as id and quantity only when their area is shown.
            Print(string.Format("chest info: {0} ({1})  gold {2}  gems {3}  cards {4}{5}{6}", popup.nameText.text, popup.tierText.text, popup.goldText.text,
                popup.gemsText.transform.parent.gameObject.activeSelf ? popup.gemsText.text : "none", popup.cardsText.text, least.Count == 0 ? "" : ", at least " + string.Join(", ", least),
                popup.bonusCardArea.activeSelf ? ", bonus cards " + string.Join(", ", popup.bonusCardDisplays.Select(x => x.cardId + " x" + x.quantityText.text)) : ""));
        }
    }
}
