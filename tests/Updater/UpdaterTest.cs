using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.CSharp;
using StandInServers;
using Xunit;

namespace Tests.Updater
{
    // PrivoRix.exe (004 with 011) run as the game starts it: in the game folder, against the update server stand-in.
    public class UpdaterTest : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own root, so tests never share folders.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "updater-test-" + Guid.NewGuid().ToString("N"));
        readonly string gameFolder;
        readonly string updateFolder;

        public UpdaterTest()
        {
            gameFolder = Path.Combine(root, "game");
            updateFolder = Path.Combine(root, "update");
            string updaterFolder = Path.Combine(gameFolder, "updater");
            Directory.CreateDirectory(updaterFolder);
            foreach (var file in new[] { "PrivoRix.exe", "DotNetZip.dll", "UpdateDataExpander.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(updaterFolder, file));
            // This text and the thrts.exe version form the installed state that the update is
            // expected to replace.
            File.WriteAllText(Path.Combine(gameFolder, "data.txt"), "5223 data");
            CompileGame(Path.Combine(gameFolder, "thrts.exe"), "5.2.2.3");

            Directory.CreateDirectory(Path.Combine(updateFolder, "data"));
            File.WriteAllText(Path.Combine(updateFolder, "data.txt"), "5224 data");
            File.WriteAllText(Path.Combine(updateFolder, "data", "added.txt"), "added by 5224");
        }

        public void Dispose()
        {
            // IOException is ignored so that a file still held open cannot fail the test during
            // cleanup.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        // The game's thrts.exe as far as the updater sees it: a file version to read, a program to start.
        static void CompileGame(string path, string fileVersion)
        {
            // GenerateExecutable produces a console program, which the updater can both read the
            // file version from and start.
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = path };
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "[assembly: System.Reflection.AssemblyFileVersion(\"" + fileVersion + "\")]\n" +
                "class Game { static void Main() { System.Console.WriteLine(\"thrts.exe started\"); } }");
            Assert.False(results.Errors.HasErrors);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        string RunUpdater(params string[] serverArguments)
        {
            int port = FreePort();
            var server = new StandInServer(port);
            // One UpdateServer, built from the test's arguments, answers both the version check
            // and the patch downloads.
            server.Handle(new UpdateServer(new Options(serverArguments)), "/checkVersion.php", "/patches/");
            server.Start();
            try
            {
                var start = new ProcessStartInfo("mono", "updater/PrivoRix.exe")
                {
                    WorkingDirectory = gameFolder,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                start.EnvironmentVariables["THRTS_SERVER"] = server.BaseUrl;
                // MONO_IOMAP=all makes mono resolve file paths case-insensitively and accept
                // backslash separators.
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (var process = Process.Start(start))
                {
                    // The updater gets no input, and closing the stream means a read from it ends
                    // instead of blocking.
                    process.StandardInput.Close();
                    // Reading while waiting keeps a full output pipe from stalling the process.
                    var output = process.StandardOutput.ReadToEndAsync();
                    Assert.True(process.WaitForExit(120000), "PrivoRix did not end");
                    // The output task ends only once every writer has closed the pipe, including
                    // the started thrts.exe, hence the second wait.
                    Assert.True(output.Wait(30000), "thrts.exe did not end");
                    return output.Result;
                }
            }
            finally
            {
                server.Stop();
            }
        }

        Dictionary<string, string> Snapshot()
        {
            var md5 = MD5.Create();
            return Directory.GetFiles(gameFolder, "*", SearchOption.AllDirectories)
                .ToDictionary(file => file.Substring(gameFolder.Length), file => Convert.ToBase64String(md5.ComputeHash(File.ReadAllBytes(file))));
        }

        [Fact]
        public void NewerVersionIsAppliedThenTheGameStarts()
        {
            string output = RunUpdater("--version", "5224", "--update-folder", updateFolder);

            Assert.Contains("アップデートが完了しました", output);
            Assert.Equal("5224 data", File.ReadAllText(Path.Combine(gameFolder, "data.txt")));
            Assert.Equal("added by 5224", File.ReadAllText(Path.Combine(gameFolder, "data", "added.txt")));
            Assert.Contains("thrts.exe started", output);
        }

        [Fact]
        public void PackageWithOneByteChangedIsRefusedAndTheFolderStaysAsItWas()
        {
            var before = Snapshot();

            string output = RunUpdater("--version", "5224", "--update-folder", updateFolder, "--tamper-package");

            Assert.Contains("パッチの適用に失敗しました", output);
            Assert.Equal(before, Snapshot());
        }
    }
}
