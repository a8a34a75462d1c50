/*
 * Brings thrts.exe in the working directory up to the server's latest version. The installed
 * version is posted to an info server; when an update is due, info files are fetched from the
 * latest version back to the oldest one still needed, each pushed as an Extractor onto a stack.
 * Patches then download one at a time from the data host, starting with the oldest. Each is
 * hash-checked, unpacked to a .patch zip and extracted over the directory, and the next download
 * starts under the same lock. State shows the phase and returns to None when the chain ends or
 * stops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Specialized;


using Ionic.Zip;
using UpdateDataExpander;


namespace PrivoRix
{






	class PrivoRix
	{
		/// <summary>
		/// Relative to the working directory, so every path here depends on where the process was
		/// started.
		/// </summary>
		public const string ThrtsDirName    = @".\";
		public const string PatchDirName    = @".\patches\";

		public const string ThrtsExeName = "thrts.exe";
		private const string lockFileName = "lotscraft_update.lock";
		
		/// <summary>
		/// None means idle or finished; Main polls State for None to know the asynchronous chain
		/// has ended.
		/// </summary>
		public enum UpdateState : int
		{
			None = 0,
			FetchInfo,
			FetchData,
			ExtractData,
			MoveData
		}

			

		public UpdateState State { get; private set;}
		/// <summary>
		/// The newest info is pushed first, so the top always holds the oldest patch still to
		/// apply; it is locked because download callbacks reach it from other threads.
		/// </summary>
		private  Stack<Extractor> updates = new Stack<Extractor>();
		String privKeyXml = String.Empty;
		String pubKeyXml =String.Empty;

		public String CurrentVersion = String.Empty;
		/// <summary>
		/// Serialises patch extraction, and lets the failed-download handler tell whether an
		/// extraction is running.
		/// </summary>
		private  Object ExtractLockObject = new Object();

		private float Progress = (float)0;
		public PrivoRix()
		{
			State = UpdateState.None;

			// Both key strings go to every Extractor in OnDownloadInfo, this one through SetKeyXml
			// and the public one through SetSignKeyXml.
			privKeyXml+="<RSAKeyValue>";
			privKeyXml+="<Modulus>pvFr6uPjC++Kfx75rC0LrShexsbh3LSBk39KA0QNz29/afaPnBh/DKs/MHjZYcU978S21/t22kCvctSbUnDfzaLvwNxGqZhZDKNBxIbTQqmy+F1PgMH8QFFKttm/BG/FBKEK+gYP6wK8r/hozxDAOnhJGn7oaiplg+3Our6D7PJukVC3X3ujPZtPvZLT4O0ePRdyYSXXeS1FMx4P+BnKP39Ysog09TZv/UXhcvKZD3AGTMrlbu7KlGhge2ynIqSkHzTDWjtwChoYyT+87ucJVkD+e8HEzefJScbccLhzFh30SlgF1VHTdv/vm2lqqCq0WF81E1yKShDW3InXl9+r/Q==</Modulus>";
			privKeyXml+="<Exponent>AQAB</Exponent>";
			privKeyXml+="<P>vvBX9ENnb7AKD17MCA3vMG2Snp0MjMwPj947LoTTTjmaoBvbSCMBc9RueqB/A0t1u+x6GvHtl2ZPjYumQlYWseu8pihXNOczuSRBbesGap9t5G1v4wfew1FMXnimXobc3SVtfPwXROz4pRqacae1ItaMsMR8drKK1pzD3OnwKds=</P>";
			privKeyXml+="<Q>39Pq59tQo5k9Gpg8mYPSX3eHs/pCrHB86b5QsBCjz/TSRFB5U36XGpok2UNfZZ2MwSCdj7uJrKndaS6MKZUm7wx803Xqbws+NvTaH2WRrxEMbconjFeIQme4MV9D7U+XadfiTZMKx1Vd0NPsTGtPO344JlEwDEXq5bb79mgbxQc=</Q>";
			privKeyXml+="<DP>dVVap0b4fEDQnctiVBzD/J2I+SGHQcpwUbd95MNI2ow5geQ8Z2LjlJtZXM/d3Vd0vQu/qWk72MrNXi0P+TnP7nvvzKeDl4XwWfh2oKZJpiHctP+vPvNqJ9qAtJktm28CsH88fg6n+fopfcQQXoFxpTv07vd/iK2E9gcVsV6s7/s=</DP>";
			privKeyXml+="<DQ>IkB+yR5ht7dih2hWlbN7hQp4pM0eWN8Z7ncmR9s0BkXTy4p5FpLfsr11+B18QsOaX4+LLQyo49hWvprV7iMaAyjpDT8VMgsJaUWM/5L+eUjlmwN9i9d1TZwrrrqCXZV5eUQFKJPg6WIh6iwUFBmz1Unac9qmvKoSaTbYVfvWjA8=</DQ>";
			privKeyXml+="<InverseQ>LTv0A8DBjhT3eqIKFhLN2mZIYRscKCBILsB6WkuRPYJ9dI1G5i5VmCd3caQVO44VfE+BcVfDXtiV2VPgDbEJimZMmNzEhq6E8aToqHw1HIPcJrtmtshg9h9aadaLiqzg/HzxdI8QBtceW3RLDD/me8LMf9i64KNlDpawjlpiswU=</InverseQ>";
			privKeyXml+="<D>ENkQgRYaldvI6Gdh3yR0pzcJyZnMtY9p/E6+U3IMysB/5VvCxogaWlb1+5hWp+1WANqjcUyphAE/M6GNQ1as333wIFCauQbtBb98Ja9Nps6lhzczjNUG9h6+IZH8GyCEi6ENEIqIFLmj/UZenXcdT0lQZ2IjZoN810GquWH8wm7TKeiaFgEmiAvt/Al6Zk8JAIxFJwOH2KqJoVqDrWapYtev8F3IvY2Tc+lFLAlniplHXqxh46CCbNnqJFwSGddFlCuMF3JwTHrmEFC2lY111g8k14RGNu67zeIuBMXZZC1llf6crMqpmgD4jKAbtrm1uItdrPqU4oF6vg9VOw7RaQ==</D>";
			privKeyXml+="</RSAKeyValue>";
			

			pubKeyXml+="<RSAKeyValue>";
			pubKeyXml+="<Modulus>gVeUZke/U9x1aMjJndt3Co3e307815os6zQf+j3vt6Obg5J6/JhnStFKDXbfq+b9KPgrbAUv9afomW/RsoXhoi9nKFb8rySVLscHZ2Pi2Aa8yoaXJLuwhmiH/4qvfYD/003ZorMPPEuLQ4psXMkgDKtr960bXNGC+LbRmLcXxVVYujptkvPU3Ae+XjKuw9H7ZYe4vt5qPxLcmy691lUIzPW5/SdauACsO64F0U/lhlGdhcGzeq1ZIrS1kxEtiSXdqpPsTCBQuMwWfWgYO+sNi+ccseIcWtmgBEC52dNloCHQ0A1NN32mBZzHYOe5QfIEj+KRv2y2O9k6x0hG7dZSBw==</Modulus>";
			pubKeyXml+="<Exponent>AQAB</Exponent>";
			pubKeyXml+="</RSAKeyValue>";


			// Picks a random info server to start from, replacing the infoUrlBase field
			// initializer, which runs before this constructor body.
			Random rand = new Random();
			int inforndval = rand.Next(infoUrls.Length);
			infoUrlIndex = inforndval % (infoUrls.Length);
			infoUrlBase = infoUrls[infoUrlIndex] +  @"patches/";
		}


		/// <summary>
		/// Tries the info servers in turn from infoUrlIndex until one leaves LatestVersion set, and
		/// that server also becomes the base for info downloads. Returns true only when the
		/// installed version is at least the latest. A malformed reply leaves any earlier
		/// LatestVersion in place, because checkVersion clears it only on an exception.
		/// </summary>
		public bool CheckVersion()
		{
			String connecturl = String.Empty;
			bool ret =false;
			for(int i =0; i<infoUrls.Length;i++){
				infoUrlIndex = (infoUrlIndex + i)% infoUrls.Length;

				connecturl = infoUrls[infoUrlIndex];
				

				ret = checkVersion(connecturl + @"checkVersion.php");

				if(LatestVersion!=null){
					infoUrlBase = connecturl + @"patches/";
					Console.WriteLine("ConnectTo : " + infoUrlIndex);
					break;
				}
				
			}
			return ret;
		}
		
		private bool checkVersion(String url)
		{
			var fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(ThrtsDirName + ThrtsExeName);
			CurrentVersion = String.Empty;
			CurrentVersion += (fv.ProductMajorPart % 10).ToString("D1");
			CurrentVersion += (fv.ProductMinorPart % 10).ToString("D1");
			CurrentVersion += (fv.ProductBuildPart % 10).ToString("D1");
			CurrentVersion += (fv.ProductPrivatePart % 10).ToString("D1");


            var client = new WebClient();
			
			string serialData_ = String.Empty;
			try{
				client.Credentials = new CredentialCache();
				client.Headers.Add("user-agent", "DalteNiaMyUseragent/checkVersion");

				var data = new System.Collections.Specialized.NameValueCollection();
				data.Add("v0",fv.ProductMajorPart.ToString());
				data.Add("v1",fv.ProductMinorPart.ToString());
				data.Add("v2",fv.ProductBuildPart.ToString());
				data.Add("v3",fv.ProductPrivatePart.ToString());
				var bIntoPOST = client.UploadValues(url, data);
				serialData_ = System.Text.Encoding.UTF8.GetString(bIntoPOST);  
				// Only a reply of exactly four digits counts. For example, "0912" parses to 912,
				// which is above 910, so the method returns false and an update is due.
				if(Regex.Match(serialData_, @"^[0-9]{4}$").Success)
				{
					LatestVersion = serialData_;
					int latestVersion_ = Int32.Parse(LatestVersion);
					int currentVersion_ = Int32.Parse(CurrentVersion);
					if(currentVersion_ >= latestVersion_)
						return true;
					return false;
				}
				
			}catch{
				// Any network or parse failure clears LatestVersion, which callers read as no
				// usable answer from this server.
				LatestVersion = null;
			}
			finally{
				client.Dispose();
			}

			return false;
		}


		/// <summary>
		/// Returns false, leaving State unchanged, when a related program is running from this
		/// directory, the user lacks write rights, or the patches folder cannot be made. Otherwise
		/// it starts the asynchronous chain if an update is due and returns true.
		/// </summary>
		public bool Update()
		{
			try
			{
				var running_ = false;
		        foreach (string name in thrtsRelatedProcess)
		        {
		            var processes = Process.GetProcessesByName(name);
		            foreach (var process in processes)
		            {
		                // Only executables in this directory count, so same-named programs
		                // elsewhere are ignored. Reading MainModule can throw for some processes,
		                // and that lands in the catch below and aborts.
		                if (process.MainModule.FileName == Path.GetFullPath(ThrtsDirName + name + ".exe"))
		                {
		                    if (!running_)
		                    {
		                        Console.WriteLine("アップデータの起動に失敗しました");
		                        running_ = true;
		                    }

		                    Console.WriteLine(process.MainWindowTitle + " を終了してください");
		                }
		            }
		        }

		        if (running_)
		        {
		            return false;
		        }
			}catch{
				Console.WriteLine("アップデータの起動チェックに失敗しました");
				return false;
			}	
            
            try
            {
                var dinfo = Directory.GetAccessControl(ThrtsDirName);
                System.Security.Principal.WindowsIdentity current_user = System.Security.Principal.WindowsIdentity.GetCurrent();
                
                // Gathers the user's owner, user and group SIDs, then keeps the directory's
                // explicit and inherited rules that name any of them.
                var identifierReferences = new SecurityIdentifier[] { current_user.Owner, current_user.User }.Cast<IdentityReference>().Concat(current_user.Groups);
				var rules = dinfo.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)).OfType<FileSystemAccessRule>().Where(rule => identifierReferences.Contains(rule.IdentityReference));

				
                // Fails when no rule applies, or when no applying rule carries the full Write
                // rights set.
                if (rules.Count() < 1 || rules.All(rule => (rule.FileSystemRights & FileSystemRights.Write) != FileSystemRights.Write))
                {
                    Console.WriteLine("アクセス権がありません");
                    return false;
                }
                
            }
            catch (PlatformNotSupportedException)
            {
                // no Windows access rules under Mono: writing the patch shows whether the folder can be written
            }
            catch (Exception e)
            {
                Console.WriteLine("フォルダのチェックに失敗しました");
                return false;
            }
			
			// This folder holds the .tmp downloads and the .patch archives.
			if (!Directory.Exists(PatchDirName))
            {
                try
                {
                    Directory.CreateDirectory(PatchDirName);
                }
                catch (Exception e)
                {                
					Console.WriteLine("パッチフォルダの作成に失敗しました");
                    return false;
                }
            }
			if(!CheckVersion()){
				// A null value here means no server answered in the expected four-digit form.
				if(LatestVersion == null){
					Console.WriteLine("バージョン情報の取得に失敗しました");
					return false;
				}
				Console.WriteLine("パッチ情報を取得しています");
				// Must be true before the chain starts, since OnDownloadInfo and OnDownloadData
				// stop once it is false.
				running = true;
				FetchUpdateInfo(LatestVersion);
			}else{
				Console.WriteLine("最新バージョンです。Enterキーを押してください。");
			}

			return true;
		}
        /// <summary>
        /// Cleared to stop the chain by too many infos, a hash mismatch, a failed extraction or an
        /// updater replacement.
        /// </summary>
        private bool running = true;
        private string[] thrtsRelatedProcess = { "thrts", "thrtsSettingTool", "thrtsMapEditor" };
		
		
		/// <summary>
		/// Overwritten in the constructor and again by CheckVersion.
		/// </summary>
		private String infoUrlBase = ServerUrl(@"https://info1.patchserver.example/patches/");
		private string[] infoUrls = 
		{
			ServerUrl(@"https://info1.patchserver.example/"),
			ServerUrl(@"https://info2.patchserver.example/")
		};
		/// <summary>
		/// Patch archives come from this separate host, joined with each info's UpdateDataURL.
		/// </summary>
		private String dataUrlBase = ServerUrl(@"http://data.patchserver.example/patches/");

		// THRTS_SERVER (a base URL such as http://127.0.0.1:18080/) takes the place of the scheme and host; the path stays
		private static String ServerUrl(String url)
		{
			var server = Environment.GetEnvironmentVariable("THRTS_SERVER");
			return String.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).AbsolutePath;
		}
		/// <summary>
		/// Replaced on every fetch, so it always holds the most recent transfer; the
		/// updater-replacement path cancels it if busy.
		/// </summary>
		private WebClient downloadClient;


		/// <summary>
		/// The server's four-digit version, or null after a failed check; OnDownloadInfo fills it
		/// from an info file only while it is still null.
		/// </summary>
		public String LatestVersion;

		private int infoUrlIndex;

		/// <summary>
		/// Starts the download of one version's info file and returns true; a null version does
		/// nothing and returns false. Completion runs downloadUpdateInfoComplete, which hands the
		/// bytes to OnDownloadInfo.
		/// </summary>
		private bool FetchUpdateInfo(String version = null)
		{
			if (version == null)
				return false;
			State = UpdateState.FetchInfo;
			downloadClient = new WebClient();
			downloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadProgressChanged);
			downloadClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(downloadUpdateInfoComplete);
			
			string UpdateInfoUrl = String.Empty;
			
			//非同期でWebClientに指定したURLのデータを取得する処理を呼び出しています.

			UpdateInfoUrl = infoUrlBase + "DalteNiaUpdateInfo_" + version  + ".dat";
			downloadClient.DownloadDataAsync(new Uri(UpdateInfoUrl));
			return true;
		}

		/// <summary>
		/// Downloads the patch at the top of the stack without removing it, since OnDownloadData
		/// pops it later. The target is the URL's file name with .tmp in the patches folder:
		/// a/p123.zip gives .\patches\p123.tmp. An empty stack does nothing.
		/// </summary>
		private bool FetchUpdateData()
		{
			if (updates.Count > 0)
			{
				State = UpdateState.FetchData;
				lock (updates){
					var update = updates.First();
		
					downloadClient = new WebClient();
					downloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadProgressChanged);
					downloadClient.DownloadFileCompleted += new AsyncCompletedEventHandler(downloadUpdateDataComplete);
		
					var path = PatchDirName + Path.GetFileNameWithoutExtension(update.Info.UpdateDataURL) + ".tmp";
					downloadClient.DownloadFileAsync(new Uri(dataUrlBase + update.Info.UpdateDataURL), path);
				}
			}

			return true;
		}

		/// <summary>
		/// Decodes one info file with a fresh Extractor and pushes it. More than 100 pushed infos
		/// stops the chain.
		/// </summary>
		private void OnDownloadInfo(Byte[] data)
		{
			Extractor update = new Extractor();
			update.SetKeyXml(privKeyXml);
			update.SetSignKeyXml(pubKeyXml);

			if (update.ExtractUpdateInfo(data))
			{
				lock (updates)
				{
					if (LatestVersion == null) 
						LatestVersion = update.Info.Version;
					updates.Push(update);
					if(updates.Count() > 100){
						
						Console.WriteLine("パッチの数が多すぎます。手動でパッチを当ててください");
						running = false;
					}
					else
						Console.WriteLine("Version : " + update.Info.Version + ", 必要( " + update.Info.RequireVersion + " )");

				}
			if (!running)
	        {
	            Console.WriteLine("アップデート情報の取得に失敗しました");
	            State = UpdateState.None;
	            return;
	        }
				// Walks back through required versions. Say 0910 is installed, 0912 requires 0911,
				// and 0911 requires 0910: 0912 and 0911 are pushed, and since 910 is not above 910
				// the walk ends and the download of 0911 begins.
				if(update.Info.RequireVersion != null)
					if(Int32.Parse(update.Info.RequireVersion) > Int32.Parse(CurrentVersion))
					{
						FetchUpdateInfo(update.Info.RequireVersion);
						return;
					}
				Console.WriteLine("パッチをダウンロードしています");
				FetchUpdateData();
			}

			return;
		}

		private void OnDownloadData(Byte[] inData)
		{
			
			// Download completion always reaches here with inData null, after the top entry's .tmp
			// file was written.
			State = UpdateState.ExtractData;
			Extractor update;
			lock (updates)
				update = updates.Pop();

			if (update == null)
				throw new Exception("パッチのダウンロードに失敗しました");

	        // A mismatch or an unreadable file deletes the download and stops the chain.
	        if (update.Info.DataHash != null)
	        {
	            bool hashMatch = false;
				var path = PatchDirName + Path.GetFileNameWithoutExtension(update.Info.UpdateDataURL) + ".tmp";

	            try
	            {
	                var fStream = new FileStream(path, FileMode.Open);
	                if (fStream != null)
	                {
	                    var computedHash = UpdateInfo.Sha.ComputeHash(fStream);
	                    fStream.Close();
	                    fStream = null;

	                    hashMatch = computedHash.SequenceEqual(update.Info.DataHash);
	                }
	            }
	            catch
	            {
	                hashMatch = false;
	            }

	            if (!hashMatch)
	            {
	                if (File.Exists(path))
	                    File.Delete(path);

	                Console.WriteLine("パッチの適用に失敗しました");
					running = false;
					State = UpdateState.None;
					return;
	            }
	        }
			Console.WriteLine("パッチ "+ update.Info.Version + " を適用しています");
			lock (ExtractLockObject)
	        {
				if(!running)
				 {
					State = UpdateState.None;
					return;
				 }
				
	            // The next download runs while this patch is unpacked; its own completion blocks
	            // on ExtractLockObject until this extraction finishes.
	            if (updates.Count > 0)
					FetchUpdateData();

	            var outPath = PatchDirName + Path.GetFileNameWithoutExtension(update.Info.UpdateDataURL) + ".patch";

	            if (!Directory.Exists(Path.GetDirectoryName(outPath)))
	                Directory.CreateDirectory(Path.GetDirectoryName(outPath));

	            // The patch is read from the .tmp file, which is deleted once extraction succeeds.
	            if (inData == null)
				{
					var inputPath = PatchDirName + Path.GetFileNameWithoutExtension(update.Info.UpdateDataURL)+".tmp";
	                if (!update.ExtractUpdatedDataToFile(inputPath, outPath))
	                {
	                    throw new Exception("パッチの適用に失敗しました");
	                }
					if(File.Exists(inputPath))
						File.Delete(inputPath);
	            }
	            else if (!update.ExtractUpdatedDataToFile(inData, outPath))
	            {
	                throw new Exception("パッチの適用に失敗しました");
	            }
				Console.WriteLine("パッチ " + update.Info.Version +" を保存しました");

		        var zFile = new ZipFile(outPath);
	            bool updaterReplacement = false;
				var files = new Dictionary<ZipEntry, FileStream>();
	            try
	            {
					

					// Every entry is checked before any is written, so one entry resolving outside
					// the directory rejects the whole patch.
					foreach (var entry in zFile.Entries)
					{
						if (!IsInsideDirectory(ThrtsDirName, entry.FileName))
							throw new Exception("パッチの適用に失敗しました");
					}

	                // Opening each target for read and write first makes a locked or read-only
	                // file fail the patch before any entry is extracted. Any leftover .tmp beside
	                // the target is deleted, and errors from that are ignored.
	                foreach (var entry in zFile.Entries)
	                {
	                    if (!files.ContainsKey(entry))
	                    {
	                        if (entry.IsDirectory)
	                        {
	                            if (!Directory.Exists(ThrtsDirName + entry.FileName))
	                                Directory.CreateDirectory(ThrtsDirName + entry.FileName);
	                        }
	                        else
	                        {
	                            string dirname = Path.GetDirectoryName(ThrtsDirName + entry.FileName);
	                            if (!Directory.Exists(dirname))
	                                Directory.CreateDirectory(dirname);

	                            var fStream = new FileStream(ThrtsDirName + entry.FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
	                            files.Add(entry, fStream);
	                            try
	                            {
	                                File.Delete(ThrtsDirName + entry.FileName + ".tmp");
	                            }
	                            catch
	                            {
	                            }
	                        }
	                    }
	                }
					Console.WriteLine("パッチ " + update.Info.Version + " を適用する準備が整いました");

	                // Each stream is closed just before its entry overwrites the file. A name
	                // containing "updater" marks that the updater itself is being replaced.
	                foreach (var cur in files)
	                {
	                    if (cur.Key.FileName.Contains("updater"))
	                        updaterReplacement = true;

	                    cur.Value.Close();
	                    cur.Key.Extract(ThrtsDirName, ExtractExistingFileAction.OverwriteSilently);
	                }
	                files.Clear();
	            }
	            catch (Exception e)
	            {
					// Closes the streams still open and clears running so later completions stop,
					// then rethrows.
					foreach (var f in files.Values)
						f.Close();
					Console.WriteLine("パッチの適用に失敗しました");
					running = false;
	                throw e;
	            }
	            finally
	            {
					zFile.Dispose();
	            }
				// Reaching the latest version ends the chain. A replaced updater on an earlier
				// patch also ends it, and any running download is cancelled; both paths delete the
				// lock file in the temp folder when the updater changed.
				if (update.Info.Version == LatestVersion)
	            {
					Console.WriteLine("アップデートが完了しました。Enterキーを押してください。");
					State = UpdateState.None;
	                if (updaterReplacement)
	                {
	                    if(File.Exists(System.IO.Path.GetTempPath() + "\\lotscraft_update.lock"))
							File.Delete(System.IO.Path.GetTempPath() + "\\lotscraft_update.lock");
	                }
	            }
				else if (updaterReplacement)
				{
					if(File.Exists(System.IO.Path.GetTempPath() + "\\lotscraft_update.lock"))
						File.Delete(System.IO.Path.GetTempPath() + "\\lotscraft_update.lock");
					running = false;
					if (downloadClient.IsBusy)
                        downloadClient.CancelAsync();
					Console.WriteLine("アップデータを再起動します。");
					State = UpdateState.None;
					return;
				}
		        	
				
			}
			
		}

		/// <summary>
		/// Resolves both paths fully and compares prefixes case-insensitively. The trailing
		/// separator keeps a sibling such as C:\game2 from matching C:\game. An entry "../x.dll"
		/// resolves to the parent, so the check returns false.
		/// </summary>
		private static bool IsInsideDirectory(string baseDir, string entryName)
		{
			var basePath = Path.GetFullPath(baseDir);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		#region Events

		/// <summary>
		/// Rewrites one console line in place; the format's indexes print bytes received before the
		/// total.
		/// </summary>
		private void downloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			Console.Write("{0}% ({2} / {1} byte)\r", e.ProgressPercentage, e.TotalBytesToReceive,e.BytesReceived);
			Progress = e.ProgressPercentage;
		}

		/// <summary>
		/// An error or a cancellation sets State to None, which ends Main's wait.
		/// </summary>
		private void downloadUpdateInfoComplete(object sender, DownloadDataCompletedEventArgs e)
		{
			Console.WriteLine();
			if (e.Error != null)
			{
				Console.WriteLine("エラー:{0}", e.Error.Message);
				State = UpdateState.None;
				return;
			}
			if (e.Cancelled)
			{
				Console.WriteLine("キャンセルされました。");
				State = UpdateState.None;
				return;
			}

			OnDownloadInfo(e.Result);
		}

		/// <summary>
		/// On error, TryEnter shows whether an extraction holds ExtractLockObject. The error is
		/// reported and State reset only when the lock was free and the chain is still running;
		/// otherwise the failed download's entry is popped. A successful download goes to
		/// OnDownloadData.
		/// </summary>
		private void downloadUpdateDataComplete(object sender, AsyncCompletedEventArgs e)
		{
			
			Console.WriteLine();
			if (e.Error != null)
			{
				bool lockTaken = false;
				try{
					lockTaken = Monitor.TryEnter(ExtractLockObject);
				}
				finally{
					if(running && lockTaken){
						Console.WriteLine("エラー:{0}", e.Error.Message);
						State = UpdateState.None;
					}
					else{
						lock(updates){
							updates.Pop();
						}
					}
					if(lockTaken)
						Monitor.Exit(ExtractLockObject);
					
				}
			} 
			else
			{
				if (e.Cancelled)
				{
					Console.WriteLine("キャンセルされました。");
					State = UpdateState.None;
					return;
				}
				OnDownloadData(null);
			}
			
		}
		#endregion
	}
}
