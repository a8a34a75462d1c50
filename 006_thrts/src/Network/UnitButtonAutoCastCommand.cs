/*
 * Carries a network command that turns on auto-cast for one button, given by two ButtonPosition
 * values and a button ID, across a set of units. The first constructor fills the fields locally,
 * and the stream constructor passes the stream to the base class. Serialize and Deserialize must
 * keep the same field order. Execution resolves the IDs to existing units before registering the
 * auto-cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using thrts.Extention;
using thrts.Game;
namespace thrts.Network
{
    class UnitButtonAutoCastCommand : UnitCommandBase
    {
        public ButtonPosition ButtonPositionX { get; private set; }
        public ButtonPosition ButtonPositionY { get; private set; }
        public int ButtonID { get; private set; }

        public override CommandType CommandType
        {
            get { return CommandType.Unit_Button_AutoCast; }
        }

        /// <summary>
        /// Maps the byte value of each defined ButtonPosition back to the enum, so Deserialize can
        /// reject bytes that name no defined position.
        /// </summary>
        static Dictionary<byte, ButtonPosition> buttonPositionDictionary = ((ButtonPosition[])Enum.GetValues(typeof(ButtonPosition))).ToDictionary(pos => (byte)pos);

        public UnitButtonAutoCastCommand(IEnumerable<int> unitID, ButtonPosition buttonPositionX, ButtonPosition buttonPositionY, int buttonID, bool isAppend)
        {
            SetCommand_Unit_Button_AutoCast(isAppend, buttonPositionX, buttonPositionY, buttonID, unitID);
        }

        public UnitButtonAutoCastCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }

        private void SetCommand_Unit_Button_AutoCast(bool isAppend, ButtonPosition buttonPosX, ButtonPosition buttonPosY, int buttonID, IEnumerable<int> unitID)
        {
            IsAppend = isAppend;
            ButtonPositionX = buttonPosX;
            ButtonPositionY = buttonPosY;
            ButtonID = buttonID;
            UnitID = unitID;
        }

        public override byte[] Serialize()
        {
            // Layout: command type byte, one bool byte, X and Y bytes, a 4-byte button ID, a
            // 4-byte unit count, then 4 bytes per unit; two units give 1+1+1+1+4+4+8 = 20 bytes.
            List<byte> data = new List<byte>();
            data.Add((byte)CommandType);
            data.AddRange(BitConverter.GetBytes(IsAppend));
            data.Add((byte)ButtonPositionX);
            data.Add((byte)ButtonPositionY);
            data.AddRange(BitConverter.GetBytes(ButtonID));
            data.AddRange(BitConverter.GetBytes(UnitID.Count()));
            data.AddRange(UnitID.SelectMany(BitConverter.GetBytes));
            return data.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            // Reads in Serialize's order, starting after the command type byte. Every field is
            // read even when a position is invalid, so the stream stays aligned.
            bool isAppend = memoryStream.ReadBoolean();
            ButtonPosition pb1;
            ButtonPosition pb2;
            bool hasPosX = buttonPositionDictionary.TryGetValue((byte)memoryStream.ReadByte(), out pb1);
            bool hasPosY = buttonPositionDictionary.TryGetValue((byte)memoryStream.ReadByte(), out pb2);
            int buttonID = memoryStream.ReadInt32();
            IEnumerable<int> unitID = memoryStream.ReadIDs();
            // An unknown position byte keeps the command but empties its unit list, so Execution
            // passes no units.
            if (!hasPosX || !hasPosY)
            {
                unitID = Enumerable.Empty<int>();
            }
            SetCommand_Unit_Button_AutoCast(isAppend, pb1, pb2, buttonID, unitID);
        }

        public override void Execution(World world)
        {
            // IDs with no unit, null results and units that no longer exist are dropped before the
            // position pair and button ID are registered.
            NetworkCommandExecutor.RegisterAutoCastCore<IUnit>(
                UnitID.Select(world.UnitManager_.TryGetUnitWithUniqueID)
                    .ExceptNull()
                    .Where(u => u.Exists()),
                Tuple.Create(ButtonPositionX, ButtonPositionY),
                ButtonID
            );
        }
    }
}
