/*
 * Collects encoded values as separate byte chunks and joins them into one array in GetBuffer. The
 * layout matches what BufferImporter reads back: raw BitConverter bytes for ints, floats and
 * bools, and an Int32 length prefix for strings and byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// バイナリバッファにデータを書き込むクラスです。
/// </summary>
namespace System {
    class BufferExporter {
        private List<byte[]> data = new List<byte[]>();

        public void Export(int value) {
            data.Add(BitConverter.GetBytes(value));
        }

        public void Export(float value) {
            data.Add(BitConverter.GetBytes(value));
        }

        public void Export(bool value) {
            data.Add(BitConverter.GetBytes(value));
        }

        public void Export(string value) {
            data.Add(ExportString(value));
        }

        public void Export(byte[] value) {

            // The array is copied, so later changes to the caller's array do not reach the output.
            byte[] tmpdata = new byte[value.Length];
            data.Add(BitConverter.GetBytes(value.Length));
            value.CopyTo(tmpdata, 0);
            data.Add(tmpdata);
        }

        public byte[] GetBuffer() {
            int length = 0;
            foreach (byte[] d in data) {
                length += d.Length;
            }
            byte[] buf = null;
            try {
                buf = new byte[length];
            } catch (OutOfMemoryException) {
                // On allocation failure, forces full collections and runs pending finalizers, then
                // tries once more before throwing with the requested size.
                GC.AddMemoryPressure((long)length);
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.RemoveMemoryPressure((long)length);
                try {
                    buf = new byte[length];
                } catch (OutOfMemoryException e) {
                    throw new Exception(length + "byteのメモリを確保できませんでした。", e);
               }
            }
            int index = 0;
            foreach (byte[] d in data) {
                d.CopyTo(buf, index);
                index += d.Length;
            }
            return buf;
        }

        /// <summary>
        /// Yields the same bytes as GetBuffer, lazily, without allocating one large array.
        /// </summary>
        public IEnumerable<byte> GetBufferAsEnumerable() {
            return data.SelectMany(a => a);
        }

        private byte[] ExportString(string s) {
            List<byte[]> tmpstrdata = new List<byte[]>();
            byte[] strdata = Encoding.Unicode.GetBytes(s);
            // The prefix counts bytes, not characters: "abc" is written as the prefix value 6
            // followed by six bytes.
            tmpstrdata.Add(BitConverter.GetBytes(strdata.Count()));
            tmpstrdata.Add(strdata);
            return tmpstrdata.SelectMany(a => a).ToArray();
        }
    }
}
