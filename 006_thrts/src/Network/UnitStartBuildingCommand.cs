/*
 * Network command that asks the listed units to use a building button at a map point. The button
 * is identified by a unique ID and resolved again on execution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using umw;
using thrts.Extention;
using thrts.Game;

namespace thrts.Network
{
    class UnitStartBuildingCommand : UnitCommandBase
    {
        #region プロパティ

        public byte FactionID { get; private set; }

        public int ButtonID { get; private set; }

        public Point2D Point { get; private set; }

        public override CommandType CommandType { get { return CommandType.Unit_StartBuilding; } }

        #endregion
        #region コンストラクタ

        public UnitStartBuildingCommand(byte factionID, IEnumerable<int> unitID, int buttonID, Point2D point, bool isAppend)
        {
            // The setter takes unitID first, which differs from this constructor's argument order.
            SetCommand_Unit_StartBuilding(unitID, buttonID, factionID, point, isAppend);
        }

        public UnitStartBuildingCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }

        #endregion
        #region メソッド

        void SetCommand_Unit_StartBuilding(IEnumerable<int> unitID, int buttonID, byte factionID, Point2D point, bool append)
        {
            UnitID = unitID;
            ButtonID = buttonID;
            FactionID = factionID;
            Point = point;
            IsAppend = append;
        }

        public override byte[] Serialize()
        {
            var buf = new List<byte>();
            buf.Add((byte)CommandType);
            // Layout: type byte, IsAppend as one byte, faction byte, then ButtonID, X, Y and the
            // unit count as int32 values, followed by 4 bytes per unit ID. With 3 units that is
            // 1+1+1+4+4+4+4+12 = 31 bytes.
            buf.AddRange(BitConverter.GetBytes(IsAppend));
            buf.Add(FactionID);
            buf.AddRange(BitConverter.GetBytes(ButtonID));
            buf.AddRange(BitConverter.GetBytes(Point.X));
            buf.AddRange(BitConverter.GetBytes(Point.Y));
            buf.AddRange(BitConverter.GetBytes(UnitID.Count()));
            buf.AddRange(UnitID.SelectMany(BitConverter.GetBytes));

            return buf.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            // Fields are read in the order Serialize wrote them, after the type byte the
            // dispatcher already consumed.
            var isAppend = memoryStream.ReadBoolean();
            var factionID = (byte)memoryStream.ReadByte();
            var buttonID = memoryStream.ReadInt32();
            var point = new Point2D(memoryStream.ReadInt32(), memoryStream.ReadInt32());
            var unitID = memoryStream.ReadIDs();

            SetCommand_Unit_StartBuilding(unitID, buttonID, factionID, point, isAppend);
        }

        public override void Execution(World world)
        {
            // The numeric ID is looked up again on the receiving side, so both ends need the same
            // button IDs.
            var buttonParameter = UserUnitButtonParameter.GetButtonParameterWithUniqueID(ButtonID);

            // The point, faction and unit IDs are packaged as button arguments, and IsAppend is
            // passed through to ExecButton.
            NetworkCommandExecutor.ExecButton(
                buttonParameter,
                new NetworkUnitButtonCommandArgs(UnitID, FactionID, Point),
                world,
                IsAppend
                );
        }

        #endregion
    }
}
