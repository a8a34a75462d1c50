/*
 * Network command that asks a set of buildings to start construction through a building button,
 * carrying a faction ID and an integer point. It converts itself to bytes, rebuilds itself from a
 * stream and runs the button on execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace thrts.Network
{
    using thrts.Game;
    using thrts.Extention;
    
    internal class BuildingStartBuildingCommand : BuildingCommandBase
    {
        public byte FactionID { get; private set; }
        public int ButtonID { get; private set; }
        public Point2D Point { get; private set; }

        public override CommandType CommandType
        {
            get { return CommandType.Building_StartBuilding; }
        }

        public BuildingStartBuildingCommand(byte factionID, IEnumerable<int> buildingID, int buttonID, Point2D point, bool isAppend)
        {
            this.SetCommand_Building_StartBuilding(buildingID, buttonID, factionID, point, isAppend);
        }
        public BuildingStartBuildingCommand(MemoryStream memoryStream) : base(memoryStream) { }

        private void SetCommand_Building_StartBuilding(IEnumerable<int> buildingID, int buttonID, byte factionID, Point2D point, bool append)
        {
            this.BuildingID = buildingID;
            this.ButtonID = buttonID;
            this.FactionID = factionID;
            this.Point = point;
            this.IsAppend = append;
        }

        /// <summary>
        /// Writes, in order: the command type byte, IsAppend as one byte, FactionID as a raw byte,
        /// ButtonID, Point X and Y, the ID count, then each ID. Deserialize reads them back in this
        /// order.
        /// </summary>
        public override byte[] Serialize()
        {
            var list = new List<byte>();
            list.Add((byte)CommandType);
            list.AddRange(BitConverter.GetBytes(IsAppend));
            list.Add(FactionID);
            list.AddRange(BitConverter.GetBytes(ButtonID));
            list.AddRange(BitConverter.GetBytes(Point.X));
            list.AddRange(BitConverter.GetBytes(Point.Y));
            list.AddRange(BitConverter.GetBytes(this.BuildingID.Count()));
            list.AddRange(BuildingID.SelectMany(x => BitConverter.GetBytes(x)));

            return list.ToArray();
        }

        protected override void Deserialize(System.IO.MemoryStream memoryStream)
        {
            bool append = memoryStream.ReadBoolean();
            // ReadByte returns an int that is -1 at the end of the stream, and the cast turns that
            // into 255.
            byte factionID = (byte)memoryStream.ReadByte();
            int buttonID = memoryStream.ReadInt32();
            // C# evaluates arguments left to right, so X is read before Y, matching the write
            // order. Both are read as 4-byte ints.
            Point2D point = new Point2D(memoryStream.ReadInt32(), memoryStream.ReadInt32());
            IEnumerable<int> buildingID = memoryStream.ReadIDs();

            this.SetCommand_Building_StartBuilding(buildingID, buttonID, factionID, point, append);
        }

        /// <summary>
        /// Nothing is clamped here; the faction ID and point go straight into the button arguments.
        /// </summary>
        public override void Execution(World world)
        {
            var buttonParameter = UserBuildingButtonParameter.GetButtonParameterWithUniqueID(this.ButtonID);
            NetworkCommandExecutor.ExecButton(buttonParameter, new NetworkBuildingButtonCommandArgs(this.BuildingID, factionID: this.FactionID, point: this.Point), world, this.IsAppend);
        }

    }
}
