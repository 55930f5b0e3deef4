using System;
using System.Linq;
using System.Net.Sockets;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Host;
using Siege.Server;
using Xunit;

namespace Siege.Tests
{
    /// <summary>
    /// The menu jobs (12 to 24) run from the host's commands against the server stand-in: each
    /// command presses what the game's screen offers, the game's requests reach the server, and
    /// the game applies the answer. Each test also makes the mistake its path checks for.
    /// </summary>
    [Collection(GameHostTest.Collection)]
    public class MenuJobTests : GameHostTest
    {
        /// <summary>A player past the tutorials, changed on the server before the game logs in.</summary>
        Player Seed(string device, Action<Player> change = null)
        {
            // The device string doubles as the player's name, which is why later log checks such
            // as "profile: profiles" or "1. champion 1200" match device names.
            Player p = ExistingPlayer(device, device);
            lock (Server.Sync)
            {
                // The change runs under Server.Sync after the player is past the tutorials, so it
                // edits the state the game's first login will read; a null change leaves the
                // player as ExistingPlayer made it.
                if (change != null) change(p);
            }
            return p;
        }

        void Run(string command)
        {
            // Commands.Run reports false when a command can't be carried out; the failure message
            // carries the whole log so the cause shows in the test output.
            Assert.True(Commands.Run(command), command + " failed; log:\n" + string.Join("\n", Log));
        }

        void Until(Func<bool> done)
        {
            // The predicate is evaluated while holding Server.Sync, so conditions can read
            // server-side Player and Clan objects next to Pmc's copies without the server changing
            // them under that lock mid-check.
            Assert.True(Host.TickUntil(() => { lock (Server.Sync) return done(); }), "timed out; log:\n" + string.Join("\n", Log));
        }

        bool Logged(string text)
        {
            // The lock matches the one taken by OnLog and the command Output. The match is a
            // substring over every line so far, so an earlier line also satisfies it; where only
            // newer lines may count, the caller skips by count, as the clan search does.
            lock (Log) return Log.Any(l => l.Contains(text));
        }

        static void Give(Player p, CardId card, int quantity)
        {
            // Called from Seed's change, so it raises the quantity on the server's Player, inside
            // the lock and before login.
            Card owned = p.GetCardById(card, true);
            owned.Quantity += quantity;
        }

        [Fact]
        public void DecksSwapACardSwitchDeckAndCopyAProfilesDeckButNotOneWithCardsTheyLack()
        {
            // One Sorcerer gives "swap Sorcerer 3" a card to put into troop slot 3 of the current
            // deck.
            Player p = Seed("decks", x => Give(x, CardId.Sorcerer, 1));
            // This deck holds only cards p can own, with the Sorcerer at troop index 2, so copying
            // it must succeed.
            Player full = Seed("decks friend", x => { Give(x, CardId.Sorcerer, 1); x.Decks[0].TroopCards[2] = CardId.Sorcerer; });
            // Phantom sits in spell slot 7, and p has none, so copying this deck must be refused.
            Player rich = Seed("decks stranger", x => { Give(x, CardId.Phantom, 1); x.Decks[0].SpellCards[7] = CardId.Phantom; });
            LaunchToMenu("decks");

            Run("swap Sorcerer 3");
            Until(() => p.Decks[0].TroopCards[3] == CardId.Sorcerer && Pmc.player.Decks[0].TroopCards[3] == CardId.Sorcerer);
            Run("switchdeck 2");
            // The command's deck number is one-based: "switchdeck 2" leaves CurrentDeck at 1.
            Until(() => p.CurrentDeck == 1 && Pmc.player.CurrentDeck == 1);

            Run("profile " + rich.PublicProfileID);
            // Waiting for the profile popup keeps copydeck from pressing before the profile is
            // shown.
            Until(() => Pmc.mainMenu.playerProfileUI.disabler.IsDisplayed);
            Run("copydeck 3");
            // The Phantom makes the game float MissingCardsWarning, and no deck is changed.
            Until(() => Logged("floating text: MissingCardsWarning"));

            Run("profile " + full.PublicProfileID);
            // Waiting for the new name makes sure this profile has replaced the refused one, so
            // the next copy takes full's deck.
            Until(() => Pmc.mainMenu.playerProfileUI.playerName.text == full.DisplayName);
            Run("copydeck 3");
            // "copydeck 3" writes deck index 2; the client check at troop index 2 confirms the
            // Sorcerer came across.
            Until(() => p.Decks[2].TroopCards.SequenceEqual(full.Decks[0].TroopCards) && Pmc.player.Decks[2].TroopCards[2] == CardId.Sorcerer);
            // The deck the refused copy targeted holds no Phantom.
            Assert.DoesNotContain(CardId.Phantom, p.Decks[2].SpellCards);
        }

