// Stand-in for the servers that can't be had here: one HttpListener on 127.0.0.1 that hands each request
// to the handler registered for its path prefix. Each server (update, match/licence) is a handler class in its own file.
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandInServers
{
	class Program
	{
		static int Main(string[] args)
		{
			var options = new Options(args);
			var server = new StandInServer(options.GetInt("--port", 18080));

			// path prefix -> handler: one line per server
			server.Handle(new UpdateServer(options), "/checkVersion.php", "/patches/");
			server.Handle(new MatchServer(options), "/php/match/", "/InformationProduct.txt");

			server.Start();
			Console.WriteLine("Stand-in servers listening on " + server.BaseUrl + " (Ctrl+C to stop)");
			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
			return 0;
		}
	}

	// --name value pairs, and --flag alone (value "true").
	public class Options
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public Options(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (!args[i].StartsWith("--"))
					throw new ArgumentException("Unknown argument: " + args[i]);
				if (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
					values[args[i]] = args[++i];
				else
					values[args[i]] = "true";
			}
		}

		public string Get(string name, string defaultValue = null)
		{
			string value;
			return values.TryGetValue(name, out value) ? value : defaultValue;
		}

		public int GetInt(string name, int defaultValue)
		{
			string value = Get(name);
			return value == null ? defaultValue : int.Parse(value);
		}

		public bool Has(string name)
		{
			return values.ContainsKey(name);
		}
	}
}
