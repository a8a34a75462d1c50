/*
 * Carries a network command that orders a set of units to use a button on either a target object
 * or a map position. It can be built from local input (unit IDs, button ID, and a target ID or a
 * position) or read back from a stream. Both paths fill the same properties through
 * SetCommand_Unit_Button_Object. Serialize and Deserialize must keep the same field order.
 * Execution looks up the button, checks it against the first unit that still exists, and then
 * fires the button event once for each existing unit.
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
    /// At most one of IsTargetObject and IsTargetPlace is true. Only the matching RowTargetID or
    /// Position value is set; the other stays null.
    /// </summary>
    class UnitButtonObjectOrPlaceCommand : UnitCommandBase
    {
        public int ButtonID { get; private set; }
        public RowTargetID? RowTargetID { get; private set; }
        public Vector2D? Position { get; private set; }
        public bool IsTargetObject { get; private set; }
        public bool IsTargetPlace { get; private set; }

        public override CommandType CommandType
        {
            get
            {
                return CommandType.Unit_Button_ObjectOrPlace;
            }
        }

        /// <summary>
        /// ユニットボタンの場所指定によるコマンド生成
        /// </summary>
        /// <param name="unitID"></param>
        /// <param name="buttonID"></param>
        /// <param name="position"></param>
        /// <param name="isAppend"></param>
        public UnitButtonObjectOrPlaceCommand(
            IEnumerable<int> unitID,
            int buttonID,
            Vector2D position,
            bool isAppend)
        {
            SetCommand_Unit_Button_Object(buttonID, unitID, null, position, isAppend);
        }

        /// <summary>
        /// ユニットボタンのオブジェクト指定によるコマンド生成
        /// </summary>
        /// <param name="unitID"></param>
        /// <param name="buttonID"></param>
        /// <param name="rowTargetID"></param>
        /// <param name="isAppend"></param>
        public UnitButtonObjectOrPlaceCommand(
            IEnumerable<int> unitID,
            int buttonID,
            long rowTargetID,
            bool isAppend)
        {
            SetCommand_Unit_Button_Object(buttonID, unitID, rowTargetID, null, isAppend);
        }

        /// <summary>
        /// シリアライズされたデータからコマンド生成
        /// </summary>
        /// <param name="memoryStream"></param>
        public UnitButtonObjectOrPlaceCommand(MemoryStream memoryStream) :
            base(memoryStream)
        {
        }

        /// <summary>
        /// Objectか座標どちらかをnullにしてメンバーにセットしていく
        /// 
        /// ここのメンバーとは、このクラスのメンバである
        ///	Append,ButtonID,RowTagetID,
        ///	Position,IsTagetObject,IsTargetPlace,UnitID
        ///	のこと。
        /// </summary>
        /// <param name="buttonID"></param>
        /// <param name="unitID"></param>
        /// <param name="rowTtargetID"></param>
        /// <param name="position"></param>
        /// <param name="isAppend"></param>
        void SetCommand_Unit_Button_Object(
            int buttonID,
            IEnumerable<int> unitID,
            long? rowTtargetID,
            Vector2D? position,
            bool isAppend)
        {
            IsAppend = isAppend;
            ButtonID = buttonID;
            // A target ID takes precedence over a position. If both are null, neither flag is set,
            // and both Serialize and Execution then skip the target completely.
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
            UnitID = unitID;
        }

        #region 実装
        public override byte[] Serialize()
        {
            var buff = new List<byte>();
            // Wire layout: the command type byte, IsAppend, ButtonID, the two flags, then either
            // the target's RowID or Position X and Y, then the unit count and each unit ID as an
            // int.
            buff.Add((byte)CommandType);
            buff.AddRange(BitConverter.GetBytes(IsAppend));
            buff.AddRange(BitConverter.GetBytes(ButtonID));
            buff.AddRange(BitConverter.GetBytes(IsTargetObject));
            buff.AddRange(BitConverter.GetBytes(IsTargetPlace));

            if (IsTargetObject)
                buff.AddRange(BitConverter.GetBytes(RowTargetID.Value.RowID));
            else if (IsTargetPlace)
            {
                buff.AddRange(BitConverter.GetBytes(Position.Value.X));
                buff.AddRange(BitConverter.GetBytes(Position.Value.Y));
            }

            // The count is written before the IDs so the reader knows how many to read back.
            // UnitID is enumerated twice here.
            buff.AddRange(BitConverter.GetBytes(UnitID.Count()));
            buff.AddRange(UnitID.SelectMany(_ => BitConverter.GetBytes(_)));

            return buff.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            #region パースしてきた値を戻していく感じ。
            // Fields are read in exactly the order Serialize writes them after its leading command
            // type byte. That byte is not read in this method.
            var isAppend = memoryStream.ReadBoolean();
            var buttonID = memoryStream.ReadInt32();
            var isTagetObject = memoryStream.ReadBoolean();
            var isTargetPlace = memoryStream.ReadBoolean();

            // Defaults fill whichever target was not sent. The flags passed below decide whether
            // each default is replaced by null.
            long targetID = 0;
            Vector2D position = new Vector2D();
            if (isTagetObject)
            {
                targetID = memoryStream.ReadInt64();

            }
            else if (isTargetPlace)
            {
                // Reads only the position when isTargetObject is false. This mirrors the else-if
                // branch in Serialize.
                position = memoryStream.ReadVector2D();
            }
            // Expects the count-then-IDs layout that Serialize writes at the end.
            var unitID = memoryStream.ReadIDs();
            #endregion

            SetCommand_Unit_Button_Object(buttonID, unitID,
                isTagetObject ? (long?)targetID : null,
                isTargetPlace ? (Vector2D?)position : null,
                isAppend);
        }


        // 実行。コマンドの内容を元にゲーム内を更新する
        // 引数はゲーム。ここで使用されてる関数はWorldに定義されてる。
        public override void Execution(World world)
        {
            // ボタンのパラメータを取得
            var button = UserUnitButtonParameter.
                GetButtonParameterWithUniqueID(this.ButtonID);

            // 存在する最初のユニット
            var faction = UnitID.Select(world.UnitManager_.TryGetUnitWithUniqueID).
                ExceptNull().FirstOrDefault();
            // If none of the listed units exist any more, canExec stays null and the command does
            // nothing.
            ExecutableInfo canExec = null;
            // Despite its name, faction holds the first existing unit. Its Faction, the full list
            // of existing units and the unit itself are passed to CanExecute.
            if (faction != null)
            {
                // このボタンと陣営なら実行できるか？
                canExec = button.CanExecute(faction.Faction,
                    UnitID.Select(world.UnitManager_.TryGetUnitWithUniqueID).
                        ExceptNull(), faction);
            }
            // 実行できるなら
            if ((canExec != null) && canExec.CanExecute)
            {
                // IsTargetObjectがTrueの時
                if (IsTargetObject)
                {
                    // RowTargetID is only read here, under IsTargetObject, which is set only
                    // together with RowTargetID.
                    var v = this.RowTargetID.Value;
                    // こっちはThis.RowTargetIDがUnit
                    if (v.IsTargetUnit)
                    {
                        // UnitIDに対応する存在するユニット
                        foreach (var f in UnitID.
                            Select(world.UnitManager_.TryGetUnitWithUniqueID).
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
                        // Each unit gets the event separately. A building ID that no longer
                        // resolves becomes an empty sequence rather than a null entry.
                        foreach (var f in UnitID.
                            Select(world.UnitManager_.TryGetUnitWithUniqueID).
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
                        // A resource target follows the same pattern. If the target is none of
                        // unit, building or resource, no event is fired.
                        foreach (var f in UnitID.
                            Select(world.UnitManager_.TryGetUnitWithUniqueID).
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
                    // Each existing unit receives an empty unit, building and resource target set.
                    // The position is converted with ToModFormat before it is passed in.
                    foreach (var f in UnitID.
                        Select(world.UnitManager_.TryGetUnitWithUniqueID).
                            Where(_ => _ != null))
                    {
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
