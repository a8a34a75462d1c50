/*
 * Static debug dumper for transferred Data records. InitDumpFile creates a fresh log file with a
 * timestamp header, Write formats a record's type, sender, receiver and payload as hex into a
 * shared builder, and Flush appends the builder to the file. Write has no capacity check, so text
 * accumulates until Flush is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace NetTrans_Debug {
    public class DumpData {
        static readonly DumpData instance = new DumpData();
        static int capacity = 65536;
        static System.Text.StringBuilder log = new System.Text.StringBuilder(capacity);
        static string fileName = string.Empty;

        // singleton
        static DumpData(){
        }
        DumpData(){
        }
        public static DumpData Instance {
            get { return instance; }
        }

        public static void InitDumpFile(string str = null) {
            if (str == null) {
                DateTime dt = DateTime.Now;
                // Without an argument the suffix is the current time with a two-digit year, giving
                // a new file per run.
                str = dt.ToString("yyMMdd_HHmmss");
            }
            fileName = "NetworkBufferDump"+str+".log";

            // Opening without append truncates any existing file of that name.
            StreamWriter sw = new StreamWriter(fileName);
            sw.WriteLine(System.DateTime.Now.ToString());
            sw.WriteLine();
            sw.Close();
        }

        public static void Write(ConnectLayer.Data buffer) {
            log.Append("type:\t");
            log.Append(buffer.DType);
            log.Append("\n");
            log.Append("from:\t");
            log.Append(buffer.FromID);
            log.Append("\n");
            log.Append("to:\t");
            log.Append(buffer.ToID);
            log.Append("\n");
            log.Append("buffer:\t");
            log.Append("\n");
            // Bytes print as two hex digits with a space after every fourth and a newline after
            // every 64th; for 5 bytes this gives "0A0B0C0D 0E".
            int c = 0;
            foreach (var b in buffer.Buffer) {
                log.Append(b.ToString("X2"));
                if (c % 4 == 3) {
                    log.Append(" ");
                }
                if (c % 64 == 63) {
                    log.Append("\n");
                }
                c++;
            }
            // This closes the last partial row; a count that is a multiple of 64 already ended
            // with a newline, and an empty payload adds nothing after the "buffer:" line.
            if (c % 64 != 0) {
                log.Append("\n");
            }
        }

        public static void Flush() {
            // Before InitDumpFile has set a name, the open fails, the exception is swallowed, and
            // the text stays buffered because the clear comes after the write.
            try {
                StreamWriter sw = new StreamWriter(fileName, true);
                sw.Write(log.ToString());
                log.Length = 0;
                sw.Close();
            } catch (Exception) {
            }
        }
    }
}
