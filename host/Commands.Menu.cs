// The start: commands of the menu jobs (12 decks, 13 kingdom, 14 card level-up, 15 chests, 16 shop,
// 17 clans, 18 clan chat and donations, 19 news and inbox, 20 leaderboards, 21 profiles, 23 account
// linking, 24 achievements, notifications, rating, attribution, push token). Each presses what the
// game's own screen offers and calls what that button calls; the server's answer is applied by the
// game. What the player then sees is printed: each change the server's player copy brings, and each
// popup or floating text the screens put up.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using com.adjust.sdk;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TiltingPoint;
using TMPro;
using UnityEngine;

namespace Siege.Host
{
    public partial class Commands
    {
        /// <summary>The commands whose Output the screen watcher prints to (the latest made).</summary>
        static Commands watching;
        /// <summary>
        /// Set once the per-frame and reset handlers are added. A later RegisterMenu call for
        /// another Commands object then only moves watching and never hooks the handlers a second
        /// time.
        /// </summary>
        static bool watcherHooked;

        /// <summary>
        /// Registers the menu commands and points the shared screen watcher at c, the most recently
        /// registered Commands object.
        /// </summary>
        static void RegisterMenu(Commands c)
        {
            watching = c;
            if (!watcherHooked)
            {
                watcherHooked = true;
                // Runs on each EngineLoop update. A NullReferenceException from a screen not yet
                // built, or already torn down, is dropped, and that frame prints nothing further.
                EngineLoop.Updating += dt =>
                {
                    // the watcher only reads the screens; one not built (or torn down) shows nothing
                    try { if (watching != null) watching.WatchScreens(); }
                    catch (NullReferenceException) { }
                };
                // On reset, the watched object drops everything it remembered, so the next game
                // prints against a fresh baseline.
                EngineLoop.Resetting += () => { if (watching != null) watching.ForgetScreens(); };
            }

            // decks (the deck page: its card tabs, the deck buttons; a profile's copy button)
            c.Add("deck", "", "shows the current deck and the cards owned", a => c.PrintDeck());
            c.Add("swap", "<card> <slot>", "puts an owned card into a slot of the current deck (the card's Use button, then the deck slot)", a =>
            {
                DeckBuildingUI deck = RequireMenu().deckBuilder;
                CardId card = OwnedCard(a, "swap <card> <slot>");
                int slot = IntArg(a, 1, "swap <card> <slot>");
                MetaCardRule rule = RequireGame().MetaRuleset.GetCardRule(card);
                // A Troop card goes to the warrior tab; any other card type, and a card the
                // ruleset has no rule for, goes to the spell tab.
                DeckBuildingCardTabUI tab = rule != null && rule.CardType == CardType.Troop ? (DeckBuildingCardTabUI)deck.warriorTabUI : deck.spellTabUI;
                // The slot must be an existing child of that tab's deck row: with four children
                // the valid slots are 0..3, and the error message states that range.
                if (slot < 0 || slot >= tab.deckContainer.childCount) throw new CommandError("the deck has slots 0.." + (tab.deckContainer.childCount - 1) + " for " + (tab == deck.spellTabUI ? "spells" : "troops"));
                // The Use press selects the card first; only then does the deck slot press place
                // it, so these two calls must stay in this order.
                tab.OnUseButtonPress(card);
                deck.OnDeckPress(tab.deckContainer.GetChild(slot).GetComponent<DeckBuildingCardUI>(), slot);
            });
            // The command is 1-based and SelectDeck is 0-based, so "switchdeck 2" selects index 1.
            c.Add("switchdeck", "<1|2|3>", "selects a deck with the deck page's deck buttons", a => RequireMenu().deckBuilder.SelectDeck(IntArg(a, 0, "switchdeck <1|2|3>") - 1));
            c.Add("copydeck", "<1|2|3>", "copies the open profile's deck into one of your decks (the profile's copy button, then the deck)", a =>
            {
                PlayerProfileUI profile = RequireMenu().playerProfileUI;
                if (!profile.disabler.IsDisplayed) throw new CommandError("no profile is open (profile <player>)");
                int deckIndex = IntArg(a, 0, "copydeck <1|2|3>") - 1;
                // Copy selection is turned on first. The deck is pressed only if that brings up
                // the copy popup; otherwise the command ends without a message.
                profile.EnableCopySelection();
                if (profile.DeckCopyPopup.activeSelf) profile.OnDeckCopyPress(deckIndex);
            });

            // kingdom (the battle page's kingdom arrows)
            c.Add("kingdom", "<next|prev>", "changes the kingdom with the battle page's arrows", a =>
            {
                string way = Arg(a, 0, "kingdom <next|prev>").ToLowerInvariant();
                if (way != "next" && way != "prev") throw new CommandError("usage: kingdom <next|prev>");
                RequireMenu().battleScreen.ChangeKingdom(way == "next");
            });

            // card level-up (the card's info panel and its upgrade button)
            c.Add("card", "<card>", "opens an owned card's info panel, as a deck card's info button does", a =>
            {
                CardId card = OwnedCard(a, "card <card>");
                // The spell tab's info opener is used for every card, troops included.
                RequireMenu().deckBuilder.spellTabUI.OpenCardInfoWithId(card);
                c.PrintCardPanel();
            });
            c.Add("upgrade", "<card>", "opens the card's info panel and presses its upgrade button", a =>
            {
                CardId card = OwnedCard(a, "upgrade <card>");
                MainMenuUI menu = RequireMenu();
                menu.deckBuilder.spellTabUI.OpenCardInfoWithId(card);
                c.PrintCardPanel();
                InfoPanelUI panel = menu.infoPanel;
                // The button counts as usable only when it is both active and enabled; otherwise a
                // line is printed and UpgradeCard is never called.
                if (!panel.upgradeButton.gameObject.activeSelf || !panel.upgradeButton.enabled)
                {
                    c.Print("the upgrade button is greyed out: it does nothing");
                    return;
                }
                panel.UpgradeCard();
            });
            c.Add("usegems", "", "presses the use-gems button of the buy-gold-with-gems popup", a =>
            {
                // Called only for its check that the main menu exists.
                RequireMenu();
                if (!PurchaseCoinsForGemsPopup.instance.disabler.IsDisplayed) throw new CommandError("the buy-gold-with-gems popup is not open");
                PurchaseCoinsForGemsPopup.instance.UseGemsButtonClick();
            });

            // chests (the battle page's chest slots, the unlock popup, the free and champion chests)
            c.Add("chests", "", "shows the chest slots, the free chests and the champion chest", a => c.PrintChests());
            c.Add("chest", "<slot>", "taps a chest slot: an unlocked chest opens, else the unlock popup shows", a =>
            {
                int slot = IntArg(a, 0, "chest <slot>");
                // Only the four chest slots 0..3 are accepted; 4 or -1 is refused before the
                // battle page is touched.
                if (slot < 0 || slot > 3) throw new CommandError("the chest slots are 0..3");
                RequireMenu().battleScreen.StartOpenChest(slot);
            });
            c.Add("unlock", "", "presses the unlock popup's start-unlocking button", a =>
            {
                UnlockChestPopup popup = UnlockPopup();
                // A hidden start button means the popup offers no start, so the command refuses
                // instead of calling StartOpenClick.
                if (!popup.unlockButton.activeSelf) throw new CommandError("the popup shows no start-unlocking button (another chest is unlocking)");
                popup.StartOpenClick();
            });
            c.Add("opennow", "", "presses the unlock popup's open-now-for-gems button", a => UnlockPopup().OpenWithGemsClick());
            c.Add("freechest", "", "taps the free chest", a => RequireMenu().battleScreen.OpenFreeChestButtonClick());
            c.Add("champion", "", "taps the champion chest and presses its open-now button", a =>
            {
                BattleScreenUI battle = RequireMenu().battleScreen;
                // The tap runs first. The open-now button is pressed only if that tap left the
                // champion chest screen displayed.
                battle.OpenChampionChestButtonClick();
                if (!battle.championChestUI.disabler.IsDisplayed)
                {
                    c.Print("the champion chest is not ready: nothing opens");
                    return;
                }
                battle.championChestUI.OnOpenNowPress();
            });

            // collect only sets the flag. WatchScreens then taps the open reward popup once per
            // frame until none is left.
            c.Add("collect", "", "taps through the open reward popup (chest, card level-up, player level-up) until it closes", a =>
            {
                if (RewardPopup(RequireMenu()) == null) throw new CommandError("no reward popup is open");
                // A chest that is waiting for a draft pick is refused, since taps do not move it
                // on.
                if (DraftText(RequireMenu().chestPopupUI) != null) throw new CommandError("the chest waits for a draft pick (draft <choice>)");
                c.collecting = true;
            });

            // shop
            c.Add("shop", "", "shows the shop: card deals, gold, gems and chests with their prices", a => c.PrintShop());
            c.Add("buycard", "<slot> [all]", "taps a card deal and presses buy (or buy all)", a =>
            {
                ShopUI shop = RequireMenu().Shop;
                int slot = IntArg(a, 0, "buycard <slot> [all]");
                // Deals are bounded by the player's store slots: with four deal ids the valid
                // slots are 0..3.
                if (slot < 0 || slot >= RequirePlayer().player.StoreContents.slotCardIds.Count) throw new CommandError("the deals are slots 0.." + (RequirePlayer().player.StoreContents.slotCardIds.Count - 1));
                if (!shop.cardButtons[slot].interactable) throw new CommandError("the deal cards are face down or turning");
                if (!shop.shopCards[slot].gameObject.activeSelf) throw new CommandError("the card bundle takes that deal's place: the shop does not show it");
                shop.PopupCard(slot);
                // Only the exact lower-case word "all" as the second argument buys with
                // PurchaseSlotMulti; any other second word buys a single card.
                if (a.Length > 1 && a[1] == "all") shop.PurchaseSlotMulti();
                else shop.PurchaseSlot();
            });
            c.Add("buygold", "<1|2|3>", "taps a gold pack and presses its buy button (paid with gems)", a =>
            {
                ShopUI shop = RequireMenu().Shop;
                // The number is 1-based like the buttons, so "buygold 1" shows gold item 0; the
                // upper bound is the ruleset's gold item count.
                int index = IntArg(a, 0, "buygold <1|2|3>") - 1;
                if (index < 0 || index >= RequireGame().MetaRuleset.StoreRules.GoldItems.Count) throw new CommandError("usage: buygold <1|2|3>");
                shop.ShowPurchaseGold(index);
                shop.purchaseCoinsPopup.PurchaseClick();
            });
            c.Add("buychest", "<n>", "taps a shop chest and presses its buy button (paid with gems)", a =>
            {
                ShopUI shop = RequireMenu().Shop;
                int index = IntArg(a, 0, "buychest <n>") - 1;
                // The error gives the 1-based range, for example "1..3" when the shop has three
                // chest items.
                if (index < 0 || index >= shop.chestUIItems.Length) throw new CommandError("the shop has chests 1.." + shop.chestUIItems.Length);
                shop.OpenChestPopup(index);
                shop.chestPopup.OpenWithGemsClick();
            });
            c.Add("buygems", "<n>", "taps a gem pack: the purchase goes to the store", a =>
            {
                ShopUI shop = RequireMenu().Shop;
                int index = IntArg(a, 0, "buygems <n>") - 1;
                if (index < 0 || index >= RequireGame().MetaRuleset.StoreRules.GemItems.Count) throw new CommandError("the shop has gem packs 1.." + RequireGame().MetaRuleset.StoreRules.GemItems.Count);
                shop.PurchaseGems(index);
            });
            c.Add("buyoffer", "", "presses the buy button of the shop's special offer card (gold, gems or free: PurchaseOfferWebRequest; real money: the store)", a =>
            {
                // OfferCard validates before the swipe, so when no offer is showing the menu does
                // not move.
                SpecialOfferUI card = OfferCard();
                MainMenuUI menu = RequireMenu();
                // The menu is swiped to the shop page first, and only then is the offer's button
                // pressed.
                Swipe(menu, () => menu.ScrollToShopPage());
                card.OnSpecialOfferButtonPress();
            });
            c.Add("refreshdeals", "", "presses the shop's refresh-deals button", a => RequireMenu().Shop.RefreshDeals());
            c.Add("megaoffer", "<offer code>", "takes up a mega offer, as the in-app message's MEGA action does", a =>
            {
                RequireMenu();
                // Builds the one-entry action map an in-app message would pass, with MEGA mapped
                // to the offer code, plus an empty second argument.
                RequireGame().InAppMessageAction(new Dictionary<string, string> { { "MEGA", Arg(a, 0, "megaoffer <offer code>") } }, string.Empty);
            });

            // clans (the clan page: browser, clan info, creation form)
            c.Add("clans", "", "presses the clan browser's search button with an empty box (the default search)", a =>
            {
                ClanUI clan = Clans();
                // The box is emptied first, so text from an earlier search does not carry into the
                // default search.
                clan.clanBrowser.clanSearchInput.text = string.Empty;
                clan.clanBrowser.OnSearchPress();
            });
            c.Add("searchclans", "<text>", "types in the clan browser's search box and presses search", a =>
            {
                ClanUI clan = Clans();
                clan.clanBrowser.clanSearchInput.text = string.Join(" ", a);
                clan.clanBrowser.OnSearchPress();
            });
            c.Add("claninfo", "[row]", "taps a clan row of the browser (no row: your own clan) and shows its info", a =>
            {
                ClanUI clan = Clans();
                // With no row given, the player's own clan is requested by its id, and the clan
                // screen shows the answer once the request's callback runs.
                if (a.Length == 0)
                {
                    PlayerModelCoordinator pmc = RequirePlayer();
                    if (string.IsNullOrEmpty(pmc.player.ClanID)) throw new CommandError("you are in no clan; give a row of the browser");
                    new ClanInfoWebRequest().Send(pmc.player.ClanID, payload => pmc.mainMenu.clanScreen.ShowClanInfo(payload));
                    return;
                }
                List<ClanEntryUI> rows = Rows<ClanEntryUI>(clan.clanBrowser.content);
                int row = IntArg(a, 0, "claninfo [row]");
                // Rows are counted from 1 at the top of the browser, the same numbering
                // BrowserText prints.
                if (row < 1 || row > rows.Count) throw new CommandError("the browser shows rows 1.." + rows.Count);
                rows[row - 1].OnClick();
            });
            c.Add("joinclan", "", "presses the open clan info's join (or apply) button", a =>
            {
                ClanInfoUI info = Clans().clanInfo;
                if (!info.gameObject.activeSelf) throw new CommandError("no clan info is open (claninfo <row>)");
                if (!string.IsNullOrEmpty(RequirePlayer().player.ClanID)) throw new CommandError("you are in a clan: its info shows a leave button");
                // joinclan and leaveclan press the same button; the membership checks just above
                // decide which of the two is allowed.
                info.OnClanJoinLeavePress();
            });
            c.Add("leaveclan", "", "presses the open clan info's leave button (then press Yes)", a =>
            {
                ClanInfoUI info = Clans().clanInfo;
                if (!info.gameObject.activeSelf) throw new CommandError("no clan info is open (claninfo)");
                if (string.IsNullOrEmpty(RequirePlayer().player.ClanID)) throw new CommandError("you are in no clan: the info shows a join button");
                info.OnClanJoinLeavePress();
            });
            c.Add("createclan", "[name]", "opens the browser's create tab, types the clan name (may be empty) and presses create", a =>
            {
                ClanUI clan = Clans();
                // A player who is already in a clan is refused before the create tab is pressed.
                if (!string.IsNullOrEmpty(RequirePlayer().player.ClanID)) throw new CommandError("you are in a clan: the browser shows no create tab");
                clan.clanBrowser.OnCreateTabPress();
                // No words give an empty name box, and CreateClan is still pressed.
                clan.clanCreation.clanNameInput.text = string.Join(" ", a);
                clan.clanCreation.CreateClan();
            });
            c.Add("press", "<button text>", "presses a button of the open info popup by its text (e.g. Yes, No, Ok)", a =>
            {
                InfoPopupUI popup = InfoPopupUI.instance;
                if (popup == null || !popup.disabler.IsDisplayed) throw new CommandError("no info popup is open");
                string text = string.Join(" ", a);
                // Buttons are tried in the order primary, secondary, tertiary. Only active ones
                // count, matched ignoring case, so "yes" presses a button labelled "Yes".
                if (popup.primaryButton.activeSelf && string.Equals(popup.primaryButtonText.text, text, StringComparison.OrdinalIgnoreCase)) popup.PrimaryButtonClick();
                else if (popup.secondaryButton.activeSelf && string.Equals(popup.secondaryButtonText.text, text, StringComparison.OrdinalIgnoreCase)) popup.SecondaryButtonClick();
                else if (popup.tertiaryButton.activeSelf && string.Equals(popup.tertiaryButtonText.text, text, StringComparison.OrdinalIgnoreCase)) popup.TertiaryButtonClick();
                else throw new CommandError("the popup's buttons are: " + string.Join(", ", new[] { popup.primaryButton, popup.secondaryButton, popup.tertiaryButton }
                    .Zip(new[] { popup.primaryButtonText, popup.secondaryButtonText, popup.tertiaryButtonText }, (b, t) => b.activeSelf ? t.text : null).Where(t => t != null)));
            });

            // clan chat and card donations (the clan hub)
            c.Add("hub", "", "shows the clan hub's feed: chat, activity, donation requests, challenges, replays", a => c.PrintHub());
            c.Add("chat", "<text>", "types in the clan hub's chat box and presses send", a =>
            {
                ClanHubUI hub = Hub();
                hub.messageInputField.text = string.Join(" ", a);
                hub.OnSendMessagePress();
            });
            c.Add("requestcard", "<card>", "presses the hub's request button, picks the card and presses request", a =>
            {
                ClanHubUI hub = Hub();
                // The card may be given by name or by number; whether it can be requested is
                // decided by the panel's own list below.
                CardId card = CardArg(a, 0, "requestcard <card>");
                DonationSelectionUI request = hub.donationSelectionUI;
                // The request panel is opened only when it is not already active, so a second call
                // reuses the open panel.
                if (!request.gameObject.activeSelf) hub.OnRequestDonationPress();
                // Inactive entries are searched as well, matching on cardId.
                DeckBuildingCardUI cardUI = request.cardUIContainer.GetComponentsInChildren<DeckBuildingCardUI>(true).FirstOrDefault(x => x.cardId == card);
                if (cardUI == null)
                {
                    // The panel is closed before the error is thrown, so a failed request does not
                    // leave it open.
                    request.Disable();
                    throw new CommandError("the request panel lists no " + card + " (only owned, non-heroic cards)");
                }
                request.OnCardPress(cardUI);
                if (!request.requestButton.activeSelf)
                {
                    // A hidden request button means no request can be made yet; the countdown text
                    // is printed and the panel closed.
                    c.Print("the request button is hidden: " + request.timeTilNextDonationText.text);
                    request.Disable();
                    return;
                }
                request.OnDonationPress();
            });
            c.Add("donate", "<row>", "presses the donate button of a donation request in the hub's feed", a =>
            {
                // Counts only donation-request rows, top first, which is the order PrintHub's
                // "donation request N" counter follows.
                List<DonationRequestMessageUI> rows = Rows<DonationRequestMessageUI>(Hub().content);
                int row = IntArg(a, 0, "donate <row>");
                if (row < 1 || row > rows.Count) throw new CommandError("the feed shows donation requests 1.." + rows.Count);
                if (!rows[row - 1].donateButton.activeSelf) throw new CommandError("that request is yours: it shows no donate button");
                rows[row - 1].DonatePress();
            });

            // news and inbox (the battle page's news button)
            c.Add("news", "", "opens the news popup (the battle page's news button) on its news tab and shows the items", a =>
            {
                NewsUI news = RequireMenu().battleScreen.newsUI;
                // The popup is opened only if it is not displayed; the tab is switched in both
                // cases.
                if (!news.disabler.IsDisplayed) RequireMenu().battleScreen.ShowNewsUI();
                news.NewsTabClick();
                // WatchScreens prints the list two frames later, once the old entries are gone:
                // the count goes from 2 to 1 on the next frame and the list prints when it reaches
                // 0.
                c.newsPending = 2;
            });
            c.Add("inbox", "", "opens the news popup on its inbox tab and shows the messages", a =>
            {
                NewsUI news = RequireMenu().battleScreen.newsUI;
                if (!news.disabler.IsDisplayed) RequireMenu().battleScreen.ShowNewsUI();
                news.InboxTabClick();
                c.newsPending = 2;
            });
            c.Add("inboxbutton", "<item> [2]", "presses an inbox message's button (2: its second button, e.g. Decline)", a =>
            {
                NewsUI news = RequireMenu().battleScreen.newsUI;
                if (!news.disabler.IsDisplayed) throw new CommandError("the inbox is not open (inbox)");
                List<NewsItem> items = Items(news.inboxContentContainer);
                int item = IntArg(a, 0, "inboxbutton <item> [2]");
                if (item < 1 || item > items.Count) throw new CommandError("the inbox shows items 1.." + items.Count);
                // Only the exact word "2" picks the second button; anything else uses the first.
                bool second = a.Length > 1 && a[1] == "2";
                // The chosen button's disabler object must be active, meaning the button is on
                // show, before it is pressed.
                if (!(second ? items[item - 1].Button2Disabler : items[item - 1].ButtonDisabler).activeSelf) throw new CommandError("that message has no such button");
                if (second) items[item - 1].DoButton2();
                else items[item - 1].DoButton();
            });

            // leaderboards (the battle page's leaderboard button, its tabs and filters)
            c.Add("leaderboard", "[players|clans|lastseason] [global|regional|country]", "opens the leaderboard on a tab and filter", a =>
            {
                BattleScreenUI battle = RequireMenu().battleScreen;
                // With no words, the tab is players and the filter is global.
                LeaderboardView view = LeaderboardView.Player;
                LeaderboardFilter filter = LeaderboardFilter.Global;
                if (a.Length > 0 && !TryView(a[0], out view)) throw new CommandError("usage: leaderboard [players|clans|lastseason] [global|regional|country]");
                // The filter word is parsed as a LeaderboardFilter name, ignoring case.
                if (a.Length > 1 && !Enum.TryParse(a[1], true, out filter)) throw new CommandError("usage: leaderboard [players|clans|lastseason] [global|regional|country]");
                if (!battle.leaderboardUI.disabler.IsDisplayed) battle.OpenLeaderboard();
                battle.leaderboardUI.SetNowViewing((int)view);
                // The tab and filter are passed to the leaderboard as their enum numbers.
                battle.leaderboardUI.SetFilter((int)filter);
                // the new tab's rows print even when they read as the last ones did
                c.shown.Remove("leaderboard");
            });

            // profiles (the battle page's own profile; a leaderboard row or a player id)
            c.Add("profile", "[rank|player id]", "opens your profile, or a leaderboard row's (by rank) or a player's public profile", a =>
            {
                BattleScreenUI battle = RequireMenu().battleScreen;
                if (a.Length == 0)
                {
                    battle.OpenMyProfile();
                    return;
                }
                int rank;
                LeaderboardEntryUI row = null;
                // A whole number is taken as a rank; any other text goes to ViewProfile as a
                // player id.
                if (int.TryParse(a[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out rank))
                {
                    // Rank 1 with a public profile id is shown in the first-place area above the
                    // list rather than as a row, so it opens through ShowFirstPlaceInfo.
                    if (rank == 1 && !string.IsNullOrEmpty(battle.leaderboardUI.FirstPublicProfileID))
                    {
                        battle.leaderboardUI.ShowFirstPlaceInfo();
                        return;
                    }
                    // Matches the row whose rank text equals the number, so only ranks present in
                    // the list on screen can be opened.
                    row = Rows<LeaderboardEntryUI>(battle.leaderboardUI.smartLeaderboardList.scrollRect.content).FirstOrDefault(r => r.rankDisplay.text == rank.ToString(CultureInfo.InvariantCulture));
                    if (row == null) throw new CommandError("the leaderboard shows no rank " + rank + " (leaderboard)");
                    row.OnClick();
                    return;
                }
                battle.ViewProfile(a[0]);
            });

            c.Add("invite", "", "presses the open profile's invite-to-clan button", a =>
            {
                PlayerProfileUI profile = RequireMenu().playerProfileUI;
                if (!profile.disabler.IsDisplayed) throw new CommandError("no profile is open (profile <player>)");
                // A profile that shows no invite button is refused before OnInvitePress.
                if (!profile.inviteButton.activeSelf) throw new CommandError("the profile shows no invite button");
                profile.OnInvitePress();
            });

            // account linking (the options screen's device link, Facebook and Google Play buttons)
            c.Add("linkcode", "", "opens the options' device link and presses this-is-my-old-device (the server gives a code)", a =>
            {
                OptionsUI options = Options();
                // The device link options are shown first, then the old-device choice is pressed;
                // the code it brings up is printed by the watcher.
                options.ShowDeviceLinkOptions();
                options.OldDeviceClick();
            });
            c.Add("link", "<code>", "opens the options' device link, presses this-is-my-new-device, types the code and presses link", a =>
            {
                OptionsUI options = Options();
                options.ShowDeviceLinkOptions();
                // The steps follow the screen in order: open device link, choose new device, type
                // the code, press link.
                options.NewDeviceClick();
                options.deviceLinkInput.text = Arg(a, 0, "link <code>");
                options.EnterDeviceLinkString();
            });
            c.Add("facebook", "", "presses the options' Facebook button", a => Options().FacebookClick());
            c.Add("googleplay", "", "opens the Google Play panel and presses its sign-in button", a =>
            {
                // ShowAchievements opens the Google Play panel, which holds the sign-in button.
                RequireMenu().battleScreen.ShowAchievements();
                GPGSUI.instance.OnGPGButtonPress();
            });

            // achievements, rating prompt, attribution, push token
            c.Add("achievements", "", "opens the Google Play panel and presses its achievements button", a =>
            {
                RequireMenu().battleScreen.ShowAchievements();
                // A greyed-out button is reported instead of being pressed.
                if (!GPGSUI.instance.GPGSAchievementsButton.interactable) c.Print("the achievements button is greyed out: not signed in to Google Play");
                else GPGSUI.instance.OnGPAchievementsButtonClick();
            });
            c.Add("attribution", "<network> [campaign]", "Adjust reports the install's attribution (the game sends it on its next frame)", a =>
            {
                RequirePlayer();
                // The tracker name is fixed to "host", and the campaign is null when only a
                // network is given.
                TiltingPointSDK.RaiseAttributionChanged(new AdjustAttribution { network = Arg(a, 0, "attribution <network> [campaign]"), campaign = a.Length > 1 ? a[1] : null, trackerName = "host" });
            });
            c.Add("pushtoken", "<token>", "the push service registers the device under a token (the game sends it on its next frame)", a =>
            {
                RequirePlayer();
                TiltingPointSDK.ReceivePushToken(Arg(a, 0, "pushtoken <token>"));
            });
        }

        #region Arguments

        /// <summary>A card by its name (CardId) or number.</summary>
        static CardId CardArg(string[] args, int index, string usage)
        {
            string text = Arg(args, index, usage);
            CardId card;
            int number;
            // A number is tried first and cast without a range check, so "3" becomes CardId 3
            // whatever that value is. Only then is a name matched, ignoring case.
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) return (CardId)number;
            if (Enum.TryParse(text, true, out card)) return card;
            throw new CommandError("no card named " + text);
        }

