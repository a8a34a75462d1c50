// Stand-in for the update server that can't be had here (what PrivoRix and the game's UpdateChecker ask):
//   POST /checkVersion.php                          -> the version it is set to (--version), four digits
//   GET  /patches/DalteNiaUpdateInfo_{version}.dat  -> the update information (011's UpdateInfo), encrypted and signed in the update format
//   GET  /patches/DalteNiaUpdateData_{version}.dat  -> the package: --update-folder zipped, encrypted and signed in the update format
// --tamper-package changes one byte of the package after its hash went into the update information.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;
using UpdateDataExpander;

namespace StandInServers
{
	public class UpdateServer : IRequestHandler
	{
		public string Version { get; private set; }
		public string InfoName { get; private set; }
		public string PackageName { get; private set; }

		private readonly byte[] info;
		private readonly byte[] package;

		public UpdateServer(Options options)
		{
			Version = options.Get("--version", "5223");
			InfoName = "DalteNiaUpdateInfo_" + Version + ".dat";
			PackageName = "DalteNiaUpdateData_" + Version + ".dat";
			string folder = options.Get("--update-folder");
			if (folder == null)
				return;

			// the package has its own pairs: the update information carries the private half that decrypts it
			// and the public half that verifies it
			var packageCrypt = new RSACryptoServiceProvider(DataDecryptor.DefaultRSAKeySize);
			var packageSign = new RSACryptoServiceProvider(DataDecryptor.DefaultRSAKeySize);
			package = UpdateDataEncryptor.Encrypt(Zip(folder), packageCrypt.ToXmlString(false), packageSign.ToXmlString(true));

			var updateInfo = new UpdateInfo();
			updateInfo.Version = Version;
			updateInfo.DataCryptoKeyXml = packageCrypt.ToXmlString(true);
			updateInfo.DataSignKeyXml = packageSign.ToXmlString(false);
			updateInfo.UpdateDataURL = PackageName;
			updateInfo.ComputeDataHash(package);
			info = UpdateDataEncryptor.Encrypt(updateInfo.Serialize(), UpdateKeys.InfoCryptKeyXml, UpdateKeys.InfoSignKeyXml);

			if (options.Has("--tamper-package"))
				package[package.Length / 2] ^= 0x01;
			Console.WriteLine("Update " + Version + ": " + PackageName + " (" + package.Length + " bytes) from " + Path.GetFullPath(folder));
		}

		private static byte[] Zip(string folder)
		{
			var zip = new ZipFile();
			zip.AddDirectory(folder);
			var stream = new MemoryStream();
			zip.Save(stream);
			return stream.ToArray();
		}

		public void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			if (path.Equals("/checkVersion.php", StringComparison.OrdinalIgnoreCase))
				StandInServer.Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes(Version));
			else if (info != null && path == "/patches/" + InfoName)
				StandInServer.Reply(context, 200, "application/octet-stream", info);
			else if (package != null && path == "/patches/" + PackageName)
				StandInServer.Reply(context, 200, "application/octet-stream", package);
			else
				StandInServer.Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
		}
	}
}
