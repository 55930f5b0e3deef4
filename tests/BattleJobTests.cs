using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Host;
using UnityEngine;
using Xunit;

namespace Siege.Tests
{
    /// <summary>
    /// The battle jobs (4-11, 26) run from the host's commands against the server stand-in, the
    /// loop ticked by the test; a battle runs faster only by ticking with longer frames.
    /// </summary>
    [Collection(GameHostTest.Collection)]
    public class BattleJobTests : GameHostTest
    {
        /// <summary>
        /// Frames of a quarter second: five simulation frames each. A wait that spans a relay battle's
        /// web request ticks the host's own frames instead: the coordinator asks for a token again
        /// after 30 s of game time without one and widens its search every 15 s, and such a request,
        /// late to the server, would open a new match or meet a cancelled one.
        /// </summary>
        const float BattleStep = 0.25f;

        string Tail()
        {
            lock (Log)
            {
                string[] lines = Log.Where(l => !l.StartsWith("spawn: ", StringComparison.Ordinal) && !l.StartsWith("play: ", StringComparison.Ordinal) && !l.StartsWith("tap: ", StringComparison.Ordinal)).ToArray();
                return string.Join("\n", lines.Skip(Math.Max(0, lines.Length - 80)));
            }
        }

        static GameSimulationContext Context { get { return GameCoordinator.instance == null ? null : GameCoordinator.instance.gameSimulationContext; } }

        static bool BackAtMenu
        {
            get { return GameCoordinator.instance == null && SiegeHost.MenuBuilt && Pmc.mainMenu.gameObject.activeInHierarchy && !GameMaster.loadInProgress; }
        }

        /// <summary>
        /// Plays the battle on screen as a player would until it is over, one touch a frame: every
        /// second (of real game time, which a tutorial's pause does not stop) the camera is swiped
        /// between the middle and the own castle (as the first tutorial match asks), and once the
        /// mana bar is full (or the tutorial waits for a touch) the hand's cards are played onto
        /// the enemy's half, dearest first, and the troops recruited from the last button (the
        /// siege units) back; what the battle screen does not allow then is refused. In the
        /// hot-seat battle the given player fights this way.
        /// </summary>
        void FightToTheEnd(float timeoutSeconds = 60f, int hotSeatPlayer = -1)
        {
            Assert.True(Host.TickUntil(() => Context != null && Context.gameRunning, 20f), "the battle did not start\n" + Tail());
            string player = hotSeatPlayer >= 0 ? " " + hotSeatPlayer : "";
            Queue<string> touches = new Queue<string>();
            float next = 0f;
            bool toBase = false;
            bool over = Host.TickUntil(() =>
            {
                if (Context.gameRunning && touches.Count > 0)
                {
                    Commands.Run(touches.Dequeue() + player);
                }
                else if (Context.gameRunning && Time.unscaledTime >= next)
                {
                    next = Time.unscaledTime + 1f;
                    toBase = !toBase;
                    touches.Enqueue(toBase ? "scroll base" : "scroll middle");
                    int me = hotSeatPlayer >= 0 ? hotSeatPlayer : Pmc.gameplayUI.playerId;
                    if (Context.manaManager.GetPlayerManaFloat(me) - Context.manaManager.GetPlayerSpentManaFloat(me) >= 9f || Time.timeScale == 0f)
                    {
                        foreach (int slot in Enumerable.Range(0, GameConstants.cardsInHand).OrderByDescending(i => Context.ruleset.GetCardRule(Context.deckDealer.GetCardInSlot(me, i)).ManaCost))
                            touches.Enqueue("play " + slot + " 0 " + (me == 0 ? 40 : -40));
                        for (int slot = GameConstants.unitsInDeck - 1; slot >= 0; slot--) touches.Enqueue("spawn " + slot);
                    }
                }
                return Context.gameComplete;
            }, timeoutSeconds, BattleStep);
            Commands.Run("battle" + player);
            Assert.True(over, "the battle did not end\n" + Tail());
        }

        /// <summary>Closes the end screen and waits for the menu to come back.</summary>
        void ContinueToTheMenu()
        {
            Assert.True(Host.TickUntil(() => Commands.OpenEndScreen() != null, 20f, BattleStep), Tail());
            Assert.True(Commands.Run("continue"));
            Assert.True(Host.TickUntil(() => BackAtMenu, 30f, BattleStep), Tail());
        }