        static CardId OwnedCard(string[] args, string usage)
        {
            // Always reads the first argument as the card, and refuses any card the player does
            // not have.
            CardId card = CardArg(args, 0, usage);
            if (!RequirePlayer().player.HasCard(card)) throw new CommandError("you have no " + card + " card, so the deck page offers no button for it");
            return card;
        }

        /// <summary>The clan page, swiped to as the footer's clan button does; refused while it shows its lock.</summary>
        static ClanUI Clans()
        {
            MainMenuUI menu = RequireMenu();
            // Swipes only when the current page is not TierPage.Browse, so clan commands run while
            // on the page do not swipe again.
            if (menu.currentTierPage != (int)MainMenuUI.TierPage.Browse) Swipe(menu, menu.ScrollToClanPage);
            // The error passes on the lock's own label text.
            if (menu.clanScreen.lockedScreen.gameObject.activeSelf) throw new CommandError("the clan page is locked: " + menu.clanScreen.lockedScreen.label.text);
            return menu.clanScreen;
        }

        /// <summary>The shop's special offer card on show, or a CommandError.</summary>
        static SpecialOfferUI OfferCard()
        {
            SpecialOfferUI card = RequireMenu().Shop.specialOfferCarouselA.currentDisplayedOffer;
            // Refused when the player's offer state has nothing for the shown card's track, or
            // when the card itself is hidden.
            if (RequirePlayer().player.OfferState.GetCurrentOffer(card.trackId) == null || !card.gameObject.activeSelf) throw new CommandError("the shop shows no special offer");
            return card;
        }

