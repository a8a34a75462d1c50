/*
 * The online battle (from VSOnlineSelect and AutoMatchConnecting): each frame the inputs go out through
 * GameNetwork and the inputs of every player come back in lock-step; the replay is kept as BattleOffline
 * keeps it. Once the winner is judged the result is reported to the match service; a right click after
 * that, a lost connection or a hash error leave the battle, the network is stopped and the scene it came
 * from (Title, the lounge or the automatch) comes back. Player IDs from 64 on are observers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using umw;
using thrts.Scene;
using thrts.Network;

namespace thrts.Game
{
    /// <summary>
    /// Runs one online match frame by frame. SendAndReceive pushes local input and pulls
    /// everyone's, OnUpdated watches for a judged winner and for the Escaped state, and OnDestruct
    /// writes the replay.
    /// </summary>
    class BattleOnline : Battle
    {
        #region 戻り先

        /// <summary>
        /// Chosen by the scene that creates the battle. OnUpdated maps Lounge to OnlineLounge,
        /// AutoMatch to AutoMatch, and anything else to Title.
        /// </summary>
        public enum ReturnTarget
        {
            Title,
            Lounge,
            AutoMatch
        }

        #endregion

        /// <summary>
        /// IDs of 64 and over mark an observer. For example, playerID 65 turns on observer mode and
        /// shows the UI as player 0, while playerID 2 stays player 2.
        /// </summary>
        const int ObserverPlayerID = 64;

        /// <summary>
        /// Scratch list refilled with exactly one serialized frame per exchange, so each recorded
        /// frame is written as a count of 1 followed by that buffer.
        /// </summary>
        private List<byte[]> replayBuffers = new List<byte[]>();

        private bool saveReplay;
        /// <summary>
        /// Holds the whole replay in order: the mission type name, the serialized initialize
        /// parameters, then each frame's count and buffers. SaveReplay writes all of it.
        /// </summary>
        private BufferExporter replayExporter;

        /// <summary>
        /// Counts updates since the winner was judged. Leaving by right click is allowed only once
        /// this exceeds Core.TargetFPS.
        /// </summary>
        private int timeAfterJudged = 0;
        /// <summary>
        /// Guards ReportMatch so the result is sent once, even though HasJudgedWinner stays true on
        /// later updates.
        /// </summary>
        private bool reported = false;

        private ReturnTarget retTarget;

        public BattleOnline(Mission mission, int playerID, InitializeParameter initializeParam, bool saveReplay, ReturnTarget retTarget)
            : base(mission, initializeParam)
        {
            World.UIScene.IsObserverMode = playerID >= ObserverPlayerID;
            World.UIScene.CurrentPlayerID = playerID >= ObserverPlayerID ? 0 : playerID;

            Initialize(mission, initializeParam);

            this.saveReplay = saveReplay;

            // The header is written before any frame, so recorded frames always follow the mission
            // name and the parameters.
            this.replayExporter = new BufferExporter();
            this.replayExporter.Export(mission.GetType().FullName);
            initializeParam.Serialize(this.replayExporter);

            this.retTarget = retTarget;
        }

        public override bool SendAndReceive()
        {
            // Each step returns false at the first failure and skips the rest: the send, the
            // Update(true) call, then taking the combined inputs, where a null result also counts
            // as failure.
            if (!GameNetwork.Instance.SendParam(this.GetSentBuffer()))
            {
                return false;
            }
            if (!GameNetwork.Instance.Update(true))
            {
                return false;
            }

            thrts.Network.InputParameter received = GameNetwork.Instance.GetReceivedParam();
            if (received == null)
            {
                return false;
            }
            this.GetReceivedBuffer().appendInputsByParam(received);

            // Frames are recorded only while IsPlaying, and only when a replay was asked for.
            if (this.saveReplay && this.IsPlaying())
            {
                this.replayBuffers.Clear();
                this.replayBuffers.Add(this.GetReceivedBuffer().Serialize());

                this.replayExporter.Export(this.replayBuffers.Count);
                foreach (byte[] b in this.replayBuffers)
                {
                    this.replayExporter.Export(b);
                }
            }

            return true;
        }

        public override bool SendAndReceiveInLoading()
        {
            // While loading, only the network update runs, with false instead of true, and no
            // input is sent.
            return GameNetwork.Instance.Update(false);
        }

        protected override void OnFailedSendAndReceive()
        {
            // Both failure hooks only start the escape; the teardown happens in OnUpdated once the
            // world state reaches Escaped.
            this.World.StartEscape();
        }

        protected override void OnFailedSendAndReceiveInLoading()
        {
            this.World.StartEscape();
        }

        public override void OnUpdated()
        {
            base.OnUpdated();

            if (this.World.HasJudgedWinner())
            {
                if (!this.reported)
                {
                    this.reported = true;
                    thrts.Network.Hasse.Match.Instance.ReportMatch(this.GetResult());
                }
                this.timeAfterJudged++;
            }

            // A right click to leave is ignored until more than Core.TargetFPS updates have passed
            // since the judgment, and only counts when the right button state is Frees.
            if (this.timeAfterJudged > Core.TargetFPS)
            {
                if (Mouse.RightState == MouseState.Frees)
                {
                    this.World.StartEscape();
                }
            }

            // Teardown order: drop the match, stop the network (the host through StopIfHost),
            // queue the return scene, then vanish this scene.
            if (this.World.State == WorldState.Escaped)
            {
                GameNetwork.Instance.RemoveMatch();
                if (GameNetwork.Instance.IsHost)
                {
                    GameNetwork.Instance.StopIfHost();
                }
                else
                {
                    GameNetwork.Instance.Stop();
                }

                if (this.retTarget == ReturnTarget.Lounge)
                {
                    Core.AddScene(new OnlineLounge());
                }
                else if (this.retTarget == ReturnTarget.AutoMatch)
                {
                    Core.AddScene(new AutoMatch());
                }
                else
                {
                    Core.AddScene(new Title());
                }

                this.BeVanished();
            }
        }

        public override void OnDestruct()
        {
            // The normal replay is written on destruction, and only when saveReplay was set.
            if (saveReplay)
            {
                SaveReplay("online_vs_");
            }

            base.OnDestruct();
        }

        protected override void OnCausedHashError(string hashStr)
        {
            // A hash error saves a replay whether or not saveReplay is set, named with the local
            // player name. The whole world state is saved beside it with the .state extension.
            var path = SaveReplay("online_vs_hasherror_" + Config.Instance.ConfigRoot.BasicSetting.WholeSetting.PlayerName + "_");
            this.World.ExportAllState(Path.ChangeExtension(path, ".state"), null);
            ErrorLog.WriteLine("Hash error : " + hashStr);
            this.World.StartEscape();
        }

        private string SaveReplay(string head)
        {
            Directory.CreateDirectory("replay/");
            var buffer = this.replayExporter.GetBufferAsEnumerable();
            var d = DateTime.Now;
            // The name is the head plus the local time to the second, as replay/ + head +
            // YYYY_MM_DD_hh_mm_ss.rpy.
            var path = "replay/" + head + d.Year.ToString("0000") + "_" + d.Month.ToString("00") + "_" + d.Day.ToString("00") + "_" + d.Hour.ToString("00") + "_" + d.Minute.ToString("00") + "_" + d.Second.ToString("00") + ".rpy";
            new Replay() { Data = buffer }.Save(path, World.InitializeParameter);
            return path;
        }
    }
}