        [Fact]
        public void KingdomArrowsWarnWithOneKingdomAndSelectTheOneALevelUpUnlocks()
        {
            // one more upgrade's experience takes the player to the level that awards the Desert
            Player p = Seed("kingdom", x => { x.PlayerProgress.Level = 1; x.PlayerProgress.Experience = Server.Meta.ProgressionRules[1] - 1; x.PlayerProgress.Gold = 100; Give(x, CardId.Fireball, 2); });
            LaunchToMenu("kingdom");

            // With a single kingdom awarded, the next arrow has nowhere to go and warns instead of
            // switching.
            Run("kingdom next");
            Until(() => Logged("floating text: UnlockMoreKingdomsWarning"));

            Run("upgrade Fireball");
            // The wait is on the game's own award list, so the next arrow press sees the Desert.
            Until(() => Pmc.player.PlayerProgress.AwardedKingdoms.Contains(KingdomId.Desert));
            Run("kingdom next");
            // This time the arrow selects the Desert and the choice is saved on the server.
            Until(() => p.CurrentKingdom == KingdomId.Desert && Pmc.player.CurrentKingdom == KingdomId.Desert);
        }

        [Fact]
        public void CardLevelUpSpendsGoldOrGemsForTheMissingGoldAndIsGreyedOutWithoutEnoughCards()
        {
            MetaRuleset rules = Server.Meta;
            // cost is the gold for the level-2 upgrade; the seed gives exactly that much gold and
            // 10 gems, plus two extra Fireballs and two extra Haste.
            int cost = rules.GetNextCardUpgradeCost(CardId.Fireball, 2);
            Player p = Seed("level up", x => { x.PlayerProgress.Gold = cost; x.PlayerProgress.Gems = 10; Give(x, CardId.Fireball, 2); Give(x, CardId.Haste, 2); });
            LaunchToMenu("level up");

            // Swordsman got no extra copies, so its button is greyed out; the check follows at
            // once, with no tick, because the command logs it itself.
            Run("upgrade Swordsman");
            Assert.True(Logged("the upgrade button is greyed out"));

            Run("upgrade Fireball");
            // Spending exactly cost leaves 0 gold on the client.
            Until(() => p.GetCardById(CardId.Fireball).DisplayLevel() == 2 && Pmc.player.PlayerProgress.Gold == 0);
            // The server's experience after this one upgrade equals the rule entry at index 2.
            Assert.Equal(rules.CardLevelsRule[2].XPForUpgrade, p.PlayerProgress.Experience);
            Run("collect");
            // The level-up popup and its animation flag must both be cleared before the next
            // upgrade is pressed.
            Until(() => !Pmc.mainMenu.cardLeveUpUI.disabler.IsDisplayed && !Pmc.mainMenu.cardLevelingUp);

            Run("upgrade Haste");
            // Gold is now 0, so the Haste upgrade opens the coins-for-gems popup straight away.
            Assert.True(PurchaseCoinsForGemsPopup.instance.disabler.IsDisplayed);
            Run("usegems");
            // The expected charge is the store rules' gem price for a gold balance of cost, worked
            // out on a fresh PlayerProgress and subtracted from the 10 gems seeded.
            Until(() => p.GetCardById(CardId.Haste).DisplayLevel() == 2 && Pmc.player.PlayerProgress.Gems == 10 - rules.StoreRules.GemsRequiredForGoldBalance(cost, new PlayerProgress()));
        }

