// Stand-in for the umw engine, not the engine: the file system over root folders, searched in the
// order given. A pack root given with a key is read as a plain folder of that name; a pack file is
// not opened and nothing is decoded. A path not found as written is looked up again ignoring case.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace umw
{
    public class PathAndKey
    {
        public PathAndKey(string path) : this(path, null) { }
        public PathAndKey(string path, string key) { Path = path; Key = key; }
        public string Path { get; private set; }
        public string Key { get; private set; }
    }

    public static class FileManager
    {
        static string[] roots = { "./" };

        public static void SetRootDirectories(PathAndKey[] roots) { FileManager.roots = roots.Select(r => r.Path).ToArray(); }
        public static void SetRootDirectories(string[] roots) { FileManager.roots = roots.ToArray(); }

        public static bool Exists(string path) { return Find(path) != null; }

        public static Stream OpenRead(string path)
        {
            string found = Find(path);
            if (found == null) throw new FileNotFoundException("Not found under any root: " + path, path);
            return File.OpenRead(found);
        }

        public static byte[] ReadAllBytes(string path)
        {
            using (var stream = OpenRead(path))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>The files under that folder in every root, a name found in an earlier root hiding
        /// the same name in a later one; each is given as its path on disk.</summary>
        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var result = new List<string>();
            foreach (var folder in Candidates(path).Select(Resolve).Where(f => f != null && Directory.Exists(f)))
                foreach (var file in Directory.EnumerateFiles(folder, searchPattern, searchOption))
                    if (seen.Add(file.Substring(folder.Length))) result.Add(file);
            return result;
        }

        static string Find(string path)
        {
            return Candidates(path).Select(Resolve).FirstOrDefault(f => f != null && File.Exists(f));
        }

        static IEnumerable<string> Candidates(string path)
        {
            path = Normalize(path);
            if (Path.IsPathRooted(path)) return new[] { path };
            return roots.Where(r => Directory.Exists(Resolve(Normalize(r)) ?? "")).Select(r => Path.Combine(Normalize(r), path));
        }

        static string Normalize(string path) { return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar); }

        /// <summary>The path as written if it is there, else the same path matched ignoring case.</summary>
        static string Resolve(string path)
        {
            if (File.Exists(path) || Directory.Exists(path)) return path;
            string current = Path.IsPathRooted(path) ? Path.GetPathRoot(path) : ".";
            foreach (var part in path.Substring(Path.IsPathRooted(path) ? current.Length : 0).Split(Path.DirectorySeparatorChar))
            {
                if (part == "" || part == ".") continue;
                if (part == "..") { current = Path.Combine(current, part); continue; }
                if (!Directory.Exists(current)) return null;
                string next = Directory.EnumerateFileSystemEntries(current)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                if (next == null) return null;
                current = next;
            }
            return current;
        }
    }
}
