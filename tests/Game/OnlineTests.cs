using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using ConnectLayer;
using StandInServers;
using thrts.Network;
using thrts.Network.Hasse;
using Xunit;

namespace Tests.Game
{
    /// <summary>Online jobs through the game's client (Network/Hasse) at the match server stand-in, started in this
    /// process on a free loopback port (THRTS_SERVER points the client at it). Its licence/account check refuses, so the
    /// tests begin just behind it: the account that AuthAccount would have set is given to Account from here.</summary>
    [Collection("Game")]
    public class OnlineTests
    {
        static readonly object sync = new object();
        static StandInServer server;
        static MatchServer matchServer;

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The match server stand-in; the client's URLs are read once, so it is started once for the tests.</summary>
        static void StartMatchServer()
        {
            lock (sync)
            {
                if (server != null) return;
                server = new StandInServer(FreePort());
                matchServer = new MatchServer(new Options(new string[0]));
                server.Handle(matchServer, "/php/match/");
                server.Start();
                Environment.SetEnvironmentVariable(ServerAddress.EnvironmentVariable, server.BaseUrl);
            }
        }

        /// <summary>Just behind the licence check: the player and the account (the service's for him) that AuthAccount
        /// keeps when it succeeds.</summary>
        static int SignedInAs(string nick)
        {
            Core.Instance.SetVersion(thrts.Version.VersionKey, "2.23");
            Core.Instance.SetNick(nick);
            int id = matchServer.AccountID(nick, Core.Instance.GetHash_b64());
            typeof(Account).GetProperty("AccountInfo").SetValue(Account.Instance, new XElement("account",
                new XElement("id", id), new XElement("name", nick), new XElement("num_match", 0),
                new XElement("num_win", 0), new XElement("rate", 1500), new XElement("rank", 0)));
            Core.Instance.state = Core.ServerState.Connected;
            return id;
        }

        static TransTcpClient Join(string server, int key, int id)
        {
            var address = server.Split(',')[0].Split(':');
            var client = new TransTcpClient(address[0], int.Parse(address[1]));
            client.SetID(id);
            client.Key = key ^ thrts.Version.VersionKey;
            Assert.True(client.Start());
            WaitFor(() => client.State == ClientState.CONNECTED);
            return client;
        }

        static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < until) Thread.Sleep(10);
        }

        [Fact]
        public void ARoomRegisteredIsListedInTheLoungeAndJoined()
        {
            StartMatchServer();
            SignedInAs("host");
            var network = GameNetwork.Instance;
            network.Reset();
            int port = FreePort();
            network.ConnectKey = 0x2345;
            TransTcpClient guest = null;
            try
            {
                // The host's side of StartBuildRoom: the relay in its process, then the room at the match server.
                Assert.True(network.Start(port), network.ErrorStr);
                WaitFor(() => network.IsConnected);
                Assert.True(network.RegisterMatch(new thrts.Scene.VSOnlineRoomInformation("room of host", "LotusCraft.LotusCraft1v1MissionForMultiplayer", port, 2, 1, false, false, string.Empty)));
                int matchID = Match.Instance.MatchID;

                // The guest's side of the lounge: the list, the room's address and key, the relay joined, the match joined.
                int guestID = SignedInAs("guest");
                var room = XElement.Parse(Match.Instance.GetLoungeXml()).Elements("match").Single(m => m.Element("name").Value == "room of host");
                Assert.Equal(matchID, int.Parse(room.Attribute("id").Value));
                guest = Join(room.Element("server").Value, int.Parse(room.Attribute("key").Value), guestID);
                Assert.Equal(ClientState.CONNECTED, guest.State);
                Assert.True(Match.Instance.JoinMatch(matchID));
            }
            finally
            {
                if (guest != null) guest.Stop();
                network.Stop();
            }
        }

        [Fact]
        public void AnAutoMatchPairsTwoPlayersAndBothJoinItsRelay()
        {
            StartMatchServer();
            var auto = thrts.Network.Hasse.AutoMatch.Instance;
            int firstID = SignedInAs("first");
            auto.Enter();
            int secondID = SignedInAs("second");
            auto.Enter();
            Assert.Equal(2, auto.GetWaits());
            var second = XElement.Parse(auto.Check()).Element("match");
            auto.Leave();
            SignedInAs("first");
            var first = XElement.Parse(auto.Check()).Element("match");
            auto.Leave();
            Assert.Equal(first.ToString(), second.ToString());
            Assert.Equal(firstID, int.Parse(first.Element("host_id").Value));

            // As AutoMatch hands the match to AutoMatchConnecting: the host (host_id is his) and the other player
            // connect to the relay that the match server names, with the match's key.
            var network = GameNetwork.Instance;
            network.Reset(true);
            network.ConnectKey = int.Parse(first.Attribute("key").Value);
            var server = first.Element("server").Value.Split(':');
            TransTcpClient other = null;
            try
            {
                Assert.True(network.Start(int.Parse(server[1]), server[0], network.SelfUID == firstID), network.ErrorStr);
                WaitFor(() => network.IsConnected);
                Assert.True(network.IsConnected);
                other = Join(first.Element("server").Value, int.Parse(first.Attribute("key").Value), secondID);
                Assert.Equal(ClientState.CONNECTED, other.State);
            }
            finally
            {
                if (other != null) other.Stop();
                network.Stop();
            }
        }
    }
}
