/*
 * Wraps one replay file for listing and playback. Load parses only the header and keeps the file
 * name and full path. GetVersionName turns the header's version key into a display label, and
 * GetPlayerPath turns it into a relative executable path. Both lookups read Replay.VersionKey, so
 * they need an earlier Load that returned true; before that Replay is null. Keys are matched as
 * exact strings, and an unmatched key falls through to a fixed fallback.
 */
using System.IO;

namespace thrtsReplayPlayer
{
	public class ReplayInformation
	{
		public Replay Replay{ get; private set; }
		public  string FileName{ get; private set; }
		public string Path { get; private set; }

		/// <summary>
		/// The properties change only when the header loads; on failure the previous Replay,
		/// FileName and Path are kept and false is returned.
		/// </summary>
		public bool Load( string path )
		{
			Replay replay = new Replay();
			if ( replay.LoadHeader( path ) )
			{
				Replay = replay;
				FileName = System.IO.Path.GetFileName( path );
				Path = path;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the bare file name, which is null before a successful Load.
		/// </summary>
		public override string ToString()
		{
			return FileName;
		}

		//! @brief バージョン識別子から表示用文字列に変換して返す
		public string GetVersionName()
		{
			// Each listed key maps to a label made of its second digit, a dot and its last two
			// digits: "5144" becomes "1.44" and "5210" becomes "2.10". Keys not listed, such as
			// "5137", "5139" or "5219", return "Unknown".
			string versionKey = Replay.VersionKey;
			if ( versionKey == "5131" )
			{
				return "1.31";
			}
			if ( versionKey == "5132" )
			{
				return "1.32";
			}
			if ( versionKey == "5133" )
			{
				return "1.33";
			}
			if ( versionKey == "5134" )
			{
				return "1.34";
			}
			if ( versionKey == "5135" )
			{
				return "1.35";
			}
			if ( versionKey == "5136" )
			{
				return "1.36";
			}
			if ( versionKey == "5138" )
			{
				return "1.38";
			}
			if ( versionKey == "5140" )
			{
				return "1.40";
			}
			if ( versionKey == "5141" )
			{
				return "1.41";
			}
			if ( versionKey == "5142" )
			{
				return "1.42";
			}
			if ( versionKey == "5143" )
			{
				return "1.43";
			}
			if ( versionKey == "5144" )
			{
				return "1.44";
			}
			if ( versionKey == "5145" )
			{
				return "1.45";
			}
			if ( versionKey == "5146" )
			{
				return "1.46";
			}
			if ( versionKey == "5147" )
			{
				return "1.47";
			}
			if ( versionKey == "5148" )
			{
				return "1.48";
			}
			if ( versionKey == "5149" )
			{
				return "1.49";
			}
			if ( versionKey == "5150" )
			{
				return "1.50";
			}
			if ( versionKey == "5151" )
			{
				return "1.51";
			}
			if ( versionKey == "5152" )
			{
				return "1.52";
			}
			if ( versionKey == "5153" )
			{
				return "1.53";
			}
			if ( versionKey == "5154" )
			{
				return "1.54";
			}
			if ( versionKey == "5155" )
			{
				return "1.55";
			}
			if ( versionKey == "5156" )
			{
				return "1.56";
			}
			if ( versionKey == "5157" )
			{
				return "1.57";
			}
			if ( versionKey == "5158" )
			{
				return "1.58";
			}
			if ( versionKey == "5159" )
			{
				return "1.59";
			}
			if ( versionKey == "5210" )
			{
				return "2.10";
			}
			if ( versionKey == "5211" )
			{
				return "2.11";
			}
			if ( versionKey == "5212" )
			{
				return "2.12";
			}
			if ( versionKey == "5213" )
			{
				return "2.13";
			}
			if ( versionKey == "5214" )
			{
				return "2.14";
			}
			if ( versionKey == "5215" )
			{
				return "2.15";
			}
			if ( versionKey == "5216" )
			{
				return "2.16";
			}
			if ( versionKey == "5217" )
			{
				return "2.17";
			}
			if ( versionKey == "5218" )
			{
				return "2.18";
			}
			if ( versionKey == "5220" )
			{
				return "2.20";
			}
			if ( versionKey == "5221" )
			{
				return "2.21";
			}
			if ( versionKey == "5222" )
			{
				return "2.22";
			}
			if ( versionKey == "5223" )
			{
				return "2.23";
			}

			// Also reached when VersionKey is null.
			return "Unknown";
		}

		//! @brief バージョン識別子を元にリプレイの再生に使用するバージョンのexeを返す
		public string GetPlayerPath()
		{
			// Each key maps to ReplayPlayer\<folder>\<key>.exe, where the folder is named after
			// the first key of its group. The groups here are 5131, 5132–5136, 5138–5141,
			// 5142–5152, 5153–5154, 5155–5158, 5210, 5211–5212, 5213–5217 and 5218–5223. For
			// example, "5134" resolves to ReplayPlayer\5132-\5134.exe.
			string versionKey = Replay.VersionKey;

			if ( versionKey == "5131" )
			{
				return "ReplayPlayer\\5131-\\5131.exe";
			}
			if ( versionKey == "5132" )
			{
				return "ReplayPlayer\\5132-\\5132.exe";
			}
			if ( versionKey == "5133" )
			{
				return "ReplayPlayer\\5132-\\5133.exe";
			}
			if ( versionKey == "5134" )
			{
				return "ReplayPlayer\\5132-\\5134.exe";
			}
			if ( versionKey == "5135" )
			{
				return "ReplayPlayer\\5132-\\5135.exe";
			}
			if ( versionKey == "5136" )
			{
				return "ReplayPlayer\\5132-\\5136.exe";
			}
			if ( versionKey == "5138" )
			{
				return "ReplayPlayer\\5138-\\5138.exe";
			}
			if ( versionKey == "5140" )
			{
				return "ReplayPlayer\\5138-\\5140.exe";
			}
			if ( versionKey == "5141" )
			{
				return "ReplayPlayer\\5138-\\5141.exe";
			}
			if ( versionKey == "5142" )
			{
				// A new folder starts at 5142, while 5141 just above still resolves into 5138-.
				return "ReplayPlayer\\5142-\\5142.exe";
			}
			if ( versionKey == "5143" )
			{
				return "ReplayPlayer\\5142-\\5143.exe";
			}
			if ( versionKey == "5144" )
			{
				return "ReplayPlayer\\5142-\\5144.exe";
			}
			if ( versionKey == "5145" )
			{
				return "ReplayPlayer\\5142-\\5145.exe";
			}
			if ( versionKey == "5146" )
			{
				return "ReplayPlayer\\5142-\\5146.exe";
			}
			if ( versionKey == "5147" )
			{
				return "ReplayPlayer\\5142-\\5147.exe";
			}
			if ( versionKey == "5148" )
			{
				return "ReplayPlayer\\5142-\\5148.exe";
			}
			if ( versionKey == "5149" )
			{
				return "ReplayPlayer\\5142-\\5149.exe";
			}
			if ( versionKey == "5150" )
			{
				return "ReplayPlayer\\5142-\\5150.exe";
			}
			if ( versionKey == "5151" )
			{
				return "ReplayPlayer\\5142-\\5151.exe";
			}
			if ( versionKey == "5152" )
			{
				return "ReplayPlayer\\5142-\\5152.exe";
			}
			if ( versionKey == "5153" )
			{
				return "ReplayPlayer\\5153-\\5153.exe";
			}
			if ( versionKey == "5154" )
			{
				return "ReplayPlayer\\5153-\\5154.exe";
			}
			if ( versionKey == "5155" )
			{
				return "ReplayPlayer\\5155-\\5155.exe";
			}
			if ( versionKey == "5156" )
			{
				return "ReplayPlayer\\5155-\\5156.exe";
			}
			if ( versionKey == "5157" )
			{
				return "ReplayPlayer\\5155-\\5157.exe";
			}
			if ( versionKey == "5158" )
			{
				return "ReplayPlayer\\5155-\\5158.exe";
			}
			// The keys jump from 5158 to 5210; 5159 has a label in GetVersionName but no entry
			// here.
			if ( versionKey == "5210" )
			{
				return "ReplayPlayer\\5210-\\5210.exe";
			}
			if ( versionKey == "5211" )
			{
				return "ReplayPlayer\\5211-\\5211.exe";
			}
			if ( versionKey == "5212" )
			{
				return "ReplayPlayer\\5211-\\5212.exe";
			}
			if ( versionKey == "5213" )
			{
				return "ReplayPlayer\\5213-\\5213.exe";
			}
			if ( versionKey == "5214" )
			{
				return "ReplayPlayer\\5213-\\5214.exe";
			}
			if ( versionKey == "5215" )
			{
				return "ReplayPlayer\\5213-\\5215.exe";
			}
			if ( versionKey == "5216" )
			{
				return "ReplayPlayer\\5213-\\5216.exe";
			}
			if ( versionKey == "5217" )
			{
				return "ReplayPlayer\\5213-\\5217.exe";
			}
			if ( versionKey == "5218" )
			{
				return "ReplayPlayer\\5218-\\5218.exe";
			}
			if ( versionKey == "5220" )
			{
				return "ReplayPlayer\\5218-\\5220.exe";
			}
			if ( versionKey == "5221" )
			{
				return "ReplayPlayer\\5218-\\5221.exe";
			}
			if ( versionKey == "5222" )
			{
				return "ReplayPlayer\\5218-\\5222.exe";
			}
			if ( versionKey == "5223" )
			{
				return "ReplayPlayer\\5218-\\5223.exe";
			}

			// Unlisted keys, including 5159, and a null key return an empty string instead of a
			// path, so callers need to treat empty as having no player.
			return "";
		}
	}
}
