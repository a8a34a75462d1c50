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
        internal static MatchServer matchServer;

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The match server stand-in; the client's URLs are read once, so it is started once for the tests.</summary>
        internal static void StartMatchServer()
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
        internal static int SignedInAs(string nick)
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

        static System.Collections.Generic.IEnumerable<string> Chats(InputParameter param)
        {
            return param.Inputs.Where(a => a.PayloadType == InputPayload.InputPayloadType.ChatInput).Select(a => System.Text.Encoding.Unicode.GetString(a.InputData));
        }

        /// <summary>Two peers over the relay for a few frames of commands. GameNetwork is one per process (a private
        /// constructor, one Instance, the frame and user numbers static in InputPayload, the user ID from the one
        /// Account), so the second peer speaks its wire as a guest's does: 002's TransTcpClient and Packer carrying
        /// InputParameter frames. The commands of both peers come back to both (the game orders them by their frame numbers).</summary>
        [Fact]
        public void TwoPeersOverTheRelayGetTheSameCommands()
        {
            StartMatchServer();
            SignedInAs("host");
            int guestID = SignedInAs("guest of host");
            SignedInAs("host");
            var network = GameNetwork.Instance;
            network.Reset();
            int port = FreePort();
            network.ConnectKey = 0x3456;
            TransTcpClient guest = null;
            try
            {
                Assert.True(network.Start(port), network.ErrorStr);
                WaitFor(() => network.IsConnected);
                guest = Join("127.0.0.1:" + port, 0x3456, guestID);
                var hostGot = new System.Collections.Generic.List<string>();
                var guestGot = new System.Collections.Generic.List<string>();
                var guestThread = new Thread(() =>
                {
                    var packer = new PackingLayer.Packer(guest);
                    for (int frame = 0, sent = 0; frame < 500 && guestGot.Count < 6; frame++)
                    {
                        if (sent < 3 && guest.GetClientIDs().ContainsKey(network.HostUID))
                        {
                            var param = new InputParameter();
                            param.appendInput(new ChatInputPayload { message = "guest " + sent++, UserID = guestID, FrameNum = frame });
                            packer.SendData(param.Serialize());
                        }
                        Thread.Sleep(10); // frames in time, not as fast as the loop runs: a loaded machine still delivers
                        if (!packer.Update()) return;
                        foreach (var data in packer.GetReceivedData())
                        {
                            var received = new InputParameter();
                            received.appendInputsBySerializedParam(data);
                            guestGot.AddRange(Chats(received));
                        }
                    }
                });
                guestThread.Start();
                for (int frame = 0, sent = 0; frame < 500 && (hostGot.Count < 6 || guestThread.IsAlive); frame++)
                {
                    if (sent < 3 && network.GetClientIDs().Contains(guestID))
                    {
                        var param = new InputParameter();
                        param.appendInput(new ChatInputPayload { message = "host " + sent++ });
                        network.SendParam(param);
                    }
                    Thread.Sleep(10);
                    Assert.True(network.Update(), network.ErrorStr);
                    hostGot.AddRange(Chats(network.GetReceivedParam()));
                }
                guestThread.Join(10000);
                Assert.Equal(new[] { "guest 0", "guest 1", "guest 2", "host 0", "host 1", "host 2" }, hostGot.OrderBy(chat => chat));
                Assert.Equal(hostGot.OrderBy(chat => chat), guestGot.OrderBy(chat => chat));
            }
            finally
            {
                if (guest != null) guest.Stop();
                network.Stop();
            }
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
        public void AHostWithoutAPortConnectsThroughTheRelayTheMatchServerGives()
        {
            StartMatchServer();
            int hostID = SignedInAs("host");
            var network = GameNetwork.Instance;
            network.Reset();
            try
            {
                Assert.True(network.Start(0), network.ErrorStr);
                WaitFor(() => network.IsConnected);
                Assert.True(network.IsConnected);
                Assert.Equal(hostID, network.SelfUID);
            }
            finally
            {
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
