/*
 * Reads a map file's header: a leading 32-bit value, then, when that value exceeds 1, four
 * length-prefixed UTF-16 strings in the order Name, Description, Mission, Key. Only the first 2048
 * bytes are read, and the stream is closed when parsing ends.
 */
using System.Text;
using System.IO;
using System.Reactive.Linq;
using System;
using System.Reactive.Subjects;
using InvalidMethodChecker;

namespace thrts.GameCommon
{
    public class MapFileHeader
    {
        public void Load(Stream reader)
        {
            try
            {
            byte[] buf = new byte[2048];
            int s = 0;
            reader.Read(buf, 0, 2048);

            int length = BitConverter.ToInt32(buf, s);
            s += sizeof(Int32);
            // At 1 or less, every string field keeps its prior value, which is empty for a new
            // instance.
            if (length > 1)
            {
                int c = 0;

                Name = ImportString(buf, s, out c);
                s += c;

                Description = ImportString(buf, s, out c);
                s += c;

                // ミッションの追加
                this.Mission = ImportString(buf, s, out c);
                s += c;

                Key = ImportString(buf, s, out c);
                s += c;
            }

            }
            finally
            {
                reader.Close();
            }
        }

        public bool Load(string path)
        {
            // A null stream returns false and leaves the fields untouched.
            System.IO.Stream reader = umw.FileManager.OpenRead(path);
            if (reader == null)
            {
                return false;
            }

            Load(reader);
            return true;
        }

        private string ImportString(byte[] buffer, int startIndex, out int length)
        {
            // The prefix counts bytes, not characters: a prefix of 10 decodes 5 characters and
            // reports 14 consumed bytes.
            Int32 l = BitConverter.ToInt32(buffer, startIndex);
            string ret = Encoding.Unicode.GetString(buffer, startIndex + 4, l);
            length = 4 + l;
            return ret;
        }

        public string Name = string.Empty;
        public string Description = string.Empty;
        public string Mission = string.Empty;
        public string Key = string.Empty;
    }
}
