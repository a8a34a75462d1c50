/*
 * Carries the settings needed to start a match: map, random seed, cheat flag, mission difficulty,
 * and one PlayerInformation per slot. Serialize writes these to a BufferExporter, and Deserialize
 * reads them back in exactly the same field order, so the two must change together. Deserialize
 * reads this block directly after the mission name. ToString produces a readable summary for
 * logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using umw;
using umw.Extention;

namespace thrts.Game
{
	internal class InitializeParameter
	{
		public string MapString = String.Empty;
		public bool IsMapExternal;
		/// <summary>
		/// Picked at construction; Random.Next excludes the upper bound, so Int32.MaxValue never
		/// occurs. Deserialize overwrites it.
		/// </summary>
		public int RandSeed = new Random().Next( Int32.MinValue, Int32.MaxValue );
		public bool EnableCheat;
		public List<PlayerInformation> Players = new List<PlayerInformation>();
		public int MissionDifficulty;

		// 初期化用のプレイヤーデータ
		public class PlayerInformation
		{
			public bool IsEnable;
			public bool IsObserver;
			public bool IsCom;
			public bool ReadyToSelectFactions;
			public bool IsLocked;
			public bool IsRandomFaction;

			/// <summary>
			/// -1 marks the user ID, player index and team as unassigned.
			/// </summary>
			public int UserID = -1;
			public string Name = string.Empty;
			public int PlayerIndex = -1;
			public int Team = -1;
			public string Faction = string.Empty;
			public COMDifficulty COMDifficulty = COMDifficulty.聡い;
			public string TwitterID = "";
			public string TwitterName = "";
			public string TwitterImageURL = "";
			public string Rank = "";
			public string[] ExternalMapKeys = new string[ 0 ];

			/// <summary>
			/// Three bomb slots; Reset and both serializers cover exactly indices 0 to 2.
			/// </summary>
			public string[] Bomb = new string[ 3 ];
			public bool[] IsRandomBomb = new bool[ 3 ];

			/// <summary>COM に割り当てるユーザーID (人間のIDと重ならない小さな番号)</summary>
			public static readonly int[] comIDs = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };

			public PlayerInformation()
			{
				this.Reset();
			}

			/// <summary>
			/// Keeps the existing Bomb and IsRandomBomb arrays and overwrites their elements, but
			/// replaces ExternalMapKeys with a new empty array.
			/// </summary>
			public void Reset()
			{
				this.IsEnable = false;
				this.IsObserver = false;
				this.IsCom = false;
				this.ReadyToSelectFactions = false;
				this.IsLocked = false;

				this.UserID = -1;
				this.Name = string.Empty;
				this.PlayerIndex = -1;
				this.Team = -1;
				this.Faction = string.Empty;
				this.IsRandomFaction = false;
				this.COMDifficulty = COMDifficulty.聡い;
				this.TwitterID = string.Empty;
				this.TwitterName = string.Empty;
				this.TwitterImageURL = string.Empty;
				this.Rank = string.Empty;
				this.ExternalMapKeys = new string[ 0 ];

				this.Bomb[ 0 ] = String.Empty;
				this.IsRandomBomb[ 0 ] = false;
				this.Bomb[ 1 ] = String.Empty;
				this.IsRandomBomb[ 1 ] = false;
				this.Bomb[ 2 ] = String.Empty;
				this.IsRandomBomb[ 2 ] = false;
			}
		}

		//==========================================================
		// シリアライズ／デシリアライズ
		//==========================================================
		public byte[] Serialize(BufferExporter exporter = null)
		{
			// With a caller-supplied exporter, the fields are exported after whatever it already
			// holds.
			if (exporter == null)
			{
				exporter = new BufferExporter();
			}

			exporter.Export(RandSeed);
			exporter.Export(MapString);
			exporter.Export(IsMapExternal);
			exporter.Export(EnableCheat);
			exporter.Export(MissionDifficulty);

			// The player count comes first so Deserialize knows how many entries follow.
			exporter.Export(Players.Count);
			foreach (var player in Players)
			{
				exporter.Export(player.IsEnable);
				exporter.Export(player.IsObserver);
				exporter.Export(player.IsCom);
				exporter.Export(player.IsLocked);
				exporter.Export(player.ReadyToSelectFactions);
				exporter.Export(player.UserID);

				// Literal label strings precede the name and the three profile fields; Deserialize
				// reads and discards them.
				exporter.Export("PlayerName");
				exporter.Export(player.Name);
				exporter.Export(player.Faction);
				exporter.Export(player.IsRandomFaction);
				exporter.Export(player.Team);
				exporter.Export(player.Bomb[0]);
				exporter.Export(player.IsRandomBomb[0]);
				exporter.Export(player.Bomb[1]);
				exporter.Export(player.IsRandomBomb[1]);
				exporter.Export(player.Bomb[2]);
				exporter.Export(player.IsRandomBomb[2]);
				exporter.Export((int)player.COMDifficulty);
				exporter.Export("TwitterID");
				exporter.Export(player.TwitterID);
				exporter.Export("TwitterName");
				exporter.Export(player.TwitterName);
				exporter.Export("TwitterImageURL");
				exporter.Export(player.TwitterImageURL);
				exporter.Export(player.Rank);
				// Length prefix for the variable-size key list.
				exporter.Export(player.ExternalMapKeys.Length);
				foreach (var mapKey in player.ExternalMapKeys)
				{
					exporter.Export(mapKey);
				}
			}

			return exporter.GetBuffer();
		}

		public void Deserialize(BufferImporter importer)
		{
			// Must mirror Serialize field by field; one read out of step shifts every later field.
			RandSeed = importer.ImportAsInt();
			MapString = importer.ImportAsString();
			IsMapExternal = importer.ImportAsBool();
			EnableCheat = importer.ImportAsBool();
			MissionDifficulty = importer.ImportAsInt();

			int length = importer.ImportAsInt();
			// Replaces any existing players with new instances built from the buffer.
			Players.Clear();
			for (int i = 0; i < length; ++i)
			{
				var player = new PlayerInformation();
				player.IsEnable = importer.ImportAsBool();
				player.IsObserver = importer.ImportAsBool();
				player.IsCom = importer.ImportAsBool();
				player.IsLocked = importer.ImportAsBool();
				player.ReadyToSelectFactions = importer.ImportAsBool();
				player.UserID = importer.ImportAsInt();

				importer.ImportAsString();
				player.Name = importer.ImportAsString();
				player.Faction = importer.ImportAsString();
				player.IsRandomFaction = importer.ImportAsBool();
				player.Team = importer.ImportAsInt();
				player.Bomb[0] = importer.ImportAsString();
				player.IsRandomBomb[0] = importer.ImportAsBool();
				player.Bomb[1] = importer.ImportAsString();
				player.IsRandomBomb[1] = importer.ImportAsBool();
				player.Bomb[2] = importer.ImportAsString();
				player.IsRandomBomb[2] = importer.ImportAsBool();
				// The int is cast without a range check, so an unknown value becomes an undefined
				// COMDifficulty.
				player.COMDifficulty = (COMDifficulty)importer.ImportAsInt();
				importer.ImportAsString();
				player.TwitterID = importer.ImportAsString();
				importer.ImportAsString();
				player.TwitterName = importer.ImportAsString();
				importer.ImportAsString();
				player.TwitterImageURL = importer.ImportAsString();
				player.Rank = importer.ImportAsString();
				var mapKeyLength = importer.ImportAsInt();
				// Sized from the stored count; a count of 0 gives an empty array.
				player.ExternalMapKeys = new string[mapKeyLength];
				for (int j = 0; j < mapKeyLength; ++j)
				{
					player.ExternalMapKeys[j] = importer.ImportAsString();
				}
				Players.Add(player);
			}
		}

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();

			// Rows are separated by CRLF; each player row lists six fields, then every external
			// map key followed by a comma. Team, bombs, difficulty and rank are not shown.
			sb.Append( string.Format( "Map : {0}\r\n", this.MapString.ToString() ) );
			sb.Append( string.Format( "IsMapExternal : {0}\r\n", this.IsMapExternal.ToString() ) );
			sb.Append( string.Format( "Cheat : {0}\r\n", this.EnableCheat ) );
			sb.Append( string.Format( "Seed : {0}\r\n", this.RandSeed ) );

			sb.Append( "Enabled, Name, Faction, COM, Observer,ReadyF\r\n" );

			foreach( var player in this.Players )
			{
				sb.Append( string.Format( "{0}, {1}, {2}, {3}, {4}, {5}, ",
					player.IsEnable, player.Name, player.Faction, player.IsCom,
					player.IsObserver,player.ReadyToSelectFactions) );
				foreach( var mapKey in player.ExternalMapKeys )
				{
					sb.Append( mapKey + "," );
				}
				sb.Append("\r\n");
			}

			return sb.ToString();
		}
	}
}
