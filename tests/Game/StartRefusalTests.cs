using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Account = thrts.Network.Hasse.Account;
using HasseCore = thrts.Network.Hasse.Core;

namespace Tests.Game
{
    /// <summary>The licence/match server stand-in (StandInServers.exe) on a free port of this machine,
    /// named to the game through THRTS_SERVER before its Hasse classes are first used.</summary>
    public class LicenceServerFixture : IDisposable
    {
        readonly Process server;

        public LicenceServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInServers.exe");
            var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + exe + "\" --port " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            server = Process.Start(start);
            server.StandardOutput.ReadLine(); // "Stand-in servers listening on ..."
            Environment.SetEnvironmentVariable("THRTS_SERVER", "http://127.0.0.1:" + port + "/");
        }

        public void Dispose()
        {
            if (!server.HasExited) server.Kill();
        }
    }

    /// <summary>The start's licence check as Program.Exec_ runs it: the serial is read, the account is
    /// checked with the licence server, and the state tells the refusal message.</summary>
    public class StartRefusalTests : IClassFixture<LicenceServerFixture>
    {
        static string WriteSerial(string content)
        {
            var path = Path.Combine(Path.GetTempPath(), "serial_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void TheLicenceServerRefusesTheSerial()
        {
            HasseCore.Instance.SetVersion(thrts.Version.VersionKey, "2.23");
            HasseCore.Instance.ReadSerialFile(WriteSerial("<serial><key>what the user typed</key><name>player</name></serial>"));

            Assert.False(Account.Instance.AuthAccount("test"));
            Assert.Equal(HasseCore.ServerState.Unauthorized, HasseCore.Instance.state);
            Assert.False(HasseCore.Instance.IsConnectSuccessed());
            Assert.Null(Account.Instance.GetAccountInfo());
        }

        [Fact]
        public void ABrokenSerialFileIsRefusedAsConflict()
        {
            HasseCore.Instance.SetVersion(thrts.Version.VersionKey, "2.23");
            HasseCore.Instance.ReadSerialFile(WriteSerial("<serial><name>player</name>"));

            Assert.False(Account.Instance.AuthAccount("test"));
            Assert.Equal(HasseCore.ServerState.Conflict, HasseCore.Instance.state);
        }
    }
}
