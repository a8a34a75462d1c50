/*
 * A network command for placing a flare. It is sent as the type byte, an int flare ID and the
 * position's X and Y. Execution shows the flare only when the ID is a valid faction index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using thrts.Extention;

using umw;

namespace thrts.Network
{
	using umw;
	internal class FlareCommand : NetworkCommandBase
	{
		public override CommandType CommandType
		{
			get { return CommandType.Flare; }
		}

		public int FlareID { get; private set; }
		public Vector2D Position { get; private set; }

		public FlareCommand( int flareID, Vector2D position )
		{
			this.SetCommand_Flare( flareID, position  );
		}

		public FlareCommand( MemoryStream memoryStream )
			: base( memoryStream )
		{
		}

		private void SetCommand_Flare( int flareIndex, Vector2D position )
		{
			this.FlareID = flareIndex;
			this.Position = position;
		}

		public override byte[] Serialize()
		{
			// Layout: type byte at offset 0, FlareID at 1, X at 5, Y at 9.
			byte[] result = new byte[ 1 + 4 + 4 + 4 ];

			result[ 0 ] = (byte) this.CommandType;
			BitConverter.GetBytes( this.FlareID ).CopyTo( result, 1 );
			BitConverter.GetBytes( this.Position.X ).CopyTo( result, 1 + 4 );
			BitConverter.GetBytes( this.Position.Y ).CopyTo( result, 1 + 4 + 4 );

			return result;
		}

		protected override void Deserialize( MemoryStream memoryStream )
		{
			int flareIndex = memoryStream.ReadInt32();
			Vector2D position = memoryStream.ReadVector2D();

			this.SetCommand_Flare( flareIndex, position );
		}

		public override void Execution( thrts.Game.World world )
		{
			// Negative IDs and IDs at or beyond the faction count are ignored.
			if( this.FlareID >= 0 && this.FlareID < world.Factions_.Length )
			{
				thrts.Game.PointMessage.Flare( this.Position.ToModFormat(), this.FlareID, world );
			}
		}
	}
}
