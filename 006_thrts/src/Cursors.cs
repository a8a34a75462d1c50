/*
 * The game's own mouse cursors: Load reads the cursor files (*.cur, *.ani) of the Cursor folder beside
 * the program, by file name, before anything else starts; Destroy frees them when the program ends.
 */
using System.Collections.Generic;
using System.IO;

namespace thrts
{
    public static class Cursors
    {
        const string cursorDirectory = "Cursor";

        static Dictionary<string, System.Windows.Forms.Cursor> cursors = new Dictionary<string, System.Windows.Forms.Cursor>();

        public static void Load()
        {
            if (!Directory.Exists(cursorDirectory))
            {
                return;
            }
            foreach (var path in Directory.GetFiles(cursorDirectory))
            {
                string extension = Path.GetExtension(path).ToLower();
                if (extension != ".cur" && extension != ".ani")
                {
                    continue;
                }
                try
                {
                    cursors[Path.GetFileNameWithoutExtension(path)] = new System.Windows.Forms.Cursor(path);
                }
                catch (System.Exception)
                {
                    ErrorLog.WriteLine(Path.GetFileName(path) + " is not a cursor.");
                }
            }
        }

        public static void Destroy()
        {
            foreach (var cursor in cursors.Values)
            {
                cursor.Dispose();
            }
            cursors.Clear();
        }
    }
}
