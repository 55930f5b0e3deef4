using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Siege.Tests
{
    /// <summary>
    /// A second game instance for the two-player battle jobs: the host program in a process of its
    /// own (the engine stand-in is static, so one process holds one game), fed commands on its
    /// standard input as typed ones, its output collected. It runs speed times faster than real
    /// time, as the test's own loop does.
    /// </summary>
    public sealed class SecondGame : IDisposable
    {
        readonly Process process;
        readonly List<string> output = new List<string>();

        public SecondGame(int port, string device, int speed)
        {
            string host = Path.Combine(AppContext.BaseDirectory, "SiegeHost.dll");
            process = new Process
            {
                StartInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
                {
                    Arguments = "\"" + host + "\" " + port + " --device \"" + device + "\" --speed " + speed,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                }
            };
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Types a command (the program runs one after the other; the first waits for the boot).</summary>
        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>The first output line (from the given one on) that holds the text, waiting up to the seconds given.</summary>
        public string WaitFor(string text, double seconds, int from = 0)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                lock (output)
                {
                    string found = output.Skip(from).FirstOrDefault(l => l.Contains(text));
                    if (found != null) return found;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        public int Lines { get { lock (output) return output.Count; } }

        public string Output { get { lock (output) return string.Join("\n", output); } }

        /// <summary>Ends the input (the game quits its own way), then the process if it lingers.</summary>
        public void Dispose()
        {
            try
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(10000)) process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }
    }
}
