using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RouterReset.Tests
{
    // A stand-in from stubs/ run as its own process on a free port of 127.0.0.1, with what it says on its output.
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries' folder to the first folder that holds
        /// RouterReset.csproj.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public readonly int Port;
        public readonly List<string> Lines = new List<string>();
        private readonly Process process;

        public StandIn(string script, params string[] args)
        {
            Port = FreePort();
            // The command line is the script path, the port and then the arguments, each separated
            // by a space.
            var info = new ProcessStartInfo("python3", string.Format("{0} {1} {2}", Path.Combine(Root, "stubs", script), Port, string.Join(" ", args)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            process = Process.Start(info);
            // Standard error is read and discarded, so a full error pipe can't block the script.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            // Set by the first non-null output line; if no line arrives within 10 seconds, the
            // constructor returns anyway.
            var started = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null)
                {
                    // The output handler runs on another thread, so every add takes the lock.
                    lock (Lines) Lines.Add(e.Data);
                    started.Set();
                }
            };
            process.BeginOutputReadLine();
            started.Wait(10000);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        // A port of 127.0.0.1 that nothing listens on.
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "RouterReset.csproj")))
            {
                // BaseDirectory ends in a separator, and GetDirectoryName of "a/b/" gives "a/b",
                // so the trim makes each pass go up one level. If no folder up to the drive root
                // holds the project file, dir becomes null and Path.Combine throws.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }
}