        [Fact]
        public void ChestsUnlockOneAtATimeOpenWithGemsAndTheFreeAndChampionChestsOpen()
        {
            Player p = Seed("chests", x =>
            {
                // Slot 0 holds a silver chest and slot 1 a gold one, both tier 0; the free and
                // champion chest counts are one each.
                x.PlayerProgress.CurrentChests[0] = new ChestSlot { Rarity = (int)ChestRarity.Silver, Tier = 0 };
                x.PlayerProgress.CurrentChests[1] = new ChestSlot { Rarity = (int)ChestRarity.Gold, Tier = 0 };
                x.PlayerProgress.Gems = 500;
                x.FreeChestCount = 1;
                x.NextFreeChest = DateTime.UtcNow.AddHours(4);
                x.ChampionChestCount = 1;
            });
            LaunchToMenu("chests");

            Run("chest 0");
            Run("unlock");
            // Selecting slot 0 and pressing unlock starts its timer on both sides.
            Until(() => p.PlayerProgress.CurrentChests[0].IsUnlocking && Pmc.player.PlayerProgress.CurrentChests[0].IsUnlocking);

            Run("chest 1");
            // While slot 0 is unlocking, unlocking slot 1 is refused; the false result is asserted
            // directly instead of going through Run.
            Assert.False(Commands.Run("unlock"));
            Run("opennow");
            // Opening with gems empties slot 1 on both sides and spends part of the 500 gems.
            Until(() => p.PlayerProgress.CurrentChests[1] == null && Pmc.player.PlayerProgress.CurrentChests[1] == null);
            Assert.True(p.PlayerProgress.Gems < 500);
            Run("collect");
            Until(() => !Pmc.mainMenu.chestPopupUI.disabler.IsDisplayed);

            // The gold before the free chest lets the check below see that the chest paid gold.
            int gold = p.PlayerProgress.Gold;
            Run("freechest");
            // The free chest count drops from 1 to 0 on both sides.
            Until(() => p.FreeChestCount == 0 && Pmc.player.FreeChestCount == 0);
            Assert.True(p.PlayerProgress.Gold > gold);
            Run("collect");
            Until(() => !Pmc.mainMenu.chestPopupUI.disabler.IsDisplayed);

            // the opened chest gives the card count its info shows
            int champion = Pmc.player.ChampionChestCount, cards, count;
            lock (Server.Sync)
            {
                // The card total and the champion chest's card count for the player's tier are
                // read together under the lock, before opening.
                cards = p.PlayerProgress.Cards.Sum(x => x.Quantity);
                count = Server.Meta.GetChestById(p.CurrentChampionChestRarity(Server.Meta)).CardCountForTier(p.PlayerProgress.Tier);
            }
            Run("champion");
            Until(() => p.ChampionChestCount == champion - 1 && Pmc.player.ChampionChestCount == champion - 1);
            // For example, 40 cards held before and a count of 10 must give 50 afterwards.
            lock (Server.Sync) Assert.Equal(cards + count, p.PlayerProgress.Cards.Sum(x => x.Quantity));
        }

