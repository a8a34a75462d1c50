/*
 * Runs the update path end to end. A game folder gets the updater files and a compiled thrts.exe
 * that carries the game's file version, and a sibling "_update" folder holds the new data. Two
 * short-lived StandInServer runs on one free port answer first with version 5223, then with 5224
 * and the update folder, and UpdateChecker's CheckVersion and StartUpdater are called against
 * each. The test then waits for the updater to bring added.txt into the game's data folder. The
 * current directory and two environment variables are swapped for the run and restored in finally.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.CSharp;
using StandInServers;
using Xunit;
using UpdateChecker = thrts.Network.Laura.UpdateChecker;

namespace Tests.Game
{
    /// <summary>The update check Program.Exec_ runs just behind the licence check: UpdateChecker asks the update
    /// server stand-in for the current version and, when it is newer, starts PrivoRix from the game folder.</summary>
    [Collection("Game")]
    public class UpdateCheckTests
    {
        [Fact]
        public void ANewerVersionStartsTheUpdaterWhichUpdatesTheGameFolder()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            Directory.CreateDirectory(Path.Combine(folder, "updater"));
            foreach (var file in new[] { "PrivoRix.exe", "DotNetZip.dll", "UpdateDataExpander.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, "updater", file));
            CompileGame(Path.Combine(folder, "thrts.exe"));
            // The server below is given folder + "_update" as its update folder; this
            // data/added.txt is the file expected to appear in folder/data afterwards.
            var update = Path.Combine(folder + "_update", "data");
            Directory.CreateDirectory(update);
            File.WriteAllText(Path.Combine(update, "added.txt"), "added by 5224");
            var lockFile = Path.GetTempPath() + "\\lotscraft_update.lock";
            // File.Delete does nothing when the file is absent. Deleting first means the
            // File.Exists check after StartUpdater can only pass on a lock made during this run.
            File.Delete(lockFile);

            // Port 0 lets the system choose a free port. The listener is stopped at once so that
            // both Serve calls can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // An unset variable comes back as null, and setting null removes it again, so finally
            // leaves the process as it found it.
            var previous = new[] { Environment.CurrentDirectory, Environment.GetEnvironmentVariable("THRTS_SERVER"), Environment.GetEnvironmentVariable("MONO_IOMAP") };
            Environment.CurrentDirectory = folder;
            Environment.SetEnvironmentVariable("THRTS_SERVER", "http://127.0.0.1:" + port + "/");
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all"); // for PrivoRix's .\ paths, as the README starts it
            try
            {
                // Against 5223 CheckVersion returns true, and against 5224 it returns false, so
                // true means no newer version is offered.
                Serve(port, () => Assert.True(UpdateChecker.CheckVersion()), "--version", "5223");
                Serve(port, () =>
                {
                    Assert.False(UpdateChecker.CheckVersion());
                    Assert.True(UpdateChecker.StartUpdater());
                    Assert.True(File.Exists(lockFile));
                    // Polls for up to 600 × 100 ms (60 s) until added.txt exists and is non-empty.
                    // On timeout the loop just ends and the assertion below fails.
                    for (int i = 0; i < 600 && !(File.Exists(Path.Combine(folder, "data", "added.txt")) && new FileInfo(Path.Combine(folder, "data", "added.txt")).Length > 0); i++) Thread.Sleep(100);
                }, "--version", "5224", "--update-folder", folder + "_update");

                Assert.Equal("added by 5224", File.ReadAllText(Path.Combine(folder, "data", "added.txt")));
            }
            finally
            {
                Environment.CurrentDirectory = previous[0];
                Environment.SetEnvironmentVariable("THRTS_SERVER", previous[1]);
                Environment.SetEnvironmentVariable("MONO_IOMAP", previous[2]);
                File.Delete(lockFile);
            }
        }

        /// <summary>
        /// Each call builds, starts and stops its own server, stopping in finally even when the
        /// action's assertions throw, so the same port is free for the next call.
        /// </summary>
        static void Serve(int port, Action action, params string[] serverArguments)
        {
            var server = new StandInServer(port);
            server.Handle(new UpdateServer(new Options(serverArguments)), "/checkVersion.php", "/patches/");
            server.Start();
            try
            {
                action();
            }
            finally
            {
                server.Stop();
            }
        }

        // thrts.exe as far as PrivoRix sees it: the game's file version to read, a program to start at the end.
        static void CompileGame(string path)
        {
            var fileVersion = FileVersionInfo.GetVersionInfo(typeof(thrts.Program).Assembly.Location).FileVersion;
            // GenerateExecutable with OutputAssembly writes an .exe at the given path instead of
            // an in-memory assembly.
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = path };
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "[assembly: System.Reflection.AssemblyFileVersion(\"" + fileVersion + "\")]\nclass Game { static void Main() { } }");
            Assert.False(results.Errors.HasErrors);
        }
    }
}
