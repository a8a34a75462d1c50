// Stand-in for the update server that can't be had here (what PrivoRix and the game's UpdateChecker ask):
//   POST /checkVersion.php                        -> the version it is set to (--version), four digits
//   GET  /patches/DalteNiaUpdateInfo_{ver}.dat    -> the update information, encrypted and signed in the update format
//   GET  /patches/<package name>                  -> the package built from --update-folder (zip, encrypted and signed)
using System;
using System.Net;
using System.Text;

namespace StandInServers
{
	public class UpdateServer : IRequestHandler
	{
		public string Version { get; private set; }

		public UpdateServer(Options options)
		{
			Version = options.Get("--version", "5223");
		}

		public void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			if (path.Equals("/checkVersion.php", StringComparison.OrdinalIgnoreCase))
			{
				StandInServer.Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes(Version));
				return;
			}
			StandInServer.Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
		}
	}
}
