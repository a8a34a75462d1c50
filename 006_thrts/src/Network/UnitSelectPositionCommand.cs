/*
 * A network command that tells a set of units to select a map position, with a short wire form for
 * a repeated unit list. The sender passes a list it reuses to remember the last IDs it sent.
 * Serialize writes the full ID list only when it differs from that list, and otherwise writes the
 * player ID plus 16. Deserialize reverses this with a dictionary, shared through
 * NetworkCommandDeserializer, that holds each player's last received list. Execution clamps the
 * position to the map square before passing it to the unit manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using thrts.Extention;

namespace thrts.Network
{
    /// <summary>
    /// ユニットに、点をせんたくさせます(引数で場所、ユニット、そのプレイヤーのプレイヤーIDをとる)
    /// </summary>
    class UnitSelectPositionCommand : UnitCommandBase
    {
        public override CommandType CommandType { get { return CommandType.Unit_SelectPosition; } }

        /// <summary>
        /// ユニットに選択する場所を設定する位置座標
        /// </summary>
        public umw.Vector2D Position { get; private set; }

        /// <summary>
        /// プレイヤーのPlayerID
        /// </summary>
        private int PlayerID;

        /// <summary>
        /// ひとつ前に送ったユニットID
        /// </summary>
        private List<int> PreviousSentUnitID;

        /// <summary>
        /// ひとつ前のフレームに受け取ったユニットのIDのリスト
        /// </summary>
        private Dictionary<int, List<int>> PreviousReceivedUnitID;

        /// <summary>
        /// このコマンドが適応しているユニットを指定するコンストラクタ
        /// </summary>
        /// <param name="unitID">プレイヤーから送られてくる引数たち</param>
        public UnitSelectPositionCommand(IEnumerable<int> unitID, List<int> sentUnitID, umw.Vector2D position, int playerID, bool isAppend)
        {
            // The caller's list is kept by reference and Serialize overwrites it in place, so
            // passing the same list for every command from one player is what lets a later command
            // use the short form.
            this.PreviousSentUnitID = sentUnitID;
            SetCommand_Unit_SelectPosition(position, unitID, playerID, isAppend);
        }

        /// <summary>
        /// このコマンドが適応しているユニットを指定するコンストラクタ
        /// </summary>
        /// <param name="memoryStream">ネットワーク上を流れるデータ</param>
        public UnitSelectPositionCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {

        }

        /// <summary>
        /// 位置座標を選ばせるユニットと、選ばせる位置座標を設定するメソッド
        /// </summary>
        /// <param name="unitID">位置座標を選ぶユニットのID</param>
        /// <param name="position">選びたい位置座標</param>
        private void SetCommand_Unit_SelectPosition(umw.Vector2D position, IEnumerable<int> unitID, int playerID, bool isAppend)
        {
            this.IsAppend = isAppend;
            this.Position = position;
            this.UnitID = unitID;
            this.PlayerID = playerID;
        }

        /// <summary>
        /// シリアライズを行います
        /// </summary>
        /// <returns>シリアライズされたバイト列</returns>
        public override byte[] Serialize()
        {
            List<byte> bytes = new List<byte>();

            //コマンドタイプを保存
            bytes.Add((byte)CommandType.Unit_SelectPosition);

            // BitConverter writes a bool as one byte and each float as four, so the fixed header
            // is 1 + 1 + 4 + 4 = 10 bytes.
            bytes.AddRange(BitConverter.GetBytes(this.IsAppend));

            //float型を4byte変換したものを2つ xの値とyの値
            bytes.AddRange(BitConverter.GetBytes(Position.X));
            bytes.AddRange(BitConverter.GetBytes(Position.Y));

            //ユニットID以下3つ(int型, int型, int型(繰り返し))

            //以前、送信したユニットIDと異なるリストならば再送し、
            //前回に送ったユニットIDならば再送せず、前回に受け取ったユニットIDで補完すると宣言し
            //ユニットIDのリスト一つ前に送信したものと比較し、
            //「送信したプレイヤーID」と「送信する個数」と「ユニットID」を連続させてByte配列化。
            //通信量削減。
            bool b = (this.UnitID.Count() != this.PreviousSentUnitID.Count());
            // The lists count as equal only with the same count and the same IDs in the same
            // order; [5, 7] against [7, 5] counts as changed.
            if (!b)
            {
                int i = 0;
                foreach (var item in this.UnitID)
                {
                    if (this.PreviousSentUnitID[i] != item)
                    {
                        b = true;
                        break;
                    }
                    i++;
                }
            }
            if (b)
            {
                // The remembered list is replaced only when the full form is sent.
                this.PreviousSentUnitID.Clear();
                this.PreviousSentUnitID.AddRange(this.UnitID);
                // Full form: player ID, count, then each ID as four bytes; sending units [5, 8] as
                // player 2 adds 4 + 4 + 8 bytes, for 26 bytes in total.
                bytes.AddRange(BitConverter.GetBytes(PlayerID));//送信プレイヤーの送信ID
                bytes.AddRange(BitConverter.GetBytes(UnitID.Count()));//サイズ格納。送信ユニットID個数。
                bytes.AddRange(UnitID.SelectMany(BitConverter.GetBytes));//送信ユニットID格納。int型4バイト。
            }
            else
            {
                // Short form: only the player ID plus 16, for 14 bytes in total, so player 2 sends
                // 18. The receiver reads any value of 16 or more as this form, so the encoding
                // depends on player IDs staying below 16.
                bytes.AddRange(BitConverter.GetBytes(PlayerID + 16));//前回と同じユニットIDであることを、プレイヤーIDに16を足して送信。
            }

            return bytes.ToArray();//Byte配列とする。
        }

        /// <summary>
        /// デシリアライズを行います
        /// </summary>
        /// <param name="memoryStream">デシリアライズするバイト列</param>
        protected override void Deserialize(MemoryStream memoryStream)
        {

            // Shared by all received commands and keyed by sending player ID, so a short-form
            // command resolves against the last full list from the same player.
            PreviousReceivedUnitID = NetworkCommandDeserializer.PreviousReceivedUnitID;
            bool isAppend = memoryStream.ReadBoolean();
            umw.Vector2D argumentPosition = memoryStream.ReadVector2D();//先に変数を用意しているのは、引数を固定したいから
            // Either a player ID below 16 followed by the ID list, or a player ID plus 16 with
            // nothing after it.
            int arg3 = memoryStream.ReadInt32();

            if (arg3 < 16)
            {
                #region 16未満ならばユニットIDをコンストラクタの引数にし、このユニットのみひとつ前の位置情報を取っておく

                //ユニットID以下3つ
                IEnumerable<int> argumentunitIDs = memoryStream.ReadIDs();
                SetCommand_Unit_SelectPosition(argumentPosition,
                    argumentunitIDs,
                    0,//この引数に渡すのはその命令を行っているIDのみ。合流して転送のときは使わない。
                    isAppend);
                //次のユニットIDとしてセーブ
                if (PreviousReceivedUnitID.ContainsKey(arg3) == false)
                    PreviousReceivedUnitID.Add(arg3, new List<int>());
                // Cleared and refilled in place rather than replaced, so the list object stored
                // for a player stays the same across commands.
                PreviousReceivedUnitID[arg3].Clear();
                PreviousReceivedUnitID[arg3].AddRange(argumentunitIDs);
                #endregion
            }
            else
            {
                // A short form from a player with no stored list gets a fresh empty list, so the
                // command then targets no units.
                if (PreviousReceivedUnitID.ContainsKey(arg3 - 16) == false)
                    this.PreviousReceivedUnitID.Add(arg3 - 16, new List<int>());
                // UnitID refers to the stored list itself, so a later full-form command from the
                // same player, which refills that list in place, also changes the units this
                // command targets.
                SetCommand_Unit_SelectPosition(argumentPosition,
                    PreviousReceivedUnitID[arg3 - 16],
                    0,//この引数に渡すのはその命令を行っているIDのみ。合流して転送のときは使わない。
                    isAppend);
            }
        }

        /// <summary>
        /// 実行部です
        /// </summary>
        /// <param name="world">適用するワールドデータ</param>
        public override void Execution(Game.World world)
        {
            //一時変数
            umw.RectF mapRange = new umw.RectF(0, 0, 32f * world.Map_.Count, 32f * world.Map_.Count);
            // Each coordinate is clamped to the square from 0 to 32 times Map_.Count: with
            // Map_.Count 64 the bound is 2048, so (-10, 3000) becomes (0, 2048), and points
            // already inside are unchanged.
            umw.Vector2D selectedPoint = new umw.Vector2D
                (

                this.Position.X < mapRange.X ? mapRange.X
                : mapRange.X + mapRange.Width < this.Position.X ? mapRange.X + mapRange.Width
                : this.Position.X,

                this.Position.Y < mapRange.Y ? mapRange.Y
                : mapRange.Y + mapRange.Height < this.Position.Y ? mapRange.Y + mapRange.Height
                : this.Position.Y
                );

            world.UnitManager_.SelectTarget(this.UnitID, selectedPoint.ToModFormat(), IsAppend);
        }

    }
}
