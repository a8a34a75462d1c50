/*
 * Network command that carries only a list of unit IDs; executing it passes them to the unit
 * manager's ReleaseAllUnit. On the wire it is the command-type byte, a four-byte count and four
 * bytes per ID, and Deserialize reads the list back with ReadIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using thrts.Extention;

namespace thrts.Network
{
    class UnitStayCanselAllCommand:UnitCommandBase
    {
        public UnitStayCanselAllCommand(IEnumerable<int> unitID)
        {
            this.SetCommand_Unit_StayCanselAll(unitID);
        }
        public UnitStayCanselAllCommand(MemoryStream memoryStream):base(memoryStream)
        {
        }
        public override CommandType CommandType
        {
            get
            {
                return CommandType.Unit_StayCanselAll;
            }
        }

        private void SetCommand_Unit_StayCanselAll(IEnumerable<int> unitID)
        {
            this.UnitID = unitID;
        }
        /// <summary>
        /// UnitID is enumerated twice, once for Count and once for the bytes, so its contents must
        /// not change between the two.
        /// </summary>
        public override byte[] Serialize()
        {
            List<byte> bs = new List<byte>();
            bs.Add((byte)this.CommandType);
            bs.AddRange(BitConverter.GetBytes(this.UnitID.Count()));
            bs.AddRange(this.UnitID.SelectMany(i => BitConverter.GetBytes(i)));

            return bs.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            IEnumerable<int> unitID = memoryStream.ReadIDs(0);

            SetCommand_Unit_StayCanselAll(unitID);
        }
        public override void Execution(Game.World world)
        {
            world.UnitManager_.ReleaseAllUnit(UnitID);
        }
    }
}
