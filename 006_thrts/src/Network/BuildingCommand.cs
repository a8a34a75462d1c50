/*
 * Defines the packed 64-bit target reference used by building commands, and the command a player's
 * buildings receive when a target is clicked. BuildingSelectObjectCommand can be built from values
 * or from a MemoryStream, so Serialize and Deserialize must keep the same field order. Deserialize
 * begins at the RowID and does not read the type byte. On Execution, the flag bits of RowTargetID
 * decide which manager resolves the target. A target that is missing or no longer exists leaves
 * the buildings untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using thrts.Extention;
using thrts.Game;
using umw;

namespace thrts.Network
{
    /// <summary>建物コマンドで使われるIDを指定する為の構造体</summary>
    struct RowTargetID
    {
        /// <summary>コマンドに入っている生ターゲットＩＤ</summary>
        long rowID;


        /// <summary>IDそのものを取得・設定する</summary>
        public long RowID
        {
            // The low 32 bits carry the object's unique ID and the high 32 bits carry kind flags:
            // bit 61 marks a unit, bit 60 a building and bit 59 a resource. For example,
            // (0x20000000L << 32) | 42 gives TargetID 42 and IsTargetUnit true.
            get { return this.rowID; }
            set { this.rowID = value; }
        }

        /// <summary>ターゲットのＩＤ（指定ＩＤ）</summary>
        public int TargetID
        {
            // 下位32bit以外思い切り捨て
            get { return (int)(this.RowID & uint.MaxValue); }
        }

        /// <summary>対象がユニットか</summary>
        public bool IsTargetUnit
        {
            // ターゲットフラグがユニットを指しているか
            get { return 0 < ((this.RowID >> 32) & 0x20000000L); }
        }

        /// <summary>対象が建物か</summary>
        public bool IsTargetBuilding
        {
            // ターゲットフラグが建物を指しているか
            get { return 0 < ((this.RowID >> 32) & 0x10000000L); }
        }

        /// <summary>対象が資源か</summary>
        public bool IsTargetResource
        {
            // ターゲットフラグが資源を指しているか
            get { return 0 < ((this.RowID >> 32) & 0x08000000L); }
        }

        /// <summary>建物コマンドで使うIDの形式を指定するコンストラクタ</summary>
        public RowTargetID(long rowID)
        {
            // Any long is accepted as given, and more than one flag bit may be set.
            this.rowID = rowID;
        }
    }

    /// <summary>自分がなにかをクリックした時に出すコマンド</summary>
    class BuildingSelectObjectCommand : BuildingCommandBase
    {
        /// <summary>
        /// Set only through SetCommand_Building_SelectObject, reached from the value constructor or
        /// from Deserialize.
        /// </summary>
        public RowTargetID RowTargetID { get; private set; }


        /// <summary>コマンドタイプ</summary>
        public override CommandType CommandType { get { return CommandType.Building_SelectObject; } }

        /// <summary>通常のコンストラクタ</summary>
        /// <param name="buildingID">自分の建物のＩＤ</param>
        /// <param name="rowTargetID">対象へのＩＤ(BuildingCommand.h参照)</param>
        /// <param name="isAppend">追加モードならtrue</param>
        public BuildingSelectObjectCommand(IEnumerable<int> buildingID, long rowTargetID, bool isAppend)
        {
            this.SetCommand_Building_SelectObject(buildingID, rowTargetID, isAppend);
        }

        /// <summary>メモリストリームから初期化</summary>
        public BuildingSelectObjectCommand(MemoryStream memoryStream)
            : base(memoryStream)
        { }

        /// <summary>Building_SelectObjectコマンドを作る</summary>
        void SetCommand_Building_SelectObject(IEnumerable<int> buildingID, long rowTargetID, bool isAppend)
        {
            //　追加フラグ
            this.IsAppend = isAppend;
            // Rowで渡されたIDから諸々のデータを取得し設定
            this.RowTargetID = new RowTargetID(rowTargetID);
            // 建物IDたちのIDを保存
            this.BuildingID = buildingID;
        }

        /// <summary>シリアライズ</summary>
        public override byte[] Serialize()
        {
            // Wire layout is 1 byte of command type, 8 bytes of RowID, 1 byte of append flag, a
            // 4-byte ID count, then 4 bytes per building ID, all in BitConverter's machine byte
            // order. Three buildings give 1 + 8 + 1 + 4 + 12 = 26 bytes.
            var data = new List<byte>();

            // コマンドタイプ
            data.Add((byte)CommandType);

            // ターゲットのRowID
            data.AddRange(BitConverter.GetBytes(RowTargetID.RowID));
            // 追加フラグ
            data.AddRange(BitConverter.GetBytes(IsAppend));

            // 自分の建物IDの数
            data.AddRange(BitConverter.GetBytes(BuildingID.Count()));
            // 自分の建物ID
            data.AddRange(BuildingID.SelectMany(_ => BitConverter.GetBytes(_)));

            return data.ToArray();
        }

        /// <summary>メモリストリームから初期化</summary>
        protected override void Deserialize(MemoryStream memoryStream)
        {
            // ターゲットのRowID
            long rowTargetID = memoryStream.ReadInt64();
            // isAppend
            bool isAppend = memoryStream.ReadBoolean();
            // 生産リスト
            IEnumerable<int> cratemedUnitIDs = memoryStream.ReadIDs();

            // コマンド内容の設定
            SetCommand_Building_SelectObject(cratemedUnitIDs, rowTargetID, isAppend);
        }

        /// <summary>コマンドの実行</summary>
        /// <param name="world">世界</param>
        public override void Execution(World world)
        {
            // ターゲットに指定したオブジェクトをBuildingに指定して回る
            if (this.RowTargetID.IsTargetUnit)
            {
                // Flags are tested in the order unit, building, resource, so when several bits are
                // set only the first matching kind is used.
                Unit unit = world.UnitManager_.TryGetUnitWithUniqueID(this.RowTargetID.TargetID);
                // Null and no-longer-existing targets are both skipped without any error.
                if (unit != null && unit.Exists())
                {
                    world.BuildingManager_.SelectTarget(BuildingID, unit, IsAppend);
                }
            }
            else if (this.RowTargetID.IsTargetBuilding)
            {
                Building building = world.BuildingManager_.TryGetBuildingWithUniqueID(this.RowTargetID.TargetID);
                if (building != null && building.Exists())
                {
                    world.BuildingManager_.SelectTarget(BuildingID, building, IsAppend);
                }
            }
            else if (this.RowTargetID.IsTargetResource)
            {
                Resource resource = world.ResourceManager_.TryGetResourceWithUniqueID(this.RowTargetID.TargetID);
                if (resource != null && resource.Exists())
                {
                    // Resources go through the same SelectTarget entry point as units and
                    // buildings.
                    world.BuildingManager_.SelectTarget(BuildingID, resource, IsAppend);
                }
            }
        }
    }
}
