/*
 * Holds the settings a match starts from: the map, the random seed, the cheat flag, the mission
 * difficulty and one record per player slot. It converts them to and from a byte buffer. Serialize
 * and Deserialize must write and read the same fields, with the same types, in the same order. A
 * field added to one must be added to the other at the matching position. The player count comes
 * before the players, and each player's external map keys carry their own count. ToString gives a
 * readable summary.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;


namespace thrts.Game
{

	
	class InitializeParamater
	{

		/// <summary>
		/// Holds the settings of one player slot. Reset puts every field back to the same defaults
		/// the field initializers give.
		/// </summary>
		public class PlayerInformation
		{
			public bool IsEnable = false;
			public bool IsObserver = false;
			public bool IsCom = false;
			public bool ReadyToSelectFactions = false;
			public bool IsLocked = false;
			
			public PlayerInformation()
			{
				// Field initializers run before this body, so the Bomb and IsRandomBomb arrays
				// already exist when Reset writes into them.
				this.Reset();
			}

			public void Reset()
			{
				this.IsEnable = false;
				this.IsObserver = false;
				this.IsCom = false;
				this.ReadyToSelectFactions = false;
				this.IsLocked = false;
				this.UserID = -1;
				this.Name = String.Empty;
				this.PlayerIndex = -1;
				this.Team = -1;
				this.Faction = String.Empty;
				this.IsRandomFaction = false;
				this.COMDifficulty = COMDifficulty.Normal;
				this.TwitterID = String.Empty;
				this.TwitterName = String.Empty;
				this.TwitterImageURL = String.Empty;
				this.Rank = String.Empty;
				// A new empty array replaces the keys, so the old array is not cleared in place.
				this.ExternalMapKeys = new string[] { };
				// Exactly three bomb slots are cleared, matching the fixed length of the Bomb and
				// IsRandomBomb arrays.
				this.Bomb[0] = String.Empty;
				this.IsRandomBomb[0] = false;
				this.Bomb[1] = String.Empty;
				this.IsRandomBomb[1] = false;
				this.Bomb[2] = String.Empty;
				this.IsRandomBomb[2] = false;
			}

			public int UserID = -1;
			public string Name = String.Empty;
			public int PlayerIndex = -1;
			public int Team = -1;
			public string Faction = String.Empty;
			public bool IsRandomFaction = false;
			public COMDifficulty COMDifficulty = COMDifficulty.Normal;
			public string TwitterID = "";
			public string TwitterName = "";
			public string TwitterImageURL = "";
			public string Rank = "";
			public string[] Bomb = new string[3];
			public bool[] IsRandomBomb = new bool[3];
			public string[] ExternalMapKeys = new string[] { };
		};

		public string MapString = String.Empty;
		/// <summary>
		/// Each instance draws its own seed. Random.Next excludes the upper bound, so int.MaxValue
		/// never occurs. Deserialize replaces this seed with the one in the buffer.
		/// </summary>
		public int RandSeed = new Random().Next(int.MinValue, int.MaxValue);

        public bool IsMapExternal = false;
		public bool EnableCheat = false;
		public int MissionDifficulty = 0;


		public List<PlayerInformation> Players = new List<PlayerInformation>();
        
		#region Serialize
		/// <summary>
		/// When no exporter is passed, a new BufferExporter is created and its buffer is returned.
		/// </summary>
		public byte[] Serialize(BufferExporter exporter=null)
		{
			if (exporter == null)
			{
				exporter = new BufferExporter();
			}

			exporter.Export( RandSeed);			// seed
			exporter.Export( MapString);			// map
			exporter.Export( IsMapExternal);
			exporter.Export(EnableCheat);
			exporter.Export(MissionDifficulty);
			// The count is written first so that Deserialize knows how many player records to
			// read.
			exporter.Export(Players.Count);
			foreach (var player in Players)
			{
				exporter.Export(player.IsEnable);
				exporter.Export(player.IsObserver);
				exporter.Export(player.IsCom);
				exporter.Export(player.IsLocked);
				exporter.Export(player.ReadyToSelectFactions);
				exporter.Export(player.UserID);
				// The label strings written here carry no data. Deserialize reads each one and
				// discards it, but they take up slots and must stay paired with their values.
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
				// The enum is written as an int and cast back on import.
				exporter.Export((int)player.COMDifficulty);
				exporter.Export("TwitterID");
				exporter.Export(player.TwitterID);
				exporter.Export("TwitterName");
				exporter.Export(player.TwitterName);
				exporter.Export("TwitterImageURL");
				exporter.Export(player.TwitterImageURL);
				exporter.Export(player.Rank);
				// Each player's key list is prefixed with its own length.
				exporter.Export(player.ExternalMapKeys.Length);
				foreach (var mapKeys in player.ExternalMapKeys)
				{
					exporter.Export(mapKeys);
				}
			}

			return exporter.GetBuffer();
			
			
		}

		/// <summary>
		/// Reads fields in exactly the order Serialize writes them. Any existing players are
		/// removed first, so the list ends up holding only the imported players.
		/// </summary>
		public void Deserialize(BufferImporter importer)
		{
			RandSeed = importer.ImportAsInt();
			MapString = importer.ImportAsString();
			IsMapExternal = importer.ImportAsBool();
			EnableCheat = importer.ImportAsBool();
			MissionDifficulty = importer.ImportAsInt();
			int players = importer.ImportAsInt();
			
			Players.Clear();
			for( int i=0; i<players; ++i)
			{
				// Each record starts from the Reset defaults, and every field is then overwritten
				// from the buffer.
				var player = new PlayerInformation();
				
				player.IsEnable = importer.ImportAsBool();
				player.IsObserver = importer.ImportAsBool();
				player.IsCom = importer.ImportAsBool();
				player.IsLocked = importer.ImportAsBool();
				player.ReadyToSelectFactions = importer.ImportAsBool();
				player.UserID = importer.ImportAsInt();
				importer.ImportAsString();	// "PlayerName"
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
				player.COMDifficulty = (COMDifficulty)importer.ImportAsInt();
				importer.ImportAsString();	// "TwitterID"
				player.TwitterID = importer.ImportAsString();
				importer.ImportAsString();	// "TwitterName"
				player.TwitterName = importer.ImportAsString();
				importer.ImportAsString();	// "TwitterImageURL"
				player.TwitterImageURL = importer.ImportAsString();
				player.Rank = importer.ImportAsString();
				// The key count controls how many strings are read; a count of 0 leaves an empty
				// array.
				int externalMapCount = importer.ImportAsInt();
				var externalMapKeys = new List<string>();
				for (int n = 0; n < externalMapCount; n++)
				{
					externalMapKeys.Add(importer.ImportAsString());
				}
				player.ExternalMapKeys = externalMapKeys.ToArray();
				Players.Add(player);
				
				
			}

		}
		#endregion

		/// <summary>
		/// Lines end in CRLF. After a header line, each player gets one line: six fields, then each
		/// external map key followed by a comma.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append( string.Format("Map : {0}\r\n", MapString.ToString()));
			sb.Append(string.Format("IsMapExternal : {0}\r\n", IsMapExternal.ToString()));
			sb.Append( string.Format("Cheat : {0}\r\n", EnableCheat));
			sb.Append( string.Format("Seed : {0}\r\n", RandSeed));
			sb.Append( "Enabled, Name, Faction, COM, Observer,ReadyF\r\n");
			foreach( var player in Players)
			{
				sb.Append(string.Format("{0}, {1}, {2}, {3}, {4}, {5}, ", player.IsEnable, player.Name, player.Faction, player.IsCom, player.IsObserver, player.ReadyToSelectFactions));
				foreach (var key in player.ExternalMapKeys)
				{
					sb.Append(key + ",");
				}
				sb.Append("\r\n");
			}
			
			return sb.ToString();
		}
	}
}
