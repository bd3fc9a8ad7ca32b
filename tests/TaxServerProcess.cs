using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// The server stand-in (TaxServer.exe beside the tests) run as a child process on a free port:
    /// Start(dataDir) waits for its "listening" line and gives its base URL; Dispose kills it.
    /// </summary>
    public sealed class TaxServerProcess : IDisposable
    {
        Process process;

        public string Start(string dataDir)
        {
            if (process != null)
            {
                throw new InvalidOperationException("TaxServer already started");
            }
            Directory.CreateDirectory(dataDir);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaxServer.exe");
            string output = "";
            for (int attempt = 0; attempt < 3; attempt++)
            {
                int port = FreePort();
                string args = port + " \"" + dataDir + "\"";
                bool mono = Type.GetType("Mono.Runtime") != null;
                Process started = new Process
                {
                    StartInfo = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };
                ManualResetEvent listening = new ManualResetEvent(false);
                // the server logs each request: its output is read to the end so that it never blocks
                started.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null && e.Data.Contains("listening"))
                    {
                        listening.Set();
                    }
                };
                started.ErrorDataReceived += (sender, e) => output += e.Data == null ? "" : e.Data + "\n";
                started.Start();
                started.BeginOutputReadLine();
                started.BeginErrorReadLine();
                Stopwatch clock = Stopwatch.StartNew();
                while (!listening.WaitOne(100) && !started.HasExited && clock.Elapsed < TimeSpan.FromSeconds(30))
                {
                }
                if (listening.WaitOne(0))
                {
                    process = started;
                    AppDomain.CurrentDomain.DomainUnload += (sender, e) => Dispose();
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => Dispose();
                    return "http://127.0.0.1:" + port + "/";
                }
                Kill(started);
            }
            throw new InvalidOperationException("TaxServer did not start: " + output);
        }

        public void Dispose()
        {
            Process running = Interlocked.Exchange(ref process, null);
            if (running != null)
            {
                Kill(running);
            }
        }

        static void Kill(Process running)
        {
            try
            {
                if (!running.HasExited)
                {
                    running.Kill();
                    running.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            running.Dispose();
        }

        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
