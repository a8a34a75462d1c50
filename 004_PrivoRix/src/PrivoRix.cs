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
		public const string ThrtsDirName    = @".\";
		public const string PatchDirName    = @".\patches\";

		public const string ThrtsExeName = "thrts.exe";
		private const string lockFileName = "lotscraft_update.lock";
		
		public enum UpdateState : int
		{
			None = 0,
			FetchInfo,
			FetchData,
			ExtractData,
			MoveData
		}

			

		public UpdateState State { get; private set;}
		private  Stack<Extractor> updates = new Stack<Extractor>();
		String privKeyXml = String.Empty;
		String pubKeyXml =String.Empty;

		public String CurrentVersion = String.Empty;
		private  Object ExtractLockObject = new Object();

		private float Progress = (float)0;
		public PrivoRix()
		{
			State = UpdateState.None;

			privKeyXml+="<RSAKeyValue>";
			privKeyXml+="<Modulus>YOUR_PRIVATE_KEY_MODULUS</Modulus>";
			privKeyXml+="<Exponent>AQAB</Exponent>";
			privKeyXml+="<P>YOUR_PRIVATE_KEY_P</P>";
			privKeyXml+="<Q>YOUR_PRIVATE_KEY_Q</Q>";
			privKeyXml+="<DP>YOUR_PRIVATE_KEY_DP</DP>";
			privKeyXml+="<DQ>YOUR_PRIVATE_KEY_DQ</DQ>";
			privKeyXml+="<InverseQ>YOUR_PRIVATE_KEY_INVERSEQ</InverseQ>";
			privKeyXml+="<D>YOUR_PRIVATE_KEY_D</D>";
			privKeyXml+="</RSAKeyValue>";
			

			pubKeyXml+="<RSAKeyValue>";
			pubKeyXml+="<Modulus>mcXeGO/CcN54TquG4Dv7df+CNj++3P1okEdO2ZSfPvYrDW43QkKFTRth0wx8+335LZXqkQqJJOsVZC6NxKWmTpXMMmOzUeqCJzSmyOQRjFPVh7aEZv7M/oZluJIcOTm3YAdeK5xWk7xDUXlklvxiwN1y/ryuXND/kR8ySNKZyTJjsrDYPVs/vyIVj7UMxEY6j2XM2o0nt/10tVVPXw6JFmGp9yhlHfPkdo2N5mTmiiEtouIUVKpjQ7txAJN2K4ADlpPYjWGNJlLX8Lax1FfKHPaGgOOCisqCwRIflLW63pczLWnchwMEp0XDSALK9x9hIOZcUL+qfrBsS2wpnV/2OQ==</Modulus>";
			pubKeyXml+="<Exponent>AQAB</Exponent>";
			pubKeyXml+="</RSAKeyValue>";


			Random rand = new Random();
			int inforndval = rand.Next(infoUrls.Length);
			infoUrlIndex = inforndval % (infoUrls.Length);
			infoUrlBase = infoUrls[infoUrlIndex] +  @"patches/";
		}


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
				LatestVersion = null;
			}
			finally{
				client.Dispose();
			}

			return false;
		}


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
                
                var identifierReferences = new SecurityIdentifier[] { current_user.Owner, current_user.User }.Cast<IdentityReference>().Concat(current_user.Groups);
				var rules = dinfo.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)).OfType<FileSystemAccessRule>().Where(rule => identifierReferences.Contains(rule.IdentityReference));

				
                if (rules.Count() < 1 || rules.All(rule => (rule.FileSystemRights & FileSystemRights.Write) != FileSystemRights.Write))
                {
                    Console.WriteLine("アクセス権がありません");
                    return false;
                }
                
            }
            catch (Exception e)
            {
                Console.WriteLine("フォルダのチェックに失敗しました");
                return false;
            }
			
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
				Console.WriteLine("パッチ情報を取得しています");
				running = true;
				FetchUpdateInfo(LatestVersion);
			}else{
				Console.WriteLine("最新バージョンです。Enterキーを押してください。");
			}

			return true;
		}
        private bool running = true;
        private string[] thrtsRelatedProcess = { "thrts", "thrtsSettingTool", "thrtsMapEditor" };
		
		
		private String infoUrlBase = @"https://info1.patchserver.example/patches/";
		private string[] infoUrls = 
		{
			@"https://info1.patchserver.example/",
			@"https://info2.patchserver.example/"
		};
		private String dataUrlBase = @"http://data.patchserver.example/patches/";
		private WebClient downloadClient;


		public String LatestVersion;

		private int infoUrlIndex;

		private bool FetchUpdateInfo(String version = null)
		{
			State = UpdateState.FetchInfo;
			downloadClient = new WebClient();
			downloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadProgressChanged);
			downloadClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(downloadUpdateInfoComplete);
			
			string UpdateInfoUrl = String.Empty;
			
			//非同期でWebClientに指定したURLのデータを取得する処理を呼び出しています.

			if (version == null)
				return false;
			UpdateInfoUrl = infoUrlBase + "DalteNiaUpdateInfo_" + version  + ".dat";
			downloadClient.DownloadDataAsync(new Uri(UpdateInfoUrl));
			return true;
		}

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
			
			State = UpdateState.ExtractData;
			Extractor update;
			lock (updates)
				update = updates.Pop();

			if (update == null)
				throw new Exception("パッチのダウンロードに失敗しました");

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
				
	            if (updates.Count > 0)
					FetchUpdateData();

	            var outPath = PatchDirName + Path.GetFileNameWithoutExtension(update.Info.UpdateDataURL) + ".patch";

	            if (!Directory.Exists(Path.GetDirectoryName(outPath)))
	                Directory.CreateDirectory(Path.GetDirectoryName(outPath));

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
	            try
	            {
					

					foreach (var entry in zFile.Entries)
					{
						if (!IsInsideDirectory(ThrtsDirName, entry.FileName))
							throw new Exception("パッチの適用に失敗しました");
					}

					var files = new Dictionary<ZipEntry, FileStream>();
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
					Console.WriteLine("パッチの適用に失敗しました");
					running = false;
	                throw e;
	            }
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

		private static bool IsInsideDirectory(string baseDir, string entryName)
		{
			var basePath = Path.GetFullPath(baseDir);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		#region Events

		private void downloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			Console.Write("{0}% ({2} / {1} byte)\r", e.ProgressPercentage, e.TotalBytesToReceive,e.BytesReceived);
			Progress = e.ProgressPercentage;
		}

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

		private void downloadUpdateDataComplete(object sender, AsyncCompletedEventArgs e)
		{
			
			Console.WriteLine();
			if (e.Error != null)
			{
				bool flag = false;
				try{
					flag = Monitor.TryEnter(ExtractLockObject);
				}
				finally{
					if(running && flag != false){
						Console.WriteLine("エラー:{0}", e.Error.Message);
						State = UpdateState.None;
					}
					else{
						lock(updates){
							updates.Pop();
						}
					}
					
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
