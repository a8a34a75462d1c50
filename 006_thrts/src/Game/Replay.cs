/*
 * Reads and writes replay data in one layout: the four marker bytes 0x10 0x20 0x30 0x40, a
 * four-byte field written as zero, a four-byte header length, the serialized header, then
 * gzip-compressed command bytes to the end of the stream. LoadHeader(string) reads only the
 * header, while Load also inflates the command bytes into Data. Save writes this layout to a file
 * and GetRelpayBytes writes it to a byte array. Both take header values from an
 * InitializeParameter and the current version key, and compress whatever Data holds, so Data must
 * be set before either is called. The loaders report bad input by returning false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Compression;
using System.IO;

namespace thrts.Game
{
    class Replay
    {
        /// <summary>
        /// バージョンキー
        /// </summary>
        public string VersionKey { get; private set; }
        /// <summary>
        /// 外部マップを使用しています
        /// </summary>
        public bool IsMapExternal { get; private set; }
        /// <summary>
        /// マップ文字列
        /// </summary>
        public string MapString { get; private set; }
        /// <summary>
        /// 各プレイヤー情報
        /// </summary>
        public PlayerInformation[] Players { get; private set; }
        /// <summary>
        /// コマンドのバイナリデータ
        /// </summary>
        public IEnumerable<byte> Data { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Replay()
        {
            // Stays null until a header is parsed or Save or GetRelpayBytes stamps the current
            // version key.
            VersionKey = null;
        }
        /// <summary>
        /// リプレイのヘッダー部分のみを読み込む
        /// </summary>
        public bool LoadHeader(string path)
        {
            if (!File.Exists(path)) return false;

            // FileShare.Read lets other readers open the same file while it is being parsed.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Only the first four bytes of this buffer are used, for each fixed-size field.
                byte[] buffer = new byte[1024];

                // A short read means the file is truncated, so it is rejected rather than parsed
                // from stale buffer bytes.
                if (fs.Read(buffer, 0, 4) < 4) return false;
                // The four marker bytes must match exactly what Save and GetRelpayBytes write.
                if (buffer[0] != 0x10) return false;
                if (buffer[1] != 0x20) return false;
                if (buffer[2] != 0x30) return false;
                if (buffer[3] != 0x40) return false;
                if (fs.Read(buffer, 0, 4) < 4) return false;
                // The second field is read only to advance the stream; the writers always store
                // zero there.
                int uniqueArea = BitConverter.ToInt32(buffer, 0);
                if (fs.Read(buffer, 0, 4) < 4) return false;
                int headerLength = BitConverter.ToInt32(buffer, 0);
                // Bounds the length by the bytes left in the file before allocating. For example,
                // with a 100-byte file and the position at 12, a length of 200 is rejected.
                if (headerLength < 0 || headerLength > fs.Length - fs.Position) return false;
                byte[] headerBuffer = new byte[headerLength];
                if (fs.Read(headerBuffer, 0, headerLength) < headerLength) return false;
                // Field parsing is delegated to the private byte-array overload.
                return LoadHeader(headerBuffer);
            }
        }
        /// <summary>
        /// リプレイを読み込む
        /// </summary>
        /// <param name="path">リプレイファイルのパス</param>
        /// <returns>無事に読み込めたらtrue</returns>
        public bool Load(string path)
        {
            if (!File.Exists(path)) return false;

            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] buffer = new byte[1024];

                if (fs.Read(buffer, 0, 4) < 4) return false;
                if (buffer[0] != 0x10) return false;
                if (buffer[1] != 0x20) return false;
                if (buffer[2] != 0x30) return false;
                if (buffer[3] != 0x40) return false;
                if (fs.Read(buffer, 0, 4) < 4) return false;
                int uniqueArea = BitConverter.ToInt32(buffer, 0);
                if (fs.Read(buffer, 0, 4) < 4) return false;
                int headerLength = BitConverter.ToInt32(buffer, 0);
                if (headerLength < 0 || headerLength > fs.Length - fs.Position) return false;
                byte[] headerBuffer = new byte[headerLength];
                if (fs.Read(headerBuffer, 0, headerLength) < headerLength) return false;
                // The checks are the same as in LoadHeader(string). On success the stream sits at
                // the first byte of the gzip data.
                if (LoadHeader(headerBuffer) == false) return false;

                // Disposing the GZipStream also closes the FileStream, because it is created
                // without leaveOpen.
                using (GZipStream gz = new GZipStream(fs, CompressionMode.Decompress))
                {
                    try
                    {
                        List<byte[]> datas = new List<byte[]>();
                        // Decompresses in chunks of 102400 bytes.
                        buffer = new byte[102400];
                        int p = 0;
                        while ((p = gz.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // A partial read is trimmed into an exact-size array so no unused zero
                            // bytes join Data. For example, a final read of 3000 bytes is copied
                            // into a 3000-byte array.
                            if (buffer.Length != p)
                            {
                                byte[] stockBuffer = new byte[p];
                                Array.Copy(buffer, 0, stockBuffer, 0, p);
                                buffer = stockBuffer;
                            }
                            datas.Add(buffer);
                            // The list now owns the previous array, so each pass needs a fresh
                            // buffer.
                            buffer = new byte[102400];
                        }
                        // Concatenates the chunks in read order into one array.
                        Data = datas.SelectMany(a => a).ToArray();
                        return true;
                    }
                    catch (Exception e)
                    {
                        // Corrupt or truncated gzip data ends here with false. Data keeps whatever
                        // value it had before the call.
                        fs.Close();
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Parses the header fields in the exact order the writers export them. Any exception from
        /// the importer becomes false. Fields assigned before a failure keep their new values.
        /// </summary>
        private bool LoadHeader(byte[] buffer)
        {
            try
            {
            BufferImporter bi = new BufferImporter(buffer, 0);
            VersionKey = bi.ImportAsString();
            int version;
            // The key must parse as an integer, because its value decides below which optional
            // player fields are present.
            if (!int.TryParse(VersionKey, out version)) return false;
            IsMapExternal = bi.ImportAsBool();
            MapString = bi.ImportAsString();
            int playerCount = bi.ImportAsInt();
            // Capping the count at the header's byte length keeps a corrupt count from allocating
            // a huge array.
            if (playerCount < 0 || playerCount > buffer.Length) return false;
            Players = new PlayerInformation[playerCount];
            for (int i = 0; i < playerCount; i++)
            {
                PlayerInformation pi = new PlayerInformation();
                pi.PlayerIndex = bi.ImportAsInt();
                pi.Name = bi.ImportAsString();
                pi.Faction = bi.ImportAsString();
                pi.Team = bi.ImportAsInt();
                pi.Bomb0 = bi.ImportAsString();
                pi.Bomb1 = bi.ImportAsString();
                pi.Bomb2 = bi.ImportAsString();
                pi.IsCom = bi.ImportAsBool();
                pi.IsObserver = bi.ImportAsBool();
                // Reduces the key to a comparable number: keep the last three digits, and subtract
                // 800 if they exceed 900. For example, 2137 gives 137, and 1945 gives 945 and then
                // 145.
                int versionNumber = version % 1000;
                if (versionNumber > 900)
                    versionNumber -= 800;
                // Headers below 137 carry no Twitter fields. Reading them anyway would misalign
                // every later field.
                if(versionNumber >= 137)
                {
                    pi.TwitterID = bi.ImportAsString();
                    pi.TwitterName = bi.ImportAsString();
                    pi.TwitterImageURL = bi.ImportAsString();
                }

                // The rank field exists only from 144 on. With 145, both this block and the
                // Twitter block are read; with 120, neither is.
                if (versionNumber >= 144)
                    pi.Rank = bi.ImportAsString();

                Players[i] = pi;
            }


            return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// One player's entry as read from a header. The Twitter fields and Rank stay null when the
        /// version predates them.
        /// </summary>
        public class PlayerInformation
        {
            public int PlayerIndex;
            public string Name;
            public string Faction;
            public int Team;
            public string Bomb0, Bomb1, Bomb2;
            public bool IsCom;
            public bool IsObserver;
            public string TwitterID;
            public string TwitterName;
            public string TwitterImageURL;
            public string Rank;
        }
        /// <summary>
        /// リプレイを保存する
        /// </summary>
        /// <param name="path">リプレイファイルのパス</param>
        public void Save(string path, InitializeParameter initParam)
        {
            // The loader decides from this key whether to read the Twitter and Rank fields, which
            // Save always writes.
            VersionKey = Version.VersionKey.ToString();

            BufferExporter be = new BufferExporter();
            be.Export(VersionKey);
            be.Export(initParam.IsMapExternal);
            be.Export(initParam.MapString);

            // The count precedes the entries so the loader can size Players before reading them.
            be.Export(initParam.Players.Count);
            foreach (var p in initParam.Players)
            {
                be.Export(p.PlayerIndex);
                be.Export(p.Name);
                be.Export(p.Faction);
                be.Export(p.Team);
                // Bomb must hold at least three entries; exactly three are stored.
                be.Export(p.Bomb[0]);
                be.Export(p.Bomb[1]);
                be.Export(p.Bomb[2]);
                be.Export(p.IsCom);
                be.Export(p.IsObserver);
                be.Export(p.TwitterID);
                be.Export(p.TwitterName);
                be.Export(p.TwitterImageURL);
                be.Export(p.Rank);
            }
            var buffer = be.GetBuffer();

            // FileMode.Create replaces any existing file at the path.
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
            {
                //ヘッダー部をStreamで書く
                fs.Write(new byte[] { 0x10, 0x20, 0x30, 0x40 }, 0, 4);
                // The second field is always written as zero.
                fs.Write(BitConverter.GetBytes(0), 0, 4);
                fs.Write(BitConverter.GetBytes(buffer.Length), 0, 4);
                fs.Write(buffer, 0, buffer.Length);
                // The compressed command bytes follow the header in the same stream.
                using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress))
                {
                    // Copies Data byte by byte into a 4194304-byte staging buffer and flushes it
                    // each time it fills. For example, 5,000,000 bytes are written as 4194304
                    // bytes and then 805696.
                    byte[] buffers = new byte[4194304];
                    int p = 0;
                    try
                    {
                        foreach (var b in Data)
                        {
                            buffers[p] = b;
                            p++;
                            if (p == 4194304)
                            {
                                gz.Write(buffers, 0, p);
                                p = 0;
                            }
                        }
                        // Flushes the final partly filled buffer.
                        if (p > 0)
                            gz.Write(buffers, 0, p);
                    }
                    catch (Exception e)
                    {
                        // Any exception while enumerating Data or compressing ends Save without
                        // error. The header already written stays in the file.
                        return;
                    }
                }

            }
        }


        /// <summary>
        /// Produces the same byte layout as Save, but in memory, and returns null if writing the
        /// command data fails.
        /// </summary>
        public byte[] GetRelpayBytes(InitializeParameter initParam)
        {
            VersionKey = Version.VersionKey.ToString();

            BufferExporter be = new BufferExporter();
            be.Export(VersionKey);
            be.Export(initParam.IsMapExternal);
            be.Export(initParam.MapString);

            be.Export(initParam.Players.Count);
            foreach (var p in initParam.Players)
            {
                be.Export(p.PlayerIndex);
                be.Export(p.Name);
                be.Export(p.Faction);
                be.Export(p.Team);
                be.Export(p.Bomb[0]);
                be.Export(p.Bomb[1]);
                be.Export(p.Bomb[2]);
                be.Export(p.IsCom);
                be.Export(p.IsObserver);
                be.Export(p.TwitterID);
                be.Export(p.TwitterName);
                be.Export(p.TwitterImageURL);
                be.Export(p.Rank);
            }
            var buffer = be.GetBuffer();

            byte[] deployBuffers = null;

            using (MemoryStream fs = new MemoryStream())
            {
                //ヘッダー部をStreamで書く
                fs.Write(new byte[] { 0x10, 0x20, 0x30, 0x40 }, 0, 4);
                fs.Write(BitConverter.GetBytes(0), 0, 4);
                fs.Write(BitConverter.GetBytes(buffer.Length), 0, 4);
                fs.Write(buffer, 0, buffer.Length);
                using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress))
                {
                    byte[] buffers = new byte[4194304];
                    int p = 0;
                    try
                    {
                        foreach (var b in Data)
                        {
                            buffers[p] = b;
                            p++;
                            if (p == 4194304)
                            {
                                gz.Write(buffers, 0, p);
                                p = 0;
                            }
                        }
                        if (p > 0)
                            gz.Write(buffers, 0, p);
                    }
                    catch (Exception e)
                    {
                        // On failure the caller gets null instead of a partial replay.
                        return null;
                    }
                }
                // ToArray runs only after the GZipStream is disposed, so the final compressed
                // block and the gzip footer are included. MemoryStream.ToArray still works after
                // the stream is closed.
                deployBuffers = fs.ToArray();
                return deployBuffers;
            }            
        }
    }
}
