/*
 * Network command that switches auto-casting on or off for one button on a set of buildings. The
 * button is identified by an X and a Y ButtonPosition plus a button ID that is not unique per
 * building. Serialize writes the type, flag, both positions as single bytes, the ID and a counted
 * list of building IDs. Deserialize maps the position bytes back to enum values through a static
 * byte-keyed table and records whether both were known. Execution does nothing for unknown
 * positions. Otherwise it turns the IDs into live buildings and registers the auto-cast toggle on
 * them.
 */
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System;
using thrts.Extention;

namespace thrts.Network
{

    /// <summary>
    /// 建物ボタン自動実行切り替えコマンド
    /// </summary>
    internal class BuildingButtonAutoCastCommand : BuildingCommandBase
    {
        /// <summary>
        /// ボタンのポジションの列挙型と一致させるためのDictionary
        /// バイト値を送信するとき、コンストラクタの引数にEnum型の値が渡されるので、Dictionaryを一時的に使って一致させる
        /// </summary>
        private static Dictionary<byte, ButtonPosition> buttonPositionDictionary
           = ((ButtonPosition[])Enum.GetValues(typeof(ButtonPosition))).ToDictionary(pos => (byte)pos);

        /// <summary>
        /// ボタンのX座標
        /// </summary>
        public ButtonPosition ButtonPositionX { get; private set; }

        /// <summary>
        /// ボタンのY座標
        /// </summary>
        public ButtonPosition ButtonPositionY { get; private set; }

        /// <summary>
        /// ボタンに割り振られたID(建物ごとの固有ではない)
        /// </summary>
        public int ButtonID { get; private set; }

        /// <summary>
        /// 受信したボタンの座標が列挙型に存在する値ならtrue
        /// </summary>
        private bool isKnownButtonPosition = true;


        /// <summary>
        /// コマンドタイプを取得
        /// </summary>
        public override CommandType CommandType { get { return CommandType.Building_Button_AutoCast; } }




        /// <summary>
        /// オートキャスト切り替えコマンドのインスタンスを初期化します
        /// </summary>
        /// <param name="buildingID">オートキャスト切り替えを行うボタンを所有した建物ID</param>
        /// <param name="buttonPositionX">ボタンのX座標</param>
        /// <param name="buttonPositionY">ボタンのY座標</param>
        /// <param name="buttonID">ボタンに割り振られたID(建物ごとの固有ではない)</param>
        /// <param name="isAppend">コマンドキューに追加して実行されるように指示する場合はtrue</param>
        public BuildingButtonAutoCastCommand(IEnumerable<int> buildingID, ButtonPosition buttonPositionX, ButtonPosition buttonPositionY, int buttonID, bool isAppend)
        {
            // A locally built command never passes through Deserialize, so isKnownButtonPosition
            // keeps its initial true value and the command always executes.
            SetCommand_Building_Button_AutoCast(isAppend, buttonPositionX, buttonPositionY, buttonID, buildingID);
        }
        /// <summary>
        /// オートキャスト切り替えコマンドのインスタンスを初期化します[ネットワークでコマンドが送信されたときに呼ばれます]
        /// </summary>
        /// <param name="memoryStream">ネットワークから送られてきたバイト配列が格納されているメモリストリーム</param>
        public BuildingButtonAutoCastCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }



        /// <summary>
        /// オートキャスト切り替えコマンドを初期化します
        /// </summary>
        /// <param name="isAppend">コマンドキューに追加して実行されるように指示する場合はtrue</param>
        /// <param name="buttonPosX">ボタンのX座標</param>
        /// <param name="buttonPosY">ボタンのY座標</param>
        /// <param name="buttonID">ボタンに割り振られたID(建物ごとの固有ではない)</param>
        /// <param name="buildingID">オートキャスト切り替えを行うボタンを所有した建物ID</param>
        private void SetCommand_Building_Button_AutoCast(bool isAppend, ButtonPosition buttonPosX, ButtonPosition buttonPosY, int buttonID, IEnumerable<int> buildingID)
        {
            IsAppend = isAppend;
            ButtonPositionX = buttonPosX;
            ButtonPositionY = buttonPosY;
            ButtonID = buttonID;
            BuildingID = buildingID;
        }




