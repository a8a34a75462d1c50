/*
 * Holds the game's fixed version strings and a numeric version key, and manages replay support for
 * earlier versions through a private table that maps a version string to that version's local file
 * paths and download addresses. Callers check a version with IsCurrentVersion or HasReplayFile,
 * and LoadReplayFile swaps the file root and script cache over to an older version's script. When
 * files are missing, StartDownloadReplayFile fetches them asynchronously. Callers then poll
 * IsCompleteDownloadReplayFile until both completion flags are set, and CancelDownloadReplayFile
 * resets the flags and abandons the downloads in progress.
 */
using thrts.Script;
using umw;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Net;

namespace thrts
{
    public class Version
    {
        /// <summary>
        /// バージョンの文字列です。
        /// </summary>
        public const string ProductVersion = "2.23";

        /// <summary>
        /// 体験版のバージョンの文字列です。
        /// </summary>
        public const string TrialVersion = "体験版 2.23";

        /// <summary>
        /// バランスガイドの説明で使用しているバージョン
        /// </summary>
        public const string BalanceVersion = "Ver 2012/06/02";

        /// <summary>
        /// 更新日
        /// </summary>
        public const string DevelopVersion = "Ver 2012/06/02";

        /// <summary>
        /// 現行バージョンを数値で表した値を取得します。
        /// </summary>
        public static int VersionKey { get; private set; }

        /// <summary>
        /// バージョンの文字列です。
        /// </summary>
        public const string VersionString = ProductVersion;

        /// <summary>
        /// VersionString の Number0 に入る文字列です。
        /// </summary>
        public const string VersionNumber0 = "5";

        /// <summary>
        /// VersionString の Number1 に入る文字列です。
        /// </summary>
        public const string VersionNumber1 = "2";

        /// <summary>
        /// VersionString の Number2 に入る文字列です。
        /// </summary>
        public const string VersionNumber2 = "2";

        /// <summary>
        /// VersionString の Number3 に入る文字列です。
        /// </summary>
        public const string VersionNumber3 = "3";

        /// <summary>
        /// 以前のバージョンのファイルを管理するディレクトリです。
        /// </summary>
        public const string LowerVersionDirectory = "LowerVersion/";

        /// <summary>
        /// 以前のバージョンの情報一覧です。
        /// </summary>
        private static Dictionary<string, LowerVersion> lowerVersions = new Dictionary<string, LowerVersion>();

        /// <summary>
        /// ダウンロードのためのオブジェクトです。
        /// </summary>
        private static WebClient downloadApplication = null;
        /// <summary>
        /// Script counterpart of downloadApplication. It holds the newest client only, so the
        /// completion handler can tell whether its download is still current and
        /// CancelDownloadReplayFile can cancel it.
        /// </summary>
        private static WebClient downloadScript = null;

        /// <summary>
        /// ダウンロードが終わったか調べるフラグです。
        /// </summary>
        private static bool completeDownloadApplication = false;
        /// <summary>
        /// Each flag is set either when its file already exists or when its current download
        /// finishes without error or cancellation. It is cleared only by CancelDownloadReplayFile.
        /// </summary>
        private static bool completeDownloadScript = false;

        /// <summary>
        /// 静的なコンストラクタです。
        /// </summary>
        static Version()
        {
            // The four digit strings are joined before parsing, so "5"+"2"+"2"+"3" gives "5223"
            // and VersionKey becomes 5223.
            VersionKey = int.Parse(Version.VersionNumber0 + Version.VersionNumber1 + Version.VersionNumber2 + Version.VersionNumber3);
        }

        /// <summary>
        /// 指定したバージョンが現行バージョンかどうかを判定します。
        /// </summary>
        /// <param name="version">バージョン</param>
        public static bool IsCurrentVersion(string version)
        {
            // An entry whose ApplicationPath is null stands for the running version. An
            // unregistered version string is treated as not current.
            LowerVersion lower = null;
            lowerVersions.TryGetValue(version, out lower);
            if (lower == null) return false;

            return lower.ApplicationPath == null;
        }