        static ClanHubUI Hub()
        {
            ClanUI clan = Clans();
            if (!clan.clanHub.gameObject.activeSelf) throw new CommandError("the clan hub is not open (you are in no clan)");
            return clan.clanHub;
        }

        /// <summary>The list's rows on screen, top first.</summary>
        static List<T> Rows<T>(RectTransform content) where T : Component
        {
            // Inactive rows are left out. Sorting by anchored y, highest first, puts the top row
            // first: rows at y -40 and -140 come out in that order.
            return content.GetComponentsInChildren<T>(false).OrderByDescending(r => ((RectTransform)r.transform).anchoredPosition.y).ToList();
        }

        static bool TryView(string text, out LeaderboardView view)
        {
            // Only these exact lower-case words are accepted. Anything else becomes -1, which the
            // check below turns into false.
            view = text == "players" ? LeaderboardView.Player : text == "clans" ? LeaderboardView.Clans : text == "lastseason" ? LeaderboardView.LastSeason : (LeaderboardView)(-1);
            return (int)view >= 0;
        }

        /// <summary>The reward popup on screen, if any: the chest popup, the card level-up or the player level-up.</summary>
        static string RewardPopup(MainMenuUI menu)
        {
            // Checked in this order, so when the chest popup and a level-up are both open, "chest"
            // is reported and tapped first.
            if (menu.chestPopupUI.disabler.IsDisplayed) return "chest";
            if (menu.cardLeveUpUI.disabler.IsDisplayed) return "card level-up";
            if (menu.levelUpUI.disabler.IsDisplayed) return "level-up";
            return null;
        }

