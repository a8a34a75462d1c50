/*
 * Reads values back in order from a byte array, moving an internal offset forward by each value's
 * size. Ints and floats take four bytes and bools one, all in BitConverter layout, while strings
 * and byte arrays carry a four-byte length prefix. Values must be read in the same order that
 * BufferExporter wrote them.
 */
using System;
using System.Text;

/// <summary>
/// バイナリバッファから読み込むためのクラスです。
/// </summary>
namespace System {
    class BufferImporter {
        int offset;
        byte[] buffer;
        public BufferImporter(byte[] buffer, int offset = 0) {
            this.buffer = buffer;
            this.offset = offset;
        }

        public int ImportAsInt() {
            int value = BitConverter.ToInt32(buffer, offset);
            offset += sizeof(int);
            return value;
        }

        public float ImportAsFloat() {
            float value = BitConverter.ToSingle(buffer, offset);
            offset += sizeof(float);
            return value;
        }

        public bool ImportAsBool() {
            bool value = BitConverter.ToBoolean(buffer, offset);
            offset += sizeof(bool);
            return value;
        }

        public string ImportAsString() {
            int length = 0;
            // length covers both the prefix and the text, so "ab" in UTF-16 moves the offset by 4
            // + 4 = 8.
            string value = ImportString(buffer, offset, out length);
            offset += length;
            return value;
        }

        public byte[] ImportAsBuffer() {
            int length = 0;
            try {
                length = BitConverter.ToInt32(buffer, offset);
                offset += sizeof(int);
                byte[] buf = new byte[length];
                Array.Copy(buffer, offset, buf, 0, length);
                offset += length;
                return buf;
            }
            catch (OutOfMemoryException e) {
                // Wraps an allocation failure with the length that was read from the prefix.
                throw new Exception("Data size is " + length.ToString(), e);
            }
        }

        public bool IsEnd() {
            // True once the offset reaches or passes the end of the array; reading further throws.
            return buffer.Length <= offset;
        }

        private string ImportString(byte[] buffer, int startIndex, out int length) {
            int strlength = 0;
            try {
                strlength = BitConverter.ToInt32(buffer, startIndex);
                string str = Encoding.Unicode.GetString(buffer, startIndex + sizeof(int), strlength);
                length = sizeof(int) + strlength;
                return str;
            }
            catch (Exception e) {
                // Any read failure is thrown again with the prefix value, the start index, and the
                // whole buffer written out as hex bytes.
                string strbuf = string.Empty;
                foreach (byte b in buffer) {
                    strbuf += b.ToString("X2") + ",";
                }
                throw new Exception(string.Format("ImportStringError len={0}, startIndex={1} buf={2}", strlength, startIndex, strbuf), e);
            }
        }
    }
}
