// The start: runs one game instance in real time and feeds it the commands typed (or piped) on
// standard input. What the game logs goes to standard output.
//   dotnet run --project host -- [PORT] [--device ID] [--offline] [--data DIR] [--speed N] [--trace]
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Siege.Host
{
    public static class Program
    {
        const string Usage = "usage: SiegeHost [PORT] [--device ID] [--offline] [--data DIR] [--speed N] [--trace]   (PORT: the server's web API port, default 5080; --speed: N loop frames per real frame, the game N times faster than real time; --trace prints exceptions' stack traces)";

        public static int Main(string[] args)
        {
            HostOptions options = new HostOptions();
            int speed = 1;
            for (int i = 0; i < args.Length; i++)
            {
                int port;
                if (args[i] == "--device" && i + 1 < args.Length) options.DeviceId = args[++i];
                else if (args[i] == "--speed" && i + 1 < args.Length && int.TryParse(args[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out speed) && speed > 0) i++;
                else if (args[i] == "--data" && i + 1 < args.Length) options.DataDir = args[++i];
                else if (args[i] == "--offline") options.Offline = true;
                else if (args[i] == "--trace") Application.logMessageReceived += (message, stackTrace, type) => { if (type == LogType.Exception) Console.WriteLine(stackTrace); };
                else if (int.TryParse(args[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out port)) options.Port = port;
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            SiegeHost host = new SiegeHost(options);
            Commands commands = new Commands(host);
            host.Start();

            Thread reader = new Thread(() => ReadCommands(commands)) { IsBackground = true, Name = "commands" };
            reader.Start();
            Console.CancelKeyPress += (sender, e) =>
            {
                if (EngineLoop.QuitRequested) return;
                e.Cancel = true;
                EngineLoop.Post(() => commands.Run("quit"));
            };

            // The player loop in real time (or speed times faster: that many frames per real frame);
            // after the game asks to quit, half a second more lets the requests it sent on the way
            // out finish.
            Stopwatch clock = Stopwatch.StartNew();
            double frame = 0, quitAt = -1;
            while (true)
            {
                frame += SiegeHost.Step;
                double ahead = frame - clock.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
                for (int n = 0; n < speed && !EngineLoop.QuitRequested; n++) host.Tick(SiegeHost.Step);
                if (EngineLoop.QuitRequested)
                {
                    if (quitAt < 0) quitAt = clock.Elapsed.TotalSeconds + 0.5;
                    else if (clock.Elapsed.TotalSeconds > quitAt) break;
                }
            }
            Console.WriteLine("Quit.");
            return 0;
        }

        /// <summary>
        /// Reads lines until the input ends. Each command runs on the loop's thread and the next line
        /// waits for it; the first waits until the boot has settled (menu built, name box open, a
        /// battle loading, or the game quitting). At the end of the input, once the queued requests
        /// are answered, the game quits its own way.
        /// </summary>
        static void ReadCommands(Commands commands)
        {
            bool settled = false;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = Commands.Split(line);
                if (words.Length == 0 || words[0].StartsWith("#", StringComparison.Ordinal)) continue;
                if (EngineLoop.QuitRequested) return;
                if (!settled)
                {
                    WaitOnLoop(() => SiegeHost.Settled, 60);
                    settled = true;
                }
                Console.WriteLine("> " + line.Trim());
                Commands.Command command = commands.Find(words[0]);
                if (command != null && command.OnReader)
                {
                    float seconds;
                    if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) Console.WriteLine("usage: wait <seconds>");
                    else Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    continue;
                }
                OnLoop(() => commands.Run(line));
                WaitOnLoop(() => !commands.Swiped, 30);
            }
            if (EngineLoop.QuitRequested) return;
            WaitOnLoop(() => GameMaster.instance == null || GameMaster.instance.OutstandingQueuedRequests <= 0, 10);
            Thread.Sleep(500);
            OnLoop(() => commands.Run("quit"));
        }

        /// <summary>Runs the function on the loop's thread and returns its result.</summary>
        static T OnLoop<T>(Func<T> function)
        {
            T result = default(T);
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                EngineLoop.Post(() =>
                {
                    try { result = function(); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            return result;
        }

        /// <summary>Polls the condition on the loop's thread until it holds or the seconds pass.</summary>
        static void WaitOnLoop(Func<bool> condition, double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!OnLoop(condition) && clock.Elapsed.TotalSeconds < seconds) Thread.Sleep(100);
        }
    }
}