        [Fact]
        public void ShopSellsCardsGoldChestsAndOffersForGemsAndAGemPackIsNotPaid()
        {
            // at the tier that unlocks the deal refresh
            Player p = Seed("shop", x => { x.PlayerProgress.Gems = 420; x.PlayerProgress.Tier = Server.Values.DealRefreshTier - 1; });
            StoreContents deals;
            // The store contents are read under the lock; slot 0's card is read again after the
            // refresh, because the refresh changes it.
            lock (Server.Sync) deals = p.StoreContents;
            CardId deal = deals.slotCardIds[0];
            LaunchToMenu("shop");

            int rotation = deals.RotationCount;
            Run("refreshdeals");
            // A refresh adds one to RotationCount and costs DealRefreshGemCost out of 420. Waiting
            // for card button 0 to be interactable keeps the next buy from pressing a disabled
            // button.
            Until(() => p.StoreContents.RotationCount == rotation + 1 && Pmc.player.PlayerProgress.Gems == 420 - Server.Values.DealRefreshGemCost && Pmc.mainMenu.Shop.cardButtons[0].interactable);
            // One of the day's refreshes is used.
            Assert.Equal(Server.Values.DealRefreshesPerDay - 1, Pmc.player.StoreDealState.NumberOfDealRefreshesLeftToday);
            lock (Server.Sync) deal = p.StoreContents.slotCardIds[0];

            Run("buycard 0");
            // With no gold, buying the deal card opens the coins-for-gems popup.
            Assert.True(PurchaseCoinsForGemsPopup.instance.disabler.IsDisplayed);
            Run("usegems");
            // The null check comes first because the deal card may not have been owned before.
            Until(() => p.GetCardById(deal) != null && p.GetCardById(deal).Quantity == 1 && Pmc.player.PlayerProgress.Gems < 420 - Server.Values.DealRefreshGemCost);

            Run("buygold 1");
            // The gold pack leaves at least 1000 gold, and the client's balance matches the
            // server's.
            Until(() => Pmc.player.PlayerProgress.Gold == p.PlayerProgress.Gold && p.PlayerProgress.Gold >= 1000);

            int gems = p.PlayerProgress.Gems;
            Run("buychest 1");
            // A silver chest costs the gems GetChestCost names, and the chest popup opens to show
            // it.
            Until(() => p.PlayerProgress.Gems == gems - p.PlayerProgress.GetChestCost(Server.Meta, (int)ChestRarity.Silver) && Pmc.mainMenu.chestPopupUI.disabler.IsDisplayed);
            Run("collect");
            Until(() => !Pmc.mainMenu.chestPopupUI.disabler.IsDisplayed);

            Run("buychest 3");
            // The gems left are not enough for chest 3, so the not-enough-gems popup is shown.
            Assert.True(NotEnoughGemsPopup.instance.disabler.IsDisplayed);

            gems = p.PlayerProgress.Gems;
            Run("megaoffer starter");
            // The "starter" mega offer is recorded as bought and costs 50 gems.
            Until(() => p.PlayerProgress.purchasedMegaOffers.Contains("starter") && Pmc.player.PlayerProgress.Gems == gems - 50);

            // The offer the shop's offer card shows is bought once.
            gems = p.PlayerProgress.Gems;
            Run("buyoffer");
            // Buying the offer empties the current offers on both sides.
            Until(() => p.OfferState.CurrentOffers.Count == 0 && Pmc.player.OfferState.CurrentOffers.Count == 0 && Pmc.player.PlayerProgress.Gems == gems - 50);
            // The offers paid no gold; a gold pack after them still ticks the header up to the total.
            Run("buygold 1");
            // The header shows the total with the N0 format, so under an English-style culture
            // 1500 reads "1,500".
            Until(() => Pmc.player.PlayerProgress.Gold == p.PlayerProgress.Gold && Pmc.mainMenu.goldText.text == p.PlayerProgress.Gold.ToString("N0"));

            gems = p.PlayerProgress.Gems;
            Run("buygems 1");
            // Gem packs go through the in-app purchase manager, which logs a failed purchase here.
            Until(() => Logged("Process Purchase FAIL"));
            // The extra half second gives a late credit time to show before the balance is
            // compared.
            Host.TickFor(0.5f);
            Assert.Equal(gems, p.PlayerProgress.Gems);
            // The failed purchase leaves none outstanding.
            Assert.False(SiegeHost.Game.iapManager.OutstandingPurchaseExists());

            // The shop's tier bundle offer goes to the store as well: unpaid, nothing is credited.
            Run("shop");
            // The shop lists the tier bundle for tier 3 in its log line.
            Assert.True(Logged("(tier_bundle_3)"));
            Run("buytierbundle");
            Until(() => Logged("Process Purchase FAIL tier_bundle_3"));
            Host.TickFor(0.5f);
            Assert.Equal(gems, p.PlayerProgress.Gems);
            // The failed bundle purchase credits no gems and records no tier as bought.
            Assert.Empty(p.PlayerProgress.purchasedTierBundleTiers);
        }

