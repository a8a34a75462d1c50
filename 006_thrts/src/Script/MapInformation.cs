/*
 * Reads a map file's header into name, description, mission list and key, and records the path and
 * whether the map is external. Load goes through MapFileHeader's path loader and returns false if
 * that fails, leaving fields untouched; LoadFromExternal opens the file itself as a read-only
 * stream and treats an empty key as failure.
 */
using System.Linq;
using umw.Extention;
using thrts.GameCommon;
using System.IO;

namespace thrts.Script
{
    /// <summary>
    /// マップに記録する情報。
    /// </summary>
    public class MapInformation
    {
        public string Name = string.Empty;
        public string Description = string.Empty;
        public string[] Mission = new string[0];

        public string Key = string.Empty;

        /// <summary>
        /// 外部マップの場合に真。デフォルトマップの場合に偽。
        /// </summary>
        public bool IsExternal;

        public string Path = string.Empty;

        public bool Load(string path)
        {
            MapFileHeader mapFile = new MapFileHeader();
            if (!mapFile.Load(path))
            {
                return false;
            }
            this.Name = mapFile.Name;
            this.Description = mapFile.Description;
            // Splitting on both '\n' and '\r' and dropping empty pieces handles any line ending:
            // "a\r\nb" gives "a\r","b", then "a","","b", then ["a","b"].
            this.Mission = mapFile.Mission.Split('\n').SelectMany(a => a.Split('\r')).Where(a => a.Length > 0).ToArray();
            this.Key = mapFile.Key;
            this.Path = path;
            this.IsExternal = false;
            return true;
        }

        public bool LoadFromExternal(string path)
        {
            // Opened read-only with shared read access; a missing or locked file throws here.
            var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (stream == null)
            {
                return false;
            }
            MapFileHeader mapFile = new MapFileHeader();
            mapFile.Load(stream);
            this.Name = mapFile.Name;
            this.Description = mapFile.Description;
            this.Mission = mapFile.Mission.Split('\n').SelectMany(a => a.Split('\r')).Where(a => a.Length > 0).ToArray();
            this.Key = mapFile.Key;
            this.Path = path;
            this.IsExternal = true;
            // The fields and IsExternal are already overwritten by this point, so a false result
            // still leaves them changed.
            if (this.Key == string.Empty)
            {
                return false;
            }
            return true;
        }
    }
}
