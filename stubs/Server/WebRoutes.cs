// Stand-in for the game's web API server: the route table. Each handler answers with the payload
// class the game's request reads, computed with the shared rules where they exist, else with the
// plainest answer that follows from the request and the stored player. Purchases paid with real
// money are never verified here, so they always answer not paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Siege.Server
{
    public partial class WebApi
    {
        void AddRoutes()
        {
            // boot, configuration and housekeeping
            Add("versioncheck3/*/*/*", VersionCheck);
            Add("usechinaroute", c => new UseChinaRoutePayload { UseChinaRoute = false });
            Add("authenticate", Login);
            Add("currentmetarules/{s}/*", c => new MetaRulesPayload { metaRulesJSON = c.Args[0] == server.MetaHash ? string.Empty : server.MetaJson, metaRulesHash = server.MetaHash });
            Add("currentchallengerules/*", ChallengeRules);
            Add("currentbattlerules/{s}/*", c => new BattleRulesPayload { battleRulesJSON = c.Args[0] == server.BattleHash ? string.Empty : server.BattleJson, battleRulesHash = server.BattleHash });
            Add("battlerules/*", BattleRules);
            Add("player/{s}/ping", Ping);
            Add("clearsessiontoken/*", c => { server.Sessions.Remove(c.Args[0]); return "OK"; });
            Add("maintenance/trace/{s}/*", c => { Console.WriteLine("trace from " + c.Player.DisplayName + ": " + c.Args[0] + ": " + c.Field("message")); return "OK"; });
            Add("values", c => "OK");
            Add("player/{s}/attributiondataupdate", c => { c.Player.Info.AttributionData = JsonConvert.DeserializeObject<AttributionData>(c.Field("attributionData")); return "SUCCESS"; });
            Add("player/{s}/pushtokenupdate/*/*", PushToken);
            Add("player/{s}/hasratedgame/*", c => { c.Player.Stats.LastRatedGame = DateTime.UtcNow; c.Player.Stats.LastRatedVersion = c.Args[0]; return "OK"; });

            // background player sync
            Add("player/{s}/processfreechests", c => { c.Player.ProcessFreeChests(Meta); return c.Player; });
            Add("player/{s}/processchampionchests", c => { c.Player.ProcessChampionChests(Meta); return c.Player; });
            Add("fetchstorecontents/{s}", c => new StoreContentsPayload { NewStoreContent = server.RotateStore(c.Player), Player = c.Player });
            Add("player/{s}/processactionqueue", c => new ProcessActionQueuePayload { ProcessedActions = TakeActions(c.Player), Player = c.Player });
            Add("player/{s}/checkchallenges", c => c.Player);
            Add("player/{s}/checknewoffers", c => c.Player);

            // name and profiles
            Add("player/{s}/setnamev2", SetName);
            Add("playerpublicprofile/*", Profile);
            Add("getbattleprofile/*", Profile);

            // tutorial
            Add("player/{s}/settutorial/*/*", c => { TutorialUpdatePayload payload = c.Player.UpdateTutorial((Tutorial)c.Int(0), c.Int(1)); server.StoreDecks(c.Player); return payload; });
            Add("player/{s}/fixtutorial/*/*", FixTutorial);
            Add("player/{s}/tutorialonechest", c => TutorialChest(c.Player, (int)ChestRarity.TutorialOne));
            Add("player/{s}/tutorialtwochest", c => TutorialChest(c.Player, (int)ChestRarity.TutorialTwo));
            Add("player/{s}/awardtutorialgems", c => c.Player.AwardTutorialGems(Meta));

            // deck and cards
            Add("player/{s}/swapcard/*/*/*/*", SwapCard);
            Add("player/{s}/switchdeck/*", c => { c.Player.SwitchDeck(c.Int(0)); return c.Player; });
            Add("player/{s}/copydeck/*", c => { c.Player.CopyDeck(c.Int(0), JsonConvert.DeserializeObject<List<CardId>>(c.Field("troops")), JsonConvert.DeserializeObject<List<CardId>>(c.Field("spells"))); return c.Player; });
            Add("player/{s}/setkingdom/*", SetKingdom);
            Add("player/{s}/levelupcard/*/*", c => c.Player.LevelUpCard(Meta, (CardId)c.Int(0), c.Bool(1)));

            // chests
            Add("player/{s}/startunlockchest/*", c => { c.Player.StartUnlockChest(c.Int(0), Meta); return c.Player; });
            Add("player/{s}/openchest/*/*", OpenChest);
            Add("player/{s}/openfreechest", OpenFreeChest);
            Add("player/{s}/openchampionchest", OpenChampionChest);
            Add("player/{s}/openchallengechest", OpenChallengeChest);
            Add("player/{s}/draftselection", DraftSelection);

            // shop
            Add("refreshdeals/{s}", RefreshDeals);
            Add("purchasecard/{s}/*/*/*/*", PurchaseCard);
            Add("purchasegold/{s}/*", PurchaseGold);
            Add("purchasechest/{s}/*", PurchaseChest);
            Add("purchasegems/{s}/*", c => new PurchaseGemsPayload { Succeeded = false, ErrorMessage = "PurchaseNotVerified", Player = c.Player });
            Add("purchasetierbundleV2/{s}/*", c => new PurchaseTierBundlePayload { Succeeded = false, ErrorMessage = "PurchaseNotVerified", achievementPayloads = new List<AchievementReportPayload>(), Player = c.Player });
            Add("purchasemegaoffer/{s}/*", PurchaseMegaOffer);
            Add("purchaseoffer/{s}/*/*", PurchaseOffer);

            // battles and challenges
            Add("player/{s}/joinbattle", c => server.TokenPayload(server.JoinMatch(c.Player, "ranked", server.Battle.RulesetVersion), c.Player));
            Add("player/{s}/joinchallengebattle", JoinChallengeBattle);
            Add("player/{s}/increasematchmaking/*/*", IncreaseMatchmaking);
            Add("player/{s}/cancelbattle/*", CancelBattle);
            Add("player/{s}/getmatchreward/*/*", MatchReward);
            Add("player/{s}/createfriendlybattle", CreateFriendlyBattle);
            Add("player/{s}/joinfriendlybattle", JoinFriendlyBattle);
            Add("player/{s}/joinchallenge/*", JoinChallenge);

            // replays
            Add("getplayerbattleheaders/*", c => Headers(c.Args[0], false, 20));
            Add("getplayerbattleheaderscount/*/*/*", c => c.Args[2] == ReplaySecret ? Headers(c.Args[0], true, c.Int(1)) : (object)new Status(403));
            Add("getbattleheader/*", c => (object)LogOf(c.Args[0], l => l.header) ?? string.Empty);
            Add("getbattlelog/*", c => (object)LogOf(c.Args[0], l => l) ?? string.Empty);

            // leaderboards
            Add("leaderboards/lastseason", LastSeasonLeaderboard);
            Add("leaderboards/friends/{s}", FriendsLeaderboard);
            Add("leaderboards/*/*/*", Leaderboard);

            // clans and inbox
            Add("clans/getclaninfo/*", ClanInfo);
            Add("clans/searchclans", SearchClans);
            Add("clans/defaultclansearch", c => new SearchClanPayload { Clans = server.ScoredClans().Where(cl => InLocation(cl, c)).ToList() });
            Add("clans/createclan/{s}", CreateClan);
            Add("clans/joinclan/*/{s}", JoinClan);
            Add("clans/getclanchattoken/{s}", c => c.Player.ClanID == null ? string.Empty : string.Join(":", c.Player.ClanID, SiegeServer.Host, server.ChatPort.ToString(), server.Chat.NewChatGuid(c.Player)));
            Add("player/{s}/removeinboxmessage/*", RemoveInboxMessage);

            // account linking
            Add("player/{s}/generatedevicelink", DeviceLinkCode);
            Add("player/{s}/linkdevicetoplayer/*", c => LinkDevice(c, server.DeviceLinkCodes.ContainsKey(c.Args[0]) ? server.DeviceLinkCodes[c.Args[0]] : null));
            Add("player/{s}/associatesocialidV2/*/*", AssociateSocialId);
            Add("player/{s}/movesocialidtoplayer/*/*", MoveSocialId);
            Add("player/{s}/linkdevicetoplayersocial/*/*", c => LinkDevice(c, SocialOwner(c.Args[0], c.Args[1])));
            Add("player/{s}/clearpersonalinfo", c => { c.Player.Info = new PlayerInformation(); return "OK"; });
        }

        /// <summary>The client's REPLAY_SECRET (FetchReplayHeaders), which the counted header list requires.</summary>
        const string ReplaySecret = "bad secret do not use";

        #region Boot

        /// <summary>
        /// OKAY only for the game's own version with the key status.json gave out; any other
        /// version must update and a wrong key fails, as GameMaster.HandleVersionResponse handles.
        /// </summary>
        object VersionCheck(Call c)
        {
            VersionCeckStatus status = c.Args[0] != SiegeServer.ClientVersion ? VersionCeckStatus.MUST_UPDATE
                : c.Args[2] != server.LoginKey ? VersionCeckStatus.PASSCODE_FAIL : VersionCeckStatus.OKAY;
            return new VersionCheckPayload { status = status, updateURL = "http://" + SiegeServer.Host + ":" + Port + "/", versionCanUpdateTo = SiegeServer.ClientVersion };
        }

        object Login(Call c)
        {
            string deviceID = c.Field("deviceID");
            Player p;
            if (!server.PlayersByDevice.TryGetValue(deviceID, out p))
            {
                p = server.CreatePlayer(deviceID);
            }
            p.AssociatedDevices[deviceID] = new DeviceAssociation { DeviceModel = c.Field("deviceModel"), PlatformName = c.Field("platform"), OSVersion = c.Field("osVersion"), Gaid = c.Field("gaid"), AndroidId = c.Field("AndroidId"), Idfa = c.Field("idfa"), Idfv = c.Field("idfv") };
            string[] location = server.Location.Split('/');
            p.SetPlayerInformation(location[0], location[1], null, null, null, null, null, c.Field("buildRegion"));
            p.Info.LanguageCode = c.Field("language");
            p.Stats.LoginCount++;
            p.Stats.NextToLastLogin = p.Stats.LastLogin;
            p.Stats.LastLogin = DateTime.UtcNow;
            p.Stats.LastClientVersion = c.Field("build");
            // The login answers with the chest timers brought up to date, so the client's first
            // ping (sent before the rules and the player have arrived) finds nothing to process.
            p.ProcessFreeChests(Meta);
            p.ProcessChampionChests(Meta);
            // the call's player, whose kept state (the deal refresh) Dispatch brings up to date
            c.Player = p;
            LoginPayload payload = new LoginPayload { sessionToken = server.NewId(), LoginResult = "Success", currentEmoteSet = string.Empty, playerClan = server.FindClan(p.ClanID), processedActions = TakeActions(p), Player = p };
            if (p.banDays == -1 || (p.banDays > 0 && p.banStartDate.AddDays(p.banDays) > DateTime.UtcNow))
            {
                payload.LoginResult = "Banned";
                payload.banDays = p.banDays;
                return payload;
            }
            server.Sessions[payload.sessionToken] = p;
            Match match = server.ActiveMatch(p);
            if (match != null && match.Started)
            {
                payload.activeBattleToken = match.Token(p.PublicProfileID, server.RelayPort);
            }
            return payload;
        }

        /// <summary>An empty challenge list tells the client its cached rules are current.</summary>
        object ChallengeRules(Call c)
        {
            bool current = c.Args[0] == server.ChallengesHash;
            return new CurrentChallengesPayload
            {
                challengeRulesHash = server.ChallengesHash,
                minPlayerLevel = server.Challenges.MinPlayerLevel,
                Challenges = current ? new List<ChallengeRule>() : server.Challenges.Challenges
            };
        }

        /// <summary>
        /// The battle rules under the version a battle token or replay names: the current rules,
        /// or a challenge's ruleset (the current rules with the challenge's suffix on the version).
        /// </summary>
        object BattleRules(Call c)
        {
            if (c.Args[0] != server.Battle.RulesetVersion && !server.Challenges.Challenges.Any(r => server.Battle.RulesetVersion + r.customBattleRulesetSuffix == c.Args[0]))
            {
                return new Status(404);
            }
            BattleRuleset rules = JsonConvert.DeserializeObject<BattleRuleset>(server.BattleJson);
            rules.RulesetVersion = c.Args[0];
            return rules;
        }

        object Ping(Call c)
        {
            Player p = c.Player;
            List<ProcessedAction> actions;
            return new ServerPingPayload
            {
                ServerDateTime = DateTime.UtcNow,
                CheckStoreContent = DateTime.UtcNow >= p.StoreContents.NextStoreRotation,
                CheckFreeChests = p.CheckFreeChests(Meta),
                CheckChampionChests = p.CheckChampionChests(Meta),
                CheckActionQueue = server.PendingActions.TryGetValue(p.PublicProfileID, out actions) && actions.Count > 0,
                CheckChallenges = false,
                CheckChallengeRules = c.Field("challengesHash") != server.ChallengesHash
            };
        }

        object PushToken(Call c)
        {
            if (c.Args[0] == "IPhonePlayer" || c.Args[0] == "iOS")
            {
                c.Player.iOSPushToken = c.Args[1];
            }
            else
            {
                c.Player.GcmRegistrationID = c.Args[1];
            }
            return c.Player;
        }

        List<ProcessedAction> TakeActions(Player p)
        {
            List<ProcessedAction> actions;
            if (!server.PendingActions.TryGetValue(p.PublicProfileID, out actions))
            {
                return new List<ProcessedAction>();
            }
            server.PendingActions.Remove(p.PublicProfileID);
            return actions;
        }

        #endregion

        #region Name, profiles, tutorial, deck

        object SetName(Call c)
        {
            string error;
            bool ok = c.Player.SetPlayerName(c.Field("newName"), out error);
            return new SetNamePayload { Succeeded = ok, errorCode = error, Player = c.Player };
        }

        object Profile(Call c)
        {
            Player p = server.FindProfile(c.Args[0]);
            return p == null ? (object)new Status(404) : p.GetPlayerProfile();
        }

        /// <summary>
        /// Skipping the tutorial ends it with the starting hand; any other repair starts the
        /// tutorial again from its first match, a state TutorialStateIsValid accepts.
        /// </summary>
        object FixTutorial(Call c)
        {
            if ((Tutorial)c.Int(0) == Tutorial.None)
            {
                server.EndTutorial(c.Player);
            }
            else
            {
                server.StartTutorial(c.Player);
            }
            return "OK";
        }

        object TutorialChest(Player p, int chestId)
        {
            if (p.PlayerProgress.CurrentChests[0] == null)
            {
                p.PlayerProgress.CurrentChests[0] = new ChestSlot { Rarity = chestId, Tier = p.PlayerProgress.Tier };
            }
            return p;
        }

        object SwapCard(Call c)
        {
            Deck deck = c.Player.Decks[c.Int(0)];
            CardId card = (CardId)c.Int(2);
            int slot = c.Int(3);
            if (c.Player.HasCard(card))
            {
                if ((CardType)c.Int(1) == CardType.Troop)
                {
                    if (deck.CanSwapTroop(card, slot)) { deck.SwapTroop(card, slot); }
                }
                else if (deck.CanSwapCardForCard(card, slot))
                {
                    deck.SwapCardForCard(card, slot);
                }
            }
            return c.Player;
        }

        object SetKingdom(Call c)
        {
            KingdomId kingdom = (KingdomId)c.Int(0);
            if (c.Player.PlayerProgress.AwardedKingdoms.Contains(kingdom))
            {
                c.Player.SetKingdom(kingdom);
            }
            return c.Player;
        }

        #endregion

        #region Chests

        object OpenChest(Call c)
        {
            Player p = c.Player;
            int slot = c.Int(0);
            ChestSlot chest = p.PlayerProgress.CurrentChests[slot];
            if (chest == null)
            {
                return server.ChestFailed(p, "NoChest");
            }
            int gems = 0;
            if (!chest.IsUnlocked(Meta, p, DateTime.UtcNow))
            {
                gems = chest.GemsToOpen(Meta, p, DateTime.UtcNow);
                if (!c.Bool(1) || p.PlayerProgress.Gems < gems)
                {
                    return server.ChestFailed(p, "NotEnoughGems");
                }
                p.PlayerProgress.Gems -= gems;
            }
            p.PlayerProgress.CurrentChests[slot] = null;
            ChestOpenPayload payload = server.OpenChest(p, chest.Rarity, chest.Tier);
            payload.gemsSpent = gems;
            payload.Reward.GemsSpent = gems;
            return payload;
        }

        object OpenFreeChest(Call c)
        {
            if (c.Player.FreeChestCount < 1)
            {
                return server.ChestFailed(c.Player, "NoChest");
            }
            c.Player.FreeChestCount--;
            c.Player.Stats.FreeChestsOpened++;
            return server.OpenChest(c.Player, Meta.GetChestIDByName("Free"), c.Player.PlayerProgress.Tier);
        }

        object OpenChampionChest(Call c)
        {
            Player p = c.Player;
            if (p.ChampionChestCount < 1)
            {
                return server.ChestFailed(p, "NoChest");
            }
            int chestId = p.CurrentChampionChestRarity(Meta);
            p.ChampionChestCount--;
            p.ChampionChestRarityBump = 0;
            p.ChampionChestPoints = 0;
            p.Stats.ChampionChestsOpened++;
            return server.OpenChest(p, chestId, p.PlayerProgress.Tier);
        }

        /// <summary>The challenge's own chest, once it is finished; its tier is the number of wins.</summary>
        object OpenChallengeChest(Call c)
        {
            Player p = c.Player;
            ChallengeRule rule = server.Challenges.FindChallenge(p.ChallengeState.id ?? string.Empty);
            if (rule == null || !(p.ChallengeState.Wins >= rule.MaxWins || p.ChallengeState.Losses >= rule.MaxLosses))
            {
                return server.ChestFailed(p, "ChallengeNotComplete");
            }
            int wins = p.ChallengeState.Wins;
            p.ChallengeState = new ChallengeState();
            return server.OpenChest(p, rule.ChestContents.ChestId, wins, rule.ChestContents);
        }

        object DraftSelection(Call c)
        {
            Player p = c.Player;
            List<List<int>> choices = JsonConvert.DeserializeObject<List<List<int>>>(c.Field("draftChoices"));
            for (int i = 0; p.PendingDraftRewards != null && i < p.PendingDraftRewards.Count && i < choices.Count; ++i)
            {
                p.PendingDraftRewards[i].ApplyDraftChoices(choices[i], p);
            }
            p.PendingDraftRewards = new List<ChestReward>();
            return new APIPlayerPayload { Player = p };
        }

        #endregion

        #region Shop

        /// <summary>New deals for the gem price the player's deal state names, when it allows a refresh.</summary>
        object RefreshDeals(Call c)
        {
            PlayerStoreDealState deals = c.Player.StoreDealState;
            if (!deals.CanRefreshDeals || c.Player.PlayerProgress.Gems < deals.GemCostToRefreshDeals)
            {
                return new RefreshDealsPayload { Succeeded = false, Player = c.Player };
            }
            c.Player.PlayerProgress.Gems -= deals.GemCostToRefreshDeals;
            deals.NumberOfDealRefreshesLeftToday--;
            deals.LastTimePlayerRefreshedDeals = DateTime.UtcNow;
            c.Player.StoreContents.NextStoreRotation = DateTime.MinValue;
            server.RotateStore(c.Player);
            return new RefreshDealsPayload { Succeeded = true, Player = c.Player };
        }

        /// <summary>
        /// One card, or all the cards of that rarity left today, at GetCardCost2's price; gems
        /// cover missing gold when the player allows it. Slot 3 is the limited card bundle.
        /// </summary>
        object PurchaseCard(Call c)
        {
            Player p = c.Player;
            CardId card = (CardId)c.Int(0);
            int slot = c.Int(2);
            StoreContents contents = p.StoreContents;
            PurchaseCardPayload payload = new PurchaseCardPayload { PurchasedCard = card, Player = p };
            if (slot == 3)
            {
                return PurchaseBundle(p, card, payload);
            }
            if (slot < 0 || slot >= contents.slotCardIds.Count || contents.slotCardIds[slot] != card)
            {
                return payload;
            }
            Rarity rarity = Meta.GetCardRule(card).Rarity;
            int quantity = c.Bool(1) ? Meta.StoreRules.MaxCardsPerDay[(int)rarity] - contents.CardTypesBought[(int)rarity] : 1;
            int cost = p.PlayerProgress.GetCardCost2(contents, Meta, rarity, slot, quantity);
            int gems, gold;
            if (quantity < 1 || !Pay(p, cost, c.Bool(3), out gems, out gold))
            {
                return payload;
            }
            payload.gemsSpent = gems;
            payload.goldSpent = gold;
            contents.CardTypesBought[(int)rarity] += quantity;
            payload.goldValue = cost;
            return Credit(p, card, quantity, payload);
        }

        /// <summary>Gives the bought cards and makes the payload say so.</summary>
        static PurchaseCardPayload Credit(Player p, CardId card, int quantity, PurchaseCardPayload payload)
        {
            Card owned = p.GetCardById(card, true);
            owned.Quantity += quantity;
            owned.TotalReceived += quantity;
            payload.Succeeded = true;
            payload.quantity = quantity;
            payload.NewCardCount = owned.Quantity;
            return payload;
        }

        /// <summary>
        /// The limited card bundle on sale to the player (GetLimitedCardBundle: in its sale window,
        /// not bought yet), once: the rarity's bundle quantity of the card for its gem price.
        /// </summary>
        object PurchaseBundle(Player p, CardId card, PurchaseCardPayload payload)
        {
            LimitedCardBundleRule bundle = Meta.StoreRules.GetLimitedCardBundle(Meta, p, DateTime.UtcNow);
            if (bundle == null || bundle.CardId != card)
            {
                return payload;
            }
            Rarity rarity = Meta.GetCardRule(card).Rarity;
            int gems = Meta.StoreRules.CardBundleGemCostPerRarity[(int)rarity];
            if (p.PlayerProgress.Gems < gems)
            {
                return payload;
            }
            int quantity = Meta.StoreRules.CardBundleQuantityPerRarity[(int)rarity];
            p.PlayerProgress.Gems -= gems;
            p.PlayerProgress.purchasedLimitedBundle.Add(card);
            payload.gemsSpent = gems;
            return Credit(p, card, quantity, payload);
        }

        /// <summary>Spends gold, and gems for the gold missing when allowed (StoreRule.GemsRequiredForGoldBalance).</summary>
        bool Pay(Player p, int gold, bool useGems, out int gemsSpent, out int goldSpent)
        {
            gemsSpent = 0;
            goldSpent = Math.Min(gold, p.PlayerProgress.Gold);
            int gems = Meta.StoreRules.GemsRequiredForGoldBalance(gold, p.PlayerProgress);
            if (gems > 0 && (!useGems || p.PlayerProgress.Gems < gems))
            {
                goldSpent = 0;
                return false;
            }
            gemsSpent = gems;
            p.PlayerProgress.Gems -= gems;
            p.PlayerProgress.Gold -= goldSpent;
            return true;
        }

        object PurchaseGold(Call c)
        {
            Player p = c.Player;
            GoldStoreItemRule rule = Meta.StoreRules.GetGoldRule((GoldStoreItemId)c.Int(0));
            if (rule == null || !p.PlayerProgress.CanAfforGold(rule))
            {
                return new PurchaseGoldPayload { Succeeded = false, Player = p };
            }
            p.PlayerProgress.Gems -= rule.GemCost;
            p.PlayerProgress.Gold += rule.GoldAmount;
            p.Stats.GoldBought += rule.GoldAmount;
            return new PurchaseGoldPayload { Succeeded = true, GoldAmount = rule.GoldAmount, gemsSpent = rule.GemCost, Player = p };
        }

        object PurchaseChest(Call c)
        {
            Player p = c.Player;
            int chestId = c.Int(0);
            if (Meta.GetChestById(chestId) == null)
            {
                return server.ChestFailed(p, "NoChest");
            }
            // the shop prices its chests in gems (ShopUI.PurchaseChest)
            int cost = p.PlayerProgress.GetChestCost(Meta, chestId);
            if (p.PlayerProgress.Gems < cost)
            {
                return server.ChestFailed(p, "NotEnoughGems");
            }
            p.PlayerProgress.Gems -= cost;
            p.Stats.ChestsBought++;
            ChestOpenPayload payload = server.OpenChest(p, chestId, p.PlayerProgress.Tier);
            payload.gemsSpent = cost;
            return payload;
        }

        /// <summary>Mega offers paid with gold or gems; an offer paid at the store is never verified, so it fails.</summary>
        object PurchaseMegaOffer(Call c)
        {
            MegaOfferRule rule = Meta.StoreRules.MegaOfferRules == null ? null : Meta.StoreRules.GetMegaOfferRule(c.Args[0]) ?? Meta.StoreRules.GetMegaOfferRuleBySKU(c.Args[0]);
            MegaOfferPayload payload = BuyOffer(c.Player, rule);
            if (payload.Succeeded)
            {
                c.Player.PlayerProgress.purchasedMegaOffers.Add(rule.OfferCode);
            }
            return payload;
        }

        /// <summary>The offer the player holds on a track, bought as its rule entry says; then it is held no more.</summary>
        object PurchaseOffer(Call c)
        {
            CurrentOffer offer = c.Player.OfferState.GetCurrentOffer(c.Args[0]);
            MegaOfferRule rule = offer == null || offer.Offer != c.Args[1] ? null : Meta.StoreRules.GetMegaOfferRule(offer.Offer);
            MegaOfferPayload payload = BuyOffer(c.Player, rule);
            if (payload.Succeeded)
            {
                c.Player.OfferState.CurrentOffers.Remove(offer.Track);
                c.Player.OfferState.PreviousOffers[offer.Track] = offer;
            }
            return payload;
        }

        /// <summary>Pays an offer's gold or gems and awards its contents; an unknown offer, a store offer (never verified) or too little gold or gems fails.</summary>
        MegaOfferPayload BuyOffer(Player p, MegaOfferRule rule)
        {
            if (rule == null || rule.PurchaseType == OfferPurchaseType.SKU)
            {
                return new MegaOfferPayload { Succeeded = false, ErrorMessage = rule == null ? "UnknownOffer" : "PurchaseNotVerified", Player = p };
            }
            if (p.PlayerProgress.Gold < rule.GoldCost || p.PlayerProgress.Gems < rule.GemCost)
            {
                return new MegaOfferPayload { Succeeded = false, ErrorMessage = rule.GemCost > 0 ? "NotEnoughGems" : "NotEnoughGold", Player = p };
            }
            p.PlayerProgress.Gold -= rule.GoldCost;
            p.PlayerProgress.Gems -= rule.GemCost;
            MegaOfferPayload payload = server.Award(p, rule.GoldAward, rule.GemAward, rule.ChestAwards, rule.CardAward, new MegaOfferPayload());
            payload.Succeeded = true;
            payload.GoldSpent = rule.GoldCost;
            payload.GemsSpent = rule.GemCost;
            return payload;
        }

        #endregion

        #region Battles

        object JoinChallengeBattle(Call c)
        {
            ChallengeRule rule = server.Challenges.FindChallenge(c.Player.ChallengeState.id ?? string.Empty);
            if (rule == null || c.Player.ChallengeState.Complete)
            {
                return new Status(400);
            }
            Match match = server.JoinMatch(c.Player, "challenge-" + rule.Id, server.Battle.RulesetVersion + rule.customBattleRulesetSuffix);
            match.ChallengeId = rule.Id;
            return server.TokenPayload(match, c.Player);
        }

        /// <summary>The same token while its match is still on; pairing happens in the relay by match id.</summary>
        object IncreaseMatchmaking(Call c)
        {
            Match match = server.TokenMatch(c.Player, c.Args[0]);
            return match == null ? (object)new Status(404) : server.TokenPayload(match, c.Player);
        }

        object CancelBattle(Call c)
        {
            Match match = server.TokenMatch(c.Player, c.Args[0]);
            if (match != null && !match.Started)
            {
                server.Cancel(match);
            }
            return "OK";
        }

        /// <summary>
        /// The player's rewards once the relay has settled the match; a match no client finished
        /// within 10 seconds is settled as a draw by lost connection.
        /// </summary>
        object MatchReward(Call c)
        {
            Match match;
            if (!server.Matches.TryGetValue(c.Args[1], out match) || match.Seat(c.Player.PublicProfileID) < 0)
            {
                return new Status(404);
            }
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while (!match.Settled && DateTime.UtcNow < deadline)
            {
                Monitor.Wait(server.Sync, deadline - DateTime.UtcNow);
            }
            server.Relay.SettleNow(match, new NetworkMessageCompletion { Reason = BattleCompletedReason.LostConnection, Winner = WinningPlayer.Draw });
            PlayerBattleRewardPayload payload = match.Rewards[match.Seat(c.Player.PublicProfileID)];
            if (payload == null)
            {
                return new Status(404);
            }
            payload.Player = c.Player;
            return payload;
        }

        object CreateFriendlyBattle(Call c)
        {
            Match match = new Match(server.NewId(), "friendly", server.Battle.RulesetVersion, (uint)server.Rng.Next());
            server.Matches[match.Guid] = match;
            match.AddPlayer(c.Player.PublicProfileID);
            return server.TokenPayload(match, c.Player);
        }

        /// <summary>The token field is the creator's token; its match id names the friendly match to join.</summary>
        object JoinFriendlyBattle(Call c)
        {
            string[] fields = c.Field("token").Split(':');
            Match match;
            if (fields.Length < 6 || !server.Matches.TryGetValue(fields[4], out match) || match.Settled || match.Bracket != "friendly")
            {
                return new Status(404);
            }
            match.AddPlayer(c.Player.PublicProfileID);
            return match.Seat(c.Player.PublicProfileID) < 0 ? (object)new Status(409) : server.TokenPayload(match, c.Player);
        }

        /// <summary>Enters a challenge for its gem fee, free the first time when the challenge says so.</summary>
        object JoinChallenge(Call c)
        {
            Player p = c.Player;
            ChallengeRule rule = server.Challenges.FindChallenge(c.Args[0]);
            if (rule == null || DateTime.UtcNow < rule.StartDate || DateTime.UtcNow > rule.EndDate)
            {
                return new JoinChallengePayload { Succeeded = false, ErrorMessage = "ChallengeNotAvailable", Player = p };
            }
            int entries;
            p.ChallengeHistory.ChallengeEntryCount.TryGetValue(rule.Id, out entries);
            int fee = rule.FirstEntryFree && entries == 0 ? 0 : rule.GemEntryFee;
            if (p.PlayerProgress.Gems < fee)
            {
                return new JoinChallengePayload { Succeeded = false, EntryFee = fee, ErrorMessage = "NotEnoughGems", Player = p };
            }
            p.PlayerProgress.Gems -= fee;
            p.ChallengeHistory.ChallengeEntryCount[rule.Id] = entries + 1;
            p.ChallengeState = new ChallengeState { id = rule.Id };
            return new JoinChallengePayload { Succeeded = true, EntryFee = fee, Player = p };
        }

        #endregion

        #region Replays and leaderboards

        object Headers(string publicProfileId, bool ownOnly, int max)
        {
            return server.Logs.Select(l => l.header)
                .Where(h => !ownOnly || h.players.Any(pp => pp != null && pp.PlayerProfileID == publicProfileId))
                .OrderByDescending(h => h.matchTime).Take(max).ToList();
        }

        T LogOf<T>(string matchGuid, Func<BattleLog, T> part) where T : class
        {
            BattleLog log = server.Logs.FirstOrDefault(l => l.header.matchGUID == matchGuid);
            return log == null ? null : part(log);
        }

        object Leaderboard(Call c)
        {
            LeaderboardView view = (LeaderboardView)c.Int(0);
            LeaderboardFilter filter = (LeaderboardFilter)c.Int(1);
            string region = c.Args[2];
            if (view == LeaderboardView.Clans)
            {
                return new JArray(server.ScoredClans().Where(cl => filter == LeaderboardFilter.Global || cl.Location == region)
                    .OrderByDescending(cl => cl.Score).Take(100)
                    .Select(cl => new JObject { { "Name", cl.Name }, { "Score", cl.Score }, { "id", cl.id } }));
            }
            return PlayerRows(server.PlayersByProfile.Values.Where(p => filter == LeaderboardFilter.Global
                || (filter == LeaderboardFilter.Country && p.Info.CountryCode == region)
                || (filter == LeaderboardFilter.Regional && p.Info.ContinentCode == region)));
        }

        /// <summary>The players ranked last season, by their rank, with the best victory points they reached.</summary>
        object LastSeasonLeaderboard(Call c)
        {
            return new JArray(server.PlayersByProfile.Values.Where(p => p.PlayerProgress.LastSeasonRank > 0).OrderBy(p => p.PlayerProgress.LastSeasonRank).Take(100)
                .Select(p => new JObject { { "DisplayName", p.DisplayName }, { "VictoryPoints", p.Stats.HighestVictoryPoints }, { "PublicProfileID", p.PublicProfileID } }));
        }

        object FriendsLeaderboard(Call c)
        {
            List<string> friends = JsonConvert.DeserializeObject<List<string>>(c.Field("friends")) ?? new List<string>();
            return PlayerRows(server.PlayersByProfile.Values.Where(p => p == c.Player || friends.Contains(p.Identities.FacebookID) || friends.Contains(p.Identities.GooglePlayID)));
        }

        static JArray PlayerRows(IEnumerable<Player> players)
        {
            return new JArray(players.OrderByDescending(p => p.PlayerProgress.VictoryPoints).Take(100)
                .Select(p => new JObject { { "DisplayName", p.DisplayName }, { "VictoryPoints", p.PlayerProgress.VictoryPoints }, { "PublicProfileID", p.PublicProfileID }, { "FacebookID", p.Identities.FacebookID } }));
        }

        #endregion

        #region Clans and inbox

        object ClanInfo(Call c)
        {
            Clan clan = server.ScoredClans().FirstOrDefault(cl => cl.id == c.Args[0]);
            if (clan == null)
            {
                return new Status(404);
            }
            List<string> online = server.Chat.OnlineMembers(clan.id);
            return new ClanInfoPayload
            {
                clan = clan,
                members = clan.Members.Keys.Select(server.FindProfile).Where(p => p != null).Select(p => p.GetPlayerProfile()).ToList(),
                onlineMemberIds = online,
                onlineCount = online.Count
            };
        }

        object SearchClans(Call c)
        {
            string name = c.Field("searchString");
            int minMembers = int.Parse(c.Field("minMembers")), maxMembers = int.Parse(c.Field("maxMembers"));
            int minScore = int.Parse(c.Field("minScore")), maxScore = int.Parse(c.Field("maxScore"));
            return new SearchClanPayload
            {
                Clans = server.ScoredClans().Where(cl => cl.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
                    && cl.MemberCount >= minMembers && cl.MemberCount <= maxMembers && cl.Score >= minScore && cl.Score <= maxScore && InLocation(cl, c)
                    && c.Field(cl.Recruitment == ClanRecruitmentType.Public ? "open" : cl.Recruitment == ClanRecruitmentType.Private ? "private" : "closed") == "1").ToList()
            };
        }

        /// <summary>A search's location: All keeps any clan, International the international ones, Continent and Country the clans of that type with the code asked for.</summary>
        static bool InLocation(Clan clan, Call c)
        {
            ClanLocationType type = (ClanLocationType)Enum.Parse(typeof(ClanLocationType), c.Field("locationType"));
            return type == ClanLocationType.All || clan.LocationType == type
                && (type == ClanLocationType.International || clan.Location == c.Field(type == ClanLocationType.Country ? "locationCountry" : "locationContinent"));
        }

        /// <summary>Creates a clan led by the player for the rules' gold cost, gems covering missing gold when allowed.</summary>
        object CreateClan(Call c)
        {
            Player p = c.Player;
            CreateClanPayload payload = new CreateClanPayload { Player = p };
            int gems, gold;
            if (p.ClanID != null)
            {
                payload.Error = "AlreadyInClan";
                return payload;
            }
            if (!Pay(p, Meta.clanRuleset.creationGoldCost, bool.Parse(c.Field("useGems")), out gems, out gold))
            {
                payload.Error = "NotEnoughGold";
                return payload;
            }
            Clan clan = new Clan
            {
                id = server.NewId(),
                Version = SharedConstants.CurrentClanVersion,
                Name = c.Field("clanName"),
                Description = c.Field("clanDesc"),
                LocationType = (ClanLocationType)Enum.Parse(typeof(ClanLocationType), c.Field("locationType")),
                Location = c.Field("location"),
                Icon = int.Parse(c.Field("icon")),
                Background = int.Parse(c.Field("background")),
                Border = int.Parse(c.Field("border")),
                MinimumTier = int.Parse(c.Field("minTier")),
                Recruitment = (ClanRecruitmentType)Enum.Parse(typeof(ClanRecruitmentType), c.Field("recruitment")),
                CreationDate = DateTime.UtcNow
            };
            server.Clans[clan.id] = clan;
            server.Chat.AddMember(clan, p, ClanRank.Leader);
            payload.Clan = clan;
            payload.Succeeded = true;
            return payload;
        }

        object JoinClan(Call c)
        {
            Player p = c.Player;
            Clan clan = server.FindClan(c.Args[0]);
            JoinClanPayload payload = new JoinClanPayload { Clan = clan, Player = p };
            bool invited = clan != null && clan.InvitedPlayers.Contains(p.PublicProfileID);
            if (clan == null || clan.Recruitment == ClanRecruitmentType.Closed && !invited)
            {
                payload.result = JoinClanRequestResult.ClanClosed;
            }
            else if (clan.MemberCount >= Meta.clanRuleset.maxMembers)
            {
                payload.result = JoinClanRequestResult.ClanFull;
            }
            else if (p.PlayerProgress.Tier < clan.MinimumTier)
            {
                payload.result = JoinClanRequestResult.NotMinimumTier;
            }
            else if (clan.Recruitment == ClanRecruitmentType.Private && !invited)
            {
                payload.result = JoinClanRequestResult.RequestPending;
                foreach (string leader in clan.Members.Where(m => m.Value <= ClanRank.Moderator).Select(m => m.Key))
                {
                    server.FindProfile(leader).Inbox.AddRequestJoinClan(DateTime.UtcNow, p.DisplayName, p.PublicProfileID);
                }
            }
            else
            {
                server.Chat.Leave(p);
                server.Chat.AddMember(clan, p, ClanRank.Member);
                payload.result = JoinClanRequestResult.Success;
            }
            return payload;
        }

        /// <summary>Removes an inbox entry; a customer-service gift pays its experience, gold, gems and chest first.</summary>
        object RemoveInboxMessage(Call c)
        {
            Player p = c.Player;
            PlayerInboxEntry entry = p.Inbox.GetEntry(c.Args[0]);
            RemoveInboxMessagePayload payload = new RemoveInboxMessagePayload { Player = p };
            if (entry != null && entry.EntryType == InboxEntryType.CustomerServiceMessage)
            {
                p.AddExperience(Meta, entry.ExperienceAward);
                p.PlayerProgress.Gold += entry.GoldAward;
                p.PlayerProgress.Gems += entry.GemAward;
                if (entry.ChestAward != 0)
                {
                    payload.Reward = server.OpenChest(p, entry.ChestAward, entry.ChestAwardTier < 0 ? p.PlayerProgress.Tier : entry.ChestAwardTier).Reward;
                }
            }
            p.Inbox.RemoveByID(c.Args[0]);
            return payload;
        }

        #endregion

        #region Account linking

        object DeviceLinkCode(Call c)
        {
            string code = server.Rng.Next(100000, 1000000).ToString();
            server.DeviceLinkCodes[code] = c.Player;
            return code;
        }

        /// <summary>Moves the calling device to the given player; "OK" makes the game restart as that player.</summary>
        object LinkDevice(Call c, Player target)
        {
            if (target == null)
            {
                return "InvalidCode";
            }
            string deviceID = c.Field("deviceID");
            c.Player.AssociatedDeviceIDs.Remove(deviceID);
            target.AssociatedDeviceIDs.Add(deviceID);
            server.PlayersByDevice[deviceID] = target;
            return "OK";
        }

        Player SocialOwner(string platform, string socialId)
        {
            return server.PlayersByProfile.Values.FirstOrDefault(p => SocialId(p, platform) == socialId);
        }

        static string SocialId(Player p, string platform)
        {
            return platform == "FB" ? p.Identities.FacebookID : platform == "GP" ? p.Identities.GooglePlayID : p.Identities.GameCenterID;
        }

        static void SetSocialId(Player p, string platform, string socialId)
        {
            if (platform == "FB") { p.Identities.FacebookID = socialId; }
            else if (platform == "GP") { p.Identities.GooglePlayID = socialId; }
            else { p.Identities.GameCenterID = socialId; }
        }

        object AssociateSocialId(Call c)
        {
            Player owner = SocialOwner(c.Args[0], c.Args[1]);
            string own = SocialId(c.Player, c.Args[0]);
            AssociateSocialIDPayload payload = new AssociateSocialIDPayload { ReturnCode = "OK", Player = c.Player };
            if (owner != null && owner != c.Player)
            {
                payload.ReturnCode = "AlreadyAssociated";
                payload.OtherPlayerLevel = owner.PlayerProgress.Level;
                payload.OtherPlayerTier = owner.PlayerProgress.Tier;
            }
            else if (!string.IsNullOrEmpty(own) && own != c.Args[1])
            {
                payload.ReturnCode = "CrossLinkNotAllowed";
            }
            else
            {
                SetSocialId(c.Player, c.Args[0], c.Args[1]);
            }
            return payload;
        }

        object MoveSocialId(Call c)
        {
            Player owner = SocialOwner(c.Args[0], c.Args[1]);
            if (owner != null)
            {
                SetSocialId(owner, c.Args[0], null);
            }
            SetSocialId(c.Player, c.Args[0], c.Args[1]);
            return c.Player;
        }

        #endregion
    }
}
