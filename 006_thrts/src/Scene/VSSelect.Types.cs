/*
 * Declares the helper types that VSSelect shares with its other partial parts. FadeOutScene draws
 * a full-screen black sprite, eases it to opaque, runs the stored action and removes itself.
 * FixedParameter carries the match settings and writes them to and reads them from a network
 * buffer in one fixed order. MessageList keeps the last 50 chat Message entries and can play a
 * sound cue for certain contents. Command and ControlState give explicit numeric IDs for network
 * commands and names for the phases of the selection flow.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using umw;
using System.Collections;
using System.Security.Cryptography;
using thrts.Script;
using thrts.Game;
using thrts.Network;
using ConnectionFailedReason = thrts.Network.Hasse.TestConnectResult.FailedReason;

namespace thrts.Scene
{
    using umw;

    /// <summary>
    /// VS対戦モードの選択を行うシーンの基本クラスです。
    /// </summary>
    internal abstract partial class VSSelect : Scene2D
    {
       private partial class FadeOutScene : Scene2D
        {
            public override void OnStart()
            {
                // The sprite covers the whole display, so the fade hides everything drawn beneath
                // it.
                Actor2DSprite fadeA = new Actor2DSprite();
                fadeA.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                fadeA.CenterPosition = CenterPosition.Position_It_IsCenter;
                fadeA.Color = Color.Black;
                fadeA.DrawingPriority = 0xFF;
                // Alpha is cleared after Color is assigned, so the sprite starts fully transparent
                // and the mover below raises it to 1.
                fadeA.Color.A = 0;
                fadeA.AddMover
                    (
                        Actor2DMover.EaseAlphaTo(1, EasingStart.Start_As_Straight, EasingEnd.End_As_EaseOut),
                        0,
                        16,
                        delegate(Actor2D a)
                        {
                            // The action is optional; the fade still finishes and cleans up when
                            // it is null.
                            if (action != null)
                            {
                                action();
                            }

                            // Both the sprite and this scene are removed once the fade completes,
                            // so the scene exists only for the length of one fade.
                            fadeA.BeVanished();
                            this.BeVanished();
                        }
                    );
                this.AddActor(fadeA);
            }
        }

        /// <summary>
        /// 対戦ゲームの初期化に必要なパラメータを保持するクラスです。
        /// </summary>
        public class FixedParameter
        {
            public string Mission = string.Empty;
            public int ObserverMax = 0;
            public bool EnableCheatMode = true;
            public bool IsVsCoopMode = false;
            public bool FixedMap = false;

            /// <summary>
            /// The field order here is the wire format: Mission, ObserverMax, IsVsCoopMode,
            /// EnableCheatMode, FixedMap.
            /// </summary>
            public byte[] Serialize()
            {
                BufferExporter exporter = new BufferExporter();

                exporter.Export(Mission);
                exporter.Export(ObserverMax);
                exporter.Export(IsVsCoopMode);
                exporter.Export(EnableCheatMode);
                exporter.Export(FixedMap);

                return exporter.GetBuffer();
            }
            /// <summary>
            /// Reads in exactly the same order as Serialize; any new field must be added at the
            /// same position in both methods.
            /// </summary>
            public void Deserialize(BufferImporter importer)
            {
                Mission = importer.ImportAsString();
                ObserverMax = importer.ImportAsInt();
                IsVsCoopMode = importer.ImportAsBool();
                EnableCheatMode = importer.ImportAsBool();
                FixedMap = importer.ImportAsBool();
            }
        }

        /// <summary>
        /// The chat log for the selection screen, capped at the 50 most recent messages.
        /// </summary>
        class MessageList
        {
            /// <summary>
            /// When true, AddMessage plays a sound cue for certain message contents.
            /// </summary>
            public bool Taunt = true;

            public ICollection<Message> Messages
            {
                get { return messages; }
            }
            List<Message> messages = new List<Message>();

            public void AddMessage(Message message)
            {
                // Only the exact contents "1" to "5" trigger a cue, each mapped to its own sound
                // file; any other text is stored silently. A new StaticSound is created for each
                // cue.
                if (Taunt)
                {
                    if (message.Content == "1")
                    {
                        StaticSound ss1 = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 30,1, false);
                        ss1.Play(false);
                    }
                    if (message.Content == "2")
                    {
                        StaticSound ss1 = SoundManager.CreateStaticSound("System/SoundEffect/ClickPosition.wav", 30,1, false);
                        ss1.Play(false);
                    }
                    if (message.Content == "3")
                    {
                        StaticSound ss1 = SoundManager.CreateStaticSound("System/SoundEffect/FailedClick.wav", 30,1, false);
                        ss1.Play(false);
                    }
                    if (message.Content == "4")
                    {
                        StaticSound ss1 = SoundManager.CreateStaticSound("System/SoundEffect/ChooseUnit.wav", 30,1, false);
                        ss1.Play(false);
                    }
                    if (message.Content == "5")
                    {
                        StaticSound ss1 = SoundManager.CreateStaticSound("System/SoundEffect/Cutin.wav", 30,1, false);
                        ss1.Play(false);
                    }
                }

                messages.Add(message);
                // Drops the oldest entries from the front; for example, the 51st message removes
                // one entry and leaves indexes 0 to 49.
                if (messages.Count > 50)
                {
                    messages.RemoveRange(0, messages.Count - 50);
                }

            }

            /// <summary>発言を "[名前] : 内容" の行にして返す</summary>
            public string GetMessageText()
            {
                var text = new System.Text.StringBuilder();
                foreach (Message message in messages)
                {
                    // Every line, the last included, ends with a newline; an empty list gives an
                    // empty string.
                    text.AppendLine("[" + message.Name + "] : " + message.Content);
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// Name, content and target are set only in the constructor and cannot change afterwards.
        /// </summary>
        class Message
        {
            public int Target { get; private set; }
            public string Name { get; private set; }
            public string Content { get; private set; }

            public Message(int target, string name, string content)
            {
                this.Name = name;
                this.Target = target;
                this.Content = content;
            }
        }

        /// <summary>
        /// Every member has an explicit value, consecutive from 0xFFF to 0x100C, so reordering
        /// members does not change their numbers.
        /// </summary>
        enum Command
        {
            #region indexed

            /// <summary>
            /// データを送信する
            /// </summary>
            AddPlayer = 0xFFF,

            /// <summary>
            /// 観戦者を対戦者に交換する
            /// 引数はユーザID、チーム
            /// </summary>
            ExchangePlayerAndObserver = 0x1000,

            /// <summary>
            /// 準備ができたことを通知する
            /// </summary>
            ChangeReadyToSelectFactions = 0x1001,

            /// <summary>
            /// 陣営を選択する
            /// </summary>
            SelectFaction = 0x1002,

            /// <summary>
            /// ゲームの中で使われる爆弾を選択する
            /// </summary>
            SelectBomb = 0x1003,

            /// <summary>
            /// 使用するマップを選択する
            /// </summary>
            SelectMap = 0x1004,

            /// <summary>
            /// チーム名を変更する
            /// アイコンを変更するときに使われる
            /// </summary>
            SelectTeam = 0x1005,

            /// <summary>
            /// チートモードのON/OFF
            /// </summary>
            ChangeEnableCheat = 0x1006,

            /// <summary>
            /// 部屋をロックする
            /// </summary>
            Lock = 0x1007,

            #endregion
            #region not indexed

            /// <summary>
            /// 残りの選択時間を読み上げ開始する
            /// </summary>
            StartCountDownInCollectingPlayers = 0x1008,

            /// <summary>
            /// 陣営選択画面に遷移
            /// </summary>
            MoveToSelectingFactions = 0x1009,

            /// <summary>
            /// ゲーム開始
            /// </summary>
            MoveToStartingGame = 0x100A,

            /// <summary>
            /// 掲示板に発言
            /// </summary>
            SendMessageForAll = 0x100B,

            /// <summary>
            /// COMのスキルを変更する
            /// </summary>
            ChangeCOMDifficulty = 0x100C
            #endregion
        }

        /// <summary>
        /// Initializing shares its value with WaitingToInitialize, so the two cannot both appear as
        /// case labels in one switch, and ToString may return either name.
        /// </summary>
        public enum ControlState
        {
            /// <summary>
            /// インスタンスの初期化を待機中
            /// </summary>
            WaitingToInitialize,
            /// <summary>
            /// 初期化通信待ち (WaitingToInitialize の別名)
            /// </summary>
            Initializing = WaitingToInitialize,

            /// <summary>
            /// 自分の情報を送信中
            /// </summary>
            SendSelfPersonalData,

            /// <summary>
            /// 対戦プレイヤー集め状態
            /// </summary>
            CollectingPlayers,

            /// <summary>
            /// 陣営選択状態
            /// </summary>
            SelectingFactions,

            /// <summary>
            /// ゲーム開始状態
            /// </summary>
            StartingGame
        }
    }
}
