using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using thrts.Game;
using thrts.Network.Hasse;
using thrts.Scene;
using Xunit;

namespace Tests.Game
{
    /// <summary>An online battle between two game processes on this machine (the engine stand-in is one game per
    /// process), each run from just behind the licence check with the account the check would have given, at the
    /// match server stand-in of this process (THRTS_SERVER): from the Title to OnlineLounge, the host builds a room with a
    /// password (the relay in its process, the room registered), a third player types a wrong password for it and is
    /// refused, then the guest finds it in the lounge's list and enters it with the password; in VSOnlineSelect the guest chats and is ready, the host sets the guest's team, the COM level
    /// and cheats and goes on, both lock their factions,
    /// BattleOnline starts on both; each moves a unit of
    /// its own, both export World's state at the same time, the host surrenders, the result goes to the match server;
    /// then the guest's process ends at once, and the host plays on.</summary>
    [Collection("Game")]
    public class OnlineBattleTests : IClassFixture<OnlineBattleTests.TwoPeers>
    {
        public class TwoPeers : Peers
        {
            public TwoPeers()
                : base("host", "guest", "wrong")
            {
            }
        }

        /// <summary>Two game processes (mono Tests.dll, OnlinePeer below) in the roles given, run to their end.</summary>
        public class Peers
        {
            public string HostFolder, GuestFolder, WrongFolder;
            public int HostID, GuestID;
            public string[][] HostTrace, GuestTrace, WrongTrace;
            public string Output = string.Empty;

            protected Peers(string hostRole, string guestRole, string wrongRole = null)
            {
                OnlineTests.StartMatchServer();
                int hostID = HostID = OnlineTests.SignedInAs(hostRole + " player");
                int guestID = GuestID = OnlineTests.SignedInAs(guestRole + " player 2");
                HostFolder = BehindTheLicenceCheck.NewGameFolder();
                GuestFolder = BehindTheLicenceCheck.NewGameFolder();
                string port = OnlineTests.FreePort().ToString();
                // a third player who types a wrong password for the room; the guest enters after its tries
                WrongFolder = wrongRole != null ? BehindTheLicenceCheck.NewGameFolder() : null;
                var host = Peer(HostFolder, hostRole, hostID, hostRole + " player", port);
                var guest = Peer(GuestFolder, guestRole, guestID, guestRole + " player 2", port, WrongFolder ?? "");
                var peers = new System.Collections.Generic.List<Process> { host, guest };
                if (wrongRole != null)
                    peers.Add(Peer(WrongFolder, wrongRole, OnlineTests.SignedInAs(wrongRole + " player 3"), wrongRole + " player 3", port));
                var until = DateTime.Now.AddMinutes(3);
                foreach (var peer in peers)
                {
                    if (!peer.WaitForExit((int)Math.Max(0, (until - DateTime.Now).TotalMilliseconds))) peer.Kill();
                    peer.WaitForExit();
                }
                HostTrace = Trace(HostFolder);
                GuestTrace = Trace(GuestFolder);
                WrongTrace = wrongRole != null ? Trace(WrongFolder) : null;
            }