        [Fact]
        public void ClansAreCreatedWithANameSearchedJoinedAndLeft()
        {
            // The 100 gold lets the creation cost be checked as 100 minus creationGoldCost.
            Player p = Seed("clans", x => { x.PlayerProgress.Level = 2; x.PlayerProgress.Gold = 100; });
            Player leader = Seed("clan leader");
            Player squire = Seed("squire"), knave = Seed("knave");
            Clan table, camelot;
            lock (Server.Sync)
            {
                // Round Table is public and international, with its leader added on the server
                // only.
                table = new Clan { id = Server.NewId(), Name = "Round Table", Description = "knights", Recruitment = ClanRecruitmentType.Public, LocationType = ClanLocationType.International, Location = string.Empty };
                Server.Clans[table.id] = table;
                Server.Chat.AddMember(table, leader, ClanRank.Leader);
            }
            LaunchToMenu("clans");

            Run("createclan");
            // Creating a clan with no name floats EmptyClanNameWarning and creates nothing.
            Until(() => Logged("floating text: EmptyClanNameWarning"));
            Run("createclan Camelot");
            Until(() => p.ClanName == "Camelot" && Pmc.player.ClanName == "Camelot" && Pmc.mainMenu.clanScreen.clanHub.gameObject.activeSelf);
            Assert.Equal(100 - Server.Meta.clanRuleset.creationGoldCost, p.PlayerProgress.Gold);
            // The two members are added on the server only after the game's clan chat is up.
            Until(() => Pmc.ClanChatIsAvailable());
            lock (Server.Sync)
            {
                camelot = Server.FindClan(p.ClanID);
                Server.Chat.AddMember(camelot, squire, ClanRank.Member);
                Server.Chat.AddMember(camelot, knave, ClanRank.Member);
            }

            // the leader promotes a member and kicks another from their rows' profiles
            Run("claninfo");
            // The creator is listed as ClanRank0 and each new member as ClanRank3, three members
            // in all.
            Until(() => Logged("members: clans (ClanRank0), squire (ClanRank3), knave (ClanRank3)") && Pmc.playerClan.MemberCount == 3);
            Run("member 2");
            Run("member promote");
            // Row 2 is squire; promoting moves them from member to Veteran, which the next listing
            // shows as ClanRank2.
            Until(() => camelot.Members[squire.PublicProfileID] == ClanRank.Veteran);
            Run("claninfo");
            Until(() => Logged("squire (ClanRank2), knave (ClanRank3)"));
            Run("member 3");
            Run("member kick");
            // Row 3 is knave; the kick clears their clan id and removes them from the member map.
            Until(() => knave.ClanID == null && !camelot.Members.ContainsKey(knave.PublicProfileID));

            // the options screen saves a continent as the clan's location, and the clan info shows it
            Run("claninfo");
            Until(() => Pmc.mainMenu.clanScreen.clanInfo.gameObject.activeSelf);
            Run("clanoptions");
            // The two spaces in the expected log lines match the form's output.
            Run("clanform location Continent_EU");
            Until(() => Logged("location Continent_EU  recruitment"));
            Run("clanform save");
            // The form value Continent_EU is saved as location type Continent with location "EU".
            Until(() => camelot.LocationType == ClanLocationType.Continent && camelot.Location == "EU");
            Run("claninfo");
            Until(() => Logged("location Continent_EU  minimum tier"));
            Run("leaveclan");
            // Leaving asks for confirmation, answered with the Yes button.
            Run("press Yes");
            Until(() => p.ClanID == null && Pmc.player.ClanID == null);

            // the default search lists the clans of the player's country (none); the advanced search for
            // the continent lists Camelot, not the international Round Table
            int seen = Log.Count;
            Run("clans");
            // Skipping the lines logged before the search keeps an older "no clans" line from
            // passing the check.
            Until(() => Log.Skip(seen).Any(l => l.Contains("clans: no clans found")));
            Run("clanfilter open");
            for (int i = 0; i < 9; i++) Run("clanfilter minmembers down");
            for (int i = 0; i < 4; i++) Run("clanfilter minscore down");
            Run("clanfilter location Continent_EU");
            // Nine presses down on minimum members and four on minimum score give the ranges 1-40
            // and 0-9500 shown here.
            Until(() => Logged("members 1-40  score 0-9500  location Continent_EU"));
            Run("clans");
            Until(() => Logged("1. Camelot"));
            // Camelot's location is now EU, so it is listed, while the international Round Table
            // is not.
            Assert.False(Logged("Round Table"));
            Run("clanfilter close");

            Run("searchclans round");
            Until(() => Logged("1. Round Table"));
            Run("claninfo 1");
            Until(() => Pmc.mainMenu.clanScreen.clanInfo.gameObject.activeSelf);
            Run("joinclan");
            // Round Table is public, so joining it from its info page succeeds at once.
            Until(() => p.ClanID == table.id && Pmc.player.ClanID == table.id);
        }

