/*
 * Carries one button press on a set of buildings from the issuing player to the others. The
 * issuing side builds it from arguments and calls Serialize. The receiving side rebuilds it from a
 * stream through Deserialize, and Execution then runs the button on the local World. The byte
 * layout written by Serialize and the one read by Deserialize must match field for field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using thrts.Extention;
using thrts.Game;

namespace thrts.Network
{
    // 建物のボタン処理
    internal class BuildingButtonObjectCommand : BuildingCommandBase
    {
        public int ButtonID { get; private set; }
        public RowTargetID RowTargetID { get; private set; }

        public override CommandType CommandType
        {
            get { return CommandType.Building_Button_Object; }
        }

        public BuildingButtonObjectCommand(IEnumerable<int> buildingID, int buttonID, long rowTargetID, bool isAppend)
        {
            IsAppend = isAppend;
            ButtonID = buttonID;
            RowTargetID = new RowTargetID(rowTargetID);
            BuildingID = buildingID;
        }
        public BuildingButtonObjectCommand(MemoryStream memoryStream)
            : base(memoryStream)
        {
        }

        /// <summary>
        /// Makes the same assignments as the public constructor; Deserialize calls it so the
        /// decoded values go through the private setters.
        /// </summary>
        private void SetCommand_Building_Button_Object(int buttonID, IEnumerable<int> buildingID, long rowTargetID, bool isAppend)
        {
            IsAppend = isAppend;
            ButtonID = buttonID;
            RowTargetID = new RowTargetID(rowTargetID);
            BuildingID = buildingID;
        }

        /// <summary>
        /// Layout: one type byte, one byte for IsAppend, four for ButtonID, eight for the row ID, a
        /// four-byte count, then four bytes per building ID. Two buildings give 1+1+4+8+4+8 = 26
        /// bytes.
        /// </summary>
        public override byte[] Serialize()
        {
            var data = new List<byte>();
            data.Add((byte)CommandType);
            data.AddRange(BitConverter.GetBytes(IsAppend));
            data.AddRange(BitConverter.GetBytes(ButtonID));
            data.AddRange(BitConverter.GetBytes(RowTargetID.RowID));
            data.AddRange(BitConverter.GetBytes(BuildingID.Count())); // 可変長なので下に流れる者が必要
            data.AddRange(BuildingID.SelectMany(BitConverter.GetBytes));
            return data.ToArray();
        }

        /// <summary>
        /// Reading starts at IsAppend, so the stream must already be past the type byte that
        /// Serialize writes first. ReadIDs has to consume the count prefix and then the IDs, in
        /// that order.
        /// </summary>
        protected override void Deserialize(MemoryStream memoryStream)
        {
            var isAppend = memoryStream.ReadBoolean();
            var buttonID = memoryStream.ReadInt32();
            var rowTargetID = memoryStream.ReadInt64();
            var buildingID = memoryStream.ReadIDs();

            SetCommand_Building_Button_Object(buttonID, buildingID, rowTargetID, isAppend);
        }

        public override void Execution(World world)
        {
            var button = UserBuildingButtonParameter.GetButtonParameterWithUniqueID(ButtonID);
            // The button is found by its unique ID and run on this World with the building IDs and
            // the row target; the other three argument slots are null.
            NetworkCommandExecutor.ExecButton(button, new NetworkBuildingButtonCommandArgs(BuildingID, null, null, null, RowTargetID), world, IsAppend);
        }
    }
}
