/*
 * Network command that presses a unit command button for a set of units. It writes the append
 * flag, the button ID and the unit IDs, and Deserialize reads them back in the same order. On
 * Execution it looks the button up by its unique ID and passes it, the unit IDs and the append
 * flag to NetworkCommandExecutor.ExecButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using thrts.Extention;

namespace thrts.Network
{
    class UnitButtonCommand:UnitCommandBase
    {
        public int ButtonID { get; private set; }

        public UnitButtonCommand(IEnumerable<int> unitID, int buttonID, bool isAppend)
        {
            SetCommand_Unit_Button(buttonID, unitID, isAppend);
        }
        public UnitButtonCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }
        public override CommandType CommandType
        {
            get
            {
                return CommandType.Unit_Button;
            }
        }

        private void SetCommand_Unit_Button(int buttonId, IEnumerable<int> unitID, bool append)
        {
            this.ButtonID = buttonId;
            this.UnitID = unitID;
            this.IsAppend = append;
        }
        /// <summary>
        /// Here IsAppend comes before the button ID, one byte and then four. Deserialize must read
        /// in exactly this order, or every later field shifts.
        /// </summary>
        public override byte[] Serialize()
        {
            List<byte> bs = new List<byte>();
            bs.Add((byte)this.CommandType);
            bs.AddRange(BitConverter.GetBytes(this.IsAppend));
            bs.AddRange(BitConverter.GetBytes(this.ButtonID));
            bs.AddRange(BitConverter.GetBytes(this.UnitID.Count()));
            bs.AddRange(this.UnitID.SelectMany(i => BitConverter.GetBytes(i)));

            return bs.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            bool isAppend = memoryStream.ReadBoolean(0);
            int buttonId = memoryStream.ReadInt32(0);
            IEnumerable<int> unitID = memoryStream.ReadIDs(0);

            SetCommand_Unit_Button(buttonId, unitID, isAppend);
        }
        public override void Execution(Game.World world)
        {
            // ButtonID serves as the button's unique ID, which is the key for this lookup.
            Game.UserUnitButtonParameter buttonData = Game.UserUnitButtonParameter.GetButtonParameterWithUniqueID(this.ButtonID);
            NetworkCommandExecutor.ExecButton(buttonData, new NetworkUnitButtonCommandArgs(this.UnitID), world, IsAppend);
        }
    }
}
