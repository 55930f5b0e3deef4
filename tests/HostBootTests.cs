using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using Siege.Host;
using UnityEngine;
using Xunit;

namespace Siege.Tests
{
    /// <summary>
    /// The boot, menu, settings and session jobs (1, 2, 3, 22, 25) run from the host's commands
    /// against the server stand-in.
    /// </summary>
    [Collection(GameHostTest.Collection)]
    public class HostBootTests : GameHostTest
    {
        [Fact]
        public void BootLogsInWithTheRulesAndBuildsTheMainMenu()
        {
            // A stored player with a name makes the boot log straight in; the first-run test
            // passes a null name and gets name entry instead.
            ExistingPlayer("boot", "Gawain");

            LaunchToMenu("boot");

            GameMaster gm = SiegeHost.Game;
            Assert.Equal("Gawain", Pmc.player.DisplayName);
            Assert.NotNull(Pmc.sessionToken);
            // The client must hold the rulesets the server serves, matched here by RulesetVersion
            // and by the count of current challenges.
            Assert.Equal(Server.Meta.RulesetVersion, gm.MetaRuleset.RulesetVersion);
            Assert.Equal(Server.Battle.RulesetVersion, gm.BattleRuleset.RulesetVersion);
            Assert.Equal(Server.Challenges.Challenges.Count, gm.CurrentChallenges.Challenges.Count);
            Assert.NotNull(Pmc.mainMenu.battleScreen);
            Assert.NotNull(Pmc.mainMenu.deckBuilder);
            // Once the menu is built, the test expects the splash screen's disabler to be off.
            Assert.False(SplashLoadingUI.instance.disablerObject.enabled);
        }

        [Fact]
        public void AnOutdatedClientIsRefusedAtTheVersionCheckAndQuits()
        {
            // One tick lets the boot start, then GameVersion is set to "1.5.0". The version check
            // that follows must refuse it: a quit is requested, no player is loaded, and the
            // server keeps no record for the device.
            Launch("old build");
            Host.Tick();
            SiegeHost.Game.GameVersion = "1.5.0";

            Assert.True(Host.TickUntil(() => EngineLoop.QuitRequested));

            Assert.Null(Pmc.player);
            lock (Server.Sync) Assert.False(Server.PlayersByDevice.ContainsKey("old build"));
        }

        [Fact]
        public void FirstRunNameEntryRefusesBadNamesAndAcceptsAGoodOne()
        {
            Player stored = ExistingPlayer("first run", null);
            Launch("first run");
            Assert.True(Host.TickUntil(() => SiegeHost.NameEntryOpen));

            // "ab" is refused on the client: the error text is set while no request is queued, and
            // the next tick writes the error to the log.
            Commands.Run("name ab");
            Assert.Equal("NameLengthIssue", LoginUI.instance.errorText.text);
            Assert.Equal(0, SiegeHost.Game.OutstandingQueuedRequests);
            Host.Tick();
            Assert.Contains("name: NameLengthIssue", Log);

            // "You" is refused with the same error once no request is outstanding, and the stored
            // name is still the default "NewPlayer".
            Commands.Run("name You");
            Assert.True(Host.TickUntil(() => LoginUI.instance.errorText.text == "NameLengthIssue" && SiegeHost.Game.OutstandingQueuedRequests == 0));
            Assert.Equal("NewPlayer", stored.DisplayName);

            // An accepted name builds the menu, renames both the client and the stored player, and
            // closes name entry.
            Commands.Run("name Sir Lancelot");
            Assert.True(Host.TickUntil(() => SiegeHost.MenuBuilt));
            Assert.Equal("Sir Lancelot", Pmc.player.DisplayName);
            Assert.Equal("Sir Lancelot", stored.DisplayName);
            Assert.False(SiegeHost.NameEntryOpen);
        }

        [Fact]
        public void TheMenuPingsAndTakesTheQueuedActions()
        {
            Player stored = ExistingPlayer("menu", "Percival");
            LaunchToMenu("menu");
            // Gold is credited and the action queued under the lock. The menu's ping takes the
            // action, the gold reaches the client and its label, and the server's pending entry
            // for this player is removed.
            lock (Server.Sync)
            {
                stored.PlayerProgress.Gold += 250;
                Server.QueueAction(stored, new ProcessedAction { donationGoldReward = 250 });
            }

            Assert.True(Host.TickUntil(() => Pmc.player.PlayerProgress.Gold == 250));

            lock (Server.Sync) Assert.False(Server.PendingActions.ContainsKey(stored.PublicProfileID));
            Assert.Equal("250", Pmc.mainMenu.goldText.text);
            // Paging to the shop leaves the tier page at 0. The status command then logs the page
            // and a line with the name, id hash and profile id.
            Commands.Run("page shop");
            Assert.Equal(0, Pmc.mainMenu.currentTierPage);
            Commands.Run("status");
            Assert.Contains(Log, l => l.Contains("menu page shop"));
            Assert.Contains(Log, l => l.StartsWith("player Percival (" + stored.PlayerIDHash + ", id " + stored.PublicProfileID + ")"));
        }

        [Fact]
        public void SettingsAreKeptAndALanguageSwitchRestartsInIt()
        {
            Player stored = ExistingPlayer("settings", "Tristan");
            LaunchToMenu("settings");
            GameMaster before = SiegeHost.Game;

            // The volume is stored both in PlayerPrefs and in the audio manager, and it appears in
            // the status line's settings text.
            Commands.Run("sfx 0.25");
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("sfxVolume"));
            Assert.Equal(0.25f, AudioManager.instance.sfxVolume);
            Commands.Run("status");
            Assert.Contains("settings: sfx 0.25 music 1 low quality off", Log);
            Assert.DoesNotContain(Log, l => l.Contains("Select_Button"));

            Commands.Run("language fr");
            // A language switch builds a new GameMaster and a new menu, so the wait compares
            // against the one held before. The code is then set both in the localization and in
            // the stored player's info.
            Assert.True(Host.TickUntil(() => SiegeHost.Game != null && SiegeHost.Game != before && SiegeHost.MenuBuilt));

            Assert.Equal("fr", LocalizationManager.CurrentLanguageCode);
            Assert.Equal("fr", stored.Info.LanguageCode);
        }

        [Fact]
        public void PauseAndResumeKeepTheSessionRestartLogsInAgainAndQuitClearsTheSession()
        {
            Player stored = ExistingPlayer("session", "Bedivere");
            LaunchToMenu("session");
            GameMaster first = SiegeHost.Game;

            // A second of ticks after each of pause and resume leaves the same GameMaster still
            // logged in.
            Commands.Run("pause");
            Host.TickFor(1f);
            Commands.Run("resume");
            Host.TickFor(1f);
            Assert.Same(first, SiegeHost.Game);
            Assert.Equal(LoginState.LoggedIn, Pmc.loginState);

            // Restart boots a new GameMaster, which logs in again, so the stored login count goes
            // from 1 to 2.
            Commands.Run("restart");
            Assert.True(Host.TickUntil(() => SiegeHost.Game != null && SiegeHost.Game != first && SiegeHost.MenuBuilt));
            Assert.Equal(2, stored.Stats.LoginCount);

            // The token is saved before quitting so the test can wait until the server drops that
            // session.
            string token = Pmc.sessionToken;
            Commands.Run("quit");
            Assert.True(Host.TickUntil(() => EngineLoop.QuitRequested));
            Assert.True(Host.TickUntil(() => { lock (Server.Sync) return !Server.Sessions.ContainsKey(token); }));
        }
    }
}
