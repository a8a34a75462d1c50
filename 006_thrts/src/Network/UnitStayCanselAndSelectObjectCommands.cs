/*
 * Two network commands that each turn into a byte array and later run against a World. One
 * releases units from a stayed unit. The other makes units target a unit, building or resource
 * named by a raw 64-bit target ID. Each class has two constructors: one builds the command from
 * arguments, the other passes a MemoryStream to the base. Serialize starts with one command type
 * byte. Deserialize reads the remaining fields in the same order, so it expects the stream to sit
 * just past that byte.
 */
namespace thrts.Network
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using umw;
    using thrts.Game;
    using thrts.Extention;

    /// <summary>
    /// Releases a group of units from the stayed unit given by StayedUnitID.
    /// </summary>
    class UnitStayCanselCommand : UnitCommandBase
    {
        public int StayedUnitID { get; private set; }

        public override CommandType CommandType { get { return CommandType.Unit_StayCansel; } }

        /// <summary>
        /// ユニットの待機を解除する命令
        /// </summary>
        public UnitStayCanselCommand(int stayedUnitID, IEnumerable<int> unitID)
        {
            // Both constructors end up with the same two fields set, through this setter or
            // through Deserialize.
            this.SetCommand_Unit_StayCansel(stayedUnitID, unitID);
        }

        public UnitStayCanselCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }

        private void SetCommand_Unit_StayCansel(int stayedUnitID, IEnumerable<int> unitID)
        {
            this.UnitID = unitID;
            this.StayedUnitID = stayedUnitID;
        }

        /// <summary>
        /// Layout is 1 type byte, 4 bytes of StayedUnitID, a 4-byte count, then 4 bytes per ID,
        /// with BitConverter's machine byte order. Example: 3 IDs make 1+4+4+12 = 21 bytes.
        /// </summary>
        public override byte[] Serialize()
        {
            var bytes = new List<byte>();
            bytes.Add((byte)this.CommandType);
            bytes.AddRange(BitConverter.GetBytes(this.StayedUnitID));
            // UnitID is enumerated twice, once for the count and once for the bytes, so both
            // passes must yield the same items.
            bytes.AddRange(BitConverter.GetBytes(this.UnitID.Count()));
            bytes.AddRange(this.UnitID.SelectMany(BitConverter.GetBytes));
            return bytes.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            var stayedUnitID = memoryStream.ReadInt32();
            // ReadIDs must consume the count-prefixed ID list written by Serialize.
            var unitID = memoryStream.ReadIDs();
            this.SetCommand_Unit_StayCansel(stayedUnitID, unitID);
        }

        /// <summary>
        /// ユニットの待機解除命令を実行します。
        /// </summary>
        /// <param name="world">ワールドクラスのインスタンス</param>
        public override void Execution(World world)
        {
            // The single ID is wrapped in a one-item sequence to chain lookup and filters. The
            // result is null when the lookup finds nothing or the unit no longer Exists.
            var stayedUnit = this.StayedUnitID.ToSequence()
                                .Select(world.UnitManager_.TryGetUnitWithUniqueID)
                                .Where(u => u != null)
                                .Where(u => u.Exists()).FirstOrDefault();
            // A missing or vanished stayed unit makes the command do nothing.
            if (stayedUnit != null)
            {
                world.UnitManager_.ReleaseSelectedUnit(stayedUnit.UniqueID, this.UnitID);
            }
        }
    }

    /// <summary>
    /// Makes the listed units select a target object, optionally adding it to what they already
    /// have.
    /// </summary>
    class UnitSelectObjectCommand : UnitCommandBase
    {

        /// <summary>
        /// Holds the raw long, whose IsTarget* flags and TargetID pick the object kind and ID
        /// during execution.
        /// </summary>
        public RowTargetID RowTargetID { get; private set; }

        /// <summary>
        /// オブジェクト選択
        /// </summary>
        public override CommandType CommandType { get { return CommandType.Unit_SelectObject; } }

        /// <summary>
        /// ユニット選択コマンド
        /// </summary>
        /// <param name="unitID">変更するユニットのID</param>
        /// <param name="rowTargetID">生ターゲットID（適切に変更されます。）</param>
        /// <param name="isAppend">追加選択か。</param>
        public UnitSelectObjectCommand(IEnumerable<int> unitID, long rowTargetID,bool isAppend)
        {
            // IsAppend is written here but declared in the base type.
            this.SetCommand_Unit_SelectObject(rowTargetID, unitID, isAppend);
        }

        /// <summary>
        /// ユニット選択コマンド
        /// </summary>
        /// <param name="memoryStream">デシリアライズするデータ</param>
        public UnitSelectObjectCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }

        private void SetCommand_Unit_SelectObject(long rowTargetID, IEnumerable<int> unitID,bool isAppend)
        {
            this.IsAppend = isAppend;
            this.RowTargetID = new RowTargetID(rowTargetID);
            this.UnitID = unitID;
        }

        /// <summary>
        /// データをシリアライズします。
        /// </summary>
        /// <returns>シリアライズされたデータ</returns>
        public override byte[] Serialize()
        {
            // Layout is 1 type byte, 1 byte for IsAppend, 8 bytes of the raw target ID, a 4-byte
            // count, then 4 bytes per unit ID. Example: 2 units make 1+1+8+4+8 = 22 bytes.
            var bytes = new List<byte>();
            // Writes the enum constant directly; it equals the value the CommandType property
            // returns.
            bytes.Add((byte)CommandType.Unit_SelectObject);
            bytes.AddRange(BitConverter.GetBytes(IsAppend));
            bytes.AddRange(BitConverter.GetBytes(this.RowTargetID.RowID));
            bytes.AddRange(BitConverter.GetBytes(this.UnitID.Count()));
            bytes.AddRange(this.UnitID.SelectMany(BitConverter.GetBytes));
            return bytes.ToArray();
        }
        /// <summary>
        /// データをデシリアライズします。
        /// </summary>
        /// <param name="memoryStream">デシリアライズするデータ</param>
        protected override void Deserialize(MemoryStream memoryStream)
        {
            // The read order must match the write order: bool, long, then the ID list.
            var isAppend = memoryStream.ReadBoolean();
            var rowTargetID = memoryStream.ReadInt64();
            var unitID = memoryStream.ReadIDs();
            this.SetCommand_Unit_SelectObject(rowTargetID, unitID, isAppend);
        }


        /// <summary>
        /// ユニットの選択命令を実行します。
        /// </summary>
        /// <param name="World">ワールドクラスのインスタンス</param>
        public override void Execution(World World)
        {
            // Kinds are tested in the order unit, building, resource, and the first flag that is
            // set wins. With no flag set, or when the lookup returns null, nothing is selected.
            if (this.RowTargetID.IsTargetUnit)
            {
                var unit = World.UnitManager_.TryGetUnitWithUniqueID(this.RowTargetID.TargetID);
                if (unit != null)
                {
                    // The cast to IUnit, IBuilding or IResource chooses which SelectTarget
                    // overload runs.
                    World.UnitManager_.SelectTarget(this.UnitID, (IUnit)unit, this.IsAppend);
                }
            }
            else if (this.RowTargetID.IsTargetBuilding)
            {
                var building = World.BuildingManager_.TryGetBuildingWithUniqueID(this.RowTargetID.TargetID);
                if (building != null)
                {
                    World.UnitManager_.SelectTarget(this.UnitID, (IBuilding)building, this.IsAppend);
                }
            }
            else if (this.RowTargetID.IsTargetResource)
            {
                var resource = World.ResourceManager_.TryGetResourceWithUniqueID(this.RowTargetID.TargetID);
                if (resource != null)
                {
                    World.UnitManager_.SelectTarget(this.UnitID, (IResource)resource, this.IsAppend);
                }
            }
        }
    }
}
