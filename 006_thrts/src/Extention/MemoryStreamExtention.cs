/*
 * Reads typed values from a MemoryStream in the machine's byte order, moving the stream position
 * forward so that calls can be chained. Each reader first seeks offset bytes forward from the
 * current position, so the default reads at the current spot. Each reader throws when too few
 * bytes remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using umw;

namespace thrts.Extention
{
    using Vector2D = umw.Vector2D;
    static class MemoryStreamExtention
    {
        public static int ReadInt32(this MemoryStream stream , int offset = 0)
        {
            var buf = new byte[4];
            // The offset is relative: at position 10, ReadInt32(2) reads bytes 12 to 15 and leaves
            // the position at 16.
            stream.Seek(offset, SeekOrigin.Current);
            var readBytes = stream.Read(buf, 0, 4);
            if (readBytes < 4)
            {
                throw new Exception("MemoryStreamの配列外アクセスです");
            }
            return BitConverter.ToInt32(buf, 0);
        }
        public static long ReadInt64(this MemoryStream stream, int offset = 0)
        {
            var buf = new byte[8];
            stream.Seek(offset, SeekOrigin.Current);
            var readBytes = stream.Read(buf, 0, 8);
            if (readBytes < 8)
            {
                throw new Exception("MemoryStreamの配列外アクセスです");
            }
            return BitConverter.ToInt64(buf, 0);
        }
        public static float ReadSingle(this MemoryStream stream , int offset = 0)
        {
            var buf = new byte[4];
            stream.Seek(offset, SeekOrigin.Current);
            var readBytes = stream.Read(buf, 0, 4);
            if (readBytes < 4)
            {
                throw new Exception("MemoryStreamの配列外アクセスです");
            }
            return BitConverter.ToSingle(buf, 0);
        }

        public static bool ReadBoolean(this MemoryStream stream ,int offset = 0)
        {
            stream.Seek(offset, SeekOrigin.Current);
            // ReadByte would return -1 at the end of the stream, so the end is checked here,
            // before the cast to byte.
            if(stream.Length <= stream.Position)
            { throw new Exception("MemoryStreamの配列外アクセスです"); }

            // Any nonzero byte reads as true.
            var buf = BitConverter.ToBoolean(new byte[1] { (byte)stream.ReadByte() }, 0);

            return buf;
        }

    
        public static Vector2D ReadVector2D(this MemoryStream memoryStream, int startIndex = 0)
        {
            //位置の取得
            var pos = new Vector2D();
            // Only X takes the start offset; Y is read straight after X's four bytes.
            pos.X = memoryStream.ReadSingle(startIndex);
            pos.Y = memoryStream.ReadSingle();
            return pos;
        }

        //ID配列を取得
        public static IEnumerable<int> ReadIDs(this MemoryStream memoryStream, int startIndex = 0)
        {
            //まずは要素数を取得
            int count = memoryStream.ReadInt32(startIndex);

            //ストリームの残りサイズのチェック
            if (memoryStream.Length - memoryStream.Position < sizeof(int) * count)
            {
                // Reached when the count prefix asks for more four-byte IDs than remain, such as a
                // count of 5 with only 16 bytes left.
                throw new Exception("MemoryStreamの配列外アクセスです");
            }
            //要素数分IDを取得して返す
            return Enumerable.Range(0, count).Select(_ => memoryStream.ReadInt32()).ToList();
        }
    }
}