        static UnlockChestPopup UnlockPopup()
        {
            UnlockChestPopup popup = RequireMenu().unlockChestPopup;
            // The popup counts as open by its canvas.
            if (!popup.myCanvas.IsDisplayed) throw new CommandError("the unlock popup is not open (chest <slot>)");
            return popup;
        }

        #endregion

        #region What the screens show

        void PrintDeck()
        {
            Player p = RequirePlayer().player;
            for (int i = 0; i < p.Decks.Count; i++)
            {
                Deck d = p.Decks[i];
                // The current deck is marked with "* " and the others get two spaces; decks are
                // numbered from 1.
                Print(string.Format(CultureInfo.InvariantCulture, "{0}deck {1}: troops {2} | spells {3}", i == p.CurrentDeck ? "* " : "  ", i + 1,
                    string.Join(" ", d.TroopCards.Select(x => x.ToString())), string.Join(" ", d.SpellCards.Select(x => x.ToString()))));
            }
            Print("cards: " + string.Join(", ", p.PlayerProgress.Cards.Select(x => string.Format(CultureInfo.InvariantCulture, "{0} L{1} x{2}", x.CardId, x.DisplayLevel(), x.Quantity))));
        }

        void PrintCardPanel()
        {
            InfoPanelUI panel = RequireMenu().infoPanel;
            // Reads the texts the panel shows, not the rules behind them.
            Print(string.Format("card info: {0}  progress {1}  upgrade cost {2} gold for {3} xp", panel.title.text, panel.levelProgressText.text, panel.upgradeCostText.text, panel.upgradeRewardText.text));
        }

