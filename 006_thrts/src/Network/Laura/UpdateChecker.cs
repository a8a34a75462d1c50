/*
 * Decides at startup whether the client must update and, if so, launches an external updater.
 * CheckVersion posts the four local version parts to a server and compares its four-digit reply
 * with them. StartUpdater copies the updater files from the updater folder into the working
 * directory, creates a lock file in the temp folder and starts the first file. The lock file links
 * the two: the next CheckVersion finds it, deletes it and skips the check once.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using umw;

namespace thrts.Network.Laura
{
    class UpdateChecker
    {
        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        private static readonly string url = ServerAddress.Resolve("https://update.example/checkVersion.php");

        /// <summary>
        /// Each entry must exist under updaterDir before an update can start, and the first entry
        /// is the one launched.
        /// </summary>
        public static readonly string[] UpdaterFiles = { "PrivoRix.exe", "DotNetZip.dll", "UpdateDataExpander.dll" };
        private static string updaterDir = "updater/";

        private const string lockFileName = "lotscraft_update.lock";

        /// <summary>
        /// Returns true only when the updater process was started; false tells the caller to go on
        /// without updating.
        /// </summary>
        public static bool StartUpdater()
        {
            if (!Directory.Exists(updaterDir))
            {
                return false;	// Updateすらできないビルドか何か
            }

            foreach (var UpdaterFile in UpdaterFiles)
            {
                if (File.Exists(updaterDir + UpdaterFile) == false)
                {
                    return false;
                }
            }

            // A failed copy throws instead of returning false; the message blames the file being
            // in use.
            foreach (var UpdaterFile in UpdaterFiles)
            {
                try
                {
                    File.Copy(updaterDir + UpdaterFile, UpdaterFile, true);
                }
                catch
                {
                    throw new Exception("PrivoRixを終了してください。\n" + UpdaterFile + "が使われています。");
                }
            }

            try
            {
                var tempLockPath = Path.GetTempPath() + "\\" + lockFileName;
                if(!File.Exists(tempLockPath))
                {
                    File.Create(Path.GetTempPath() + "\\" + lockFileName).Dispose();
                }
                Process.Start(UpdaterFiles[0]);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool CheckVersion()
        {
            // The marker exists only after StartUpdater ran, so the launch that follows an update
            // skips the server check once and removes it.
            if (File.Exists(Path.GetTempPath() + "\\" + lockFileName))
            {
                File.Delete(Path.GetTempPath() + "\\" + lockFileName);
                return true;
            }

            // Working-directory copies left by an earlier update are removed; failures are ignored
            // so a locked file does not block startup.
            foreach (var UpdaterFile in UpdaterFiles)
            {
                if (File.Exists(UpdaterFile))
                {
                    try
                    {
                        File.Delete(UpdaterFile);
                    }
                    catch
                    {
                    }
                }
            }

            string[] version = { "5", "2", "2", "3" };
            var test = string.Concat(version);
            // A local version string that is not exactly four digits skips the server check and
            // counts as up to date.
            if (!Regex.Match(test, @"^[0-9]{4}$").Success)
            {
                return true;
            }


            var wc = new WebClient();

            string result = String.Empty;

            try
            {
                string newVersion;

                var credentialCache = new CredentialCache();
                wc.Credentials = credentialCache;
                
                wc.Headers.Add("user-agent", "LotusCraftMyUseragent/checkVersion");
               

                var nvc = new NameValueCollection();
                nvc.Add("v0", version[0]);
                nvc.Add("v1", version[1]);
                nvc.Add("v2", version[2]);
                nvc.Add("v3", version[3]);

                // The parts are sent as form fields v0 to v3.
                var a = wc.UploadValues(url, nvc);
                
                result = Encoding.UTF8.GetString(a);

                // Example: the local parts concatenate to 5223. A reply of 5223 or lower returns
                // true. A reply of 5230 falls through to return false. Any reply that is not
                // exactly four digits also returns false.
                if (Regex.Match(result, @"^[0-9]{4}$").Success)
                {
                    newVersion = result;

                    int newVersionInt = int.Parse(newVersion);
                    int thisVersion = int.Parse(test);

                    if (thisVersion >= newVersionInt)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // Network or parse failures return false, the same result as an outdated version.
                return false;
            }
            finally
            {
                wc.Dispose();
            }

            return false;
        }
    }

}
