/*
 * A unit command that makes a set of units run a button action aimed at a map position. It is
 * built either from values or, through the base class, from a MemoryStream. Serialize turns it
 * into bytes led by the command type. Execution clamps the position to the map and passes the
 * units, the position and the append flag to NetworkCommandExecutor.ExecButton together with the
 * button's parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using thrts.Extention;
using thrts.Game;

namespace thrts.Network
{
    class UnitButtonPositionCommand : UnitCommandBase
    {
        /// <summary>
        /// ボタンID
        /// </summary>
        public int ButtonID { get; private set; }

        public umw.Vector2D Position { get; private set; }

        /// <summary>
        /// CommandType
        /// </summary>
        public override CommandType CommandType { get { return CommandType.Unit_Button_Position; } }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="unitID"></param>
        /// <param name="buttonID"></param>
        /// <param name="position"></param>
        /// <param name="isAppend"></param>
        public UnitButtonPositionCommand(IEnumerable<int> unitID, int buttonID, umw.Vector2D position, bool isAppend)
        {
            SetCommand_Unit_Button_Position(buttonID, unitID, position, isAppend);
        }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="memoryStream"></param>
        public UnitButtonPositionCommand(System.IO.MemoryStream memoryStream) : base(memoryStream) { }

        /// <summary>
        /// Both the value constructor and Deserialize use this, so both paths set the same four
        /// properties.
        /// </summary>
        private void SetCommand_Unit_Button_Position(int buttonID, IEnumerable<int> unitID, umw.Vector2D position, bool append)
        {
            ButtonID = buttonID;

            UnitID = unitID;

            Position = position;

            IsAppend = append;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <returns></returns>
        override public byte[] Serialize()
        {
            // The layout is one command-type byte, one IsAppend byte, ButtonID, the two position
            // components, the unit count, and four bytes per unit ID; three units add 4 + 12
            // bytes.
            var byteList = new List<byte>();

            byteList.Add((byte)CommandType);

            byteList.AddRange(BitConverter.GetBytes(IsAppend));

            byteList.AddRange(BitConverter.GetBytes(ButtonID));

            byteList.AddRange(BitConverter.GetBytes(Position.X));
            byteList.AddRange(BitConverter.GetBytes(Position.Y));

            byteList.AddRange(BitConverter.GetBytes(UnitID.Count()));
            byteList.AddRange(UnitID.SelectMany(BitConverter.GetBytes));

            return byteList.ToArray();
        }

        /// <summary>
        /// Reads isAppend, ButtonID, position and the ID list in the order Serialize writes them
        /// after the type byte.
        /// </summary>
        protected override void Deserialize(System.IO.MemoryStream memoryStream)
        {
            bool isAppend = memoryStream.ReadBoolean();

            var buttonID = memoryStream.ReadInt32();

            umw.Vector2D position = memoryStream.ReadVector2D();

            IEnumerable<int> id = memoryStream.ReadIDs();

            SetCommand_Unit_Button_Position(buttonID, id, position, isAppend);

        }

        /// <summary>
        /// Execute Command
        /// </summary>
        /// <param name="world"></param>
        public override void Execution(World world)
        {
            // The allowed area is a square from 0 to 32 times Map_.Count on each axis; with a
            // Map_.Count of 64 it spans 0 to 2048.
            RectF area = new RectF(0, 0, 32f * world.Map_.Count, 32f * world.Map_.Count);
            // Each coordinate is clamped into the area, so a target of (-10, 3000) on that 2048
            // square becomes (0, 2048) before the button runs.
            umw.Vector2D position = new umw.Vector2D(Position.X < area.X ? area.X : area.X + area.Width < Position.X ? area.X + area.Width : Position.X,
                                                                Position.Y < area.Y ? area.Y : area.Y + area.Height < Position.Y ? area.Y + area.Height : Position.Y);

            var param = UserUnitButtonParameter.GetButtonParameterWithUniqueID(ButtonID);
            var args = new NetworkUnitButtonCommandArgs(UnitID, null, null, position, null);
            NetworkCommandExecutor.ExecButton(param, args, world, IsAppend);
        }

    }
}