        void PrintChests()
        {
            PlayerModelCoordinator pmc = RequirePlayer();
            Player p = pmc.player;
            MetaRuleset rules = RequireGame().MetaRuleset;
            DateTime now = RequireGame().ClientTimeUTC();
            for (int i = 0; i < p.PlayerProgress.CurrentChests.Length; i++)
            {
                ChestSlot slot = p.PlayerProgress.CurrentChests[i];
                // An empty slot prints as empty and skips the rules lookups.
                if (slot == null)
                {
                    Print("slot " + i + ": empty");
                    continue;
                }
                // Unlocked wins over unlocking, and unlocking over locked; the time left prints as
                // hh:mm:ss.
                string state = slot.IsUnlocked(rules, p, now) ? "ready" : slot.IsUnlocking ? "unlocking, " + pmc.TimeToOpenChestSlot(i).ToString(@"hh\:mm\:ss") + " left" : "locked";
                // The tier prints 1-based, so a stored tier of 0 shows as tier 1.
                Print(string.Format(CultureInfo.InvariantCulture, "slot {0}: {1} chest, tier {2}, {3}, open now for {4} gems", i, rules.GetChestById(slot.Rarity).ChestName, slot.Tier + 1, state, slot.GemsToOpen(rules, p, now)));
            }
            Print(string.Format(CultureInfo.InvariantCulture, "free chests: {0} (next {1:u})  champion chests: {2} ({3}, {4} points)", p.FreeChestCount, p.NextFreeChest, p.ChampionChestCount,
                rules.GetChestById(p.CurrentChampionChestRarity(rules)).ChestName, p.ChampionChestPoints));
        }

