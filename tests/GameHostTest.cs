using System;
using System.Collections.Generic;
using System.IO;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using Siege.Host;
using Siege.Server;
using UnityEngine;
using Xunit;

namespace Siege.Tests
{
    /// <summary>
    /// Tests that run the game through the host share the engine stand-in's static state, so they
    /// run one at a time, apart from every other test.
    /// </summary>
    [CollectionDefinition(GameHostTest.Collection, DisableParallelization = true)]
    public class GameHostCollection { }

    /// <summary>
    /// A server stand-in on free ports and one game instance joined by the host, the loop ticked by
    /// the test. Derive with [Collection(GameHostTest.Collection)].
    /// </summary>
    public abstract class GameHostTest : IDisposable
    {
        public const string Collection = "Game host";

        protected readonly SiegeServer Server = SiegeServer.Start(0, 0, 0);
        protected SiegeHost Host;
        protected Commands Commands;
        /// <summary>Command output and the game's log, in order.</summary>
        protected readonly List<string> Log = new List<string>();

        /// <summary>
        /// A temp folder of this run's own, in this process and in a SecondGame's: the devices' saved
        /// PlayerPrefs (Application.persistentDataPath is under it) start empty in each run.
        /// </summary>
        static GameHostTest()
        {
            string temp = Directory.CreateTempSubdirectory("siege-test-").FullName;
            Environment.SetEnvironmentVariable("TMPDIR", temp);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(temp, true);
        }

        protected GameHostTest()
        {
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string message, string stackTrace, LogType type)
        {
            lock (Log) Log.Add(type == LogType.Log ? message : type + ": " + message);
        }

        protected static PlayerModelCoordinator Pmc { get { return SiegeHost.Pmc; } }

        /// <summary>Starts the game as the device (the boot scene loads on the first tick).</summary>
        protected SiegeHost Launch(string device)
        {
            Host = new SiegeHost(new HostOptions { Port = Server.HttpPort, DeviceId = device });
            Commands = new Commands(Host) { Output = line => { lock (Log) Log.Add(line); } };
            Host.Start();
            return Host;
        }

        /// <summary>Launches and ticks until the logged-in main menu is built and has had its first frame (its Start shows the battle page).</summary>
        protected void LaunchToMenu(string device)
        {
            Launch(device);
            Assert.True(Host.TickUntil(() => SiegeHost.MenuBuilt), "no main menu; log:\n" + string.Join("\n", Log));
            Host.Tick();
        }

        /// <summary>
        /// A player the server already knows on this device: past the tutorials, with the name given
        /// (null keeps the first-run "NewPlayer").
        /// </summary>
        protected Player ExistingPlayer(string device, string name)
        {
            lock (Server.Sync)
            {
                Player p = Server.CreatePlayer(device);
                Server.EndTutorial(p);
                string error;
                if (name != null) p.SetPlayerName(name, out error);
                return p;
            }
        }

        public virtual void Dispose()
        {
            if (Host != null) Host.Stop();
            Application.logMessageReceived -= OnLog;
            LocalizationManager.CurrentLanguageCode = "en";
            Server.Stop();
        }
    }
}