        /// <summary>The relay's turns every 20 ms of real time, twenty times the game's pace; the second game runs as fast.</summary>
        const int RelayTurnMilliseconds = 20, SecondGameSpeed = 20;

        /// <summary>The result line the battle command prints for the battle on screen.</summary>
        static string ResultLine(GameSimulationContext context)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "result: {0}, winner {1}, frame {2}, frame hash {3:x16}",
                context.gameCompletedReason, context.winner, context.lockstepSimulation.SimulationFrame, context.lockstepSimulation.frameHashValue);
        }

        [Fact]
        public void TwoGamesFightAnOnlineBattleThroughTheRelayToTheSameEndAndItsRewards()
        {
            Player mine = ExistingPlayer("online one", "Arthur");
            Player theirs = ExistingPlayer("online two", "Mordred");
            Server.Relay.TurnMilliseconds = RelayTurnMilliseconds;
            LaunchToMenu("online one");

            // Waiting for an opponent, the loading screen's cancel takes the player back to the menu.
            Commands.Run("fight");
            Assert.True(Host.TickUntil(() => GameCoordinator.instance is BattleRelayGameCoordinator
                && ((BattleRelayGameCoordinator)GameCoordinator.instance).state == BattleRelayGameCoordinator.CoordinatorState.WaitingForOpponent, 20f), Tail());
            Assert.True(Commands.Run("cancel"));
            Assert.True(Host.TickUntil(() => BackAtMenu, 20f), Tail());
            lock (Server.Sync) Assert.Null(Server.ActiveMatch(mine));

            using (SecondGame other = new SecondGame(Server.HttpPort, "online two", SecondGameSpeed))
            {
                other.Type("fight");
                Commands.Run("fight");

                // An emote sent by one game is shown in the other.
                Assert.True(Host.TickUntil(() => Context != null && Context.gameRunning, 20f), Tail());
                int seen = other.Lines;
                Assert.True(Commands.Run("emote 3"));
                Assert.True(Host.TickUntil(() => other.WaitFor("emotes shown: the opponent's ThumbsUp", 0.1, seen) != null, 20f, BattleStep), other.Output);

                FightToTheEnd();
                BattleRelayGameCoordinator relay = Assert.IsType<BattleRelayGameCoordinator>(GameCoordinator.instance);
                Assert.Equal("ranked", relay.battleRelayConnector.matchBracket);
                Assert.Equal(BattleCompletedReason.GameComplete, Context.gameCompletedReason);

                // Both simulations ran the same turns to the same end.
                other.Type("wait 2");
                other.Type("battle");
                Assert.StartsWith(ResultLine(Context), (other.WaitFor("result: ", 30) ?? other.Output).Trim());

                // The relay settled the match; the rewards came back with the end screen.
                ContinueToTheMenu();
                lock (Server.Sync)
                {
                    Player winner = mine.Stats.Wins == 1 ? mine : theirs;
                    Player loser = winner == mine ? theirs : mine;
                    Assert.Equal(1, winner.Stats.Wins);
                    Assert.Equal(1, loser.Stats.Losses);
                    Assert.True(winner.PlayerProgress.VictoryPoints > loser.PlayerProgress.VictoryPoints);
                    Assert.Equal(mine.PlayerProgress.VictoryPoints, Pmc.player.PlayerProgress.VictoryPoints);
                    Assert.Single(Server.Logs);
                }
            }
        }

        [Fact]
        public void AGameRestartedInABattleRejoinsItWithTheSameSecretAndEndsItWithTheOther()
        {
            ExistingPlayer("rejoin one", "Gareth");
            ExistingPlayer("rejoin two", "Agravain");
            Server.Relay.TurnMilliseconds = RelayTurnMilliseconds;
            using (SecondGame other = new SecondGame(Server.HttpPort, "rejoin two", SecondGameSpeed))
            {
                other.Type("fight");
                LaunchToMenu("rejoin one");
                Commands.Run("fight");
                Assert.True(Host.TickUntil(() => Context != null && Context.gameRunning && Context.lockstepSimulation.SimulationFrame > 400, 30f), Tail());
                string secret = PlayerPrefs.GetString("CurrentBattleSecret");
                GameSimulationContext before = Context;

                // The login after the restart names the running battle; the game goes straight back in.
                Commands.Run("restart");
                Assert.True(Host.TickUntil(() => Context != null && Context != before && Context.gameRunning, 30f, BattleStep), Tail());
                Assert.IsType<BattleRelayGameCoordinator>(GameCoordinator.instance);
                Assert.Equal(secret, PlayerPrefs.GetString("CurrentBattleSecret"));

                // Closed and launched again on the same device, it finds the secret it saved and goes back in.
                before = Context;
                Commands.Run("quit");
                Host.Stop();
                Launch("rejoin one");
                Assert.True(Host.TickUntil(() => Context != null && Context != before && Context.gameRunning, 30f, BattleStep), Tail());
                Assert.IsType<BattleRelayGameCoordinator>(GameCoordinator.instance);
                Assert.Equal(secret, PlayerPrefs.GetString("CurrentBattleSecret"));

                FightToTheEnd();
                other.Type("wait 2");
                other.Type("battle");
                Assert.StartsWith(ResultLine(Context), (other.WaitFor("result: ", 30) ?? other.Output).Trim());
            }
        }

        [Fact]
        public void AChallengeIsJoinedFoughtThroughTheRelayAndItsChestClaimed()
        {
            Player mine = ExistingPlayer("challenge one", "Kay");
            ExistingPlayer("challenge two", "Lucan");
            Server.Relay.TurnMilliseconds = RelayTurnMilliseconds;
            using (SecondGame other = new SecondGame(Server.HttpPort, "challenge two", SecondGameSpeed))
            {
                other.Type("challenge join CHALLENGE_1");
                other.Type("wait 1");
                other.Type("challenge battle");
                LaunchToMenu("challenge one");

                // The first entry is free; the chest cannot be claimed before the challenge is over.
                Commands.Run("challenge join CHALLENGE_1");
                Assert.True(Host.TickUntil(() => Pmc.player.ChallengeState.id == "CHALLENGE_1", 20f, BattleStep), Tail());
                Commands.Run("challenge chest");
                Assert.Contains("refused: the challenge is not over (0 wins, 0 losses)", Log);
                lock (Server.Sync)
                {
                    Assert.Equal(0, mine.PlayerProgress.Gems);
                    // Eleven wins and two losses already: this battle ends the challenge either way.
                    mine.ChallengeState.Wins = 11;
                    mine.ChallengeState.Losses = 2;
                }

                Commands.Run("challenge battle");
                FightToTheEnd();
                BattleRelayGameCoordinator relay = Assert.IsType<BattleRelayGameCoordinator>(GameCoordinator.instance);
                Assert.True(relay.InChallengeBattle());
                Assert.Equal("challenge-CHALLENGE_1", relay.battleRelayConnector.matchBracket);
                ContinueToTheMenu();
                Assert.True(Pmc.player.ChallengeState.Complete);

                // Its draft chest offers each card as one of three: the second is picked each time, and the server credits the picks with the chest's gold.
                int gold = Pmc.player.PlayerProgress.Gold, picks = 0;
                Dictionary<CardId, int> had = Pmc.player.PlayerProgress.Cards.ToDictionary(x => x.CardId, x => x.Quantity);
                List<CardRewardObject> picked = null;
                Commands.Run("challenge chest");
                Commands.Run("collect");
                Assert.True(Host.TickUntil(() =>
                {
                    picked = picked ?? Pmc.player.PendingDraftRewards?.FirstOrDefault()?.CardRewardChoices[1];
                    if (Log.Count(l => l.StartsWith("draft: pick", StringComparison.Ordinal)) > picks && Commands.Run("draft 1")) picks++;
                    return Pmc.player.PlayerProgress.Gold > gold;
                }, 30f, BattleStep), Tail());
                Assert.Equal(picked.Count, picks);
                Assert.All(picked, card => Assert.Equal(had.GetValueOrDefault(card.CardId) + card.Quantity, Pmc.player.GetCardById(card.CardId).Quantity));
                Assert.Null(Pmc.player.ChallengeState.id);
                // New rules put the challenges above the player's level (the next ping fetches them): the entry's own check refuses.
                lock (Server.Sync)
                {
                    Server.Challenges.MinPlayerLevel = mine.PlayerProgress.Level + 1;
                    Server.ChallengesHash = "raised";
                }
                Assert.True(Host.TickUntil(() => GameMaster.instance.CurrentChallenges.minPlayerLevel > Pmc.player.PlayerProgress.Level, 60f, BattleStep), Tail());
                Commands.Run("challenge join CHALLENGE_1");
                Assert.True(Host.TickUntil(() => Log.Contains("floating text: ChallengeLvlTooLowErr"), 5f, BattleStep), Tail());
                // the progress screen showed the finished challenge's chest without an exception
                Assert.DoesNotContain(Log, l => l.StartsWith("Exception: ", StringComparison.Ordinal) || l.Contains("tween callback failed"));
            }
        }

        [Fact]
        public void AClanMateAcceptsAFriendlyBattleFromTheHubAndItIsFoughtThroughTheRelayAndShared()
        {
            Player mine = ExistingPlayer("friendly one", "Bors");
            Player theirs = ExistingPlayer("friendly two", "Lionel");
            lock (Server.Sync)
            {
                // Clans open at the second level.
                mine.PlayerProgress.Level = theirs.PlayerProgress.Level = 2;
                Clan clan = new Clan { id = Server.NewId(), Name = "Table", Recruitment = ClanRecruitmentType.Public };
                Server.Clans[clan.id] = clan;
                Server.Chat.AddMember(clan, mine, ClanRank.Leader);
                Server.Chat.AddMember(clan, theirs, ClanRank.Member);
            }
            Server.Relay.TurnMilliseconds = RelayTurnMilliseconds;
            using (SecondGame other = new SecondGame(Server.HttpPort, "friendly two", SecondGameSpeed))
            {
                LaunchToMenu("friendly one");
                Assert.True(Host.TickUntil(() => Pmc.ClanChatIsAvailable(), 20f, BattleStep), Tail());
                // The clan mate's hub is connected: the clan's history (the members joining) is in its feed.
                Assert.True(Host.TickUntil(() =>
                {
                    int seen = other.Lines;
                    other.Type("hub");
                    return other.WaitFor("activity: ", 1, seen) != null;
                }, 60f, BattleStep), other.Output);

                // A second press while the challenge waits is refused.
                Commands.Run("friendly for the cup");
                Assert.True(Host.TickUntil(() => Pmc.mainMenu.clanScreen.clanHub.waitingForFriendlyBattle && SiegeHost.Game.OutstandingQueuedRequests == 0, 20f, BattleStep), Tail());
                Commands.Run("friendly again");
                Assert.Contains(Log, l => l.StartsWith("refused: already waiting", StringComparison.Ordinal));

                // The clan mate's hub shows the challenge; its battle button takes both into the battle.
                Assert.True(Host.TickUntil(() =>
                {
                    int seen = other.Lines;
                    other.Type("accept");
                    return GameCoordinator.instance is BattleRelayGameCoordinator || other.WaitFor("accept", 1, seen) != null && other.WaitFor("no clan mate", 0.5, seen) == null;
                }, 60f, BattleStep), other.Output);

                FightToTheEnd();
                BattleRelayGameCoordinator relay = Assert.IsType<BattleRelayGameCoordinator>(GameCoordinator.instance);
                Assert.Equal("friendly", relay.battleRelayConnector.matchBracket);
                Assert.True(SiegeHost.Game.inFriendlyBattle);
                other.Type("wait 2");
                other.Type("battle");
                Assert.StartsWith(ResultLine(Context), (other.WaitFor("result: ", 30) ?? other.Output).Trim());

                // No victory points move in a friendly battle; the replay goes to the clan, and its
                // popup shows the result as this player had it.
                string match = relay.battleRelayConnector.matchGUID;
                WinningPlayer winner = Context.winner;
                string result = winner == WinningPlayer.Draw ? "Draw" : winner == (Pmc.gameplayUI.playerId == 0 ? WinningPlayer.Player0 : WinningPlayer.Player1) ? "Victory" : "Defeat";
                ContinueToTheMenu();
                Assert.True(Host.TickUntil(() => Pmc.mainMenu.clanScreen.clanHub.HasSharedReplay(match), 20f, BattleStep), Tail());
                Assert.True(Commands.Run("hubreplay 1 info"));
                Assert.True(Host.TickUntil(() => Log.Any(l => l.StartsWith("hub replay: ", StringComparison.Ordinal) && l.Contains("  " + result + "  victory points 0")), 20f, BattleStep), Tail());
                // The taken challenge has left both hubs, and the challenger waits no more.
                Assert.False(Pmc.mainMenu.clanScreen.clanHub.waitingForFriendlyBattle);
                Assert.True(Commands.Run("hub"));
                Assert.DoesNotContain(Log, l => l.StartsWith("friendly battle challenge", StringComparison.Ordinal));
                other.Type("continue");
                int shown = other.Lines;
                Assert.True(Host.TickUntil(() =>
                {
                    other.Type("hub");
                    return other.WaitFor("replay shared by", 1, shown) != null;
                }, 60f, BattleStep), other.Output);
                Assert.Null(other.WaitFor("friendly battle challenge", 0.5, shown));
                lock (Server.Sync)
                {
                    Assert.Equal(0, mine.PlayerProgress.VictoryPoints);
                    Assert.Equal(0, theirs.PlayerProgress.VictoryPoints);
                }
            }
        }

        /// <summary>A ranked battle's log as the relay kept it (two players, three towers and castle down), saved for the replay jobs.</summary>
        static BattleLog SavedLog([CallerFilePath] string source = "")
        {
            return JsonConvert.DeserializeObject<BattleLog>(File.ReadAllText(SavedLogPath(source)));
        }

        static string SavedLogPath([CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "data", "ranked-battle-log.json");
        }

        [Fact]
        public void AReplayFromTheListIsDownloadedAndPlaysToTheResultTheRelayKept()
        {
            BattleLog log = SavedLog();
            lock (Server.Sync) Server.Logs.Add(log);
            ExistingPlayer("viewer", "Gaheris");
            LaunchToMenu("viewer");

            Commands.Run("replays featured");
            Assert.True(Host.TickUntil(() => Pmc.mainMenu.battleScreen.replayPopup.replayDisplayItems.Count == 1, 20f, BattleStep), Tail());
            Commands.Run("watch 0");
            Assert.True(Host.TickUntil(() => Context != null && Context.gameRunning, 20f, BattleStep), Tail());
            ReplayGameCoordinator replay = Assert.IsType<ReplayGameCoordinator>(GameCoordinator.instance);
            Assert.Equal(log.header.matchGUID, replay.MatchGUID);

            // A viewer's touch plays nothing; the other side's view can be taken.
            Commands.Run("play 0 0 40");
            Assert.Contains("refused: the card did not take the tap (a replay takes no touches)", Log);
            Commands.Run("replayctl side");
            Assert.True(Host.TickUntil(() => Context.gameComplete, 60f, BattleStep), Tail());

            Assert.Equal(log.header.completionReason, Context.gameCompletedReason);
            Assert.Equal(log.header.winningPlayer, Context.winner);
            Assert.Equal(new[] { log.header.player0DestructionPoints, log.header.player1DestructionPoints }, Context.playerDestructionPoints);
            ContinueToTheMenu();
        }

        [Fact]
        public void TheReplayListsSplitOwnBattlesFromFeaturedOnesAndSharingOneNeedsAClan()
        {
            Player viewer = ExistingPlayer("lists", "Dinadan");
            // Match ids of their own: a replay once watched (another test's) shows its result.
            BattleLog featured = SavedLog();
            featured.header.matchGUID = Guid.NewGuid().ToString();
            BattleLog own = SavedLog();
            own.header.matchGUID = Guid.NewGuid().ToString();
            own.header.players[1] = viewer.GetPlayerProfile();
            lock (Server.Sync)
            {
                Server.Logs.Add(featured);
                Server.Logs.Add(own);
            }
            LaunchToMenu("lists");

            Commands.Run("replays mine");
            Assert.True(Host.TickUntil(() => Pmc.mainMenu.battleScreen.replayPopup.replayDisplayItems.Count == 2, 20f, BattleStep), Tail());
            Log.Clear();
            Commands.Run("replays mine");
            Commands.Run("replays featured");
            Assert.Equal(new[]
            {
                "my replays: 1 rows",
                "  0: Alice vs Dinadan  ranked  score 0 - 3  Defeat  MinutesAgo  match " + own.header.matchGUID,
                "featured: 1 rows",
                "  0: Alice vs Bob  ranked  score 3 - 0  (result hidden)  MinutesAgo  match " + featured.header.matchGUID
            }, Log.Take(4).Select(l => System.Text.RegularExpressions.Regex.Replace(l, @"  [A-Za-z]+Ago  ", "  MinutesAgo  ")));

            Commands.Run("replays mine");
            Commands.Run("share 0 what a siege");
            Assert.True(Host.TickUntil(() => Log.Contains("floating text: ReplayNotInClanError"), 5f, BattleStep), Tail());
        }

        [Fact]
        public void OfflineTwoPlayersFightOnOneDeviceAndTheHeadlessReplayerReplaysASavedBattle()
        {
            Host = new SiegeHost(new HostOptions { Offline = true });
            Commands = new Commands(Host) { Output = line => { lock (Log) Log.Add(line); } };
            Host.Start();
            Assert.True(Host.TickUntil(() => SiegeHost.Settled && Pmc is LocalPlayerModelCoordinator && Pmc.mainMenu != null, 20f, BattleStep), Tail());
            LocalGameCoordinator local = Assert.IsType<LocalGameCoordinator>(GameCoordinator.instance);
            Assert.Equal(SiegeHost.Game.MetaRuleset.RulesetVersion, Server.Meta.RulesetVersion);

            // Both players take the rules' starting deck; then the battle page's button starts the battle on this device.
            Commands.Run("resetplayers");
            Assert.Equal(SiegeHost.Game.MetaRuleset.StartingHand.SpellCards, local.pmcPlayer1.player.Decks[0].SpellCards);
            // Offline the replay popup fetches no list, and its tabs still switch.
            Assert.True(Commands.Run("replays mine"), Tail());
            Assert.True(Commands.Run("replays featured"), Tail());
            Commands.Run("fight");
            Assert.True(Host.TickUntil(() => Context != null && Context.gameRunning, 20f, BattleStep), Tail());
            Commands.Run("resetplayers");
            Assert.Contains("resetplayers: only the offline scene before its battle has the reset", Log);

            // Each player plays on their own screen.
            Commands.Run("spawn 0 0");
            Assert.Contains("recruiting Swordsman", Log);
            FightToTheEnd(60f, 1);
            Assert.Equal(WinningPlayer.Player1, Context.winner);
            Assert.True(Host.TickUntil(() => Commands.OpenEndScreen(1) != null, 20f, BattleStep), Tail());
            Assert.True(Commands.Run("continue 1"));
            // Leaving the battle loads the offline scene afresh.
            Assert.True(Host.TickUntil(() => GameCoordinator.instance != null && !ReferenceEquals(GameCoordinator.instance, local), 20f, BattleStep), Tail());

            // The headless replayer on a saved battle log comes to the log's result.
            BattleLog log = SavedLog();
            Log.Clear();
            Commands.Run("replayer " + SavedLogPath());
            string result = string.Format("GameComplete, winner {0}, points {1}-{2}", log.header.winningPlayer, log.header.player0DestructionPoints, log.header.player1DestructionPoints);
            Assert.StartsWith("replayed " + log.header.matchGUID + ": " + result + ", last frame ", Log.Single());
            Assert.Contains("(the log: " + result + ", last frame ", Log.Single());
        }

        [Fact]
        public void TheTwoTutorialMatchesAreWonAgainstTheTutorialBotAndMoveTheTutorialOn()
        {
            Player stored;
            lock (Server.Sync) stored = Server.CreatePlayer("tutorial");
            Launch("tutorial");

            // A new player's first login goes straight into the first tutorial match.
            Assert.True(Host.TickUntil(() => Context != null, 20f, BattleStep), Tail());
            TrainerGameCoordinator trainer = Assert.IsType<TrainerGameCoordinator>(GameCoordinator.instance);
            Assert.IsType<TutorialBot>(trainer.GetTutorialBot());
            Assert.Equal(SiegeHost.Game.MetaRuleset.TutorialProfiles[0].PlayerProfileID, Context.playerProfiles[1].PlayerProfileID);
            FightToTheEnd();
            Assert.Equal(WinningPlayer.Player0, Context.winner);
            ContinueToTheMenu();

            // Won: the first menu walkthrough is next; it unlocks and opens the first tutorial
            // chest, puts its titan in the deck, upgrades two cards and starts the second match.
            TapThroughTheWalkthrough(stored, () => Context != null);
            lock (Server.Sync) Assert.Equal(CardId.OrcThrasher, stored.Decks[stored.CurrentDeck].SpellCards[6]);
            Assert.Equal(SiegeHost.Game.MetaRuleset.TutorialProfiles[1].PlayerProfileID, Context.playerProfiles[1].PlayerProfileID);
            FightToTheEnd();
            Assert.Equal(WinningPlayer.Player0, Context.winner);
            ContinueToTheMenu();

            // Won: the second walkthrough gives the second chest and gems, buys and equips a card,
            // asks for a name and ends the tutorial with the battle button.
            TapThroughTheWalkthrough(stored, () => SiegeHost.NameEntryOpen);
            lock (Server.Sync) Assert.True(stored.PlayerProgress.Gems > 0);
            Commands.Run("name Percival");
            TapThroughTheWalkthrough(stored, () => GameCoordinator.instance is BattleRelayGameCoordinator
                && ((BattleRelayGameCoordinator)GameCoordinator.instance).state == BattleRelayGameCoordinator.CoordinatorState.WaitingForOpponent);
            lock (Server.Sync) Assert.Equal(Tutorial.None, stored.currentActiveTutorial);
            Assert.True(Commands.Run("cancel"));
            Assert.True(Host.TickUntil(() => BackAtMenu, 20f), Tail());
            Assert.DoesNotContain(Log, l => l.Contains("tween callback failed"));
        }

        /// <summary>
        /// Taps where the menu walkthrough points, a tap a frame, until done. The first tutorial
        /// chest opens five seconds after its unlock by the server's clock (the wall clock), which
        /// the game's clock (run ahead by the loop) meets only right after a ping: so its unlock
        /// button is tapped just after a ping, and the game runs in real time while it unlocks.
        /// </summary>
        void TapThroughTheWalkthrough(Player stored, Func<bool> done)
        {
            Assert.True(Host.TickUntil(() =>
            {
                ChestSlot chest;
                lock (Server.Sync) chest = stored.PlayerProgress.CurrentChests[0];
                if (chest != null && chest.Rarity == (int)ChestRarity.TutorialOne && chest.IsUnlocking && !chest.IsUnlocked(Server.Meta, stored, DateTime.UtcNow)) System.Threading.Thread.Sleep(33);
                else if (!Pmc.mainMenu.unlockChestPopup.gameObject.activeInHierarchy || SiegeHost.Game.ClientTimeUTC() < DateTime.UtcNow.AddSeconds(0.5)) Commands.Run("tap");
                return done();
            }, 60f), Tail());
        }

        [Fact]
        public void ATrainerBattleIsFoughtToItsEndAndLeadsBackToTheMenu()
        {
            Player stored = ExistingPlayer("trainer", "Lancelot");
            lock (Server.Sync)
            {
                // a player the rules' review criteria find ready for the rating prompt
                stored.Stats.FirstLogin = DateTime.UtcNow.AddDays(-4);
                stored.Stats.Wins = stored.Stats.TotalGames = 15;
                stored.Stats.CurrentWinStreak = 3;
                stored.PlayerProgress.Tier = stored.PlayerProgress.Level = 2;
            }
            LaunchToMenu("trainer");
            SocialManager.instance.GamesWonThisSession = 2;

            // An index past the trainers the rules list is clamped to the last one, as PlayTrainer does.
            Commands.Run("trainer 20");
            Assert.True(Host.TickUntil(() => Context != null && Context.gameRunning, 20f, BattleStep), Tail());
            Assert.IsType<TrainerGameCoordinator>(GameCoordinator.instance);
            Assert.Equal(SiegeHost.Game.MetaRuleset.TrainerProfiles[8].PlayerProfileID, Context.playerProfiles[1].PlayerProfileID);

            FightToTheEnd();

            Assert.NotEqual(WinningPlayer.Draw, Context.winner);
            Assert.True(Context.playerDestructionPoints.Sum() > 0);
            // Cards went in through the battle screen; those the mana did not cover were refused.
            Assert.Contains(Log, l => l.StartsWith("playing ", StringComparison.Ordinal));
            Assert.Contains(Log, l => l.StartsWith("refused: ", StringComparison.Ordinal));
            ContinueToTheMenu();

            // The menu has loaded twice with the review criteria met: the reward screen ends
            // with the rating prompt, and its Yes tells the server (RatedGameWebRequest).
            Assert.True(Host.TickUntil(() => { lock (Server.Sync) return stored.Stats.LastRatedVersion == SiegeHost.Game.GameVersion; }, 20f, BattleStep), Tail());
            Assert.Contains(Log, l => l.StartsWith("Native alert: RateAppTitle", StringComparison.Ordinal));
        }
    }
}
