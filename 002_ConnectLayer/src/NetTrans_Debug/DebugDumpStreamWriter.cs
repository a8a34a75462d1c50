/*
 * Buffers debug text in a StringBuilder and appends it to a file whenever the buffer would fill or
 * Flush is called. The constructor truncates the file and writes a timestamp header; if that fails
 * the file name becomes null, which turns every later Write and Flush into a no-op.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace NetTrans_Debug {
    class DebugDumpStreamWriter {
        private StringBuilder log;
        private string filename;
        /// <summary>
        /// The setter discards its value, so the name can only be set through the constructor.
        /// </summary>
        public string FileName { get { return filename; } set { } }

        private int capacity = 65536;

        public DebugDumpStreamWriter(string filename) {
            try {
                this.filename = filename;
                log = new StringBuilder(capacity);
                StreamWriter sw = new StreamWriter(filename);
                sw.WriteLine(DateTime.Now.ToString());
                sw.WriteLine();
                sw.Close();
            } catch {
                this.filename = null;
            }
        }

        public void WriteLine(string str) {
            // Each line is prefixed with the time of day to the millisecond.
            Write(System.DateTime.Now.ToString("HH:mm:ss:fff") + " " + str);
            Write("\n");
        }

        public void WriteLine() {
            Write("\n");
        }

        public void Write(string str) {
            if (filename == null) {
                return;
            }

            // The buffer is flushed before appending if the new text would reach capacity; for
            // example, 65530 buffered chars plus 10 more gives 65540, which is at least 65536, so
            // it flushes first. A single string longer than capacity is still appended whole.
            if (log.Length + str.Length >= capacity) {
                Flush();
            }
            log.Append(str);
        }

        public void Flush() {
            if (filename == null) {
                return;
            }

            try {
                StreamWriter sw = new StreamWriter(filename, true);
                sw.Write(log.ToString());
                sw.Close();
                // The buffer is cleared only after a successful write, so text survives a failed
                // flush and is retried on the next one.
                log.Length = 0;
            } catch {
            }
        }

        public void Close() {
            Flush();
            filename = null;
        }
    }
}
