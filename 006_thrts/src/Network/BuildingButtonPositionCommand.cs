/*
 * Network command that carries a building button press with a target position for a set of
 * buildings. It converts itself to bytes for sending and back again, and on execution clamps the
 * position to the map before running the button. Serialize and Deserialize must agree field by
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace thrts.Network
{
    using umw;
    using thrts.Game;
    using thrts.Extention;
    
    internal class BuildingButtonPositionCommand : BuildingCommandBase
    {
        public int ButtonID { get; private set; }
        public Vector2D Position { get; private set; }
        public override CommandType CommandType
        {
            get { return CommandType.Building_Button_Position; }
        }

        public BuildingButtonPositionCommand(IEnumerable<int> buildingID, int buttonID, Vector2D position, bool isAppend)
        {
            this.SetCommand_Building_Button_Position(buttonID, buildingID, position, isAppend);
        }

        public BuildingButtonPositionCommand(MemoryStream memoryStream) : base(memoryStream) { }

        #region シリアライズ

        private void SetCommand_Building_Button_Position(int buttonID, IEnumerable<int> buildingID, Vector2D position, bool isAppend)
        {
            this.IsAppend = isAppend;
            this.ButtonID = buttonID;
            this.Position = position;
            this.BuildingID = buildingID;
        }

        /// <summary>
        /// Writes, in order: the command type byte, IsAppend as one byte, ButtonID as 4 bytes,
        /// Position X and Y, the building ID count as 4 bytes, then each ID. BitConverter uses the
        /// machine's byte order.
        /// </summary>
        public override byte[] Serialize()
        {
            var list = new List<byte>();
            list.Add((byte)CommandType);
            list.AddRange(BitConverter.GetBytes(IsAppend));
            list.AddRange(BitConverter.GetBytes(ButtonID));
            list.AddRange(BitConverter.GetBytes(Position.X));
            list.AddRange(BitConverter.GetBytes(Position.Y));
            list.AddRange(BitConverter.GetBytes(BuildingID.Count()));
            list.AddRange(BuildingID.SelectMany(x => BitConverter.GetBytes(x)));

            return list.ToArray();
        }

        /// <summary>
        /// Reads the fields that follow the command type in the same order Serialize writes them;
        /// reordering either side breaks the other.
        /// </summary>
        protected override void Deserialize(System.IO.MemoryStream memoryStream)
        {
            bool append = memoryStream.ReadBoolean();
            int buttonID = memoryStream.ReadInt32();
            Vector2D position = memoryStream.ReadVector2D();
            IEnumerable<int> buildingID = memoryStream.ReadIDs();

            this.SetCommand_Building_Button_Position(buttonID, buildingID, position, append); ;
        }

        #endregion

        /// <summary>
        /// Clamps each coordinate to the range 0 to 32 times the map count. With a count of 64 the
        /// limit is 2048, so X = -10 becomes 0, X = 3000 becomes 2048, and values inside the range
        /// pass through unchanged. The button is then looked up by its unique ID and run for the
        /// stored buildings.
        /// </summary>
        public override void Execution(World world)
        {
            //  マップの左上が 0,0 、右下が MAX * 32, MAX * 32 になる端の座標
            var start = new RectF(0, 0, 32.0f * world.Map_.Count, 32.0f * world.Map_.Count);

            //  指定された座標をマップ内に収める
            var pos = new Vector2D(this.Position.X < start.X ? start.X : start.X + start.Width  < this.Position.X ? start.X + start.Width  : this.Position.X,
                                   this.Position.Y < start.Y ? start.Y : start.Y + start.Height < this.Position.Y ? start.Y + start.Height : this.Position.Y);

            var buttonParameter = UserBuildingButtonParameter.GetButtonParameterWithUniqueID(this.ButtonID);
            NetworkCommandExecutor.ExecButton(buttonParameter, new NetworkBuildingButtonCommandArgs(this.BuildingID, position: pos), world, this.IsAppend);
        }
    }
}
