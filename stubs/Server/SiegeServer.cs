// Stand-in for the game's servers (web API, battle relay, clan chat): one program that listens on
// 127.0.0.1 only, keeps every player in memory and answers with the game's own payload classes,
// computed with the shared rules of Dalvodor.Siege.SharedDataDefinitions. It never verifies a
// store receipt as paid. Not a rebuild of the real servers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Siege.Server
{
    /// <summary>
    /// The three servers and the state they share. Every change to that state happens under Sync.
    /// </summary>
    public class SiegeServer
    {
        /// <summary>The only client version the version check answers OKAY for.</summary>
        public const string ClientVersion = "1.6.146";
        public const string Host = "127.0.0.1";
        public const int DefaultHttpPort = 5080;
        public const int DefaultRelayPort = 5081;
        public const int DefaultChatPort = 5082;
        /// <summary>Where every player logs in from, continent/country (this machine has no address lookup).</summary>
        public const string DefaultLocation = "EU/GB";

        public readonly object Sync = new object();
        public readonly Random Rng = new Random();

        public int HttpPort { get; private set; }
        public int RelayPort { get; private set; }
        public int ChatPort { get; private set; }
        public string DataDir { get; private set; }

        /// <summary>Given out in status.json and expected back as the version-check passcode.</summary>
        public readonly string LoginKey = Guid.NewGuid().ToString("N");

        /// <summary>Where every player logs in from (--location sets it).</summary>
        public string Location = DefaultLocation;

        public MetaRuleset Meta;
        public ServerValues Values;
        public BattleRuleset Battle;
        public ChallengesRuleset Challenges;
        public string MetaJson, BattleJson, MetaHash, BattleHash, ChallengesHash, NewsJson;

        public readonly Dictionary<string, Player> PlayersByProfile = new Dictionary<string, Player>();
        public readonly Dictionary<string, Player> PlayersByDevice = new Dictionary<string, Player>();
        public readonly Dictionary<string, Player> Sessions = new Dictionary<string, Player>();
        public readonly Dictionary<string, Clan> Clans = new Dictionary<string, Clan>();
        public readonly Dictionary<string, Match> Matches = new Dictionary<string, Match>();
        public readonly List<BattleLog> Logs = new List<BattleLog>();
        public readonly Dictionary<string, List<ProcessedAction>> PendingActions = new Dictionary<string, List<ProcessedAction>>();
        public readonly Dictionary<string, Player> DeviceLinkCodes = new Dictionary<string, Player>();

        WebApi web;
        public BattleRelay Relay;
        public ClanChat Chat;

        /// <summary>
        /// Loads the rules from dataDir (null: the data folder of the repository) and starts the web
        /// API, the relay and the chat server on 127.0.0.1. A port of 0 picks a free one.
        /// </summary>
        public static SiegeServer Start(int httpPort, int relayPort, int chatPort, string dataDir = null)
        {
            SiegeServer server = new SiegeServer();
            server.DataDir = dataDir ?? FindDataDir();
            server.LoadRules();
            server.Relay = new BattleRelay(server, relayPort);
            server.RelayPort = server.Relay.Port;
            server.Chat = new ClanChat(server, chatPort);
            server.ChatPort = server.Chat.Port;
            server.web = new WebApi(server, httpPort);
            server.HttpPort = server.web.Port;
            return server;
        }

        public void Stop()
        {
            web.Stop();
            Relay.Stop();
            Chat.Stop();
        }

        /// <summary>The data folder next to the repository root, found upward from here or the program.</summary>
        public static string FindDataDir()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "data");
                    if (File.Exists(Path.Combine(candidate, "metarules.json")))
                    {
                        return candidate;
                    }
                }
            }
            throw new DirectoryNotFoundException("No data folder with metarules.json found; pass --data DIR");
        }

        void LoadRules()
        {
            MetaJson = File.ReadAllText(Path.Combine(DataDir, "metarules.json"));
            BattleJson = File.ReadAllText(Path.Combine(DataDir, "battlerules.json"));
            string challengesJson = File.ReadAllText(Path.Combine(DataDir, "challengerules.json"));
            NewsJson = File.ReadAllText(Path.Combine(DataDir, "news.json"));
            Values = JsonConvert.DeserializeObject<ServerValues>(File.ReadAllText(Path.Combine(DataDir, "server.json")));
            Meta = JsonConvert.DeserializeObject<MetaRuleset>(MetaJson);
            Battle = JsonConvert.DeserializeObject<BattleRuleset>(BattleJson);
            Challenges = JsonConvert.DeserializeObject<ChallengesRuleset>(challengesJson);
            MetaHash = Hash(MetaJson);
            BattleHash = Hash(BattleJson);
            ChallengesHash = Hash(challengesJson);
        }

        /// <summary>
        /// Listens on Host:port (0: any free port) and reads each connection on a thread of its
        /// own, until the listener stops.
        /// </summary>
        internal static TcpListener Listen(int port, string name, Action<TcpClient> read)
        {
            TcpListener tcp = new TcpListener(IPAddress.Parse(Host), port);
            tcp.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = tcp.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    client.NoDelay = true;
                    client.SendTimeout = 5000;
                    new Thread(() => read(client)) { IsBackground = true, Name = name + " connection" }.Start();
                }
            }) { IsBackground = true, Name = name + " accept" }.Start();
            return tcp;
        }

        static string Hash(string text)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty).Substring(0, 16);
            }
        }

        /// <summary>Calls a shared rule the game keeps private (the new-player and tutorial-chest helpers).</summary>
        public static object CallRule(Type type, object target, string name, params object[] args)
        {
            MethodInfo method = type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            return method.Invoke(target, args);
        }

        public string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        #region Players

        /// <summary>
        /// A new player as the rules start one: the tutorial hand's cards and decks, four empty chest
        /// slots, the kingdom of level 0, the first tutorial match ahead.
        /// </summary>
        public Player CreatePlayer(string deviceID)
        {
            Player p = new Player();
            p.id = NewId();
            p.PublicProfileID = NewId();
            p.PlayerIDHash = "#" + p.PublicProfileID.Replace("-", string.Empty).ToUpper().Substring(0, 8);
            p.DisplayName = "NewPlayer";
            p.AssociatedDeviceIDs = new List<string> { deviceID };
            p.AssociatedDevices = new Dictionary<string, DeviceAssociation>();
            p.Stats = new PlayerStats { FirstLogin = DateTime.UtcNow };
            p.Info = new PlayerInformation();
            p.Identities = new PlayerIdentities();
            p.iosDevicePushTokens = new List<string>();
            p.PendingDraftRewards = new List<ChestReward>();
            p.StoreContents = new StoreContents
            {
                CardTypesBought = new List<int> { 0, 0, 0, 0, 0 },
                ChestTypesBought = new List<int>(),
                slotCardIds = new List<CardId>()
            };
            p.PlayerProgress = new PlayerProgress
            {
                Achievements = new List<Achievement>(),
                purchasedTierBundle = new List<TierBundleID>(),
                purchasedTierBundleTiers = new List<int>(),
                purchasedMegaOffers = new List<string>()
            };
            if (Meta.KingdomAwards[0] != KingdomId.None)
            {
                p.PlayerProgress.AwardedKingdoms.Add(Meta.KingdomAwards[0]);
                p.CurrentKingdom = Meta.KingdomAwards[0];
            }
            StartTutorial(p);
            RotateStore(p);
            GiveOffer(p);
            PlayersByProfile[p.PublicProfileID] = p;
            PlayersByDevice[deviceID] = p;
            return p;
        }

        /// <summary>Puts a player at the start of the first tutorial match with the tutorial hand.</summary>
        public void StartTutorial(Player p)
        {
            p.PlayerProgress.Cards = (List<Card>)CallRule(typeof(Player), null, "StartingTutorialCards", Meta);
            p.Decks = (List<Deck>)CallRule(typeof(Player), null, "StartingTutorialDeck", Meta);
            p.CurrentDeck = 0;
            p.PlayerProgress.CurrentChests = new ChestSlot[4];
            p.PlayerProgress.Gold = 0;
            p.PlayerProgress.Gems = 0;
            p.currentActiveTutorial = Tutorial.TutorialFirstMatch;
            p.completedTutorialActions = 0;
        }

        /// <summary>Ends the tutorials with the non-tutorial starting hand added to the player's cards and decks.</summary>
        public void EndTutorial(Player p)
        {
            foreach (Card card in (List<Card>)CallRule(typeof(Player), null, "StartingCards", Meta))
            {
                if (!p.HasCard(card.CardId))
                {
                    p.PlayerProgress.Cards.Add(card);
                }
            }
            p.Decks = (List<Deck>)CallRule(typeof(Player), null, "StartingDeck", Meta);
            p.CurrentDeck = 0;
            p.UpdateTutorial(Tutorial.None, 0);
            StoreDecks(p);
        }

        /// <summary>
        /// The decks as stored: ending the tutorial puts one Deck object in every slot, and a
        /// server that stores its players hands them back as separate decks, so they are copied
        /// apart here as storage would.
        /// </summary>
        public void StoreDecks(Player p)
        {
            p.Decks = JsonConvert.DeserializeObject<List<Deck>>(JsonConvert.SerializeObject(p.Decks));
        }

        public Player FindProfile(string publicProfileId)
        {
            Player p;
            return publicProfileId != null && PlayersByProfile.TryGetValue(publicProfileId, out p) ? p : null;
        }

        public Clan FindClan(string clanId)
        {
            Clan c;
            return clanId != null && Clans.TryGetValue(clanId, out c) ? c : null;
        }

        /// <summary>The clans, each scored with the sum of its members' victory points (the clan board and the clan search rank by it).</summary>
        public IEnumerable<Clan> ScoredClans()
        {
            foreach (Clan clan in Clans.Values)
            {
                clan.Score = clan.Members.Keys.Select(FindProfile).Where(p => p != null).Sum(p => p.PlayerProgress.VictoryPoints);
            }
            return Clans.Values;
        }

        public void QueueAction(Player p, ProcessedAction action)
        {
            List<ProcessedAction> list;
            if (!PendingActions.TryGetValue(p.PublicProfileID, out list))
            {
                PendingActions[p.PublicProfileID] = list = new List<ProcessedAction>();
            }
            list.Add(action);
        }

        #endregion

        #region Store and chests

        /// <summary>
        /// The card deals: one common, one uncommon and one card of a higher rarity the player's tier
        /// reaches, changing once a day. While a tutorial runs, the third deal is the Phantom its
        /// store step buys (Player.TutorialStateIsValid, second metagame step 15). The limited card
        /// bundle is the one the rules have on sale (GetLimitedCardBundle); the tier bundle offer,
        /// at the rules' odds, one of the bundles of the player's tier.
        /// </summary>
        public bool RotateStore(Player p)
        {
            if (DateTime.UtcNow < p.StoreContents.NextStoreRotation)
            {
                return false;
            }
            StoreContents contents = p.StoreContents;
            contents.RotationCount++;
            contents.NextStoreRotation = DateTime.UtcNow.Date.AddDays(1);
            contents.CardTypesBought = new List<int> { 0, 0, 0, 0, 0 };
            contents.slotCardIds = new List<CardId>
            {
                StoreCard(p, r => r == Rarity.Common, contents.RotationCount),
                StoreCard(p, r => r == Rarity.Uncommon, contents.RotationCount),
                p.currentActiveTutorial != Tutorial.None ? CardId.Phantom : StoreCard(p, r => r != Rarity.Common && r != Rarity.Uncommon, contents.RotationCount)
            };
            contents.limitedCardBundle = Meta.StoreRules.GetLimitedCardBundle(Meta, p, DateTime.UtcNow);
            List<TierBundleRuleV2> tierBundles = Meta.StoreRules.TierBundleItemsV2.Where(b => b.Tier == p.PlayerProgress.Tier).ToList();
            contents.tierBundleOfferV2 = tierBundles.Count > 0 && Rng.NextDouble() < Meta.StoreRules.OddsForTierBundle ? tierBundles[Rng.Next(tierBundles.Count)].bundleID : null;
            return true;
        }

        /// <summary>
        /// The deal-refresh state as the shop reads it: the gem price, the refreshes left today (full
        /// again each day), the tier that unlocks it, and whether one can be made now.
        /// </summary>
        public void KeepDealState(Player p)
        {
            PlayerStoreDealState deals = p.StoreDealState;
            if (deals.LastTimePlayerRefreshedDeals.Date < DateTime.UtcNow.Date)
            {
                deals.NumberOfDealRefreshesLeftToday = Values.DealRefreshesPerDay;
            }
            deals.GemCostToRefreshDeals = Values.DealRefreshGemCost;
            deals.TierToUnlockFeature = Values.DealRefreshTier;
            deals.CanRefreshDeals = p.DisplayTier() >= deals.TierToUnlockFeature && deals.NumberOfDealRefreshesLeftToday > 0;
        }

        /// <summary>The offer track of the shop's offer card (OfferState.GetCurrentOffer's default).</summary>
        public const string OfferTrack = "shopa1";

        /// <summary>
        /// The offers, in their plainest form: a player holds the rules' first offer entry on the
        /// shop's offer track, priced in gold or gems as the entry is (an entry sold at the store
        /// is a store offer under its SKU), with a blank image, the link button of server.json and no timer.
        /// </summary>
        public void GiveOffer(Player p)
        {
            MegaOfferRule rule = Meta.StoreRules.MegaOfferRules == null ? null : Meta.StoreRules.MegaOfferRules.FirstOrDefault();
            if (rule == null)
            {
                return;
            }
            p.OfferState.CurrentOffers[OfferTrack] = new CurrentOffer
            {
                Offer = rule.OfferCode,
                Track = OfferTrack,
                ImageURL = "http://" + Host + ":" + HttpPort + "/offers/" + rule.OfferCode + ".png",
                Type = rule.PurchaseType == OfferPurchaseType.Gold ? CurrentOffer.OfferPurchaseType.Coin
                    : rule.PurchaseType == OfferPurchaseType.Gems ? CurrentOffer.OfferPurchaseType.Gem : CurrentOffer.OfferPurchaseType.IAP,
                quantity = rule.PurchaseType == OfferPurchaseType.Gold ? rule.GoldCost : rule.GemCost,
                IAPSKU = rule.StoreId,
                ButtonText = Values.OfferButtonText,
                StartRun = DateTime.UtcNow
            };
        }

        CardId StoreCard(Player p, Func<Rarity, bool> rarity, int rotation)
        {
            List<MetaCardRule> pool = AvailableCards(p.PlayerProgress.Tier, rarity);
            return pool.Count == 0 ? CardId.None : pool[rotation % pool.Count].CardId;
        }

        public List<MetaCardRule> AvailableCards(int tier, Func<Rarity, bool> rarity)
        {
            return Meta.Cards.Where(c => rarity(c.Rarity) && c.AvailableTier <= tier && !c.CardInPreview
                && SharedConstants.CardTypeValid(c.CardId) && !SharedConstants.CardComingSoon(c.CardId, c, DateTime.UtcNow)).ToList();
        }

        /// <summary>
        /// Opens a chest for the player: the tutorial chests give the tutorial's own cards; other
        /// chests give each rarity's minimum card count of one card that tier reaches, and the lowest
        /// rarity (Uncommon for the Magic chest) what those leave of the chest's card count (a chest
        /// with drafts offers as many cards of that rarity to choose from), gold between the chest's
        /// bounds and, by chance, its gems.
        /// </summary>
        public ChestOpenPayload OpenChest(Player p, int chestId, int tier, ChestContentsRarityRule chest = null)
        {
            chest = chest ?? Meta.GetChestById(chestId);
            ChestReward reward = new ChestReward();
            if (chest.Drafts > 0)
            {
                reward.CardRewardChoices = Enumerable.Range(0, chest.Drafts).Select(d => new List<CardRewardObject>()).ToList();
            }
            if (chestId == (int)ChestRarity.TutorialOne)
            {
                CallRule(typeof(ChestReward), reward, "CreateTutorialOneCardRewards", Meta, p);
            }
            else if (chestId == (int)ChestRarity.TutorialTwo)
            {
                CallRule(typeof(ChestReward), reward, "CreateTutorialTwoCardRewards", Meta);
            }
            else
            {
                Rarity lowest = chestId == Meta.GetChestIDByName("Magic") ? Rarity.Uncommon : Rarity.Common;
                Dictionary<Rarity, int> counts = Enum.GetValues(typeof(Rarity)).Cast<Rarity>().Where(r => r != Rarity.MAX && r != lowest)
                    .ToDictionary(r => r, r => chest.MinimumCardCountForRarity(chestId, r, tier, Meta, p));
                counts[lowest] = chest.CardCountForTier(tier) - counts.Values.Sum();
                foreach (Rarity rarity in counts.Keys.OrderBy(r => r))
                {
                    int count = counts[rarity];
                    List<MetaCardRule> pool = AvailableCards(tier, r => r == rarity);
                    int first = Rng.Next(Math.Max(1, pool.Count));
                    for (int d = 0; count > 0 && pool.Count > 0 && d < Math.Max(1, chest.Drafts); d++)
                    {
                        CardId cardId = pool[(first + d) % pool.Count].CardId;
                        (reward.CardRewardChoices == null ? reward.CardRewards : reward.CardRewardChoices[d]).Add(new CardRewardObject { CardId = cardId, Rarity = rarity, Quantity = count, NewCard = !p.HasCard(cardId) });
                    }
                }
            }
            reward.Gold = Rng.Next(chest.GoldMinForTier(tier), chest.GoldMaxForTier(tier) + 1);
            if (Rng.NextDouble() < chest.GemsChance)
            {
                reward.Gems = chest.GemsForTier(tier);
            }
            reward.ApplyRewardsToPlayer(p);
            return new ChestOpenPayload
            {
                Succeeded = true,
                ChestId = chestId,
                Tier = tier,
                Reward = reward,
                achievementPayloads = new List<AchievementReportPayload>(),
                Player = p
            };
        }

        public ChestOpenPayload ChestFailed(Player p, string error)
        {
            return new ChestOpenPayload { Succeeded = false, ErrorMessage = error, achievementPayloads = new List<AchievementReportPayload>(), Player = p };
        }

        #endregion

        #region Matches

        /// <summary>
        /// A match waiting in the bracket for a second player, or a new one; friendly and challenge
        /// matches are brackets of their own.
        /// </summary>
        public Match JoinMatch(Player p, string bracket, string rulesetVersion)
        {
            // a battle under way is rejoined; a wait in another bracket is given up
            Match own = ActiveMatch(p);
            if (own != null && (own.Started || own.Bracket == bracket))
            {
                return own;
            }
            if (own != null)
            {
                Cancel(own);
            }
            Match match = Matches.Values.FirstOrDefault(m => m.Bracket == bracket && m.RulesetVersion == rulesetVersion && m.IsWaiting);
            if (match == null)
            {
                match = new Match(NewId(), bracket, rulesetVersion, (uint)Rng.Next());
                Matches[match.Guid] = match;
            }
            match.AddPlayer(p.PublicProfileID);
            return match;
        }

        public void Cancel(Match match)
        {
            Matches.Remove(match.Guid);
            match.Settled = true;
        }

        /// <summary>The match a battle token names, when the player is in it and it has not ended.</summary>
        public Match TokenMatch(Player p, string token)
        {
            string[] fields = token.Split(':');
            Match match;
            return fields.Length >= 6 && Matches.TryGetValue(fields[4], out match) && !match.Settled && match.Seat(p.PublicProfileID) >= 0 ? match : null;
        }

        /// <summary>The player's match that has not ended yet, if any.</summary>
        public Match ActiveMatch(Player p)
        {
            return Matches.Values.FirstOrDefault(m => !m.Settled && m.Seat(p.PublicProfileID) >= 0);
        }

        public BattleTokenPayload TokenPayload(Match match, Player p)
        {
            return new BattleTokenPayload { battleToken = match.Token(p.PublicProfileID, RelayPort), increaseRangeRequestInterval = 15, isCancelable = match.Bracket != "friendly" };
        }

        /// <summary>
        /// Settles a match from what its clients reported: stores the battle log, moves victory
        /// points, gold, chests and challenge progress, and wakes the reward routes.
        /// </summary>
        public void Settle(Match match, NetworkMessageCompletion completion, long endFrame)
        {
            if (match.Settled)
            {
                return;
            }
            match.Settled = true;
            BattleLog log = match.Log;
            if (log.header.players == null)
            {
                log.header.players = match.Players.Select(id => FindProfile(id) == null ? null : FindProfile(id).GetPlayerProfile()).ToArray();
            }
            log.header.completionReason = completion.Reason;
            log.header.winningPlayer = completion.Winner;
            log.header.player0DestructionPoints = completion.Points0;
            log.header.player1DestructionPoints = completion.Points1;
            log.lastSimulationFrame = endFrame;
            for (int seat = 0; seat < match.Players.Count; ++seat)
            {
                Player p = FindProfile(match.Players[seat]);
                if (p != null)
                {
                    match.Rewards[seat] = Reward(match, p, seat, completion);
                }
            }
            log.header.player0VictoryPointDelta = match.Rewards[0] == null ? 0 : match.Rewards[0].VictoryPoints;
            log.header.player1VictoryPointDelta = match.Rewards[1] == null ? 0 : match.Rewards[1].VictoryPoints;
            if (match.Started)
            {
                Logs.Add(log);
            }
            Monitor.PulseAll(Sync);
        }

        PlayerBattleRewardPayload Reward(Match match, Player p, int seat, NetworkMessageCompletion completion)
        {
            bool won = (seat == 0 && completion.Winner == WinningPlayer.Player0) || (seat == 1 && completion.Winner == WinningPlayer.Player1);
            bool draw = completion.Winner == WinningPlayer.Draw;
            PlayerBattleRewardPayload payload = new PlayerBattleRewardPayload
            {
                PlayerWon = won,
                DestructionPoints = seat == 0 ? completion.Points0 : completion.Points1,
                achievementPayloads = new List<AchievementReportPayload>(),
                Player = p
            };
            if (match.Bracket == "friendly" || !match.Started)
            {
                return payload;
            }
            PlayerStats stats = p.Stats;
            stats.TotalGames++;
            stats.LastBattle = DateTime.UtcNow;
            if (won) { stats.Wins++; stats.LastWin = DateTime.UtcNow; } else if (draw) { stats.Draws++; } else { stats.Losses++; }
            if (match.ChallengeId != null)
            {
                ChallengeResult(p, payload, won, draw);
                return payload;
            }
            payload.VictoryPoints = won ? 30 : draw ? 0 : -20;
            payload.TierChanged = p.AddVictoryPoints(Meta, new ServerRuleset(), payload.VictoryPoints);
            p.AddChampionChestPoints(Meta, payload.DestructionPoints);
            if (won)
            {
                payload.GoldAward = Meta.WonMatchGoldRewardByTier[Math.Min(p.PlayerProgress.Tier, Meta.WonMatchGoldRewardByTier.Count - 1)];
                p.PlayerProgress.Gold += payload.GoldAward;
                int slot = Array.IndexOf(p.PlayerProgress.CurrentChests, null);
                List<int> rotation = Meta.ChestRewardRuleset.ChestRotation;
                if (slot >= 0 && rotation.Count > 0)
                {
                    payload.Chest = new ChestSlot { Rarity = rotation[p.PlayerProgress.ChestRewardSequenceIndex % rotation.Count], Tier = p.PlayerProgress.Tier };
                    p.PlayerProgress.ChestRewardSequenceIndex++;
                    p.PlayerProgress.CurrentChests[slot] = payload.Chest;
                    stats.ChestsWon++;
                }
            }
            return payload;
        }

        /// <summary>Counts the battle in the player's challenge and pays its one-time reward for the new win count.</summary>
        void ChallengeResult(Player p, PlayerBattleRewardPayload payload, bool won, bool draw)
        {
            ChallengeState state = p.ChallengeState;
            ChallengeRule rule = Challenges.FindChallenge(state.id ?? string.Empty);
            if (rule == null || state.Complete)
            {
                return;
            }
            if (won) { state.Wins++; } else if (!draw) { state.Losses++; }
            state.Complete = state.Wins >= rule.MaxWins || state.Losses >= rule.MaxLosses;
            payload.ChallengeCompleted = state.Complete;
            string key = rule.Id + "-->" + state.Wins;
            OneTimeChallengeRewardRule oneTime = rule.OneTimeRewards.LastOrDefault(r => r.WinsRequired == state.Wins);
            if (!won || oneTime == null || p.ChallengeHistory.ClaimedChallengeRewards.Contains(key))
            {
                return;
            }
            p.ChallengeHistory.ClaimedChallengeRewards.Add(key);
            payload.ChallengeRewards = Award(p, oneTime.GoldAward, oneTime.GemAward, oneTime.ChestAwards, oneTime.CardAward, new GenericRewardPayload());
        }

        /// <summary>Pays gold, gems, chests and cards and lists them in the reward payload.</summary>
        public T Award<T>(Player p, int gold, int gems, IEnumerable<GenericChestAward> chests, Dictionary<CardId, int> cards, T payload) where T : GenericRewardPayload
        {
            p.PlayerProgress.Gold += gold;
            p.PlayerProgress.Gems += gems;
            payload.GoldAwarded = gold;
            payload.GemsAwarded = gems;
            payload.ChestPayloads = new List<ChestOpenPayload>();
            payload.CardPayloads = new List<CardRewardObject>();
            payload.AchievementPayloads = new List<AchievementReportPayload>();
            foreach (GenericChestAward chest in chests ?? new List<GenericChestAward>())
            {
                payload.ChestPayloads.Add(OpenChest(p, chest.ChestId, chest.UsePlayerTier ? p.PlayerProgress.Tier : chest.ChestTier));
            }
            foreach (KeyValuePair<CardId, int> card in cards ?? new Dictionary<CardId, int>())
            {
                payload.CardPayloads.Add(new CardRewardObject { CardId = card.Key, Quantity = card.Value, Rarity = Meta.GetCardRule(card.Key).Rarity, NewCard = !p.HasCard(card.Key) });
                Card owned = p.GetCardById(card.Key, true);
                owned.Quantity += card.Value;
                owned.TotalReceived += card.Value;
            }
            payload.Player = p;
            return payload;
        }

        #endregion
    }

    /// <summary>The stand-in's own values (data/server.json): the shop's deal refresh, its gem price, the refreshes a day and the tier that unlocks it.</summary>
    public class ServerValues
    {
        public int DealRefreshGemCost, DealRefreshesPerDay, DealRefreshTier;
        /// <summary>The offer card's link button ("#key#link", as SpecialOfferUI reads it).</summary>
        public string OfferButtonText;
    }

    /// <summary>What a client's EndBattle reports.</summary>
    public class NetworkMessageCompletion
    {
        public BattleCompletedReason Reason;
        public WinningPlayer Winner;
        public int Points0, Points1;
    }

    /// <summary>A battle between two players, from matchmaking through the relay to its rewards.</summary>
    public class Match
    {
        public readonly string Guid, Bracket, RulesetVersion;
        public readonly uint Seed;
        public readonly List<string> Players = new List<string>();
        public readonly List<string> ProfileKeys = new List<string>();
        public string ChallengeId;
        public bool Started, Settled;
        public readonly PlayerBattleRewardPayload[] Rewards = new PlayerBattleRewardPayload[2];
        public readonly BattleLog Log = new BattleLog();

        public Match(string guid, string bracket, string rulesetVersion, uint seed)
        {
            Guid = guid;
            Bracket = bracket;
            RulesetVersion = rulesetVersion;
            Seed = seed;
            Log.header = new BattleHeader { matchTime = DateTime.UtcNow, matchBracket = bracket, matchGUID = guid };
            Log.rulesetId = rulesetVersion;
            Log.gameSeed = seed;
            Log.lockstepFrameActions = new List<BattleLog.LockstepFrameActions>();
            Log.playerConnectionEvents = new List<BattleLog.PlayerConnectionEvent>();
            Log.playerEmoteEvents = new List<BattleLog.PlayerEmoteEvent>();
        }

        public bool IsWaiting { get { return Players.Count < 2; } }

        public int Seat(string publicProfileId)
        {
            return Players.IndexOf(publicProfileId);
        }

        public void AddPlayer(string publicProfileId)
        {
            if (Seat(publicProfileId) < 0 && IsWaiting)
            {
                Players.Add(publicProfileId);
                ProfileKeys.Add(System.Guid.NewGuid().ToString("N"));
            }
        }

        /// <summary>profileKey:relayHost:relayPort:matchBracket:matchGUID:rulesetVersion, as BattleRelayConnector reads it.</summary>
        public string Token(string publicProfileId, int relayPort)
        {
            return string.Join(":", ProfileKeys[Seat(publicProfileId)], SiegeServer.Host, relayPort.ToString(), Bracket, Guid, RulesetVersion);
        }
    }
}
