using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

// Several tests start the stand-in on port 3000 or let the installer stop every MiveLor_Restoran
// process, so none may run beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiveLor.Tests
{
    /// <summary>Starts the built programs under mono, as a user would.</summary>
    internal static class Run
    {
        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mivelor-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs one of the built exes, copied beside the tests. A home of its own keeps Mono's file
        /// registry of the run apart from the user's.
        /// </summary>
        public static Process Mono(string exeName, string args, string home = null)
        {
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            var psi = new ProcessStartInfo("mono", "\"" + exePath + "\" " + args) {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            if (home != null) psi.EnvironmentVariables["HOME"] = home;
            return Process.Start(psi);
        }

        /// <summary>Starts the app stand-in and returns once it listens.</summary>
        public static Process StandIn(int port)
        {
            Process p = Mono("MiveLor_Restoran.exe", "--port " + port);
            Assert.Contains("listening", p.StandardOutput.ReadLine());
            return p;
        }

        /// <summary>The shutdown request that the closer sends; true on a success reply.</summary>
        public static bool Shutdown(int port)
        {
            try {
                var req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/api/shutdown");
                req.Method = "POST";
                req.ContentLength = 0;
                using (req.GetResponse()) { }
                return true;
            } catch (WebException) { return false; }
        }
    }
}
