// Stand-in for the game's servers: the program. Starts the web API, the battle relay and the clan
// chat on 127.0.0.1 and runs until stopped (Ctrl+C or end of process).
//   dotnet run --project stubs/Server -- [--http 5080] [--relay 5081] [--chat 5082] [--data DIR] [--turn 400] [--location EU/GB]
using System;
using System.Threading;

namespace Siege.Server
{
    /// <summary>
    /// Reads flag-value pairs (an unknown flag prints usage and exits with 2; a trailing unpaired
    /// argument is ignored), starts the servers, sets relay turn length and login location, then
    /// waits for Ctrl+C before stopping them.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int http = SiegeServer.DefaultHttpPort, relay = SiegeServer.DefaultRelayPort, chat = SiegeServer.DefaultChatPort;
            string data = null, location = SiegeServer.DefaultLocation;
            int turn = BattleRelay.DefaultTurnMilliseconds;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--http": http = int.Parse(args[i + 1]); break;
                    case "--relay": relay = int.Parse(args[i + 1]); break;
                    case "--chat": chat = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--turn": turn = int.Parse(args[i + 1]); break;
                    case "--location": location = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: SiegeServer [--http PORT] [--relay PORT] [--chat PORT] [--data DIR] [--turn MS] [--location CONTINENT/COUNTRY]   (--turn: real milliseconds between the relay's battle turns, 400 by default; --location: where the players log in from, " + SiegeServer.DefaultLocation + " by default)");
                        return 2;
                }
            }
            SiegeServer server = SiegeServer.Start(http, relay, chat, data);
            server.Relay.TurnMilliseconds = turn;
            server.Location = location;
            Console.WriteLine("Siege servers on " + SiegeServer.Host + ": web http://" + SiegeServer.Host + ":" + server.HttpPort + "/api/, relay " + server.RelayPort + ", chat " + server.ChatPort + ", rules from " + server.DataDir);
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
