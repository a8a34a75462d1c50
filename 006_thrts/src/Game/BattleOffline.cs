/*
 * Runs a match with no peer: each frame's local input is fed back as the received input. The input
 * can be recorded as a replay, and after the result is decided the match moves to a chosen scene.
 * The constructor fixes the view to player 0 and starts the replay buffer with a header. While the
 * match is playing, SendAndReceive appends each frame's input to that buffer. OnDestruct saves the
 * buffer to a timestamped .rpy file, while a hash error saves the replay plus the world state and
 * then throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using umw;
using thrts.Scene;
using thrts.Network;

namespace thrts.Game
{
    // オフライン対戦時に使用されます。
    class BattleOffline : Battle
    {
        #region 戻り先

        public enum ReturnTarget
        {
            Title,
            SelectStory,
            ED
        }

        #endregion


        /// <summary>
        /// This is cleared before each frame, so it never holds more than one buffer.
        /// </summary>
        private List<byte[]> replayBuffers = new List<byte[]>();

        private bool saveReplay;
        private BufferExporter replayExporter;

        /// <summary>
        /// Counts updates since a winner was judged.
        /// </summary>
        private int timeAfterJudged = 0;

        private ReturnTarget retTarget;


        public BattleOffline(Mission mission, InitializeParameter initializeParam, bool saveReplay, ReturnTarget retTarget = ReturnTarget.Title)
            : base(mission, initializeParam)
        {
            World.UIScene.CurrentPlayerID = 0;
            World.UIScene.IsObserverMode = false;

            Initialize(mission, initializeParam);

            this.saveReplay = saveReplay;

            this.replayExporter = new BufferExporter();
            // The header is the mission's full type name followed by the initialize parameters,
            // and every recorded frame is appended after it.
            this.replayExporter.Export(mission.GetType().FullName);
            initializeParam.Serialize(this.replayExporter);

            this.retTarget = retTarget;
        }

        public override bool SendAndReceive()
        {
            thrts.Network.InputParameter sent = this.GetSentBuffer();

            // With no remote side, the input just sent becomes the received input.
            this.GetReceivedBuffer().appendInputsByParam(sent);

            // When saveReplay is false, or outside play, the exporter keeps only the header.
            if( this.saveReplay && this.IsPlaying() )
            {
                this.replayBuffers.Clear();
                this.replayBuffers.Add( this.GetReceivedBuffer().Serialize() );

                // The count written is always 1, so each frame is stored as 1 followed by one
                // serialized buffer.
                this.replayExporter.Export(this.replayBuffers.Count);
                foreach( byte[] b in this.replayBuffers )
                {
                    this.replayExporter.Export(b);
                }
            }

            return true;
        }

        public override void OnDestruct()
        {
            if (saveReplay)
            {
                Directory.CreateDirectory("replay/");
                var head = "offline_vs_";
                var buffer = this.replayExporter.GetBufferAsEnumerable();
                var d = DateTime.Now;
                // The name follows replay/offline_vs_YYYY_MM_DD_hh_mm_ss.rpy with zero padding, so
                // two saves within the same second get the same path.
                var path = "replay/" + head + d.Year.ToString("0000") + "_" + d.Month.ToString("00") + "_" + d.Day.ToString("00") + "_" + d.Hour.ToString("00") + "_" + d.Minute.ToString("00") + "_" + d.Second.ToString("00") + ".rpy";
                new Replay() { Data = buffer }.Save(path, World.InitializeParameter);
            }

            // The replay is written before the base cleanup runs.
            base.OnDestruct();
        }

        public override bool SendAndReceiveInLoading()
        {
            // Loading needs no input exchange, so this succeeds at once.
            return true;
        }

        public override void OnUpdated()
        {
            base.OnUpdated();

            if (this.World.HasJudgedWinner())
            {
                this.timeAfterJudged++;
            }

            // The check is strict, so with TargetFPS 60 escape becomes possible on the 61st update
            // after the judgment.
            if (this.timeAfterJudged > Core.TargetFPS)
            {
                if (Mouse.RightState == MouseState.Frees)
                {
                    this.World.StartEscape();
                }
            }

            if (this.World.State == WorldState.Escaped)
            {
                if (this.retTarget == ReturnTarget.Title)
                {
                    Core.AddScene(new Title());
                }
                else if (this.retTarget == ReturnTarget.SelectStory)
                {
                    Core.AddScene(new Select_Story());
                }
                else if (this.retTarget == ReturnTarget.ED)
                {
                    // Winner 0 is the local player set in the constructor; any other winner goes
                    // back to Title.
                    if (this.World.GetWinner() == 0)
                    {
                        Core.AddScene(new Ending());
                    }
                    else
                    {
                        Core.AddScene(new Title());
                    }
                }

                // The next scene is added before this one is removed.
                this.BeVanished();
            }
        }

        protected override void OnCausedHashError(string hashStr)
        {
            Directory.CreateDirectory("replay/");
            // The file name also includes the configured player name.
            var head = "offline_vs_hasherror_" + Config.Instance.ConfigRoot.BasicSetting.WholeSetting.PlayerName + "_";
            var buffer = this.replayExporter.GetBufferAsEnumerable();
            var d = DateTime.Now;
            var path = "replay/" + head + d.Year.ToString("0000") + "_" + d.Month.ToString("00") + "_" + d.Day.ToString("00") + "_" + d.Hour.ToString("00") + "_" + d.Minute.ToString("00") + "_" + d.Second.ToString("00");
            new Replay() { Data = buffer }.Save(path + ".rpy", World.InitializeParameter);
            // The world state is saved under the same base path as the replay, with a .state
            // extension.
            this.World.ExportAllState(path + ".state", null);
            // The exception is raised only after both files are written.
            throw new Exception("何故かオフライン対戦でハッシュエラーが発生しました。");
        }
    }
}
