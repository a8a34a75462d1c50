/*
 * Parses a replay file laid out as four signature bytes, a four-byte integer, a four-byte header
 * length, the header, and then a gzip stream holding the rest. LoadHeader(path) stops after the
 * header, while Load also decompresses the remainder into Data. Both pass the header bytes to the
 * private LoadHeader, which fills VersionKey, IsMapExternal, MapString and Players through
 * BufferImporter in written order. Format and length problems return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace thrtsReplayPlayer
{
	public class Replay
	{
		public class PlayerInformation
		{
			public int PlayerIndex;
			public string Name;
			public string Faction;
			public int Team;
			public string Bomb0;
			public string Bomb1;
			public string Bomb2;
			public bool IsCom;
			public bool IsObserver;
			//Twitter連携情報
			//1.37で追加
			public string TwitterID;
			/// <summary>
			/// The Twitter fields are read only when the version key modulo 1000 is at least 137,
			/// and Rank only at 144 or above; otherwise they stay null.
			/// </summary>
			public string TwitterName;
			public string TwitterImageURL;
			//ここまで
			//1.44で追加
			public string Rank;
			//ここまで
		}

		public string VersionKey { get; private set; }
		public bool IsMapExternal{ get; private set ;}
		public string MapString { get; private set; }
		public PlayerInformation[] Players { get; private set; }

		public IEnumerable< byte > Data { get; set; }

		public Replay()
		{
			VersionKey = null;
		}

		/// <summary>
		/// Returns false for a missing file, a wrong signature, a short read, or a header length
		/// larger than the rest of the file; exceptions from opening or reading the stream are not
		/// caught.
		/// </summary>
		public bool LoadHeader( string path )
		{
			if ( !File.Exists( path ) )
			{
				return false;
			}

			using ( FileStream fs = new FileStream( path, FileMode.Open,FileAccess.Read,FileShare.Read ) )
			{
				byte[] buf = new byte[1024];

				//識別子
				if ( fs.Read( buf, 0, 4 ) < 4 )
				{
					return false;
				}
				if ( buf[0] != 0x10 ) { return false;}
				if ( buf[1] != 0x20 ) { return false;}
				if ( buf[2] != 0x30 ) { return false;}
				if ( buf[3] != 0x40 ) { return false;}

				//無圧縮文字列サイズ
				if ( fs.Read( buf, 0, 4 ) < 4 )
				{
					return false;
				}
				BitConverter.ToInt32( buf, 0 );

				//ヘッダの長さ
				if ( fs.Read( buf, 0, 4 ) < 4 )
				{
					return false;
				}
				int headerLen = BitConverter.ToInt32( buf, 0 );
				if ( headerLen < 0 || headerLen > fs.Length - fs.Position )
				{
					return false;
				}

				//ヘッダ
				byte[] header = new byte[headerLen];
				if ( fs.Read( header, 0, headerLen ) < headerLen )
				{
					return false;
				}

				return LoadHeader( header );
			}
		}

		public bool Load( string path )
		{
			if ( !File.Exists( path ) )
			{
				return false;
			}

			using ( FileStream fs = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.Read ) )
			{
				//識別子
				byte[] buf = new byte[1024];
				if ( fs.Read( buf, 0, 4 ) < 4 )
				{
					return false;
				}
				if ( buf[0] != 0x10 ) { return false; }
				if ( buf[1] != 0x20 ) { return false; }
				if ( buf[2] != 0x30 ) { return false; }
				if ( buf[3] != 0x40 ) { return false; }

				//無圧縮文字列サイズ
				if ( fs.Read( buf, 0, 4 ) < 4 )
				{
					return false;
				}
				BitConverter.ToInt32( buf, 0 );

				//ヘッダの長さ
				if ( fs.Read( buf, 0, 4 ) < 4 )
				{
					return false;
				}
				int headerLen = BitConverter.ToInt32( buf, 0 );
				if ( headerLen < 0 || headerLen > fs.Length - fs.Position )
				{
					return false;
				}

				//ヘッダ
				byte[] header = new byte[headerLen];
				if ( fs.Read( header, 0, headerLen ) < headerLen )
				{
					return false;
				}

				// The header properties are already set at this point, so they stay populated even
				// if decompression fails and Load returns false.
				if ( !LoadHeader( header ) )
				{
					return false;
				}

				using ( GZipStream gzipFs = new GZipStream( fs, CompressionMode.Decompress ) )
				{
					try
					{
						List< byte[] > readData = new List<byte[]>();

						// Reads in 102400-byte chunks. A short read is trimmed to readCount so
						// stale bytes never reach Data, and a fresh buffer is allocated each pass
						// because readData keeps the previous one.
						byte[] buffer = new byte[ 102400 ];
						int readCount = 0;
						while ( ( readCount = gzipFs.Read( buffer, 0, buffer.Length ) ) > 0 )
						{
							if ( buffer.Length != readCount )
							{
								byte[] tmp = new byte[readCount];
								Array.Copy( buffer, 0, tmp, 0, readCount );
								buffer = tmp;
							}

							readData.Add( buffer );
							buffer = new byte[102400];
						}

						Data = readData.SelectMany( b => b ).ToArray();
					}
					catch ( Exception )
					{
						fs.Close();
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Any exception, from a truncated header or from a VersionKey that int.Parse rejects,
		/// returns false, possibly after some properties have already been replaced.
		/// </summary>
		bool LoadHeader(byte[] buffer)
		{
			try
			{
			BufferImporter importer = new BufferImporter( buffer, 0 );

			//ゲームバージョン識別子
			VersionKey = importer.ImportAsString();

			//カスタムマップファイルを見に行くかどうか
			IsMapExternal = importer.ImportAsBool();

			//使用マッププレイヤーIDS文字列
			MapString = importer.ImportAsString();

			//プレイヤー情報の数の取得
			int playerCount = importer.ImportAsInt();
			// A count above the header's byte length is rejected before the Players array is
			// allocated.
			if ( playerCount < 0 || playerCount > buffer.Length )
			{
				return false;
			}

			Players = new PlayerInformation[playerCount];

			//プレイヤー情報を取得
			for ( int i = 0; i < playerCount; i++ )
			{
				PlayerInformation p = new PlayerInformation();

				//プレイヤー識別子
				p.PlayerIndex = importer.ImportAsInt();

				//プレイヤー名
				p.Name = importer.ImportAsString();

				//種族
				p.Faction = importer.ImportAsString();

				//所属チーム
				p.Team = importer.ImportAsInt();

				//爆弾
				p.Bomb0 = importer.ImportAsString();
				p.Bomb1 = importer.ImportAsString();
				p.Bomb2 = importer.ImportAsString();

				//COM
				p.IsCom = importer.ImportAsBool();

				//オブザーバー
				p.IsObserver = importer.ImportAsBool();

				//1.37で読み込み追加
				if ( int.Parse( VersionKey ) % 1000 >= 137 )
				{
					// "5138" % 1000 gives 138, so these three strings are read; "5136" gives 136,
					// and they are skipped.
					p.TwitterID = importer.ImportAsString();
					p.TwitterName = importer.ImportAsString();
					p.TwitterImageURL = importer.ImportAsString();
				}

				//1.44
				if ( int.Parse( VersionKey ) % 1000 >= 144 )
				{
					// "5144" reads Rank and "5143" does not; "5210" gives 210, so both this and
					// the Twitter group are read.
					p.Rank = importer.ImportAsString();
				}
				Players[i] = p;
			}

			return true;
			}
			catch ( Exception )
			{
				return false;
			}
		}
	}
}
