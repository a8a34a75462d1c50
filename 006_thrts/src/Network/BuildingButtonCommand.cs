/*
 * Network command that tells a set of buildings to run one building button, which is looked up by
 * its unique button ID. A local caller fills the fields through the first constructor. A received
 * command is passed to the base class through the stream constructor, and Deserialize reads the
 * fields back. Serialize and Deserialize must keep the same field order. Execution resolves the
 * button and hands it to NetworkCommandExecutor together with the building IDs and the IsAppend
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using thrts.Extention;
using System.IO;

namespace thrts.Network
{
    /// <summary>
    /// 建物ボタン用コマンド2
    /// </summary>
    class BuildingButtonCommand : BuildingCommandBase
    {
        /// <summary>
        /// 建物ボタンのID
        /// </summary>
        public int ButtonID { get; private set; }

        /// <summary>
        /// コマンドタイプを取得
        /// </summary>
        public override CommandType CommandType { get { return CommandType.Building_Button; } }

        /// <summary>
        /// 建物ボタン用コマンド2のインスタンスを初期化します
        /// </summary>
        /// <param name="buildingID">建物ID</param>
        /// <param name="buttonID">建物ボタンのID</param>
        /// <param name="isAppend">ボタン実行をコマンドキューに追加する場合はtrue</param>
        public BuildingButtonCommand(IEnumerable<int> buildingID, int buttonID, bool isAppend)
        {
            // Both construction paths go through SetCommand_Building_Button, so a local command
            // and a decoded command end up with the same state.
            SetCommand_Building_Button(buttonID, buildingID, isAppend);
        }
        /// <summary>
        /// 建物ボタン用コマンド2のインスタンスを初期化します[ネットワークでコマンドが送信されたときに呼ばれます]
        /// </summary>
        /// <param name="memoryStream">ネットワークから送られてきたバイト配列が格納されているメモリストリーム</param>
        public BuildingButtonCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {

        }

        /// <summary>
        /// 建物ボタン用コマンド2を初期化します
        /// </summary>
        /// <param name="buttonID">建物ボタンのID</param>
        /// <param name="buildingID">建物ID</param>
        /// <param name="isAppend">ボタン実行をコマンドキューに追加する場合はtrue</param>
        private void SetCommand_Building_Button(int buttonID, IEnumerable<int> buildingID, bool isAppend)
        {
            IsAppend = isAppend;
            ButtonID = buttonID;
            BuildingID = buildingID;
        }


        /// <summary>
        /// ネットワークに送信するためのシリアライズ
        /// </summary>
        /// <returns>シリアライズ列</returns>
        public override byte[] Serialize()
        {
            // Layout: 1 type byte, 1 byte for IsAppend, 4 bytes for ButtonID, a 4-byte count, then
            // 4 bytes for each building ID. With two buildings this gives 1+1+4+4+8 = 18 bytes.
            var ret = new List<byte>();
            ret.Add((byte)CommandType.Building_Button);//コマンドタイプ
            ret.AddRange(BitConverter.GetBytes(IsAppend));//ボタン実行をコマンドキューに追加する場合はtrue
            ret.AddRange(BitConverter.GetBytes(ButtonID));//建物ボタンのID
            // The count is written before the IDs so that ReadIDs on the receiving side knows how
            // many 4-byte values follow. BuildingID is enumerated twice here, so it must give the
            // same items both times.
            ret.AddRange(BitConverter.GetBytes(BuildingID.Count()));//建物IDの数
            ret.AddRange(BuildingID.SelectMany(x => BitConverter.GetBytes(x)));//建物ID
            return ret.ToArray();
        }



        /// <summary>
        /// ネットワークから送られてきたメモリストリームから情報を復元するためのデシリアライズ
        /// </summary>
        /// <param name="memoryStream">シリアライズ済みのメモリストリーム</param>
        protected override void Deserialize(MemoryStream memoryStream)
        {
            // Reading starts at IsAppend, so the command-type byte must already have been read
            // from the stream before this runs.
            bool isAppend = memoryStream.ReadBoolean();//ボタン実行をコマンドキューに追加する場合はtrue
            int buttonID = memoryStream.ReadInt32();//建物ボタンのID
            var buildingID = memoryStream.ReadIDs();//建物ID
            SetCommand_Building_Button(buttonID, buildingID, isAppend);
        }




        /// <summary>
        /// コマンドの実行
        /// </summary>
        /// <param name="world">ワールド</param>
        public override void Execution(global::thrts.Game.World world)
        {
            //コマンドの実行
            var btn = global::thrts.Game.UserBuildingButtonParameter.GetButtonParameterWithUniqueID(ButtonID);
            // The looked-up button parameter is passed on unchecked; the building IDs are wrapped
            // in NetworkBuildingButtonCommandArgs for the executor.
            NetworkCommandExecutor.ExecButton(btn, new NetworkBuildingButtonCommandArgs(BuildingID), world, IsAppend);
        }










    }
}
