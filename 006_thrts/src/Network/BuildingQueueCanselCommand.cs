/*
 * Network command that cancels one entry in a building's production queue. It serializes to a type
 * byte followed by the building ID and the queue ID, and it deserializes them in that same order.
 * On execution it cancels that queue entry on each listed building that still exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using thrts.Extention;
using thrts.Game;

namespace thrts.Network
{
    /// <summary>
    /// Base class for building commands; the target IDs are a sequence so that one command can name
    /// several buildings.
    /// </summary>
    abstract class BuildingCommandBase : NetworkCommandBase
    {
        /// <summary>
        /// 対象の建物ID
        /// </summary>
        public IEnumerable<int> BuildingID { get; protected set; }
        public bool IsAppend { get; protected set; }

        public BuildingCommandBase()
            : base()
        { }

        public BuildingCommandBase(MemoryStream memoryStream) : base(memoryStream) { }
    }

    /// <summary>
    /// 建設キューの項目をキャンセル
    /// </summary>
    class BuildingQueueCanselCommand : BuildingCommandBase
    {
        /// <summary>
        /// Narrows the base sequence to a single ID; reading it uses Single, which throws unless
        /// the sequence holds exactly one element.
        /// </summary>
        public new int BuildingID
        {
            get { return base.BuildingID.Single(); }
            set { base.BuildingID = value.ToSequence(); }
        }

        public int QueueID { get; private set; }

        public override CommandType CommandType
        {
            get { return CommandType.Building_QueueCansel; }
        }

        public BuildingQueueCanselCommand(int buildingID, int queueID)
            : base()
        {
            SetCommand_Building_QueueCansel(buildingID, queueID);
        }

        public BuildingQueueCanselCommand(MemoryStream memoryStream) : base(memoryStream) { }

        private void SetCommand_Building_QueueCansel(int buildingID, int queueID)
        {
            this.BuildingID = buildingID;
            this.QueueID = queueID;
        }

        /// <summary>
        /// Nine bytes in all: 1 for the type and 4 for each of the two ints, in the machine's byte
        /// order as BitConverter writes them.
        /// </summary>
        public override byte[] Serialize()
        {
            List<byte> list = new List<byte>();
            //コマンドを列挙
            list.Add((byte)CommandType);
            list.AddRange(BitConverter.GetBytes(BuildingID));
            list.AddRange(BitConverter.GetBytes(QueueID));

            return list.ToArray();
        }

        protected override void Deserialize(MemoryStream memoryStream)
        {
            var bid = memoryStream.ReadInt32(0);
            var qid = memoryStream.ReadInt32(0);
            SetCommand_Building_QueueCansel(bid, qid);
        }

        /// <summary>
        /// IDs that match no building are dropped, so a building removed before the command runs is
        /// ignored.
        /// </summary>
        public override void Execution(World world)
        {
            //建物を取得
            //建物のリストに対して処理
            base.BuildingID
                .Select(id => world.BuildingManager_.TryGetBuildingWithUniqueID(id))
                .Where(a => a != null)
                .ForEach(a =>
            {
                //建物のキューを削除
                a.QueueCollection.Cancel(QueueID);
            });
        }
    }
}
