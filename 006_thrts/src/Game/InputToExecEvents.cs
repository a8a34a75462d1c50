/*
 * Receives one frame's batch of player inputs from the scene layer and applies it to the game
 * world. The static constructor creates one shared instance. GameWorld must be assigned before
 * ExecInput is called, because the hash filter and command execution both read its UIScene.
 * ExecInput groups the batch by player and keeps the last payload of each kind for each player. It
 * runs commands through the UI scene and checks each player's state hashes against the local
 * player's. On a mismatch it pauses the world and raises CausedHashError, or throws if no handler
 * is attached.
 */
using System;
using System.Linq;
using thrts.Network;

namespace thrts.Game
{
    /// <summary>
    /// シーンレイヤーから、入力パラメーターの通知を受け取るイベントを管理します。
    /// このクラスは、シングルトンで設計されてます。
    /// </summary>
    internal class InputToExecEvents
    {
        #region シングルトン作成
        
        /// <summary>
        /// Created once by the static constructor, which the runtime runs before the first access
        /// to Instance, so every caller of Instance gets this same object.
        /// </summary>
        static readonly InputToExecEvents instance;
        static InputToExecEvents()
        {
            instance = new InputToExecEvents();
        }

        #endregion

        /// <summary>
        /// ハッシュエラーが起きたときに発行されるイベント
        /// </summary>
        public event Action<string> CausedHashError;

        /// <summary>
        /// ゲームワールド情報。UIを一時停止させるときに使います。
        /// シーンレイヤー、ネットワークレイヤーの両者からアクセスされるので、
        /// それぞれのレイヤーが自分専用のGameWorldオブジェクト参照を持たないように注意しています。
        /// </summary>
        public World GameWorld { private get; set; }


        /// <summary>
        /// インスタンスを保持するプロパティ
        /// </summary>
        public static InputToExecEvents Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private InputToExecEvents()
        {

        }


        /// <summary>
        /// プレイヤーが入力したデータをUIに反映する(InputDataは同じフレーム、同じプレイヤーの入力データの塊)
        /// </summary>
        /// <param name="input"></param>
        public void ExecInput(InputParameter input)
        {
            //引数の null チェック
            if (input == null)
                throw new ArgumentNullException();

            //Hash入力の順に取得 現在のプレイヤーが送ったINputPayloadハッシュについてのみ抽出
            var hashs = input.Inputs.OfType<HashInputPayload>().Where(a => a.PlayerID == GameWorld.UIScene.CurrentPlayerID);

            //自分のハッシュが存在していれば、最後に届いたものを selfHashs に置く
            var selfHashs = hashs != null && hashs.Count() > 0 ? hashs.Last() : null;

            //各操作ログの実行
            foreach (var items in input.Inputs.GroupBy(a => a.PlayerID))
            {
                // Each of these ends up holding the last payload of its kind in this player's
                // group, because a later item of the same type overwrites an earlier one; kinds
                // absent from the group stay null.
                MouseInputPayload mouseInput = null;
                KeyboardInputPayload keyboardInput = null;
                CommandInputPayload commandInput = null;
                HashInputPayload hashInput = null;

                foreach (var item in items)
                {
                    switch (item.PayloadType)
                    {
                        case InputPayload.InputPayloadType.MouseInput:
                            mouseInput = item as MouseInputPayload;
                            break;
                        case InputPayload.InputPayloadType.KeyboardInput:
                            keyboardInput = item as KeyboardInputPayload;
                            break;
                        case InputPayload.InputPayloadType.CommandInput:
                            commandInput = item as CommandInputPayload;
                            break;
                        case InputPayload.InputPayloadType.HashInput:
                            hashInput = item as HashInputPayload;
                            break;
                        case InputPayload.InputPayloadType.Nothing:
                            break;
                        default:
                            break;
                    }
                }
                if (keyboardInput != null && mouseInput != null)
                {
                    this.ExecKeyboardAndMouseInput(keyboardInput, mouseInput);
                }
                if (commandInput != null)
                {
                    this.ExecCommandInput(commandInput);
                }
                // Nothing is compared when the local player sent no hash in this batch; otherwise
                // the last hash of each player group is checked against the local player's last
                // hash.
                if (selfHashs != null && hashInput != null)
                {
                    this.ExecHashInput(selfHashs, hashInput);
                }
            }
        }

        /// <summary>
        /// ネットワークから受け取ったキーボードおよびマウスの操作データをUIに反映する。
        /// マウス右クリック・カメラ移動でユニットに命令を下せる機能を廃止したため、
        /// 現在はネットワークからマウス情報が送られてくることはない。
        /// </summary>
        /// <param name="keyInput">キーボードの操作データ</param>
        /// <param name="mouseInput">マウスの操作データ</param>
        private void ExecKeyboardAndMouseInput(KeyboardInputPayload keyInput, MouseInputPayload mouseInput)
        {
            // Deprecated
        }

        /// <summary>
        /// ネットワークから受け取ったコマンド操作のデータをUIに反映する。
        /// </summary>
        /// <param name="input">コマンドの操作データ</param>
        private void ExecCommandInput(CommandInputPayload input)
        {
            this.GameWorld.UIScene.RunCommand(input.InputData);
        }

        private void ExecHashInput(HashInputPayload selfHashInput, HashInputPayload hashInput)
        {
            string hashPeeks = string.Empty;
            // Entries are compared on both key and value, so a mismatch means some local key-value
            // entry is absent from the other player's set; an empty local set therefore never
            // reports a mismatch.
            if (!selfHashInput.Hashes.All(a => hashInput.Hashes.Contains(a)))//次フレーム送信以後ならばハッシュ同士を比較
            {
                foreach (var item in hashInput.Hashes)
                {
                    // Builds one line per entry of the other player's hashes, with the key as two
                    // decimal digits and the local and remote values in lowercase hex padded to
                    // four digits: key 3 with local 0x1a2b and remote 0x00ff gives "03 : (1a2b ,
                    // 00ff) \n".
                    hashPeeks += item.Key.ToString("D2") + " : (" + selfHashInput.Hashes[item.Key].ToString("x4") + " , " + item.Value.ToString("x4") + ") \n";
                    //全種目を列挙
                }

                // The world is paused before the error is reported, so it also stays paused when
                // the exception path below is taken.
                GameWorld.Pause();

                // A subscribed handler receives only the per-entry report; with no subscriber, the
                // exception message carries the sender's player and user IDs, the frame number and
                // the same report.
                if (this.CausedHashError != null)
                    CausedHashError(hashPeeks);
                else
                    throw new Exception("ハッシュが異なります ( From=(" + hashInput.PlayerID.ToString("D2") + " ," + hashInput.UserID.ToString("x4") + ") , Frame=" + hashInput.FrameNum.ToString("D2") + " )\n" + hashPeeks);
            }
        }
    }
}
