/*
 * Network command telling a set of units to use a button on a target given by a row ID. The
 * command is built either from values or from a MemoryStream via the base constructor. Serialize
 * writes a 1-byte command type, IsAppend, ButtonID as Int32, the RowID as Int64, the unit count as
 * Int32, then each unit ID as Int32. BitConverter produces these in the machine's byte order.
 * Deserialize reads the fields that follow the type byte in the same order. Execution resolves the
 * button by its unique ID and runs it for the units.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using thrts.Extention;

namespace thrts.Network
{
	internal class UnitButtonObjectCommand : UnitCommandBase
	{
		public int ButtonID { get; private set; }
		public RowTargetID RowTargetID { get; private set; }

		public override CommandType CommandType
		{
			get { return CommandType.Unit_Button_Object; }
		}

		public UnitButtonObjectCommand( IEnumerable<int> unitID, int buttonID, long rowTargetID, bool isAppend )
		{
			SetCommand_Unit_Button_Object( buttonID, unitID, rowTargetID, isAppend );
		}

		public UnitButtonObjectCommand( System.IO.MemoryStream memoryStream )
			: base( memoryStream )
		{
		}

		private void SetCommand_Unit_Button_Object( int buttonID, IEnumerable<int> unitID, long rowTtargetID, bool isAppend )
		{
			IsAppend = isAppend;
			ButtonID = buttonID;
			RowTargetID = new RowTargetID( rowTtargetID );
			UnitID = unitID;
		}

		public override byte[] Serialize()
		{
			List<byte> lt = new List<byte>();
			lt.Add( (byte)CommandType );
			lt.AddRange( BitConverter.GetBytes( IsAppend ) );
			lt.AddRange( BitConverter.GetBytes( ButtonID ) );
			lt.AddRange( BitConverter.GetBytes( RowTargetID.RowID ) );
			// UnitID is enumerated twice, once for the count and once for the IDs, so both passes
			// must yield the same sequence.
			lt.AddRange( BitConverter.GetBytes( UnitID.Count() ) );
			lt.AddRange( UnitID.SelectMany( x => BitConverter.GetBytes( x ) ) );

			return lt.ToArray();
		}

		/// <summary>
		/// The order of reads must match Serialize exactly; reordering either side breaks decoding
		/// of every field after the change.
		/// </summary>
		protected override void Deserialize( MemoryStream memoryStream )
		{
			var isAppend = memoryStream.ReadBoolean();
			var buttonID = memoryStream.ReadInt32();
			var rowTargetID = memoryStream.ReadInt64();

			var unitIDs = memoryStream.ReadIDs();

			SetCommand_Unit_Button_Object( buttonID, unitIDs, rowTargetID, isAppend );
		}

		public override void Execution( Game.World world )
		{
			var b = Game.UserUnitButtonParameter.GetButtonParameterWithUniqueID( this.ButtonID );
			// Only the unit IDs and row target are set; the three other arguments are passed as
			// null for this command kind.
			var exec = new NetworkUnitButtonCommandArgs( UnitID, null, null, null, this.RowTargetID );
			NetworkCommandExecutor.ExecButton( b, exec, world, this.IsAppend );
		}
	}
}