        [Fact]
        public void ClanChatCarriesMessagesAndACardDonationToAClanmatesRequest()
        {
            // Three extra Fireballs and one Sorcerer; after one Fireball is donated the donor
            // holds 2.
            Player p = Seed("donor", x => { x.PlayerProgress.Level = 2; Give(x, CardId.Fireball, 3); Give(x, CardId.Sorcerer, 1); });
            Player mate = Seed("requester", x => x.PlayerProgress.Level = 2);
            string session = Guid.NewGuid().ToString();
            string guid;
            Clan clan;
            lock (Server.Sync)
            {
                clan = new Clan { id = Server.NewId(), Name = "Guild", Recruitment = ClanRecruitmentType.Public };
                Server.Clans[clan.id] = clan;
                Server.Chat.AddMember(clan, mate, ClanRank.Leader);
                Server.Chat.AddMember(clan, p, ClanRank.Member);
                // A session token registered to the requester lets the raw chat connection
                // authenticate as that player.
                Server.Sessions[session] = mate;
                guid = Server.Chat.NewChatGuid(mate);
            }
            LaunchToMenu("donor");
            Until(() => Pmc.mainMenu.clanScreen.clanHub.gameObject.activeSelf && SiegeHost.Pmc.ClanChatIsAvailable());

            Run("chat hello clan");
            // Either the echoed chat line or the cleared input field counts as the message having
            // been sent.
            Until(() => Logged("chat: donor: hello clan") || Pmc.mainMenu.clanScreen.clanHub.messageInputField.text == string.Empty);

            // the clanmate, on a device of their own, asks the clan for Fireballs
            using (TcpClient other = new TcpClient(SiegeServer.Host, Server.ChatPort))
            {
                // Authentication goes first on the raw connection, carrying the clan id, the
                // profile id, the chat GUID and the session token.
                Send(other, new SiegeMessage { messageType = SiegeMessageType.RequestAuthentication, ClanId = clan.id, InitiatingPlayer = mate.PublicProfileID, chatGUID = guid, sessionToken = session });
                Send(other, new SiegeMessage { messageType = SiegeMessageType.DonationRequest, CardRequest = CardId.Fireball, TotalAllowed = 10 });
                // The second of ticking lets the game receive the request before the hub is shown;
                // that command's result is not asserted.
                Host.TickFor(1f);
                Commands.Run("hub");
                Until(() => Logged("donation request 1: requester asks for Fireball, 0/"));

                Run("donate 1");
                // One Fireball moves from the donor to the requester, on the server and on the
                // client.
                Until(() => mate.GetCardById(CardId.Fireball).Quantity == 1 && Pmc.player.GetCardById(CardId.Fireball).Quantity == 2);
                // The donor's gold becomes exactly the common-card donation reward.
                Until(() => Pmc.player.PlayerProgress.Gold == Server.Meta.clanRuleset.commonCardDonationGoldReward);

                // a request of one rare card, which the donation fills
                lock (Server.Sync) mate.NextDonationRequestTime = DateTime.UtcNow;
                // The request time was reset just before this so the server accepts a second
                // request; a Sorcerer request logs 0/1.
                Send(other, new SiegeMessage { messageType = SiegeMessageType.DonationRequest, CardRequest = CardId.Sorcerer });
                Host.TickFor(1f);
                Commands.Run("hub");
                Until(() => Logged("donation request 1: requester asks for Sorcerer, 0/1"));
                Run("donate 1");
                Until(() => mate.GetCardById(CardId.Sorcerer) != null && mate.GetCardById(CardId.Sorcerer).Quantity == 1);
            }

            Run("requestcard Fireball");
            // The player's own request puts the next allowed request time in the future.
            Until(() => Pmc.player.NextDonationRequestTime > DateTime.UtcNow);
            Run("requestcard Haste");
            // While that time has not passed, the request button is hidden.
            Assert.True(Logged("the request button is hidden"));

            // the filled request stays out of the feed when the clan's history brings it back
            Host.Stop();
            // Clearing the log keeps lines from the first run out of the checks after the
            // relaunch.
            lock (Log) Log.Clear();
            LaunchToMenu("donor");
            Until(() => Pmc.mainMenu.clanScreen.clanHub.gameObject.activeSelf && SiegeHost.Pmc.ClanChatIsAvailable());
            Host.TickFor(1f);
            Run("hub");
            Until(() => Logged("requester asks for Fireball, 1/10 given"));
            // The clan's history brings back the Fireball request at 1/10, and the filled Sorcerer
            // request stays out.
            Assert.False(Logged("asks for Sorcerer"));

            // a clanmate's message longer than the chat buffer drops the connection instead of hanging the game
            using (TcpClient other = new TcpClient(SiegeServer.Host, Server.ChatPort))
            {
                Send(other, new SiegeMessage { messageType = SiegeMessageType.RequestAuthentication, ClanId = clan.id, InitiatingPlayer = mate.PublicProfileID, chatGUID = guid, sessionToken = session });
                Send(other, new SiegeMessage { messageType = SiegeMessageType.Chat, MessageText = new string('a', 5000) });
                // The game logs a connection error for the 5000-character message.
                Until(() => Logged("ClanChat connection error: Message larger than the receive buffer"));
            }
        }

