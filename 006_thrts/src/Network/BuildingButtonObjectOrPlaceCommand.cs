/*
 * The building counterpart of UnitButtonObjectOrPlaceCommand: a button press on a set of buildings that
 * targets either an object (unit, building or resource, by its row target ID) or a place on the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using thrts.Extention;
using thrts.Game;
using umw;

namespace thrts.Network
{
    using umw;
    /// <summary>
    /// The target is exclusive: SetCommand_Building_Button_Object sets either the object fields or
    /// the place fields. Serialize writes them in one fixed layout and Deserialize reads them back
    /// in the same order. Execution then hands the target to the button once for each building that
    /// still exists.
    /// </summary>
    class BuildingButtonObjectOrPlaceCommand : BuildingCommandBase
    {
        public int ButtonID { get; private set; }
        /// <summary>
        /// Holds a value only when the command targets an object. It stays null for a place
        /// command, and for a stream whose object flag is false.
        /// </summary>
        public RowTargetID? RowTargetID { get; private set; }
        /// <summary>
        /// Holds a value only when the command targets a place on the map. It stays null whenever
        /// the object target was chosen.
        /// </summary>
        public Vector2D? Position { get; private set; }
        /// <summary>
        /// SetCommand_Building_Button_Object makes at most one of the two flags true. When it is
        /// given both a target ID and a position, it prefers the object. Both flags stay false when
        /// neither is given.
        /// </summary>
        public bool IsTargetObject { get; private set; }
        public bool IsTargetPlace { get; private set; }

        public override CommandType CommandType
        {
            get
            {
                return CommandType.Building_Button_ObjectOrPlace;
            }
        }

        /// <summary>
        /// 建物ボタンの場所指定によるコマンド生成
        /// </summary>
        /// <param name="buildingID"></param>
        /// <param name="buttonID"></param>
        /// <param name="position"></param>
        /// <param name="isAppend"></param>
        public BuildingButtonObjectOrPlaceCommand(
            IEnumerable<int> buildingID,
            int buttonID,
            Vector2D position,
            bool isAppend)
        {
            // Passing null as the target ID makes the setter take the position branch.
            SetCommand_Building_Button_Object(buttonID, buildingID, null, position, isAppend);
        }

        /// <summary>
        /// 建物ボタンのオブジェクト指定によるコマンド生成
        /// </summary>
        /// <param name="buildingID"></param>
        /// <param name="buttonID"></param>
        /// <param name="rowTargetID"></param>
        /// <param name="isAppend"></param>
        public BuildingButtonObjectOrPlaceCommand(
            IEnumerable<int> buildingID,
            int buttonID,
            long rowTargetID,
            bool isAppend)
        {
            // The raw long is wrapped into a RowTargetID by the setter. The position is null, so
            // only IsTargetObject is set.
            SetCommand_Building_Button_Object(buttonID, buildingID, rowTargetID, null, isAppend);
        }

        /// <summary>
        /// シリアライズされたデータからコマンド生成
        /// </summary>
        /// <param name="memoryStream"></param>
        public BuildingButtonObjectOrPlaceCommand(MemoryStream memoryStream) :
            base(memoryStream)
        {
        }

        /// <summary>
        /// Objectか座標どちらかをnullにしてメンバーにセットしていく
        /// 
        /// ここのメンバーとは、このクラスのメンバである
        ///	Append,ButtonID,RowTagetID,
        ///	Position,IsTagetObject,IsTargetPlace,BuildingID
        ///	のこと。
        /// </summary>
        /// <param name="buttonID"></param>
        /// <param name="buildingID"></param>
        /// <param name="rowTtargetID"></param>
        /// <param name="position"></param>
        /// <param name="isAppend"></param>
        void SetCommand_Building_Button_Object(
            int buttonID,
            IEnumerable<int> buildingID,
            long? rowTtargetID,
            Vector2D? position,
            bool isAppend)
        {
            // The setter only assigns fields and never clears the other target's fields or flags.
            // It is therefore called once per fresh instance, either from a constructor or from
            // Deserialize.
            IsAppend = isAppend;
            ButtonID = buttonID;
            // The object is checked first, so a non-null target ID wins even if a position is also
            // passed.
            if (rowTtargetID != null)
            {
                this.RowTargetID = new RowTargetID(rowTtargetID.Value);
                this.IsTargetObject = true;
            }
            else if (position != null)
            {
                this.Position = position;
                this.IsTargetPlace = true;
            }
            BuildingID = buildingID;
        }

        #region 実装
        /// <summary>
        /// Layout: type byte, append flag, 4-byte ButtonID, object flag, place flag, then the
        /// payload, an int32 count and 4 bytes per building ID. For example, an object target on
        /// two buildings takes 8 header bytes, then the row ID, then 4 + 8 bytes for the IDs.
        /// </summary>
        public override byte[] Serialize()
        {
            var buff = new List<byte>();
            // Deserialize does not read this byte; its first read is the append flag.
            buff.Add((byte)CommandType);
            buff.AddRange(BitConverter.GetBytes(IsAppend));
            buff.AddRange(BitConverter.GetBytes(ButtonID));
            buff.AddRange(BitConverter.GetBytes(IsTargetObject));
            buff.AddRange(BitConverter.GetBytes(IsTargetPlace));

            // Exactly one payload is written, or none when both flags are false. With no payload,
            // the count follows the flags directly.
            if (IsTargetObject)
                buff.AddRange(BitConverter.GetBytes(RowTargetID.Value.RowID));
            else if (IsTargetPlace)
            {
                buff.AddRange(BitConverter.GetBytes(Position.Value.X));
                buff.AddRange(BitConverter.GetBytes(Position.Value.Y));
            }

            // BuildingID is enumerated twice, once by Count and once by SelectMany. A lazy source
            // must yield the same IDs both times, or the count will not match the IDs written
            // after it.
            buff.AddRange(BitConverter.GetBytes(BuildingID.Count()));
            buff.AddRange(BuildingID.SelectMany(_ => BitConverter.GetBytes(_)));

            return buff.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            #region パースしてきた値を戻していく感じ。
            // The reads mirror Serialize field by field: bool, int32, bool, bool, then the payload
            // chosen by the flags. Any change to one side must be made to the other.
            var isAppend = memoryStream.ReadBoolean();
            var buttonID = memoryStream.ReadInt32();
            var isTagetObject = memoryStream.ReadBoolean();
            var isTargetPlace = memoryStream.ReadBoolean();

            // These initial values are never stored: when a flag is false, the ternaries below
            // pass null in place of them.
            long targetID = 0;
            Vector2D position = new Vector2D();
            if (isTagetObject)
            {
                // The row ID is read back as an Int64, so the RowID written by Serialize must be 8
                // bytes.
                targetID = memoryStream.ReadInt64();

            }
            else if (isTargetPlace)
            {
                position = memoryStream.ReadVector2D();
            }
            // This must consume the count-then-IDs block that Serialize appends last.
            var buildingID = memoryStream.ReadIDs();
            #endregion

            // Going through the same setter keeps the object-over-place precedence on the
            // receiving side.
            SetCommand_Building_Button_Object(buttonID, buildingID,
                isTagetObject ? (long?)targetID : null,
                isTargetPlace ? (Vector2D?)position : null,
                isAppend);
        }


        // 実行。コマンドの内容を元にゲーム内を更新する
        // 引数はゲーム。ここで使用されてる関数はWorldに定義されてる。
        public override void Execution(World world)
        {
            // ボタンのパラメータを取得
            var button = UserBuildingButtonParameter.
                GetButtonParameterWithUniqueID(this.ButtonID);

            // 存在する最初の建物
            var faction = BuildingID.Select(world.BuildingManager_.TryGetBuildingWithUniqueID).
                ExceptNull().FirstOrDefault();
            // The variable faction holds the first building in BuildingID that still exists, and
            // its Faction is checked against the button. If none of the buildings exists, canExec
            // stays null and nothing is executed.
            ExecutableInfo canExec = null;
            if (faction != null)
            {
                // このボタンと陣営なら実行できるか？
                canExec = button.CanExecute(faction.Faction,
                    BuildingID.Select(world.BuildingManager_.TryGetBuildingWithUniqueID).
                        ExceptNull(), faction);
            }
            // 実行できるなら
            if ((canExec != null) && canExec.CanExecute)
            {
                // IsTargetObjectがTrueの時
                if (IsTargetObject)
                {
                    // Each target kind is looked up through its own manager. A vanished target
                    // becomes an empty sequence through the Where filter, and the event is still
                    // raised for each living building. For example, with three building IDs and
                    // one destroyed, the event runs twice. If none of the three IsTarget checks
                    // matches, nothing happens.
                    var v = this.RowTargetID.Value;
                    // こっちはThis.RowTargetIDがUnit
                    if (v.IsTargetUnit)
                    {
                        // BuildingIDに対応する存在する建物
                        foreach (var f in BuildingID.
                            Select(world.BuildingManager_.TryGetBuildingWithUniqueID).
                                Where(_ => _ != null))
                        {
                            // それぞれに対して実行
                            button.SelectObjectOrPlaceButtonEvent(f,
                                new[]{
                                world.UnitManager_.TryGetUnitWithUniqueID(
                                    this.RowTargetID.Value.TargetID)
                                }.Where(__ => __ != null), Enumerable.Empty<IBuilding>(),
                                Enumerable.Empty<IResource>(), null, IsAppend);
                        }
                    }
                    else if (v.IsTargetBuilding)
                    {
                        // The building target goes in the second sequence; the unit and resource
                        // sequences are empty.
                        foreach (var f in BuildingID.
                            Select(world.BuildingManager_.TryGetBuildingWithUniqueID).
                                Where(_ => _ != null))
                        {
                            button.SelectObjectOrPlaceButtonEvent(f,
                                Enumerable.Empty<IUnit>(), new IBuilding[]{
                                world.BuildingManager_.TryGetBuildingWithUniqueID(
                                    this.RowTargetID.Value.TargetID)
                                }.Where(__ => __ != null),
                                Enumerable.Empty<IResource>(), null, IsAppend);
                        }
                    }
                    else if (this.RowTargetID.Value.IsTargetResource)
                    {
                        // The resource target goes in the third sequence, looked up in
                        // ResourceManager_.
                        foreach (var f in BuildingID.
                            Select(world.BuildingManager_.TryGetBuildingWithUniqueID).
                                Where(_ => _ != null))
                        {
                            button.SelectObjectOrPlaceButtonEvent(f,
                                Enumerable.Empty<IUnit>(), Enumerable.Empty<IBuilding>(),
                                new IResource[]{
                                world.ResourceManager_.TryGetResourceWithUniqueID(
                                    this.RowTargetID.Value.TargetID)
                                }.Where(__ => __ != null), null, IsAppend);
                        }
                    }
                }
                else if (IsTargetPlace)
                {
                    foreach (var f in BuildingID.
                        Select(world.BuildingManager_.TryGetBuildingWithUniqueID).
                            Where(_ => _ != null))
                    {
                        // For a place target, all three object sequences are empty and only the
                        // converted position is passed.
                        button.SelectObjectOrPlaceButtonEvent(f,
                            Enumerable.Empty<Unit>(), Enumerable.Empty<Building>(),
                            Enumerable.Empty<Resource>(),
                            Position.Value.ToModFormat(), IsAppend);
                    }
                }
            }
        }
        #endregion
    }
}