        /// <summary>
        /// 指定したバージョンのリプレイ用のファイルがこのフォルダにあるかどうかを判定します。
        /// </summary>
        /// <param name="version">バージョン</param>
        public static bool HasReplayFile(string version)
        {
            LowerVersion lower = null;
            if (lowerVersions.TryGetValue(version, out lower))
            {
                // The current version needs no extra files, so it counts as available without
                // touching the disk.
                if (lower.ApplicationPath == null) return true;
                // Both the application and the script file must exist. Failed downloads delete
                // their partial file, so a download that broke off is not counted here.
                if (!File.Exists(lower.ApplicationPath)) return false;
                if (!File.Exists(lower.ScriptPath)) return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// 指定したバージョンのリプレイ用のファイルを読み込みます。
        /// </summary>
        /// <param name="version">バージョン</param>
        public static bool LoadReplayFile(string version)
        {
            LowerVersion lower = null;
            if (lowerVersions.TryGetValue(version, out lower))
            {
                // Loading the current version does nothing and reports success.
                if (lower.ApplicationPath == null) return true;
                if (!File.Exists(lower.ApplicationPath)) return false;
                if (!File.Exists(lower.ScriptPath)) return false;

                // The file root is replaced before the cache is cleared and reloaded, so the older
                // script is compiled against this pack.
                FileManager.SetRootDirectories(new[] { new PathAndKey("Data00.pack", "YOUR_DATA_PACK_KEY") });
                Cache.Clear();
                // If CompileFile returns null, the Where filter leaves an empty array, so
                // Cache.Load still runs and the method still returns true.
                Cache.Load(new[] { Script.Script.CompileFile(Enumerable.Empty<string>(), new[] { lower.ScriptPath }) }.Where(a => a != null).ToArray());

                return true;
            }

            return false;
        }

        /// <summary>
        /// 指定したバージョンのの名前を取得します。
        /// </summary>
        /// <param name="version">バージョン</param>
        public static string GetName(string version)
        {
            LowerVersion lower = null;
            if (lowerVersions.TryGetValue(version, out lower))
            {
                return lower.Name;
            }

            // Unregistered versions get a fixed placeholder name instead of an exception.
            return "Unknown";
        }

        /// <summary>
        /// 指定したバージョンのリプレイファイルのうち、ローカルに存在しないもののダウンロードを開始します。
        /// </summary>
        /// <param name="version">ダウンロードするバージョンです。</param>
        public static bool StartDownloadReplayFile(string version)
        {
            // Cancelling first clears both completion flags and drops references to earlier
            // clients. A previous request therefore cannot mark this one complete.
            CancelDownloadReplayFile();
            LowerVersion lower = null;
            if (lowerVersions.TryGetValue(version, out lower))
            {
                if (!File.Exists(lower.ApplicationPath))
                {
                    // The client and path are copied into locals so the handler disposes and
                    // cleans up its own download, even after the shared field has been replaced or
                    // nulled.
                    WebClient application = new WebClient();
                    string applicationPath = lower.ApplicationPath;
                    downloadApplication = application;
                    downloadApplication.DownloadFileCompleted += delegate(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
                    {
                        application.Dispose();
                        // A failed or cancelled transfer removes the half-written file, so a later
                        // HasReplayFile call does not treat it as usable.
                        if (e.Error != null || e.Cancelled)
                        {
                            DeleteIncompleteFile(applicationPath);
                            return;
                        }
                        // This reference check keeps a stale download, one that finishes after a
                        // cancel or a new request, from setting the flag for the current request.
                        if (downloadApplication == application) completeDownloadApplication = true;
                    };
                    downloadApplication.DownloadFileAsync(new Uri(lower.ApplicationAddressOnInternet), lower.ApplicationPath);
                }
                else
                {
                    // The file is already on disk, so this half of the download is counted as done
                    // at once.
                    completeDownloadApplication = true;
                }

                if (!File.Exists(lower.ScriptPath))
                {
                    WebClient script = new WebClient();
                    string scriptPath = lower.ScriptPath;
                    downloadScript = script;
                    // This mirrors the application handler, with its own local client and path for
                    // the script file.
                    downloadScript.DownloadFileCompleted += delegate(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
                    {
                        script.Dispose();
                        if (e.Error != null || e.Cancelled)
                        {
                            DeleteIncompleteFile(scriptPath);
                            return;
                        }
                        if (downloadScript == script) completeDownloadScript = true;
                    };
                    downloadScript.DownloadFileAsync(new Uri(lower.ScriptAddressOnInternet), lower.ScriptPath);
                }
                else
                {
                    // Like the application branch, an existing script file marks this half as
                    // complete without a download.
                    completeDownloadScript = true;
                }
            }

            return false;
        }

        /// <summary>
        /// 完了しなかったダウンロードのファイルを削除します。
        /// </summary>
        private static void DeleteIncompleteFile(string path)
        {
            // Only IO and access-permission errors are swallowed. Any other exception raised by
            // File.Delete propagates to the completion handler.
            try
            {
                File.Delete(path);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// 実行中のリプレイファイルのダウンロードが完了したかどうかを判定します。
        /// </summary>
        public static bool IsCompleteDownloadReplayFile()
        {
            // This is true only when both halves are settled, each either already present or
            // downloaded successfully. If one download fails, its flag stays false and polling
            // never returns true.
            return completeDownloadApplication && completeDownloadScript;
        }

        /// <summary>
        /// リプレイファイルのダウンロードをキャンセルします。
        /// </summary>
        public static void CancelDownloadReplayFile()
        {
            // The flags are cleared before cancelling, so any completion that arrives afterwards
            // finds the fields nulled and leaves the flags alone.
            completeDownloadApplication = false;
            completeDownloadScript = false;

            if (downloadApplication != null)
            {
                // Cancelling raises DownloadFileCompleted with Cancelled set, so the handler still
                // disposes the client and deletes the partial file.
                downloadApplication.CancelAsync();
                downloadApplication = null;
            }
            if (downloadScript != null)
            {
                downloadScript.CancelAsync();
                downloadScript = null;
            }
        }

        /// <summary>
        /// 以前のバージョンの情報を表すオブジェクトです。
        /// </summary>
        private class LowerVersion
        {
            /// <summary>
            /// バージョンの名前を取得します。
            /// 例：「Ver 2011/02/22」
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// アプリケーションファイルのパスを取得します。
            /// </summary>
            public string ApplicationPath { get; private set; }

            /// <summary>
            /// スクリプトファイルのパスを取得します。
            /// </summary>
            public string ScriptPath { get; private set; }

            /// <summary>
            /// インターネット上のアプリケーションファイルのアドレスを取得します。
            /// </summary>
            public string ApplicationAddressOnInternet { get; private set; }

            /// <summary>
            /// インターネット上のスクリプトファイルのアドレスを取得します。
            /// </summary>
            public string ScriptAddressOnInternet { get; private set; }

            /// <summary>
            /// 以前のバージョンの情報を初期化します。
            /// </summary>
            /// <param name="applicationPath">以前のバージョンのアプリケーションファイルのパスです。</param>
            /// <param name="scriptPath">以前のバージョンのスクリプトファイルのパスです。</param>
            /// <param name="name">以前のバージョンの名前です。</param>
            /// <param name="applicationAddressOnInternet">インターネット上のアプリケーションファイルのアドレスです。</param>
            /// <param name="scriptAddressOnInternet">インターネット上のスクリプトファイルのアドレスです。</param>
            public LowerVersion(string name, string applicationPath, string scriptPath, string applicationAddressOnInternet, string scriptAddressOnInternet)
            {
                // A null applicationPath marks the entry as the current version for
                // IsCurrentVersion, HasReplayFile and LoadReplayFile.
                Name                   = name;
                ApplicationPath        = applicationPath;
                ScriptPath             = scriptPath;
                ApplicationAddressOnInternet = applicationAddressOnInternet;
                ScriptAddressOnInternet = scriptAddressOnInternet;
            }
        }
    }
}
