// The start: commands of the boot, menu, settings and session jobs (1, 2, 3, 22, 25), and help/wait/status.
using System;
using System.Globalization;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Siege.Host
{
    public partial class Commands
    {
        /// <summary>
        /// Registers the boot, menu-page, settings and session commands on c. Each action gets the
        /// words after the command name as a, and a CommandError thrown inside it carries the
        /// message the user sees.
        /// </summary>
        static void RegisterBoot(Commands c)
        {
            c.Add("help", "", "lists the commands", a => c.PrintHelp());
            // The action itself is empty, so any waiting this command does comes from the onReader
            // flag passed to Add, not from code here.
            c.Add("wait", "<seconds>", "lets the game run before the next command", a => { }, onReader: true);
            c.Add("status", "", "the logged-in player: name, player id, level, gold, gems, victory points, tutorial, deck, clan; the menu page and the saved settings", a => c.Status());

            // first-run name entry (LoginUI's button)
            c.Add("name", "<text>", "enters a name in the first-run name box and presses its button", a =>
            {
                // The command only works while the first-run name box is up; otherwise it stops
                // before touching LoginUI.
                if (!SiegeHost.NameEntryOpen) throw new CommandError("the name box is not open");
                // the box's error text prints when the game sets it, even to the one it showed before
                c.shown.Remove("name");
                // All words are joined with single spaces, so "name Sir Rob" types "Sir Rob";
                // giving no words types an empty name.
                LoginUI.instance.usernameField.text = string.Join(" ", a);
                LoginUI.instance.OnLoginButtonClick();
            });

            // main menu pages (the footer buttons)
            c.Add("page", "<shop|deck|battle|clan|challenges>", "swipes the main menu to a page", a =>
            {
                MainMenuUI menu = RequireMenu();
                // The page word is lower-cased first, so "Shop" and "SHOP" both reach
                // ScrollToShopPage; any other word falls through to the usage error.
                string page = Arg(a, 0, "page <shop|deck|battle|clan|challenges>").ToLowerInvariant();
                if (page == "shop") menu.ScrollToShopPage();
                else if (page == "deck") menu.ScrollToDeckBuildingPage();
                else if (page == "battle") menu.ScrollToBattlePage();
                else if (page == "clan") menu.ScrollToClanPage();
                else if (page == "challenges") menu.ScrollToChallengesPage();
                else throw new CommandError("usage: page <shop|deck|battle|clan|challenges>");
            });

            // settings and language (the battle page's options button and the options screen)
            c.Add("options", "", "opens the options screen", a => RequireMenu().battleScreen.OpenOptions());
            c.Add("sfx", "<0..1>", "sets the sound effects volume slider", a =>
            {
                // Options() opens the options screen as a side effect, so the screen is left open
                // afterwards, as if the player had tapped the options button.
                OptionsUI options = Options();
                options.sfxSlider.value = FloatArg(a, 0, "sfx <0..1>");
                // After the slider value is set, the screen's change handler is called directly,
                // so the value goes through the same code a drag on the slider runs.
                options.OnSXFVolumeChange();
            });
            c.Add("music", "<0..1>", "sets the music volume slider", a =>
            {
                OptionsUI options = Options();
                options.musicSlider.value = FloatArg(a, 0, "music <0..1>");
                options.OnMusicVolumeChange();
            });
            c.Add("quality", "<low|high>", "sets the low quality toggle", a =>
            {
                // The word is checked before Options() is called, so a bad argument fails without
                // opening the options screen.
                string q = Arg(a, 0, "quality <low|high>").ToLowerInvariant();
                if (q != "low" && q != "high") throw new CommandError("usage: quality <low|high>");
                OptionsUI options = Options();
                // "low" turns the toggle on and "high" turns it off; Status reports a saved
                // QualityLevel of 0 as low quality on.
                options.lowQualityToggle.isOn = q == "low";
                options.OnQualityChanged();
            });
            // The language list in the help text is read once, when the command is registered.
            c.Add("language", "<code>", "turns on a language toggle of the options screen (the game restarts in it): " + string.Join(" ", SiegeHost.Languages), a =>
            {
                string code = Arg(a, 0, "language <code>");
                OptionsUI options = Options();
                // Inactive children are searched too (the true argument), and letter case is
                // ignored when matching the code.
                LanguageSwitch language = options.GetComponentsInChildren<LanguageSwitch>(true).FirstOrDefault(l => string.Equals(l.Language, code, StringComparison.OrdinalIgnoreCase));
                if (language == null) throw new CommandError("no toggle for " + code + "; the options offer " + string.Join(" ", SiegeHost.Languages));
                // The toggle is turned on and then its handler is called with true, the same two
                // steps a tap produces.
                language.GetComponent<Toggle>().isOn = true;
                language.LanguageToggleChange(true);
            });

            // session lifecycle
            c.Add("restart", "", "restarts the game (GameMaster.TryARestart)", a => RequireGame().TryARestart());
            c.Add("pause", "", "sends the app to the background (focus lost, paused)", a =>
            {
                // Focus is dropped before the pause is sent, and resume sends the two in the
                // reverse order, so the pair mirrors itself.
                EngineLoop.SendApplicationFocus(false);
                EngineLoop.SendApplicationPause(true);
            });
            c.Add("resume", "", "brings the app back (unpaused, focus regained)", a =>
            {
                EngineLoop.SendApplicationPause(false);
                EngineLoop.SendApplicationFocus(true);
            });
            c.Add("quit", "", "closes the app (Application.Quit; GameMaster.OnApplicationQuit clears the session)", a => Application.Quit());
        }

        /// <summary>The options screen of the battle page; opening it is what the options button does.</summary>
        static OptionsUI Options()
        {
            BattleScreenUI battleScreen = RequireMenu().battleScreen;
            battleScreen.OpenOptions();
            return battleScreen.optionsUI;
        }

        public void PrintHelp()
        {
            // Name plus usage is padded to 44 characters before the help text: "help " gets 39
            // spaces, while a longer name and usage gets its help appended with no gap.
            Print("commands:");
            foreach (Command c in All)
                Print("  " + (c.Name + " " + c.Usage).PadRight(44) + c.Help);
        }

        void Status()
        {
            GameMaster gm = RequireGame();
            PlayerModelCoordinator pmc = gm.pmc;
            Player p = pmc.player;
            // Before login finishes, pmc.player is null, so only the login state is printed.
            if (p == null)
            {
                Print("login: " + pmc.loginState + ", no player yet");
                return;
            }
            PlayerProgress progress = p.PlayerProgress;
            // Placeholder {9}, the public profile id, appears right after {1} in the text even
            // though it is the last argument.
            Print(string.Format(CultureInfo.InvariantCulture,
                "player {0} ({1}, id {9})  login {2}  level {3} xp {4}  gold {5}  gems {6}  victory points {7} tier {8}",
                p.DisplayName, p.PlayerIDHash, pmc.loginState, progress.Level, progress.Experience, progress.Gold, progress.Gems, progress.VictoryPoints, progress.Tier, p.PublicProfileID));
            // Cards prints 0 when the list is null. The clan shows "-" with no clan id, the loaded
            // clan's name when there is one, and otherwise the bare id. The menu page is named
            // through Pages by currentTierPage.
            Print(string.Format(CultureInfo.InvariantCulture,
                "tutorial {0}  kingdom {1}  deck {2}  cards {3}  clan {4}  language {5}  menu {6}  server time {7:u}",
                p.currentActiveTutorial, p.CurrentKingdom, p.CurrentDeck, progress.Cards == null ? 0 : progress.Cards.Count,
                string.IsNullOrEmpty(p.ClanID) ? "-" : (pmc.playerClan != null ? pmc.playerClan.Name : p.ClanID),
                LocalizationManager.CurrentLanguageCode, pmc.mainMenu != null ? "page " + Pages[pmc.mainMenu.currentTierPage] : "not built", gm.ClientTimeUTC()));
            // what the options screen saved, read with its defaults
            Print(string.Format(CultureInfo.InvariantCulture, "settings: sfx {0} music {1} low quality {2}",
                PlayerPrefs.GetFloat("sfxVolume", 1.0f), PlayerPrefs.GetFloat("musicVolume", 1.0f), PlayerPrefs.GetInt("QualityLevel", 1) == 0 ? "on" : "off"));
        }

        /// <summary>The main menu's pages in order (MainMenuUI.currentTierPage), as the page command names them.</summary>
        static readonly string[] Pages = { "shop", "deck", "battle", "clan", "challenges" };
    }
}