        void PrintShop()
        {
            PlayerModelCoordinator pmc = RequirePlayer();
            ShopUI shop = RequireMenu().Shop;
            MetaRuleset rules = RequireGame().MetaRuleset;
            StoreContents contents = pmc.player.StoreContents;
            for (int i = 0; i < contents.slotCardIds.Count; i++)
            {
                // Each deal prints its cost label when one exists at that index, or "?" otherwise.
                // A deal is marked hidden when the bundle takes its card's place.
                Print(string.Format("deal {0}: {1}, {2} gold{3}", i, contents.slotCardIds[i], shop.costTexts.Length > i ? shop.costTexts[i].text : "?", shop.shopCards[i].gameObject.activeSelf ? "" : " (hidden: the bundle takes its place)"));
            }
            // The bundle line prints only while the card button at index 3 is active.
            if (shop.cardButtons[3].gameObject.activeSelf) Print(string.Format(CultureInfo.InvariantCulture, "bundle (slot 3): {0} {1} for {2} gems until {3:u}{4}", contents.limitedCardBundle.CardId, shop.bundleQuantity.text, shop.costTexts[3].text, contents.limitedCardBundle.UTCEndSale, shop.bundleCardSoldOut.activeSelf ? " (sold out)" : ""));
            TierBundleRuleV2 tierBundle = rules.StoreRules.GetTierBundleRuleV2(contents.tierBundleOfferV2);
            // Printed only while the tier bundle container is shown and the ruleset knows the
            // offer; the tier again prints 1-based.
            if (shop.tierBundleContainer.activeSelf && tierBundle != null) Print(string.Format(CultureInfo.InvariantCulture, "tier bundle: {0} gems, {1} gold and a {2} chest of tier {3} for {4} ({5} the value) until {6:u} ({7})", shop.tierBundleGemsAmt.text, shop.tierBundleGoldAmt.text,
                rules.GetChestById(tierBundle.Chest).ChestName, tierBundle.Tier + 1, shop.tierBundleCurrencyValue.text, shop.tierBundleValueLabel.text, contents.NextStoreRotation, tierBundle.BundleStoreId));
            for (int i = 0; i < rules.StoreRules.GoldItems.Count; i++)
            {
                GoldStoreItemRule gold = rules.StoreRules.GoldItems[i];
                Print(string.Format(CultureInfo.InvariantCulture, "gold {0}: {1} gold for {2} gems", i + 1, gold.GoldAmount, gold.GemCost));
            }
            for (int i = 0; i < rules.StoreRules.GemItems.Count; i++)
            {
                IapRule gems = rules.StoreRules.GemItems[i];
                Print(string.Format(CultureInfo.InvariantCulture, "gems {0}: {1} gems ({2}), {3}", i + 1, gems.GemAwardAmount, gems.IAPId, shop.gemUIItems.Length > i ? shop.gemUIItems[i].realMoneyCostText.text : "?"));
            }
            for (int i = 0; i < shop.chestUIItems.Length; i++)
            {
                ChestUIItem chest = shop.chestUIItems[i];
                Print(string.Format(CultureInfo.InvariantCulture, "chest {0}: {1} chest for {2} gems", i + 1, rules.GetChestById(chest.chestId).ChestName, pmc.player.PlayerProgress.GetChestCost(rules, chest.chestId)));
            }
            // The offer is looked up by the track of the card the carousel is currently showing.
            CurrentOffer offer = pmc.player.OfferState.GetCurrentOffer(shop.specialOfferCarouselA.currentDisplayedOffer.trackId);
            SpecialOfferUI offerCard = shop.specialOfferCarouselA.currentDisplayedOffer;
            // IAP offers print their SKU; other offers print their quantity and purchase type.
            if (offer != null) Print(string.Format(CultureInfo.InvariantCulture, "offer: {0} for {1} ({2}){3}", offer.Offer, offer.Type == CurrentOffer.OfferPurchaseType.IAP ? offer.IAPSKU : offer.quantity + " " + offer.Type, offer.Track,
                offerCard.specialOfferLinkButton.activeSelf ? "  link button: " + offerCard.specialOfferLinkButtonLabel.text + " (offerlink)" : ""));
            Print(string.Format(CultureInfo.InvariantCulture, "refresh deals: {0} gems ({1})", pmc.player.StoreDealState.GemCostToRefreshDeals, pmc.player.StoreDealState.CanRefreshDeals ? "allowed" : "not now"));
        }

        #endregion

        void PrintHub()
        {
            // Reads the hub's rows top first. Rows whose data is not one of the five message types
            // are skipped.
            List<VirtualListEntry> rows = Rows<VirtualListEntry>(Hub().content);
            if (rows.Count == 0) Print("the hub's feed is empty");
            // Only donation requests are numbered, starting at 1, matching the row numbers the
            // donate command takes.
            int donation = 0;
            foreach (VirtualListEntry row in rows)
            {
                SiegeMessage m = MessageOf(row.data);
                if (m == null) continue;
                string who = m.PlayerName;
                switch (m.messageType)
                {
                    case SiegeMessageType.Chat: Print("chat: " + who + ": " + m.MessageText); break;
                    // System notifications print the label text of their row.
                    case SiegeMessageType.SystemNotification: Print("activity: " + ((ClanJoinLeaveMessageUI)row).messageLabel.text); break;
                    case SiegeMessageType.DonationRequest: Print(string.Format(CultureInfo.InvariantCulture, "donation request {0}: {1} asks for {2}, {3}/{4} given", ++donation, who, m.CardRequest, m.TotalDonated, m.TotalAllowed)); break;
                    case SiegeMessageType.JoinFriendlyBattle: Print("friendly battle challenge from " + who); break;
                    case SiegeMessageType.ShareReplay: Print("replay shared by " + who); break;
                }
            }
        }