        static void Send(TcpClient client, SiegeMessage message)
        {
            // The message is framed with its length prefix and written to the socket raw, as the
            // chat server would read it.
            byte[] bytes = ClanChatBinarySerializer.SerializeWithLengthPrefix(message);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        [Fact]
        public void NewsShowsTheServersItemsAndTheInboxPaysAGiftButRefusesAnInviteWhileInAClan()
        {
            Player p = Seed("inbox", x =>
            {
                x.PlayerProgress.Level = 2;
                // The 250 in this message is the gold the Gift pays, as the last check confirms.
                x.Inbox.AddCustomerServiceMessage(DateTime.UtcNow, "Gift", "For you", 0, 250, 0, 0, 0);
            });
            lock (Server.Sync)
            {
                Clan own = new Clan { id = Server.NewId(), Name = "Home", Recruitment = ClanRecruitmentType.Public };
                Server.Clans[own.id] = own;
                Server.Chat.AddMember(own, p, ClanRank.Leader);
                // The invite names a clan id the server has never registered, while p already
                // leads Home.
                p.Inbox.AddClanInvite(DateTime.UtcNow.AddMinutes(1), "Elsewhere", Server.NewId(), "Someone", Server.NewId());
            }
            LaunchToMenu("inbox");

            Run("news");
            Until(() => Logged("Welcome: The servers of this machine are running."));

            Run("inbox");
            Until(() => Logged("inbox: 2 item(s)"));
            Run("inboxbutton 2");
            // Item 2 is the invite; accepting it while in a clan brings up the join-failure popup.
            Until(() => Logged("popup: JoinClanFail_Header"));
            // Pressing whatever the popup's primary button reads keeps its label out of the test.
            Run("press " + InfoPopupUI.instance.primaryButtonText.text);
            Run("inboxbutton 1");
            // The gift pays its 250 gold and leaves a single inbox entry.
            Until(() => p.PlayerProgress.Gold == 250 && p.Inbox.entries.Count == 1 && Pmc.player.PlayerProgress.Gold == 250);
        }

        [Fact]
        public void LeaderboardsRankPlayersNowAndLastSeasonAndShowNoClanRowsWithoutClans()
        {
            Seed("ranked", x => { x.PlayerProgress.VictoryPoints = 900; x.PlayerProgress.LastSeasonRank = 2; x.Stats.HighestVictoryPoints = 950; });
            Seed("champion", x => { x.PlayerProgress.VictoryPoints = 1200; x.PlayerProgress.LastSeasonRank = 1; x.Stats.HighestVictoryPoints = 1300; });
            LaunchToMenu("ranked");

            Run("leaderboard");
            // The current ranking orders players by victory points: 1200 before 900.
            Until(() => Logged("1. champion 1200") && Logged("2. ranked 900"));
            Run("leaderboard clans");
            // With no clans on the server, the clan board has no rows and an empty first name.
            Until(() => Logged("(no rows)") && Pmc.mainMenu.battleScreen.leaderboardUI.FirstName.text == string.Empty);
            Run("leaderboard lastseason");
            // Last season ranks by highest victory points, so the rank-1 player shows 1300.
            Until(() => Logged("1. champion 1300"));
        }

        [Fact]
        public void ProfilesShowTheOwnAndAPublicProfileAndAnUnknownPlayerIsAnError()
        {
            Player other = Seed("public", x => { x.Stats.Wins = 7; });
            Seed("profiles");
            LaunchToMenu("profiles");

            Run("profile");
            Until(() => Logged("profile: profiles"));
            Run("profile " + other.PublicProfileID);
            Until(() => Logged("profile: public") && Logged("wins 7"));
            Run("profile no-such-player");
            // An unknown profile id ends in a native alert.
            Until(() => Logged("Native alert"));
        }

        [Fact]
        public void AccountLinkMovesTheDeviceByCodeAndFacebookAndGooglePlayStaySignedOut()
        {
            Player old = Seed("old phone");
            Seed("new phone");
            LaunchToMenu("old phone");
            Run("linkcode");
            Until(() => Logged("device link code: "));
            string code;
            // The code is the single key in the server's link map that points to the old phone's
            // player.
            lock (Server.Sync) code = Server.DeviceLinkCodes.Single(x => x.Value == old).Key;
            Run("facebook");
            Run("googleplay");
            // Both social sign-ins fail in this host.
            Until(() => Logged("SOCIAL AUTHENTICATE FAIL"));
            // The host is stopped before the same test relaunches as the other device.
            Host.Stop();

            LaunchToMenu("new phone");
            Run("link 000000");
            // A code the server does not hold shows the link screen's error section.
            Until(() => Logged("device link: the error section shows"));
            Run("link " + code);
            // Linking with the real code logs the new phone into the old player, back at the main
            // menu.
            Until(() => SiegeHost.MenuBuilt && Pmc.player.PublicProfileID == old.PublicProfileID);
            // After the link, social sign-in is still inactive.
            Assert.False(SocialManager.instance.isSociallyActive);
        }

        [Fact]
        public void AttributionAndPushTokenAreSentAndAchievementsNeedGooglePlay()
        {
            Player p = Seed("sdk");
            LaunchToMenu("sdk");

            Run("attribution organic spring");
            // The attribution data reaches the server with campaign "spring", and the game clears
            // its changed flag once it has been sent.
            Until(() => p.Info.AttributionData != null && p.Info.AttributionData.Campaign == "spring" && !GameMaster.AttributionDataChanged);
            Run("pushtoken device-token-1");
            // The push token is stored as the registration id on both sides.
            Until(() => p.GcmRegistrationID == "device-token-1" && Pmc.player.GcmRegistrationID == "device-token-1");
            Run("achievements");
            // Without a store sign-in, the achievements button is greyed out.
            Assert.True(Logged("the achievements button is greyed out"));
        }
    }
}
