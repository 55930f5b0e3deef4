// The start: the typed commands. Each job group adds its commands in its own file of this partial
// class with one method named Register<Group>(Commands) (Commands.Boot.cs, Commands.Menu.cs,
// Commands.Battle.cs ...); the constructor finds and calls every such method.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Siege.Host
{
    /// <summary>The command table: name -> handler with its arguments. Run on the loop's thread.</summary>
    public partial class Commands
    {
        public sealed class Command
        {
            public string Name, Usage, Help;
            public Action<string[]> Run;
            /// <summary>Runs on the program's input reader, not on the loop (wait).</summary>
            public bool OnReader;
        }

        readonly Dictionary<string, Command> table = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        readonly List<Command> ordered = new List<Command>();

        public readonly SiegeHost Host;

        /// <summary>Where command output goes (the console by default).</summary>
        public Action<string> Output = Console.WriteLine;

        public Commands(SiegeHost host)
        {
            Host = host;
            MethodInfo[] registrations = typeof(Commands).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name.StartsWith("Register", StringComparison.Ordinal) && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Commands))
                .OrderBy(m => m.Name == "RegisterBoot" ? "" : m.Name, StringComparer.Ordinal)
                .ToArray();
            foreach (MethodInfo m in registrations) m.Invoke(null, new object[] { this });
        }

        /// <summary>Adds a command; usage is the argument part shown by help (e.g. "&lt;text&gt;").</summary>
        public void Add(string name, string usage, string help, Action<string[]> run, bool onReader = false)
        {
            var c = new Command { Name = name, Usage = usage, Help = help, Run = run, OnReader = onReader };
            if (!table.ContainsKey(name)) ordered.Add(c);
            else ordered[ordered.FindIndex(o => o.Name.Equals(name, StringComparison.OrdinalIgnoreCase))] = c;
            table[name] = c;
        }

        public Command Find(string name)
        {
            Command c;
            return name != null && table.TryGetValue(name, out c) ? c : null;
        }

        public IEnumerable<Command> All { get { return ordered; } }

        /// <summary>Splits a typed line into the command name and its arguments (blank-separated).</summary>
        public static string[] Split(string line)
        {
            return (line ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Runs one typed line on the loop's thread; false when the command is unknown or fails.</summary>
        public bool Run(string line)
        {
            string[] words = Split(line);
            if (words.Length == 0 || words[0].StartsWith("#", StringComparison.Ordinal)) return true;
            Command c = Find(words[0]);
            if (c == null)
            {
                Print("unknown command: " + words[0] + " (help lists the commands)");
                return false;
            }
            try
            {
                c.Run(words.Skip(1).ToArray());
                return true;
            }
            catch (Swiping)
            {
                RunOnLanding(line, 60);
                return true;
            }
            catch (CommandError e)
            {
                Print(c.Name + ": " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                string where = e.StackTrace == null ? "" : " (" + e.StackTrace.Split('\n')[0].Trim() + ")";
                Print(c.Name + " failed: " + e.GetType().Name + ": " + e.Message + where);
                return false;
            }
        }

        /// <summary>A line stopped by its swipe to another page, to run again once that page has landed; the reader sends the next line after it.</summary>
        public bool Swiped { get; private set; }

        /// <summary>Runs the line again on the frame the menu's page has landed (at most after the given frames).</summary>
        void RunOnLanding(string line, int frames)
        {
            Swiped = true;
            EngineLoop.Post(() =>
            {
                MainMenuUI menu = GameMaster.instance == null || GameMaster.instance.pmc == null ? null : GameMaster.instance.pmc.mainMenu;
                if (menu != null && !Landed(menu) && frames > 0)
                {
                    RunOnLanding(line, frames - 1);
                    return;
                }
                Swiped = false;
                Run(line);
            });
        }

        /// <summary>Whether the menu's scroll stands on its page, within the distance MainMenuUI.MoveTierPageT counts as there.</summary>
        static bool Landed(MainMenuUI menu)
        {
            return Math.Abs(menu.scroll.normalizedPosition.x - 0.25f * menu.currentTierPage) <= 0.0005f;
        }

        /// <summary>
        /// Thrown by Swipe: a press follows the swipe once its page has landed, as a player's tap comes
        /// after it (the landing, MainMenuUI.OnCanvasScrollComplete, resets the pages and would close
        /// what a press before it opened).
        /// </summary>
        public class Swiping : Exception { }

        /// <summary>Swipes the menu to another page as a footer button does; until the page has landed, the command stops here and its line runs again once it has.</summary>
        public static void Swipe(MainMenuUI menu, Action scroll)
        {
            scroll();
            if (!Landed(menu)) throw new Swiping();
        }

        public void Print(string text)
        {
            Output(text);
        }

        /// <summary>A command that cannot run now (wrong arguments, screen not open); its message is printed.</summary>
        public class CommandError : Exception
        {
            public CommandError(string message) : base(message) { }
        }

        #region Argument helpers for handlers

        public static string Arg(string[] args, int index, string usage)
        {
            if (index >= args.Length) throw new CommandError("usage: " + usage);
            return args[index];
        }

        public static int IntArg(string[] args, int index, string usage)
        {
            int value;
            if (!int.TryParse(Arg(args, index, usage), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) throw new CommandError("usage: " + usage);
            return value;
        }

        public static float FloatArg(string[] args, int index, string usage)
        {
            float value;
            if (!float.TryParse(Arg(args, index, usage), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) throw new CommandError("usage: " + usage);
            return value;
        }

        /// <summary>The running GameMaster, or a CommandError while the game restarts.</summary>
        public static GameMaster RequireGame()
        {
            if (GameMaster.instance == null) throw new CommandError("the game is (re)starting");
            return GameMaster.instance;
        }

        /// <summary>The coordinator of a logged-in player (offline: of the first local player), or a CommandError.</summary>
        public static PlayerModelCoordinator RequirePlayer()
        {
            PlayerModelCoordinator pmc = RequireGame().pmc;
            if (pmc == null || pmc.player == null || (pmc.loginState != LoginState.LoggedIn && !GameMaster.instance.offlineMode)) throw new CommandError("not logged in yet");
            return pmc;
        }

        /// <summary>The built main menu on screen, or a CommandError.</summary>
        public static MainMenuUI RequireMenu()
        {
            PlayerModelCoordinator pmc = RequirePlayer();
            if (pmc.mainMenu == null) throw new CommandError("the main menu is not built yet");
            if (!pmc.mainMenu.gameObject.activeInHierarchy) throw new CommandError("the main menu is not on screen (a battle is on)");
            return pmc.mainMenu;
        }

        #endregion
    }
}
