/*
 * Network command that releases units held at one production building. It is built either from a
 * building ID and unit IDs, or from a received stream whose leading type byte has already been
 * consumed. Serialize writes the type byte, the building ID, the unit count and each unit ID as
 * four-byte integers. Deserialize reads the building ID and then the ID list through ReadIDs.
 * Execution finds the building in the world and, if it still exists, passes the unit IDs to the
 * building manager to release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using thrts.Game;
using thrts.Extention;
using System.IO;

namespace thrts.Network
{
    /// <summary>
    /// 生産施設の待機解除コマンド
    /// </summary>
    class BuildingStayCanselCommand : BuildingCommandBase
    {
        /// <summary>
        /// ユニットのID群
        /// </summary>
        public IEnumerable<int> UnitID { get; private set; }
        /// <summary>
        /// 施設ID
        /// </summary>
        new public int BuildingID { get { return (int)base.BuildingID.Single(); } set { base.BuildingID = ((int)value).ToSequence<int>(); } }

        /// <summary>
        /// コマンドタイプ
        /// </summary>
        public override CommandType CommandType { get { return CommandType.Building_StayCansel; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="buildingID">施設ID</param>
        /// <param name="unitID">ユニットのID群</param>
        public BuildingStayCanselCommand(
            int buildingID, IEnumerable<int> unitID)
        {
            SetCommand_Building_StayCansel(
                buildingID, unitID);
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BuildingStayCanselCommand(MemoryStream memoryStream)
            : base(memoryStream) { }
        /// <summary>
        /// 施設待機解除コマンドを設定する
        /// </summary>
        /// <param name="buildingID">施設ID</param>
        private void SetCommand_Building_StayCansel(
            int buildingID, IEnumerable<int> unitID)
        {
            UnitID = unitID;
            // The setter wraps the single ID into the base sequence. The getter uses Single, which
            // throws unless that sequence holds exactly one ID.
            BuildingID = buildingID;
        }
        /// <summary>
        /// シリアライズ処理を行
        /// </summary>
        /// <returns>メモリ確保された配列</returns>
        public override byte[] Serialize()
        {
            // Example: building 5 with units {1, 2} serializes to 1 + 4 + 4 + 8 = 17 bytes.
            List<byte> ls = new List<byte>();
            ls.Add((byte)CommandType);
            ls.AddRange(BitConverter.GetBytes(BuildingID));
            // The count precedes the IDs so the reader knows how many to take. UnitID is
            // enumerated once here and again below.
            ls.AddRange(BitConverter.GetBytes(UnitID.Count()));
            ls.AddRange(UnitID.SelectMany((i) => BitConverter.GetBytes(i)));
            return ls.ToArray();
        }
        /// <summary>
        /// デシリアライズ処理を行う
        /// 派生クラスで実装する
        /// type byteはデシリアライザを選ぶときに読み込むため、読み込まない
        /// </summary>
        /// <param name="buffer">配列</param>
        protected override void Deserialize(MemoryStream memoryStream)
        {
            int buildingID = memoryStream.ReadInt32();
            IEnumerable<int> unitIDs = memoryStream.ReadIDs();
            SetCommand_Building_StayCansel(buildingID, unitIDs);
        }
        /// <summary>
        /// ゲーム世界処理コマンドを実行する
        /// </summary>
        /// <param name="world">ゲーム世界</param>
        public override void Execution(World world)
        {
            // Lookups that return null and buildings that no longer exist are skipped; the first
            // remaining building is used.
            Building building = base.BuildingID
                .Select(i => world.BuildingManager_.TryGetBuildingWithUniqueID(i))
                .Where(b => b != null)
                .Where(b => b.Exists())
                .FirstOrDefault();
            // If no building survives the filters, the command has no effect.
            if (building != null)
                world.BuildingManager_.ReleaseSelectedUnit(building.UniqueID ,UnitID);
        }
    }
}