            Process Peer(string folder, string role, int id, string nick, string port, string waitFor = "")
            {
                var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.dll"), folder, role, id.ToString(), nick, port, waitFor }.Select(a => "\"" + a + "\"")))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                var process = new Process { StartInfo = start };
                DataReceivedEventHandler output = (sender, e) => { lock (this) Output += role + ": " + e.Data + "\n"; };
                process.OutputDataReceived += output;
                process.ErrorDataReceived += output;
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                return process;
            }

            static string[][] Trace(string folder)
            {
                var trace = Path.Combine(folder, "trace.txt");
                return File.Exists(trace) ? File.ReadAllLines(trace).Select(l => l.Split('\t')).ToArray() : new string[0][];
            }
        }

        readonly TwoPeers peers;

        public OnlineBattleTests(TwoPeers peers)
        {
            this.peers = peers;
        }

        static System.Collections.Generic.List<string> Scenes(string[][] trace)
        {
            return BehindTheLicenceCheck.Scenes(trace).SelectMany(s => s).Distinct().ToList();
        }

        [Fact]
        public void TwoPeersPlayBattleOnlineInLockStepToTheSameWorldState()
        {
            foreach (var trace in new[] { peers.HostTrace, peers.GuestTrace })
            {
                var scenes = Scenes(trace);
                Assert.True(scenes.IndexOf("OnlineLounge") >= 0 && scenes.IndexOf("VSOnlineSelect") > scenes.IndexOf("OnlineLounge")
                    && scenes.IndexOf("BattleOnline") > scenes.IndexOf("VSOnlineSelect"), peers.Output);
            }
            Assert.Contains("BuildRoom", Scenes(peers.HostTrace));
            Assert.Contains("InputPassword", Scenes(peers.GuestTrace)); // the room is locked
            Assert.Contains(peers.HostTrace, line => line[1] == "text" && line[2].Contains("hello from the guest")); // the lobby's chat
            var hostState = File.ReadAllLines(Path.Combine(peers.HostFolder, "state.txt"));
            Assert.Equal(hostState, File.ReadAllLines(Path.Combine(peers.GuestFolder, "state.txt")));
            // each peer's order moved its unit, on both sides
            foreach (var folder in new[] { peers.HostFolder, peers.GuestFolder })
            {
                var moved = File.ReadAllText(Path.Combine(folder, "moved.txt")).Split(',');
                var unit = hostState.Single(l => l.StartsWith("Unit(") && l.Split(',')[1] == moved[0]).Split(',');
                Assert.NotEqual(moved[1] + "," + moved[2], unit[5] + "," + unit[6]);
            }
        }

        /// <summary>In VSOnlineSelect the host sets the guest's team, the COM level and cheats; the guest's lobby shows them,
        /// and its battle starts with that team.</summary>
        [Fact]
        public void TheHostsLobbySettingsReachTheGuest()
        {
            Assert.True(File.Exists(Path.Combine(peers.GuestFolder, "lobby.txt")), peers.Output);
            var guest = File.ReadAllLines(Path.Combine(peers.GuestFolder, "lobby.txt"));
            Assert.Equal(new[] { peers.HostID + ",-1,False,Hard", peers.GuestID + ",0,False,Hard", "cheat,True", "map,LotusCraft/Map/Plain/plain.map" }, guest);
            Assert.Equal("0", File.ReadAllText(Path.Combine(peers.GuestFolder, "judged.txt")).Split(',')[0]);
        }

        /// <summary>A third player finds the locked room in the lounge and types a wrong password: the relay refuses it
        /// (the lounge tries again and again), it never enters VSOnlineSelect, and the room has only the host and the guest.
        /// (With the right password this third player, first in the room, enters it: checked by hand.)</summary>
        [Fact]
        public void AWrongPasswordForALockedRoomIsRefused()
        {
            Assert.True(File.Exists(Path.Combine(peers.WrongFolder, "refused.txt")), peers.Output);
            var scenes = Scenes(peers.WrongTrace);
            Assert.Contains("InputPassword", scenes);
            Assert.DoesNotContain("VSOnlineSelect", scenes);
            Assert.Contains("OnlineLounge", File.ReadAllText(Path.Combine(peers.WrongFolder, "refused.txt")));
            // the relay (its log is off) closed each try: the lounge connected again
            Assert.True(peers.Output.Split('\n').Count(l => l.StartsWith("wrong: Client") && l.EndsWith("Socket Create.")) >= 2, peers.Output);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(peers.GuestFolder, "lobby.txt")).Count(l => !l.StartsWith("cheat") && !l.StartsWith("map")));
        }

        [Fact]
        public void TheHostsSurrenderEndsTheOnlineBattleAndItsResultIsReported()
        {
            // team, winner on each side: the guest's team won on both, and that went to the match server
            Assert.True(File.Exists(Path.Combine(peers.HostFolder, "judged.txt")) && File.Exists(Path.Combine(peers.GuestFolder, "judged.txt")), peers.Output);
            var host = File.ReadAllText(Path.Combine(peers.HostFolder, "judged.txt")).Split(',');
            var guest = File.ReadAllText(Path.Combine(peers.GuestFolder, "judged.txt")).Split(',');
            Assert.NotEqual(host[0], guest[0]);
            Assert.Equal(guest[0], host[1]);
            Assert.Equal(guest[0], guest[1]);
            Assert.Contains(int.Parse(guest[0]), OnlineTests.matchServer.Reports.Values);
        }

        /// <summary>No code opens VSWaitReconnection: the relay's waiting state (TimeoutedClients) is never entered, so a
        /// peer whose connection ends is dropped by the relay and the others play on in lock-step without it.</summary>
        [Fact]
        public void AfterTheGuestsProcessEndsTheHostsOnlineBattleGoesOn()
        {
            Assert.True(File.Exists(Path.Combine(peers.HostFolder, "after_drop.txt")), peers.Output);
            Assert.DoesNotContain("VSWaitReconnection", Scenes(peers.HostTrace));
            Assert.Equal("BattleOnline", BehindTheLicenceCheck.Scenes(peers.HostTrace).Last()[0]);
        }
    }

    /// <summary>Auto-match between two game processes: each from the Title's auto-match button and the search's start,
    /// queued at the match server stand-in, paired, AutoMatchConnecting to the relay that the stand-in names, BattleOnline
    /// on both in lock-step to the same World state.</summary>
    [Collection("Game")]
    public class AutoMatchBattleTests : IClassFixture<AutoMatchBattleTests.AutoMatchedPeers>
    {
        public class AutoMatchedPeers : OnlineBattleTests.Peers
        {
            public AutoMatchedPeers()
                : base("auto", "auto")
            {
            }
        }

        readonly AutoMatchedPeers peers;

        public AutoMatchBattleTests(AutoMatchedPeers peers)
        {
            this.peers = peers;
        }

        [Fact]
        public void TwoPlayersAutoMatchedPlayBattleOnlineToTheSameWorldState()
        {
            foreach (var trace in new[] { peers.HostTrace, peers.GuestTrace })
            {
                var scenes = BehindTheLicenceCheck.Scenes(trace).SelectMany(s => s).Distinct().ToList();
                Assert.True(scenes.IndexOf("AutoMatch") > scenes.IndexOf("Title") && scenes.IndexOf("AutoMatchConnecting") > scenes.IndexOf("AutoMatch")
                    && scenes.IndexOf("BattleOnline") > scenes.IndexOf("AutoMatchConnecting"), peers.Output);
            }
            Assert.Equal(File.ReadAllLines(Path.Combine(peers.HostFolder, "state.txt")), File.ReadAllLines(Path.Combine(peers.GuestFolder, "state.txt")));
        }
    }

    /// <summary>One game process of the online battles above: mono Tests.dll FOLDER host|guest|wrong|auto ACCOUNT-ID NICK PORT
    /// [FOLDER whose refused.txt the guest waits for].</summary>
    static class OnlinePeer
    {
        const string Mission = "LotusCraft.LotusCraft1v1MissionForMultiplayer";
        const int StateTime = 150;
        const string Password = "secret";

        static string folder;
        static bool isHost, isWrong, isObserver;
        static int stage, stageFrames, judgedTime, loungeStep, loungeFrames;
        static int port;
        static string lobby, waitFor;

        internal static int Main(string[] args)
        {
            folder = args[0];
            isObserver = args[1] == "observer";
            isHost = args[1] == "host" || isObserver;
            isWrong = args[1] == "wrong";
            waitFor = args.Length > 5 && args[5] != "" ? Path.Combine(args[5], "refused.txt") : null;
            port = int.Parse(args[4]);
            // just behind the licence check: the account that AuthAccount keeps when it succeeds
            Core.Instance.SetVersion(thrts.Version.VersionKey, "2.23");
            Core.Instance.SetNick(args[3]);
            typeof(Account).GetProperty("AccountInfo").SetValue(Account.Instance, new XElement("account",
                new XElement("id", args[2]), new XElement("name", args[3]), new XElement("num_match", 0),
                new XElement("num_win", 0), new XElement("rate", 1500), new XElement("rank", 0)));
            Core.Instance.state = Core.ServerState.Connected;
            BehindTheLicenceCheck.Run(folder, isObserver ? 3000 : 20000, 100000, args[1] == "auto" ? (Action)AutoMatchEachFrame : EachFrame);
            // as Program.Exec ends
            thrts.Network.GameNetwork.Instance.Stop();
            return 0;
        }

        static void Next()
        {
            stage++;
            stageFrames = 0;
        }

        static void Click(int x, int y)
        {
            BattleMouseTests.InputFromNextFrame("0 move " + x + " " + y, "2 click left " + x + " " + y);
        }

        static void AutoMatchEachFrame()
        {
            stageFrames++;
            var battle = TitleScreensTests.Alive<BattleOnline>();
            if (stage == 0 && TitleScreensTests.Alive<Title>() != null && stageFrames > 120)
            {
                Click(355, 448); // the Title's auto-match button
                Next();
            }
            else if (stage == 1 && TitleScreensTests.Alive<thrts.Scene.AutoMatch>() != null)
            {
                Next();
            }
            else if (stage == 2 && stageFrames > 60)
            {
                Click(400, 425); // the search's start
                Next();
            }
            else if (stage == 3 && battle != null && battle.World.CurrentTime == StateTime)
            {
                // both end at the same step of the lock-step (the relay is the match server's: none waits for the other)
                battle.World.ExportAllState(Path.Combine(folder, "state.txt"), null);
                umw.Core.Exit();
            }
        }

        /// <summary>From the Title to the lounge; the host builds a room with a password, the guest finds it in the list
        /// (renewing it until the room is there) and enters it with the password. True once the room is built or entered.</summary>
        static bool Lounge(Title title)
        {
            var lounge = TitleScreensTests.Alive<OnlineLounge>();
            loungeFrames++;
            if (loungeStep == 0 && title != null && loungeFrames > 120)
            {
                // the host's last settings: the port and the mission the room form starts with
                thrts.SaveBattleConfig.ServerPort = port;
                thrts.SaveBattleConfig.Mission = Mission;
                thrts.SaveBattleConfig.Save();
                Click(500, 484); // the Title's lobby button
                NextLoungeStep();
            }
            else if (loungeStep == 1 && lounge != null && loungeFrames > 40)
            {
                if (isHost)
                {
                    Click(184, 77); // build a room
                    NextLoungeStep();
                }
                else if (loungeFrames % 40 == 0 && (waitFor == null || File.Exists(waitFor)))
                {
                    var row = ((System.Collections.IEnumerable)BattleMouseTests.Get(lounge, "matchList")).Cast<object>()
                        .FirstOrDefault(m => (string)BattleMouseTests.Get(BattleMouseTests.Get(m, "info"), "Name") == "online room");
                    var button = row != null ? (umw.Actor2D)BattleMouseTests.Get(row, "enterButton") : null;
                    if (button == null)
                    {
                        Click(444, 77); // renew the list
                        return false;
                    }
                    Click((int)button.Position.X + 269, (int)button.Position.Y + 19); // the room's row
                    NextLoungeStep();
                }
            }
            else if (loungeStep == 2 && loungeFrames > 20 && (isHost || AliveScenes().Any(scene => scene.GetType().Name == "InputPassword")))
            {
                // the room's name and password, OK (the port and mission as saved); the guest: the password, OK
                if (isHost)
                    BattleMouseTests.InputFromNextFrame("0 move 400 210", "2 click left 400 210", "4 text online room", "6 move 400 325", "8 click left 400 325",
                        "10 text " + Password, "12 move 350 500", "14 click left 350 500");
                else
                    BattleMouseTests.InputFromNextFrame("0 move 400 295", "2 click left 400 295", "4 text " + (isWrong ? "wrong " : "") + Password, "6 move 360 380", "8 click left 360 380");
                NextLoungeStep();
            }
            // the lounge counts its connecting time in frames (3 s at 30 frames a second): it runs at the game's rate
            umw.Core.TargetFPS = loungeStep == 3 && TitleScreensTests.Alive<VSOnlineSelect>() != null ? 100000 : loungeStep > 0 ? 60 : 100000;
            return umw.Core.TargetFPS == 100000 && loungeStep == 3;
        }

        internal static System.Collections.Generic.IEnumerable<umw.SceneBase> AliveScenes()
        {
            var scenes = (System.Collections.Generic.IEnumerable<umw.SceneBase>)typeof(umw.Core).GetField("scenes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            return scenes.Where(scene => scene.IsAlive).ToList();
        }

        static void NextLoungeStep()
        {
            loungeStep++;
            loungeFrames = 0;
        }

        static void EachFrame()
        {
            stageFrames++;
            var title = TitleScreensTests.Alive<Title>();
            var select = TitleScreensTests.Alive<VSOnlineSelect>();
            var battle = TitleScreensTests.Alive<BattleOnline>();
            if (isWrong && loungeStep == 3 && loungeFrames > 120)
            {
                // the wrong password's player after two seconds (the lounge tries to connect again every 90 frames)
                File.WriteAllText(Path.Combine(folder, "refused.txt"), string.Join(",", AliveScenes().Select(scene => scene.GetType().Name)));
                umw.Core.Exit();
            }
            else if (stage == 0 && Lounge(title))
            {
                Next();
            }
            else if (isObserver && stage == 1 && select != null && select.State == VSSelect.ControlState.CollectingPlayers && stageFrames > 30)
            {
                // the host alone in its room clicks its own team text (drawn to the left of its position)
                var players = AliveScenes().Single(scene => scene.GetType().Name == "SceneCorrectingPlayers");
                var team = (umw.Actor2D)BattleMouseTests.Get(((System.Collections.IEnumerable)BattleMouseTests.Get(players, "playerActors")).Cast<object>().Single(), "team");
                Click((int)team.Position.X - 10, (int)team.Position.Y);
                Next();
            }
            else if (isObserver && stage == 2 && ((InitializeParameter)BattleMouseTests.Get(select, "initParam")).Players.Single(p => p.IsEnable).IsObserver)
            {
                Next(); // its team text shows it from the next frame
            }
            else if (isObserver && stage == 3)
            {
                File.WriteAllText(Path.Combine(folder, "observer.txt"), string.Join(",", AliveScenes().SelectMany(scene => scene is umw.Scene2D ? ((umw.Scene2D)scene).AllActors.OfType<thrts.Actor.TextButtonActor>() : new thrts.Actor.TextButtonActor[0]).Select(t => t.Text)));
                umw.Core.Exit();
            }
            else if (stage == 1 && select != null && select.State == VSSelect.ControlState.CollectingPlayers && stageFrames > 30
                && select.GetHumanPlayerCount() == 2 && (!isHost || select.HasReadyToSelectFactions()))
            {
                // the guest says hello in the chat and is ready; the host sets the guest's team (its right arrow: from random
                // to the first team, Team 0), the COM level (Hard), cheats allowed and the map (from random to the map), and goes
                // on to the factions
                if (isHost)
                {
                    var players = (umw.Scene2D)AliveScenes().Single(scene => scene.GetType().Name == "SceneCorrectingPlayers");
                    var arrow = (umw.Actor2D)BattleMouseTests.Get(((System.Collections.IEnumerable)BattleMouseTests.Get(players, "playerActors")).Cast<object>()
                        .Single(row => (int)BattleMouseTests.Get(row, "id") != select.GetSelfID()), "arrowRight");
                    var texts = players.AllActors.OfType<thrts.Actor.TextButtonActor>().ToList();
                    var level = texts.Single(t => t.Text == "Normal").Position;
                    var cheat = texts.Single(t => t.Text == "許可").Position;
                    var map = texts.Single(t => t.Text == "ランダム" && t.Position.X > 400).Position; // (not the teams' "random")
                    BattleMouseTests.InputFromNextFrame("0 move " + (arrow.Position.X + 5) + " " + (arrow.Position.Y + 5), "2 click left " + (arrow.Position.X + 5) + " " + (arrow.Position.Y + 5),
                        "6 move " + (level.X + 5) + " " + (level.Y + 5), "8 click left " + (level.X + 5) + " " + (level.Y + 5), "20 move 310 225", "22 click left 310 225",
                        "30 move " + (cheat.X + 5) + " " + (cheat.Y + 5), "32 click left " + (cheat.X + 5) + " " + (cheat.Y + 5), "36 move " + (map.X + 5) + " " + (map.Y + 5), "38 click left " + (map.X + 5) + " " + (map.Y + 5), "50 move 310 75", "52 click left 310 75",
                        "60 move 562 91", "62 click left 562 91"); // go: (492, 71), 140x40
                }
                else
                    BattleMouseTests.InputFromNextFrame("0 move 100 523", "2 click left 100 523", "4 text hello from the guest", "6 key Enter", "8 move 562 91", "10 click left 562 91"); // ready: as go
                Next();
            }
            else if (stage == 2 && select != null && select.State == VSSelect.ControlState.CollectingPlayers)
            {
                // the lobby's settings as this peer sees them, up to the move to the factions
                var initParam = (InitializeParameter)BattleMouseTests.Get(select, "initParam");
                lobby = string.Join("\n", initParam.Players.Where(p => p.IsEnable).Select(p => p.UserID + "," + p.Team + "," + p.IsObserver + "," + p.COMDifficulty))
                    + "\ncheat," + initParam.EnableCheat + "\nmap," + initParam.MapString;
            }
            else if (stage == 2 && select != null && select.State == VSSelect.ControlState.SelectingFactions)
            {
                File.WriteAllText(Path.Combine(folder, "lobby.txt"), lobby);
                Next();
            }
            else if (stage == 3 && stageFrames > 30)
            {
                // both lock their factions: Ready (430, 45), 140x40
                Click(500, 65);
                Next();
            }
            else if (stage == 4 && battle != null && battle.World.State == WorldState.Playing && battle.World.CurrentTime > 2)
            {
                // a unit of one's own moved with the mouse
                var ui = battle.World.UIScene;
                var moved = BattleMouseTests.Units(battle.World, ui.CurrentPlayerID).First();
                var screen = thrts.Utl.MapPostoScreenPos(moved.Pos);
                ui.JumpScreenPosition(new thrts.Point2D((int)screen.X - 400, (int)screen.Y - 250));
                File.WriteAllText(Path.Combine(folder, "moved.txt"), moved.UniqueID + "," + moved.Pos.X + "," + moved.Pos.Y);
                var at = BattleMouseTests.OnScreen(ui, moved).Split(' ');
                BattleMouseTests.InputFromNextFrame("0 move " + at[0] + " " + at[1], "2 click left " + at[0] + " " + at[1], "10 click right " + (int.Parse(at[0]) + 150) + " " + (int.Parse(at[1]) + 60));
                Next();
            }
            else if (stage == 5 && battle != null && battle.World.CurrentTime == StateTime)
            {
                battle.World.ExportAllState(Path.Combine(folder, "state.txt"), null);
                if (isHost) BattleMouseTests.InputFromNextFrame("0 click left 700 20", "20 click left 400 300"); // the menu, surrender
                Next();
            }
            else if (stage == 6 && battle != null && battle.World.HasJudgedWinner())
            {
                var self = battle.World.Factions_[battle.World.UIScene.CurrentPlayerID];
                File.WriteAllText(Path.Combine(folder, "judged.txt"), self.Team + "," + battle.World.GetWinner());
                judgedTime = battle.World.CurrentTime;
                Next();
            }
            else if (stage == 7 && !isHost && stageFrames > 10)
            {
                // the guest drops: its process ends at once
                Process.GetCurrentProcess().Kill();
            }
            else if (stage == 7 && isHost && battle != null && battle.World.CurrentTime >= judgedTime + 100)
            {
                // the host's battle went on without the guest
                File.WriteAllText(Path.Combine(folder, "after_drop.txt"), battle.World.CurrentTime.ToString());
                umw.Core.Exit();
            }
        }
    }
}
