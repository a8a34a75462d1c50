/*
 * A network command that presses one faction's bomb button. It serializes to four bytes: the
 * command type, faction ID, bomb index and append flag. The MemoryStream constructor rebuilds the
 * command through the base class. Execution checks both indexes, builds BombButtonArguments from
 * the faction's unique unit, and fires the bomb only when CanBombExecute allows it.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using thrts.Extention;
using thrts.Game;

using umw;

namespace thrts.Network
{
	// 爆弾ボタン命令 / Bomb Button Command
	internal class BombButtonCommand : NetworkCommandBase
	{
		public override CommandType CommandType
		{
			get { return CommandType.BombButton; }
		}

		public byte FactionID { get; private set; }
		public byte BombButtonIndex { get; private set; }
		public bool IsAppend { get; private set; }

		public BombButtonCommand( byte factionID, byte bombButtonIndex, bool isAppend )
		{
			this.SetCommand_BombButton( factionID, bombButtonIndex, isAppend );
		}

		public BombButtonCommand( MemoryStream memoryStream )
			: base( memoryStream )
		{}

		private void SetCommand_BombButton( byte factionID, byte bombButtonIndex, bool isAppend )
		{
			this.FactionID = factionID;
			this.BombButtonIndex = bombButtonIndex;
			this.IsAppend = isAppend;
		}

		public override byte[] Serialize()
		{
			// BitConverter.GetBytes on a bool yields a single byte, 1 or 0.
			return new[]
			{
				(byte) this.CommandType,
				this.FactionID,
				this.BombButtonIndex,
				BitConverter.GetBytes( this.IsAppend )[ 0 ]
			};
		}

		protected override void Deserialize( MemoryStream memoryStream )
		{
			// Reads the fields in Serialize's order, without the leading type byte.
			byte factionID = (byte)memoryStream.ReadByte();
			byte bombButtonIndex = (byte)memoryStream.ReadByte();
			bool isAppend = memoryStream.ReadBoolean();

			this.SetCommand_BombButton( factionID, bombButtonIndex, isAppend );
		}

		public override void Execution( thrts.Game.World world )
		{
			// Out-of-range faction or bomb indexes are dropped silently instead of throwing.
			if( this.FactionID >= world.Factions_.Length || this.BombButtonIndex >= world.Factions_[ this.FactionID ].Bombs.Count() )
			{
				return;
			}

			// Takes the faction's first unique-unit kind ID and the first unit of that kind, or
			// null when there is none.
			var uniqueisDead = world.UnitManager_.GetKindIDofUniqueUnitWithFactionID( this.FactionID ).Take(1).SelectMany( i => world.UnitManager_.GetUnitsWithFactionIDAndKindID( FactionID, i ) ).FirstOrDefault();
			var executableInfo = (ExecutableInfo)null;
			var bomb = world.Factions_[ this.FactionID ].Bombs[ this.BombButtonIndex ];
			// The third argument is true when such a unit was found or when the faction has any
			// unique-unit kind at all.
			var param = new BombButtonArguments( uniqueisDead, world.UnitManager_.GetParameterNameofUniqueUnitWithFactionID( this.FactionID ).FirstOrDefault(), uniqueisDead != null || world.UnitManager_.GetKindIDofUniqueUnitWithFactionID( this.FactionID ).Any() );

			// A null result from CanBombExecute counts as not executable.
			if(
				( executableInfo = bomb.Parameter.ButtonParameter.CanBombExecute( world.Factions[ this.FactionID ], param ) ) != null &&
				executableInfo.CanExecute )
			{
				bomb.Button.Parameter.BombButtonEvent( bomb, param, this.IsAppend );
			}
		}
	}
}
