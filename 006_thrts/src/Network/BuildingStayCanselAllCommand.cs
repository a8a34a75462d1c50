/*
 * Command that makes every unit staying in the listed buildings leave them. Serialize writes the
 * building IDs, Deserialize reads them back into BuildingID, and Execution passes them to the
 * world's building manager.
 */
namespace thrts.Network {
	using System.Collections.Generic;
	using System.IO;
	using thrts.Game;
	using thrts.Extention;
	using System.Linq;
	using System;

	/// <summary>
	/// 駐屯している建物から出ていくコマンド
	/// </summary>
	class BuildingStayCanselAllCommand : BuildingCommandBase {
		/// <summary>コマンド見分けるヤツ</summary>
		public override CommandType CommandType { get { return CommandType.Building_StayCanselAll; } }

		/// <summary>コンストラクタ</summary>
		public BuildingStayCanselAllCommand( IEnumerable<int> buildingID ) {
			SetCommand_Building_StayCanselAll( buildingID );
		}

		/// <summary>コンストラクタ</summary>
		/// <param name="memoryStream"></param>
		public BuildingStayCanselAllCommand( MemoryStream memoryStream ) : base( memoryStream ) { }

		/// <summary>コマンド初期設定</summary>
		private void SetCommand_Building_StayCanselAll( IEnumerable<int> buildingID ) {
			this.BuildingID = buildingID;
		}

		/// <summary>被ってるシリアライズ</summary>
		/// <returns></returns>
		public override byte[] Serialize() {
			// The layout is one command-type byte, a 4-byte ID count, then 4 bytes per ID in
			// BitConverter's platform byte order. For example, two IDs give 1 + 4 + 8 = 13 bytes.
			List<byte> arrayData = new List<byte>();
			arrayData.Add( ( byte )CommandType );
			arrayData.AddRange( BitConverter.GetBytes( BuildingID.Count() ) );
			arrayData.AddRange( BuildingID.SelectMany( a => BitConverter.GetBytes( a ) ) );
			return arrayData.ToArray();
		}

		/// <summary>被ってるデシリアライズ</summary>
		/// <param name="memoryStream"></param>
		protected override void Deserialize( MemoryStream memoryStream ) {
			// Reads the ID list with ReadIDs and stores it through the same setter the other
			// constructor uses.
			var BDID = memoryStream.ReadIDs( 0 );
			this.SetCommand_Building_StayCanselAll( BDID );
		}

		/// <summary>実行</summary>
		/// <param name="world"></param>
		public override void Execution( World world ) {
			world.BuildingManager_.ReleaseAllUnit( BuildingID );
		}
	}
}
