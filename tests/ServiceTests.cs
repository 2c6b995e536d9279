using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AplService.Tests
{
    // Runs the built service through stubs/service-manager, as the README starts it, and reads
    // the event log that it writes. Both tests share the service's folder, so they stay in one
    // class and run one after the other.
    public class ServiceTests
    {
        static readonly string Root = FindRoot();
        static readonly string Folder = Path.Combine(Root, "bin", "Debug", "net48");
        static readonly string Log = Path.Combine(Folder, "eventlog", "Application");

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "service-manager")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        // The number of the newest entry so far, so that an earlier run's entries don't count.
        static int LastEntry()
        {
            if (!Directory.Exists(Log))
                return 0;
            return Directory.GetFiles(Log, "*.log")
                .Select(f => int.Parse(Path.GetFileNameWithoutExtension(f))).DefaultIfEmpty(0).Max();
        }

        // The entries after 'after' whose source is 'name', in order, as "Type: message".
        static List<string> Entries(string name, int after)
        {
            List<string> entries = new List<string>();
            for (int n = after + 1; File.Exists(Path.Combine(Log, n + ".log")); n++)
            {
                string text = File.ReadAllText(Path.Combine(Log, n + ".log"));
                if (!text.Contains("\nSource: " + name + "\n"))
                    continue;
                string type = text.Contains("EntryType: 4\n") ? "Information" : text.Contains("EntryType: 1\n") ? "Error" : "Other";
                string message = text.Substring(text.IndexOf("ReplacementStrings: 1\n") + 22).TrimEnd('\0');
                entries.Add(type + ": " + message);
            }
            return entries;
        }

        static List<string> WaitForEntries(string name, int after, int count)
        {
            for (int i = 0; i < 1200 && Entries(name, after).Count < count; i++)
                Thread.Sleep(100);
            return Entries(name, after);
        }

        static Process Start(string name, string arguments)
        {
            // A lock that an earlier, killed run left would keep mono-service from starting.
            File.Delete("/tmp/" + name + ".lock");
            return Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(Root, "stubs", "service-manager") + "\" " + name + " " + arguments) { UseShellExecute = false });
        }

        static void Signal(string name, string signal)
        {
            string pid = File.ReadAllText("/tmp/" + name + ".lock").Trim();
            Process.Start(new ProcessStartInfo("kill", "-" + signal + " " + pid) { UseShellExecute = false }).WaitForExit();
        }

        [Fact]
        public void ServiceStartsPausesContinuesAndStops()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "life.dws"), "");
            int after = LastEntry();

            using (Process service = Start("AplLife", "life.dws \"-a \\\"x y\\\"  b\" p1 \"\" p2"))
            {
                Assert.Single(WaitForEntries("AplLife", after, 1));
                // mono-service sets up its signal handlers just after OnStart returns.
                Thread.Sleep(2000);
                Signal("AplLife", "USR1");
                Assert.Equal(2, WaitForEntries("AplLife", after, 2).Count);
                Signal("AplLife", "USR2");
                Assert.Equal(3, WaitForEntries("AplLife", after, 3).Count);
                Signal("AplLife", "TERM");
                Assert.True(service.WaitForExit(120000));

                string workspace = Folder + "\\life.dws";
                Assert.Equal(new[]
                {
                    "Information: OnStart " + workspace + " p1 p2 -a \"x y\" b",
                    "Information: OnPause " + workspace,
                    "Information: OnContinue " + workspace,
                    "Information: OnStop " + workspace,
                }, Entries("AplLife", after));
            }
        }

        [Fact]
        public void MissingWorkspaceIsLoggedAndEndsTheService()
        {
            int after = LastEntry();

            using (Process service = Start("AplMissing", "nowhere.dws \"\""))
            {
                Assert.True(service.WaitForExit(120000));
                Assert.NotEqual(0, service.ExitCode);
                Assert.Equal(new[] { "Error: Can not find the workspace: " + Folder + "\\nowhere.dws" }, Entries("AplMissing", after));
            }
        }
    }
}