        /// <summary>
        /// ネットワークに送信するためのシリアライズ
        /// </summary>
        /// <returns>シリアライズ列</returns>
        public override byte[] Serialize()
        {
            // Layout: 1 type byte, 1 byte for IsAppend, 1 byte each for X and Y, 4 bytes for
            // ButtonID, a 4-byte count, then 4 bytes for each ID. With three buildings this gives
            // 1+1+2+4+4+12 = 24 bytes.
            var ret = new List<byte>();
            ret.Add((byte)CommandType);//コマンドタイプ
            ret.AddRange(BitConverter.GetBytes(IsAppend));//コマンドキューに追加して実行されるように指示する場合はtrue
            // Each position is sent as one byte, so the round trip works only while every
            // ButtonPosition value fits in a byte. The lookup table is keyed by the same byte
            // cast, and ToDictionary would throw during type setup if two values shared a byte.
            ret.Add((byte)ButtonPositionX);//ボタンのX座標
            ret.Add((byte)ButtonPositionY);//ボタンのY座標
            ret.AddRange(BitConverter.GetBytes(ButtonID));//ボタンに割り振られたID(建物ごとの固有ではない)
            ret.AddRange(BitConverter.GetBytes(BuildingID.Count()));//オートキャスト切り替えを行うボタンを所有した建物ID
            ret.AddRange(BuildingID.SelectMany(x => BitConverter.GetBytes(x)));//オートキャスト切り替えを行うボタンを所有した建物ID
            return ret.ToArray();
        }



        /// <summary>
        /// ネットワークから送られてきたメモリストリームから情報を復元するためのデシリアライズ
        /// </summary>
        /// <param name="memoryStream">シリアライズ済みのメモリストリーム</param>
        protected override void Deserialize(MemoryStream memoryStream)
        {
            // Reading starts at IsAppend, so the type byte must already have been consumed before
            // this runs.
            bool isAppend = memoryStream.ReadBoolean();//コマンドキューに追加して実行されるように指示する場合はtrue
            ButtonPosition buttonPosX;
            ButtonPosition buttonPosY;
            // At end of stream ReadByte returns -1, and the cast turns that into 255, so the
            // position counts as unknown unless some ButtonPosition equals 255.
            bool knownX = buttonPositionDictionary.TryGetValue((byte)memoryStream.ReadByte(), out buttonPosX);//ボタンのX座標
            // Both reads happen even if X failed, so the stream stays aligned for ButtonID and the
            // IDs.
            bool knownY = buttonPositionDictionary.TryGetValue((byte)memoryStream.ReadByte(), out buttonPosY);//ボタンのY座標
            // When a lookup fails, TryGetValue leaves the default enum value in the out variable.
            // That value is stored, but Execution returns before using it.
            isKnownButtonPosition = knownX && knownY;
            int buttonID = memoryStream.ReadInt32();//ボタンに割り振られたID(建物ごとの固有ではない)
            var buildingID = memoryStream.ReadIDs();//オートキャスト切り替えを行うボタンを所有した建物ID
            SetCommand_Building_Button_AutoCast(isAppend, buttonPosX, buttonPosY, buttonID, buildingID);
        }




        /// <summary>
        /// コマンドの実行
        /// </summary>
        /// <param name="world">ワールド</param>
        public override void Execution(Game.World world)
        {
            // Only a received command with an unmapped X or Y byte stops here.
            if (!isKnownButtonPosition) { return; }
            // Each building ID is looked up, then the results are filtered by ExceptNull and by
            // Exists() before registration. The sequence is passed lazily, so the lookups happen
            // when RegisterAutoCastCore enumerates it.
            NetworkCommandExecutor.RegisterAutoCastCore<IBuilding>(
                BuildingID
                .Select(world.BuildingManager_.TryGetBuildingWithUniqueID)
                .ExceptNull()
                .Where(b => b.Exists()),
                new Tuple<ButtonPosition, ButtonPosition>(ButtonPositionX, ButtonPositionY),
                ButtonID);
        }


    }
}
