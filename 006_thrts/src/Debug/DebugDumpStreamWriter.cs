/*
 * Buffers text in memory and appends it to a log file in chunks. The constructor creates or
 * overwrites the file and writes a header with the current time and the account id. Write fills
 * the buffer, Flush appends it to the file and empties it, and Close flushes and then turns every
 * later write into a no-op.
 */
using System;
using System.IO;
using System.Text;

namespace thrts.Debug
{
    class DebugDumpStreamWriter
    {
        private StringBuilder log;
        private string filename;
        public string FileName
        { 
            get { return filename; }
            set{}
        }

        int capacity = 65536;
        public DebugDumpStreamWriter(string filename)
        {
            this.filename = filename;
            log = new StringBuilder(capacity);
            StreamWriter sw = new StreamWriter(filename);
            sw.WriteLine(DateTime.Now.ToString());

            sw.WriteLine("acc_id : " + Network.Hasse.Account.Instance
                                            .AccountInfo.Element("id").Value);
            sw.WriteLine();
            sw.Close();
        }

        public void WriteLine(string str)
        {
            Write(str);
            Write("\n");
        }
        public void WriteLine()
        {
            Write("\n");
        }
        public void Write(string str)
        {
            if (filename == null)
                return;
            // Flushes before the buffer reaches capacity. For example, 65530 buffered characters
            // plus 10 incoming makes 65540, so the 65530 are written out first. A string longer
            // than capacity is still appended whole after the flush.
            if (log.Length + str.Length >= capacity) Flush();
            log.Append(str);
        }
        public void Flush()
        {
            if (filename == null)
                return;
            StreamWriter sw = new StreamWriter(filename, true);
            sw.Write(log.ToString());
            sw.Close();
            log.Clear();
        }
        public void Close()
        {
            Flush();
            filename = null;
        }
    }
}
