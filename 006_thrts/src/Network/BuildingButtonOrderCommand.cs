/*
 * A network command that presses one building button for a set of buildings. It either takes its
 * values through the constructor or reads them from a stream, serializes them into a fixed byte
 * layout, and on execution looks up the button by its unique ID and runs it for the listed
 * buildings.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using thrts.Extention;
using thrts.Game;
using umw;

namespace thrts.Network
{
	/// <summary>
	/// 建築物ボタンの指示
	/// </summary>
	class BuildingButtonOrderCommand : BuildingCommandBase
	{
		#region プロパティ
	
		public int ButtonID
		{
			get;
			private set;
		}

		public bool IsPressButtonByFive
		{
			get;
			private set;
		}

		public bool IsDistributeButtonQueue
		{
			get;
			private set;
		}

		#endregion
		#region メソッド

		public override CommandType CommandType
		{
			get
			{
				return CommandType.Building_Button_Order;
			}
		}

		public BuildingButtonOrderCommand(IEnumerable<int> buildingID, bool isPressButtonByFive, bool isDistributeButtonQueue, int buttonID)
		{
			SetCommand_Building_Button_Order(buildingID, isPressButtonByFive, isDistributeButtonQueue, buttonID);
		}

		public BuildingButtonOrderCommand(MemoryStream memoryStream)
			: base(memoryStream)
		{
		}

		/// <summary>
		/// 建築物ボタン指示コマンドセット
		/// </summary>
		/// <param name="buttonID"></param>
		private void SetCommand_Building_Button_Order(IEnumerable<int> buildingID, bool isPressButtonByFive, bool isDistributeButtonQueue, int buttonID)
		{
			BuildingID = buildingID;
			IsPressButtonByFive = isPressButtonByFive;
			IsDistributeButtonQueue = isDistributeButtonQueue;
			ButtonID = buttonID;
		}

		/// <summary>
		/// シリアライズ用
		/// </summary>
		public override byte[] Serialize()
		{
			var r = new List<byte>();

			// Layout: 1 type byte, 2 flag bytes, 4-byte ButtonID, 4-byte count, then 4 bytes per
			// building. Three buildings give 1+1+1+4+4+12 = 23 bytes.
			r.Add((byte)CommandType); // 1byte
			r.Add((byte)(IsPressButtonByFive ? 1 : 0)); // 1byte
			r.Add((byte)(IsDistributeButtonQueue ? 1 : 0)); // 1byte
			// BitConverter writes in the machine's byte order.
			r.AddRange(System.BitConverter.GetBytes(ButtonID)); // 4byte
			// BuildingID is enumerated twice here, so the sequence must yield the same elements
			// both times.
			r.AddRange(System.BitConverter.GetBytes(BuildingID.Count())); // 4byte
			r.AddRange(BuildingID.SelectMany(x => System.BitConverter.GetBytes(x))); // 4byte * 建物の数

			return r.ToArray();
		}

		/// <summary>
		/// デシリアライズ用
		/// </summary>
		/// <param name="memoryStream">デシリアライズしたいデータを詰めたメモリストリーム</param>
		protected override void Deserialize(MemoryStream memoryStream)
		{
			// Reading starts at the first flag byte, so the command-type byte must already be
			// consumed. Fields are read in the same order that Serialize writes them.
			var isPressButtonByFive = memoryStream.ReadBoolean();
			var isDistributeButtonQueue = memoryStream.ReadBoolean();
			var buttonID = memoryStream.ReadInt32();
			var buildingID = memoryStream.ReadIDs();

			SetCommand_Building_Button_Order(buildingID, isPressButtonByFive, isDistributeButtonQueue, buttonID);
		}

		/// <summary>
		/// コマンドの実行処理を行います
		/// </summary>
		/// <param name='world'>コマンド実行先のゲームワールド</param>
		public override void Execution(World world)
		{
			// The ID is resolved to its button parameter, which then runs for every listed
			// building with the IsAppend setting.
			var buttonParameter = UserBuildingButtonParameter.GetButtonParameterWithUniqueID(ButtonID);

			NetworkCommandExecutor.ExecButton(buttonParameter, new NetworkBuildingButtonCommandArgs(BuildingID), world, IsAppend);
		}

		#endregion

	}

}
