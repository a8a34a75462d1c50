/*
 * Buffers error lines in a static list until Save appends them to a file or overwrites it. Save
 * then clears the list so the next save writes only newer lines, and passes the file path to
 * Match.Instance.uploadErr.
 */
using System.IO;
using System.Collections.Generic;
using thrts.Network.Hasse;

namespace thrts {
    public class ErrorLog {

        static List<string> log = new List<string>();

        public static void WriteLine(string s) {
            log.Add(s);
        }
        public static void WriteLine() {
            log.Add("");
        }

        public static string[] GetLog() {
            return log.ToArray();
        }

        public static void Clear() {
            log.Clear();
        }

        public static void Save(string path, bool append) {
            StreamWriter sw = new StreamWriter(path, append);
            foreach (string s in log) {
                sw.WriteLine(s);
            }
            sw.Flush();
            sw.Close();
			Clear();
			thrts.Network.Hasse.Match.Instance.uploadErr(path);
		}
	}
}
