/*
 * Builds small replay files on disk and checks that ReplayInformation.Load either parses them or
 * refuses them. Int, Bool and Str append fields to a header stream, and WriteReplay wraps that
 * header in the file layout and returns a temporary path. Each test writes a file, may overwrite
 * some of its bytes, loads it, checks the result and deletes the file in a finally block.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using thrtsReplayPlayer;
using Xunit;

namespace Tests.thrtsReplayPlayer
{
    public class ReplayInformationTest
    {
        /// <summary>
        /// BitConverter writes the four bytes in the machine's byte order.
        /// </summary>
        static void Int(MemoryStream s, int value) { s.Write(BitConverter.GetBytes(value), 0, 4); }
        static void Bool(MemoryStream s, bool value) { s.WriteByte(value ? (byte)1 : (byte)0); }
        static void Str(MemoryStream s, string value)
        {
            // Encoding.Unicode uses UTF-16, so the prefix counts bytes rather than characters:
            // "5223" gives a prefix of 8.
            var bytes = Encoding.Unicode.GetBytes(value);
            Int(s, bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        // A replay as the game writes it: magic 10 20 30 40, 0, header length, header, then the gzip body.
        static string WriteReplay(string versionKey, string[] names, byte[] magic = null)
        {
            var header = new MemoryStream();
            Str(header, versionKey);
            Bool(header, true);
            Str(header, "map01");
            Int(header, names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                Int(header, i);
                Str(header, names[i]);
                Str(header, "Human");
                Int(header, i % 2);
                Str(header, "bomb0");
                Str(header, "bomb1");
                Str(header, "bomb2");
                // Only the player at index 1 has this flag set, and the first test expects that
                // player to read back as IsCom.
                Bool(header, i == 1);
                Bool(header, false);
                // The extra fields depend on the key modulo 1000. For example, "5223" gives 223,
                // so both blocks are written, while "5131" gives 131, so neither is.
                if (int.Parse(versionKey) % 1000 >= 137)
                {
                    Str(header, "id" + i);
                    Str(header, "twitter" + i);
                    Str(header, "http://localhost/" + i);
                }
                if (int.Parse(versionKey) % 1000 >= 144) Str(header, "A");
            }
            // A GUID name keeps each test's file separate from the others in the shared temp
            // folder.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rep");
            using (var fs = new FileStream(path, FileMode.Create))
            {
                fs.Write(magic ?? new byte[] { 0x10, 0x20, 0x30, 0x40 }, 0, 4);
                fs.Write(BitConverter.GetBytes(0), 0, 4);
                fs.Write(BitConverter.GetBytes((int)header.Length), 0, 4);
                fs.Write(header.ToArray(), 0, (int)header.Length);
                // Disposing the GZipStream flushes the compressed body into fs before the outer
                // using closes the file.
                using (var gz = new GZipStream(fs, CompressionMode.Compress))
                {
                    gz.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
                }
            }
            return path;
        }

        [Fact]
        public void LoadReadsTheHeaderPlayersAndVersionName()
        {
            var path = WriteReplay("5223", new[] { "Alice", "COM" });
            try
            {
                var info = new ReplayInformation();
                Assert.True(info.Load(path));
                Assert.Equal(Path.GetFileName(path), info.FileName);
                Assert.Equal("2.23", info.GetVersionName());
                Assert.Equal("map01", info.Replay.MapString);
                // The names must match in order, so this also checks that players keep the order
                // in which they were written.
                Assert.Equal(new[] { "Alice", "COM" }, info.Replay.Players.Select(p => p.Name));
                Assert.True(info.Replay.Players[1].IsCom);
                Assert.Equal("twitter0", info.Replay.Players[0].TwitterName);
                Assert.Equal("A", info.Replay.Players[0].Rank);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void LoadReadsAnOldHeaderWithoutTheLaterPlayerFields()
        {
            var path = WriteReplay("5131", new[] { "Alice", "Bob" });
            try
            {
                var info = new ReplayInformation();
                Assert.True(info.Load(path));
                Assert.Equal("1.31", info.GetVersionName());
                Assert.Equal(new[] { "Alice", "Bob" }, info.Replay.Players.Select(p => p.Name));
                // A version below the threshold writes no id, twitter or URL strings, so TwitterID
                // is expected to stay null.
                Assert.Null(info.Replay.Players[1].TwitterID);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void LoadRefusesAFileWithoutTheReplayMagic()
        {
            // Only the last magic byte differs from the expected value, so the check has to
            // compare all four bytes.
            var path = WriteReplay("5223", new[] { "Alice" }, new byte[] { 0x10, 0x20, 0x30, 0x41 });
            try
            {
                var info = new ReplayInformation();
                Assert.False(info.Load(path));
                Assert.Null(info.Replay);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void LoadRefusesAHeaderWithADamagedStringLength()
        {
            var path = WriteReplay("5223", new[] { "Alice" });
            try
            {
                // The map name's length: after magic, size and header length (12), the version string (4 + 8) and a bool.
                using (var fs = new FileStream(path, FileMode.Open))
                {
                    fs.Position = 12 + 4 + 8 + 1;
                    // The length 0x7FFFFFF0 is far larger than the file. Load is expected to
                    // return false rather than throw, and to leave Replay null.
                    fs.Write(BitConverter.GetBytes(0x7FFFFFF0), 0, 4);
                }
                var info = new ReplayInformation();
                Assert.False(info.Load(path));
                Assert.Null(info.Replay);
            }
            finally { File.Delete(path); }
        }
    }
}