        /// <summary>The news or inbox entries in the popup's list (its list sits in blank art, so inactive parents are looked through).</summary>
        static List<NewsItem> Items(RectTransform container)
        {
            // Looks only at direct children of the container and keeps an item when the item
            // itself is active; the parents' active state is not checked.
            return Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).GetComponent<NewsItem>()).Where(x => x != null && x.gameObject.activeSelf).ToList();
        }

        /// <summary>
        /// Returns the message carried by each of the five hub row data types, and null for any
        /// other data.
        /// </summary>
        static SiegeMessage MessageOf(VirtualEntryData data)
        {
            if (data is ChatMessageEntryData) return ((ChatMessageEntryData)data).Message;
            if (data is ClanActivityEntryData) return ((ClanActivityEntryData)data).Message;
            if (data is DonationRequestEntryData) return ((DonationRequestEntryData)data).Message;
            if (data is FriendlyBattleEntryData) return ((FriendlyBattleEntryData)data).Message;
            if (data is ReplayMessageEntryData) return ((ReplayMessageEntryData)data).Message;
            return null;
        }

        void PrintNews()
        {
            NewsUI news = RequireMenu().battleScreen.newsUI;
            // The inbox counts as the current tab when its scroll view is active.
            bool inbox = news.inboxScroll.gameObject.activeSelf;
            RectTransform container = inbox ? news.inboxContentContainer : news.newsContentContainer;
            List<NewsItem> items = Items(container);
            Print((inbox ? "inbox" : "news") + ": " + items.Count + " item(s)");
            for (int i = 0; i < items.Count; i++)
            {
                NewsItem item = items[i];
                // Each visible button adds its label in brackets; the clan button adds "[clan]".
                string buttons = (item.ButtonDisabler.activeSelf ? " [" + item.Button.text + "]" : "") + (item.Button2Disabler.activeSelf ? " [" + item.Button2.text + "]" : "") + (item.ClanInfoButtonDisabler.activeSelf ? " [clan]" : "");
                Print(string.Format("  {0}. {1} {2}: {3}{4}", i + 1, item.Date.text, item.HeadLine.text, item.News.text, buttons));
            }
        }

        #region Screen watcher

        /// <summary>What each watched screen last showed.</summary>
        readonly Dictionary<string, string> shown = new Dictionary<string, string>();

        /// <summary>Frames until the news popup's list is printed (the old entries go at the end of a frame).</summary>
        int newsPending;

        /// <summary>Set by collect: the chest popup is tapped each frame until it closes.</summary>
        bool collecting;
        /// <summary>
        /// These fields remember what the previous frame saw, so each change prints once.
        /// </summary>
        GameMaster seenGame;
        Player seenPlayer;
        Dictionary<string, string> seenState;
        /// <summary>
        /// Each flag holds whether its popup was shown on the previous frame, so a popup prints
        /// only on the frame it appears.
        /// </summary>
        bool seenInfoPopup, seenNoGems, seenGoldForGems;
        object seenFloatingText;

        void ForgetScreens()
        {
            // Clears everything the watcher remembers, including a pending collect and a pending
            // news print.
            seenGame = null;
            seenPlayer = null;
            seenState = null;
            seenInfoPopup = seenNoGems = seenGoldForGems = collecting = false;
            newsPending = 0;
            shown.Clear();
            seenFloatingText = null;
            pickLocation = null;
        }

        /// <summary>
        /// Each frame: prints what changed when the game takes a new copy of the player from the
        /// server, and each popup or floating text a screen puts up.
        /// </summary>
        void WatchScreens()
        {
            GameMaster gm = GameMaster.instance;
            PlayerModelCoordinator pmc = gm != null ? gm.pmc : null;
            // Nothing is watched until a game with a logged-in player exists.
            if (pmc == null || pmc.player == null) return;
            // A different GameMaster object starts the watcher over with no remembered state, so
            // the restarted game's first player copy is a new baseline.
            if (!ReferenceEquals(gm, seenGame))
            {
                // a restarted game logs in afresh
                ForgetScreens();
                seenGame = gm;
            }
            // The comparison runs when pmc.player is a new object, not when a field of the old one
            // changes.
            if (!ReferenceEquals(pmc.player, seenPlayer))
            {
                Dictionary<string, string> state = Describe(pmc.player, gm.MetaRuleset);
                // For the first copy seenState is null, so nothing prints and that copy only
                // becomes the baseline.
                if (seenState != null)
                {
                    List<string> changes = new List<string>();
                    foreach (KeyValuePair<string, string> entry in state)
                    {
                        string before;
                        // A gold value of "100" followed by "150" prints "gold 100 -> 150". A key
                        // found only in the new copy prints with "(new)", and one found only in
                        // the old copy prints as "gone".
                        if (!seenState.TryGetValue(entry.Key, out before)) changes.Add(entry.Key + " " + entry.Value + " (new)");
                        else if (before != entry.Value) changes.Add(entry.Key + " " + before + " -> " + entry.Value);
                    }
                    foreach (string gone in seenState.Keys.Where(k => !state.ContainsKey(k))) changes.Add(gone + " gone");
                    if (changes.Count > 0) Print("player: " + string.Join(", ", changes));
                }
                seenPlayer = pmc.player;
                seenState = state;
            }
            // Checked before the main menu test, so login errors print while no menu exists yet.
            Watch("name", SiegeHost.NameEntryOpen && !string.IsNullOrEmpty(LoginUI.instance.errorText.text) ? "name: " + LoginUI.instance.errorText.text : null);
            if (pmc.mainMenu == null) return;
            // Counts down once per frame; the list prints on the frame the count reaches 0.
            if (newsPending > 0 && --newsPending == 0) PrintNews();
            string draft = DraftText(pmc.mainMenu.chestPopupUI);
            Watch("draft", draft);
            // a draft chest waits for a pick (draft <choice>): its taps do nothing
            if (draft != null) collecting = false;
            if (collecting)
            {
                string open = RewardPopup(pmc.mainMenu);
                // Taps once per frame. When no popup is left, the flag drops and a closing line
                // prints.
                collecting = open != null;
                if (open == "chest") pmc.mainMenu.chestPopupUI.OnNextClick();
                else if (open == "card level-up") pmc.mainMenu.cardLeveUpUI.CloseWindow();
                else if (open == "level-up") pmc.mainMenu.levelUpUI.Disable();
                else Print("the reward popup is closed");
            }

            bool info = InfoPopupUI.instance != null && InfoPopupUI.instance.disabler != null && InfoPopupUI.instance.disabler.IsDisplayed;
            // The popup prints only on the frame it goes from hidden to shown, not on every frame
            // it stays up.
            if (info && !seenInfoPopup) Print("popup: " + InfoPopupUI.instance.titleText.text + (string.IsNullOrEmpty(InfoPopupUI.instance.infoText.text) ? "" : " - " + InfoPopupUI.instance.infoText.text));
            seenInfoPopup = info;
            bool noGems = NotEnoughGemsPopup.instance != null && NotEnoughGemsPopup.instance.disabler != null && NotEnoughGemsPopup.instance.disabler.IsDisplayed;
            if (noGems && !seenNoGems) Print("popup: not enough gems");
            seenNoGems = noGems;
            bool goldForGems = PurchaseCoinsForGemsPopup.instance != null && PurchaseCoinsForGemsPopup.instance.disabler != null && PurchaseCoinsForGemsPopup.instance.disabler.IsDisplayed;
            if (goldForGems && !seenGoldForGems) Print("popup: buy the missing gold for " + PurchaseCoinsForGemsPopup.instance.gemsText.text + " gems (usegems)");
            seenGoldForGems = goldForGems;
            // The gold text sequence object is compared by reference, and a new one means a new
            // floating text. Its text is read from the first child of the menu's last child.
            object floating = pmc.mainMenu.goldAmountTextSequence;
            if (floating != null && !ReferenceEquals(floating, seenFloatingText))
            {
                Transform menu = pmc.mainMenu.transform;
                Transform last = menu.childCount > 0 ? menu.GetChild(menu.childCount - 1) : null;
                TextMeshProUGUI text = last != null && last.childCount > 0 ? last.GetChild(0).GetComponent<TextMeshProUGUI>() : null;
                if (text != null) Print("floating text: " + text.text);
            }
            seenFloatingText = floating;

            MainMenuUI m = pmc.mainMenu;
            Watch("profile", m.playerProfileUI.disabler.IsDisplayed ? ProfileText(m.playerProfileUI) : null);
            LeaderboardUI lb = m.battleScreen.leaderboardUI;
            Watch("leaderboard", lb.disabler.IsDisplayed ? LeaderboardText(lb) : null);
            // The clan screen can be null, in which case none of the clan views are watched.
            if (m.clanScreen != null)
            {
                BrowseClansUI browser = m.clanScreen.clanBrowser;
                // The browser list prints only while it is in the hierarchy and its loading image
                // is hidden.
                Watch("clans", browser.gameObject.activeInHierarchy && !browser.loadingImage.gameObject.activeSelf ? BrowserText(browser) : null);
                ClanInfoUI clanInfo = m.clanScreen.clanInfo;
                Watch("clan info", clanInfo.gameObject.activeInHierarchy ? ClanInfoText(clanInfo) : null);
                WatchClans(m.clanScreen);
            }
            // There are three states: with no attribution data nothing prints; with the changed
            // flag set it reads "to send"; otherwise it reads "sent".
            Watch("attribution", GameMaster.AttributionData == null ? null : GameMaster.AttributionDataChanged ? "attribution: " + GameMaster.AttributionData.Network + " (to send)" : "attribution: " + GameMaster.AttributionData.Network + " sent, the server took it");
            OptionsUI options = m.battleScreen.optionsUI;
            // The code prints while the popup shows its old-device section; an error section
            // prints on its own key.
            Watch("device link", options.deviceLinkPopup.activeSelf && options.oldDeviceLinkSection.activeSelf ? "device link code: " + options.deviceLinkDisplay.text : null);
            Watch("device link error", options.deviceLinkPopup.activeSelf && options.errorSection.activeSelf ? "device link: the error section shows (the code was not taken)" : null);
            WatchEmotes();
        }

        /// <summary>Prints the screen's text when it changes to something new.</summary>
        void Watch(string key, string text)
        {
            // A null text is stored too. So closing a screen and reopening it on the same content
            // prints it again, because the stored value was null in between.
            string before;
            shown.TryGetValue(key, out before);
            if (text != null && text != before) Print(text);
            shown[key] = text;
        }

        static string ProfileText(PlayerProfileUI ui)
        {
            return string.Format("profile: {0} {1}  level {2}  victory points {3}  wins {4} losses {5}  cards {6}  clan {7}  kingdom {8}",
                ui.playerName.text, ui.playerHash.text, ui.playerLevel.text, ui.vpText.text, ui.Wins.text, ui.Losses.text, ui.CardsFound.text, ui.clanName.text, ui.kingdomText.text);
        }

        /// <summary>The player (or clan) id a leaderboard row opens (its entry data, which the row keeps to itself).</summary>
        static string RowId(LeaderboardEntryUI row)
        {
            // Reads the row's non-public myData field by reflection; a row with no data gives "-".
            LeaderboardEntryData data = (LeaderboardEntryData)typeof(LeaderboardEntryUI).GetField("myData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row);
            return data == null ? "-" : data.Id;
        }

        static string LeaderboardText(LeaderboardUI lb)
        {
            List<string> lines = new List<string> { "leaderboard: " + lb.title.text };
            // The first-place line shows the public profile id, or the clan id when that is empty.
            if (!string.IsNullOrEmpty(lb.FirstName.text)) lines.Add("  1. " + lb.FirstName.text + " " + lb.FirstVP.text + "  id " + (string.IsNullOrEmpty(lb.FirstPublicProfileID) ? lb.FirstClanID : lb.FirstPublicProfileID));
            foreach (LeaderboardEntryUI row in Rows<LeaderboardEntryUI>(lb.smartLeaderboardList.scrollRect.content))
            {
                lines.Add("  " + row.rankDisplay.text + ". " + row.nameDisplay.text + " " + row.victoryPointDisplay.text + "  id " + RowId(row));
            }
            if (lb.lastSeasonPreviewArea.activeSelf)
            {
                lines.Add("  last season's top: " + string.Join(", ", lb.lastSeasonEntries.Where(e => e.gameObject.activeSelf).Select(e => e.rankDisplay.text + ". " + e.nameDisplay.text + " " + e.victoryPointDisplay.text + " (id " + RowId(e) + ")")));
            }
            // A list holding only the title line means the leaderboard shows no rows.
            if (lines.Count == 1) lines.Add("  (no rows)");
            return string.Join(Environment.NewLine, lines);
        }

        static string BrowserText(BrowseClansUI browser)
        {
            List<ClanEntryUI> rows = Rows<ClanEntryUI>(browser.content);
            // The no-results container, or an empty row list, gives a single "no clans found"
            // line.
            if (browser.noResultsContainer.activeSelf || rows.Count == 0) return "clans: no clans found";
            return "clans:" + Environment.NewLine + string.Join(Environment.NewLine, rows.Select((r, i) => string.Format("  {0}. {1}  members {2}  score {3}  {4}", i + 1, r.clanNameLabel.text, r.membersLabel.text, r.scoreLabel.text, r.recruitmentText.text)));
        }

        static string ClanInfoText(ClanInfoUI info)
        {
            // Members are listed top first, each with the rank text its row shows.
            List<ClanMemberEntryUI> members = Rows<ClanMemberEntryUI>(info.content);
            return string.Format("clan info: {0} - {1}  {2}  location {3}  minimum tier {4}  members: {5}", info.clanNameText.text, info.descriptionText.text, info.clanTypeText.text, info.locationText.text, info.requiredTierText.text,
                string.Join(", ", members.Select(x => x.memberName.text + " (" + x.rankText.text + ")")));
        }

        /// <summary>The parts of the player the menu screens show, by name.</summary>
        static Dictionary<string, string> Describe(Player p, MetaRuleset rules)
        {
            // Builds a name-to-text map of the player for WatchScreens to compare between copies.
            // Each card gets its own key under its CardId name, so a change to one card prints as
            // one entry, and null lists add no keys.
            Dictionary<string, string> d = new Dictionary<string, string>();
            PlayerProgress progress = p.PlayerProgress;
            d["name"] = p.DisplayName;
            // The level is stored one higher than progress.Level, as the deck number is one higher
            // than CurrentDeck.
            d["level"] = (progress.Level + 1).ToString(CultureInfo.InvariantCulture);
            d["xp"] = progress.Experience.ToString(CultureInfo.InvariantCulture);
            d["gold"] = progress.Gold.ToString(CultureInfo.InvariantCulture);
            d["gems"] = progress.Gems.ToString(CultureInfo.InvariantCulture);
            d["kingdom"] = p.CurrentKingdom.ToString();
            d["deck"] = (p.CurrentDeck + 1).ToString(CultureInfo.InvariantCulture);
            for (int i = 0; p.Decks != null && i < p.Decks.Count; i++)
            {
                d["deck " + (i + 1)] = string.Join(" ", p.Decks[i].TroopCards.Select(x => x.ToString())) + " | " + string.Join(" ", p.Decks[i].SpellCards.Select(x => x.ToString()));
            }
            foreach (Card card in progress.Cards ?? new List<Card>())
            {
                d[card.CardId.ToString()] = "L" + card.DisplayLevel() + " x" + card.Quantity;
            }
            for (int i = 0; progress.CurrentChests != null && i < progress.CurrentChests.Length; i++)
            {
                ChestSlot slot = progress.CurrentChests[i];
                // The chest name comes from the rules when they know the rarity, otherwise the
                // rarity value itself is used; " unlocking" is appended while the chest unlocks.
                d["chest slot " + i] = slot == null ? "empty" : (rules != null && rules.GetChestById(slot.Rarity) != null ? rules.GetChestById(slot.Rarity).ChestName : slot.Rarity.ToString()) + (slot.IsUnlocking ? " unlocking" : "");
            }
            d["free chests"] = p.FreeChestCount.ToString(CultureInfo.InvariantCulture);
            d["champion chests"] = p.ChampionChestCount.ToString(CultureInfo.InvariantCulture);
            // The deals entry is an empty string when the store contents or their card ids are
            // missing.
            d["deals"] = p.StoreContents == null || p.StoreContents.slotCardIds == null ? "" : string.Join(" ", p.StoreContents.slotCardIds.Select(x => x.ToString()));
            d["clan"] = string.IsNullOrEmpty(p.ClanID) ? "none" : p.ClanName;
            d["push token"] = p.GcmRegistrationID ?? "none";
            d["inbox"] = p.Inbox == null || p.Inbox.entries == null ? "0" : p.Inbox.entries.Count.ToString(CultureInfo.InvariantCulture);
            return d;
        }

        #endregion
    }
}
