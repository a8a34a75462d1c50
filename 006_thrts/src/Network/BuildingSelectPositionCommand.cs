/*
 * Network command that sets a target point for a group of buildings, clamped into the map. It
 * turns itself into bytes for sending, and it can be rebuilt from a MemoryStream, with Deserialize
 * reading the fields back. On Execution it hands the clamped point, the building IDs and the
 * append flag to the world's building manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using thrts.Extention;

namespace thrts.Network
{
    class BuildingSelectPositionCommand : BuildingCommandBase
    {
        public BuildingSelectPositionCommand(IEnumerable<int> buildingID, umw.Vector2D position, bool isAppend)
        {
            this.SetCommand_Building_SelectPosition(buildingID, position, isAppend);
        }
        public BuildingSelectPositionCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }
        public override CommandType CommandType
        {
            get
            {
                return CommandType.Building_SelectPosition;
            }
        }
        public umw.Vector2D Position { get; private set; }

        private void SetCommand_Building_SelectPosition(IEnumerable<int> buildingID, umw.Vector2D position, bool isAppend)
        {
            IsAppend = isAppend;
            Position = position;
            BuildingID = buildingID;
        }
        /// <summary>
        /// Layout: one command-type byte, Position.X, Position.Y, one byte for IsAppend, a
        /// four-byte ID count, then four bytes per ID. Deserialize reads the fields after the type
        /// byte in this same order, so the two must change together.
        /// </summary>
        public override byte[] Serialize()
        {
            List<byte> bs = new List<byte>();
            bs.Add((byte)this.CommandType);
            bs.AddRange(BitConverter.GetBytes(this.Position.X));
            bs.AddRange(BitConverter.GetBytes(this.Position.Y));
            bs.AddRange(BitConverter.GetBytes(this.IsAppend));
            bs.AddRange(BitConverter.GetBytes(this.BuildingID.Count()));
            bs.AddRange(this.BuildingID.SelectMany(i => BitConverter.GetBytes(i)));

            return bs.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            umw.Vector2D position = memoryStream.ReadVector2D(0);
            bool isAppend = memoryStream.ReadBoolean(0);
            IEnumerable<int> buildingID = memoryStream.ReadIDs(0);

            SetCommand_Building_SelectPosition(buildingID, position, isAppend);
        }
        /// <summary>
        /// 建物の目標地点を，マップ内に収めた座標に設定する
        /// </summary>
        /// <param name="world"></param>
        public override void Execution(Game.World world)
        {
            // The field is a square from the origin, 32 times Map_.Count on each side; with a
            // Map_.Count of 64 it spans 0 to 2048 on both axes.
            RectF field = new RectF(0, 0, 32f * world.Map_.Count, 32f * world.Map_.Count);

            // Each axis is clamped into the field separately, so with the 2048 field a point (-5,
            // 3000) becomes (0, 2048), and a point already inside is kept unchanged.
            Vector2D clampedPoint = new Vector2D(
                (Position.X < field.X) ? field.X : ((field.X + field.Width < Position.X) ? field.X + field.Width : Position.X),
                (Position.Y < field.Y) ? field.Y : ((field.Y + field.Height < Position.Y) ? field.Y + field.Height : Position.Y));

            world.BuildingManager_.SelectTarget(BuildingID, clampedPoint, IsAppend);
        }
    }
}
