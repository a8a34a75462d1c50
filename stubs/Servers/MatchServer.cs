// Stand-in for the match service (with the account and licence check) and the news page that can't be had here.
//   /php/match/auth_account.php, fetch_account.php, set_name.php -> 401: the licence/account check always refuses
//   /php/match/*.php (the game's Network/Hasse/Match.cs and AutoMatch.cs) -> the requests decrypted with the
//     service key (the game's Core.cs holds the public half) and worked on: rooms kept in memory, the lounge
//     list built from them, match IDs handed out, the reachability of a port tried by connecting back, uploads kept,
//     auto-match pairs and start_exchanger.php given a relay (002's TransTcpServer) on this machine; AccountID
//     numbers the players' accounts
//   /InformationProduct.txt -> the news text (--news FILE, or one line saying where it comes from)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace StandInServers
{
	public class MatchServer : IRequestHandler
	{
		// The private half of the service key pair of this stand-in (the game encrypts with the public half).
		const string serviceKeyXml = "<RSAKeyValue><Modulus>nnptV0RUvF4nm0iRqUAXUgCAh9yp0Y0sKjD4d9ogsdCvPAMKjzggDFSF+Coyn4y1eVfYJ6G1k++EgbNBlR05Nd+2OjQ0+TpMK10Y54ZxOL3Jz2heqUjqyXD1GcQRs4tj8gIr5qOymgA5nxVlAzRcb/B+YvmZUmxbDn8px0qZrX7dRWseLNUCmoXHplPGfoblDhWV+FwdsbdAclft5vo05XBepug9SpbLrBBMykUJoFiCGMJhGQdwCgB9GEMU0UswgyHL/LlHGBpQhR/0wJ5nQqb39HWRQt0JnLSV9pW+8gzuM6MHC5kDehYo2LvosQGpJGQEkIg66PSKo0aOQePoxw==</Modulus><Exponent>AQAB</Exponent><P>suvne8Y0QMecKZ4lVWtVt16RlUf3Pqs0YNRQpaFIQFuxjOnCplnDn7B0Resv6Epu4zDlAbBWQxdHcdEOAaX7gjwDYR7e28wAB2vwkhUrp8DHLED5fzrkVNKkmNYwTmmEmsn8OBgwIdIV5WSi8KHDNvLweUlryF0EOXZ2faPaQx8=</P><Q>4r/3fuFsydUlaKNEeGDh6AsD/S2ZfF/mfgZObx2iDH8nBVmscYdWc33o7bn0DKmnhYFV7WA3YeoLi/52mnOSwcJ6UhrrxGYFZq/nIC+FLrijYbtDHoEzvl+Nf4AKuslHtkjpWpqd8UN3E7Gn2vNXUMCvCecRRBaGCi3IluEmDVk=</Q><DP>KLEgR3UvgyAisxBlm0S7DOY0JAhnAdi8I92FrfW9Ue3ItqyfeWfm5tWhzBkOHz12dLM1EipBpCaSOB98mQFf7yGo/xifRMvjocx5vS+VaySb58OrOrVxIp15k8z61YqH/xA7DaLqp3Z5Rl+Z8zJHDKM578uz+LC2+j6n+jEeva8=</DP><DQ>yydM+hvEGUzjmE13QhcjL3/3EfWx51IQs2a5DSrSjjm53zxJmOm1lgIAGEWbl2DFG4MWVnf3Br3nnITfBGB54yl36GoARFVXj3oYLKkGvSZmE2DwsLr3fiAkKVCxzEob+wB2Olv/GDLm0/k+t5d/6nTIHqosuQEpFKOSbUPJkPk=</DQ><InverseQ>GUcmFJzwvNz/iGa8bRljIJdn0gO9ZJgjHjEeej18Fqyd96+xjeTYPPeP/XhdGxhTnDBzIF5dfWUnf1iB646zyWu6CiVWmssbAWVs4q3SwgOfozjVpe1rkUVxEsGCe/CiOgquqO0C12oV3eJbHxwyQ4xH4RoXlQDNLf82iNB7i24=</InverseQ><D>CjAKmWKOI/HVj/jxTDUPirj3ikRYMl1l6mxtfJ7sHSIyMaRsaFqOTNyeJB7qVDFidSN9hMazeogaN5BDdgeD5v+zojg6846Y2OzKLhAJdUFWGNw3waArX7nAN+DP1n/uc99J3TDGyXmcOqrQbI1QJ+4I4enzvkWy8NKh5+rWyD1WfftxSR3XIlwbppoX37aS3olQMHdMpzNEXtGGPDoRi6TIgdiG3ColXgdGZYmj35L8OQgZ/4t8ztkAZre/4OfnOHuoD9fxqLbM+0Gm7HqQJS+aDFf058P/p0cuNkG+j0XjE/i54v9gxsW+6TwGSAXqs2oeewMdAHVNjRV48PickQ==</D></RSAKeyValue>";

		class Room
		{
			public int ID;
			public int Key;
			public string Addresses;
			public int Port;
			public string Name;
			public bool Locked;
			public string Mission;
			public int ObserverMax;
			public bool Coop;
			public bool Beginner;
			public string Version;
			public int GameType;
			public int Players;
			public int Observers;
			public bool Started;
			public string Owner;
			public string MapKind = string.Empty;
			public string MapName = string.Empty;
			public List<string> Bombs = new List<string>();
			public List<string> Entries = new List<string>();
			public int Winner = -1;
		}

		readonly object sync = new object();
		readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
		readonly List<string> automatchQueue = new List<string>();
		readonly Dictionary<string, int> automatchMatches = new Dictionary<string, int>();
		readonly Dictionary<string, int> accounts = new Dictionary<string, int>();
		readonly List<ConnectLayer.TransTcpServer> relays = new List<ConnectLayer.TransTcpServer>();
		int nextID = 1;
		readonly string newsText;

		public List<KeyValuePair<string, byte[]>> Uploads { get; private set; }

		/// <summary>The results reported (report_match.php): the winner by match ID.</summary>
		public Dictionary<int, int> Reports { get; private set; }

		public MatchServer(Options options)
		{
			Uploads = new List<KeyValuePair<string, byte[]>>();
			Reports = new Dictionary<int, int>();
			string newsFile = options.Get("--news");
			newsText = newsFile != null ? File.ReadAllText(newsFile) : "News of the stand-in server (--news FILE sets it).";
		}

		public void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			if (path.Equals("/InformationProduct.txt", StringComparison.OrdinalIgnoreCase))
			{
				Reply(context, 200, newsText);
				return;
			}

			string page = path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();
			if (page == "auth_account.php" || page == "fetch_account.php" || page == "set_name.php")
			{
				Reply(context, 401, "unauthorized");
				return;
			}

			string body;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			string[] parts = body.Split('|');
			Request request;
			try
			{
				request = new Request(Decrypt(parts[0]));
			}
			catch (Exception)
			{
				Reply(context, 400, "ERROR: bad request");
				return;
			}

			lock (sync)
			{
				string result = Dispatch(page, request, parts, context.Request.RemoteEndPoint.Address);
				if (result == null)
					Reply(context, 404, "not found");
				else
					Reply(context, 200, result);
			}
		}

		string Dispatch(string page, Request request, string[] parts, IPAddress caller)
		{
			switch (page)
			{
				case "fetch_lounges.php":
					request.Common(false);
					return LoungeXml().ToString();
				case "check_reachable.php":
					request.Common(false);
					return CheckReachable(caller, int.Parse(request.Take(5))) ? "success" : "failure";
				case "submit_match.php":
					return SubmitMatch(request, caller).ToString();
				case "set_inroom_count.php":
					{
						Room room = FindRoom(request.Common(true));
						int players = Convert.ToInt32(request.Take(1), 16);
						int observers = Convert.ToInt32(request.Take(1), 16);
						if (room == null) return "ERROR: no such match";
						room.Players = players;
						room.Observers = observers;
						return "OK";
					}
				case "keepalive_match.php":
					return FindRoom(request.Common(true)) != null ? "OK" : "ERROR: no such match";
				case "go_select.php":
				case "go_wait.php":
					{
						Room room = FindRoom(request.Common(true));
						if (room == null) return "ERROR: no such match";
						room.Started = page == "go_select.php";
						return "OK";
					}
				case "remove_match.php":
					{
						int id = request.Common(true);
						return rooms.Remove(id) ? "OK" : "ERROR: no such match";
					}
				case "start_match.php":
					return StartMatch(request, parts);
				case "set_bombs.php":
					{
						Room room = FindRoom(request.Common(true));
						int count = int.Parse(request.Take(2));
						if (room == null) return "ERROR: no such match";
						var list = new Request(Decrypt(parts[1]));
						room.Bombs.Clear();
						for (int i = 0; i < count; i++)
						{
							string player = list.Take(8);
							room.Bombs.Add(player + ":" + list.Pack() + "," + list.Pack() + "," + list.Pack());
						}
						return "OK";
					}
				case "report_match.php":
					{
						Room room = FindRoom(request.Common(true));
						if (room == null) return "ERROR: no such match";
						room.Winner = int.Parse(request.Take(2));
						Reports[room.ID] = room.Winner;
						return "OK";
					}
				case "set_map.php":
					{
						request.Take(44);
						request.Take(44);
						request.Pack();
						request.Version();
						Room room = FindRoom(Convert.ToInt32(request.Take(8), 16));
						if (room == null) return "ERROR: no such match";
						room.MapKind = request.Pack();
						room.MapName = request.Pack();
						return "OK";
					}
				case "upload_err.php":
					{
						int id = request.Common(true);
						string name = request.Pack();
						Uploads.Add(new KeyValuePair<string, byte[]>("err/" + id + "/" + name, Convert.FromBase64String(parts[1])));
						return "OK";
					}
				case "upload_replay.php":
					{
						int id = request.Common(true);
						Uploads.Add(new KeyValuePair<string, byte[]>("replay/" + id, Convert.FromBase64String(parts[1])));
						return "OK";
					}
				case "start_exchanger.php":
					{
						request.Common(false);
						int key = new Random().Next();
						return new XElement("exchanger", new XElement("host", "127.0.0.1"), new XElement("port", StartRelay(key, 8)), new XElement("key", key)).ToString();
					}
				case "enter_automatch.php":
					request.Common(false);
					if (!automatchQueue.Contains(request.Player)) automatchQueue.Add(request.Player);
					return "OK";
				case "leave_automatch.php":
					request.Common(false);
					automatchQueue.Remove(request.Player);
					automatchMatches.Remove(request.Player);
					return "OK";
				case "waits_automatch.php":
					request.Common(false);
					return automatchQueue.Count.ToString();
				case "check_automatch.php":
					request.Common(false);
					return CheckAutoMatch(request.Player, request.VersionKey).ToString();
			}
			return null;
		}

		Room FindRoom(int id)
		{
			Room room;
			return rooms.TryGetValue(id, out room) ? room : null;
		}

		int SubmitMatch(Request request, IPAddress caller)
		{
			request.Common(false);
			var room = new Room();
			room.Version = request.VersionName;
			room.Owner = request.Player;
			string localAddresses = request.Pack();
			room.Port = int.Parse(request.Take(5));
			room.Key = Convert.ToInt32(request.Take(8), 16);
			room.Name = request.Pack();
			room.Locked = request.Pack().Length > 0;
			room.Mission = request.Pack();
			room.ObserverMax = int.Parse(request.Take(2));
			room.Coop = request.Take(1) == "1";
			room.Beginner = request.Take(1) == "1";
			request.Take(16);
			room.GameType = Convert.ToInt32(request.Take(1), 16);
			var addresses = new List<string> { caller.ToString() };
			addresses.AddRange(localAddresses.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Where(a => a != caller.ToString()));
			room.Addresses = string.Join(",", addresses.Select(a => a + ":" + room.Port));
			room.ID = nextID++;
			rooms[room.ID] = room;
			return room.ID;
		}

		string StartMatch(Request request, string[] parts)
		{
			int id = request.Common(true);
			int count = int.Parse(request.Take(2));
			Room room = FindRoom(id);
			if (room == null)
			{
				room = new Room { ID = nextID++, Version = request.VersionName, Owner = request.Player, Name = string.Empty, Mission = string.Empty, Addresses = string.Empty };
				rooms[room.ID] = room;
			}
			room.Started = true;
			room.Entries.Clear();
			if (parts.Length > 1)
			{
				var list = new Request(Decrypt(parts[1]));
				for (int i = 0; i < count; i++)
				{
					string user = list.Take(8);
					string team = list.Take(2);
					string playerNo = list.Take(2);
					room.Entries.Add(user + "/" + team + "/" + playerNo + "/" + list.Pack());
				}
			}
			return room.ID.ToString();
		}

		XElement LoungeXml()
		{
			return new XElement("matches", rooms.Values.Where(r => r.Name.Length > 0).Select(r => new XElement("match",
				new XAttribute("id", r.ID),
				new XAttribute("key", r.Key),
				new XElement("server", r.Started ? string.Empty : r.Addresses),
				new XElement("version", r.Version),
				new XElement("name", r.Name),
				new XElement("category", r.Mission),
				new XElement("mode", r.Coop ? "coop" : "vs"),
				new XElement("note", r.Beginner ? "beginner" : string.Empty),
				new XElement("locked", r.Locked ? "true" : "false"))));
		}

		// A relay (002's TransTcpServer) on a free port of this machine that lets in the clients with the key; its port, 0 if it failed.
		int StartRelay(int key, int maxClients)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var relay = new ConnectLayer.TransTcpServer(port, maxClients, -1, false);
			relay.Key = key;
			if (!relay.StartListening(port)) return 0;
			relays.Add(relay);
			return port;
		}

		// The account of a player (nick and serial hash), numbered when the service first sees him.
		public int AccountID(string nick, string serialHash)
		{
			lock (sync)
				return Account(nick + "/" + serialHash);
		}

		int Account(string player)
		{
			if (!accounts.ContainsKey(player)) accounts[player] = 1000001 + accounts.Count;
			return accounts[player];
		}

		// Two players waiting are paired into a match; the first one in the queue hosts. The match gets its relay
		// (002's TransTcpServer on a free port of this machine, keyed as the game keys its connection), named in <server>.
		XElement CheckAutoMatch(string player, int versionKey)
		{
			int id;
			if (!automatchMatches.TryGetValue(player, out id) && automatchQueue.Count >= 2 && automatchQueue.Contains(player))
			{
				var pair = automatchQueue.Take(2).ToList();
				var room = new Room { ID = nextID++, Key = new Random().Next(), Owner = pair[0], Name = string.Empty, Mission = string.Empty, Version = string.Empty };
				room.Port = StartRelay(room.Key ^ versionKey, 2);
				room.Addresses = room.Port != 0 ? "127.0.0.1:" + room.Port : string.Empty;
				rooms[room.ID] = room;
				foreach (var p in pair)
				{
					automatchQueue.Remove(p);
					automatchMatches[p] = room.ID;
				}
				id = room.ID;
			}
			var matches = new XElement("matches");
			Room match = FindRoom(id);
			if (match != null)
			{
				matches.Add(new XElement("match",
					new XAttribute("id", match.ID),
					new XAttribute("key", match.Key),
					new XElement("server", match.Addresses),
					new XElement("version", match.Version),
					new XElement("name", match.Name),
					new XElement("category", match.Mission),
					new XElement("mode", "vs"),
					new XElement("note", string.Empty),
					new XElement("host_id", Account(match.Owner)),
					new XElement("locked", "false")));
			}
			return matches;
		}

		static bool CheckReachable(IPAddress caller, int port)
		{
			using (var client = new TcpClient())
			{
				try
				{
					return client.ConnectAsync(caller, port).Wait(2000) && client.Connected;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		static byte[] Decrypt(string base64)
		{
			byte[] cipher = Convert.FromBase64String(base64);
			using (var rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(serviceKeyXml);
				int blockSize = rsa.KeySize / 8;
				var plain = new MemoryStream();
				for (int offset = 0; offset < cipher.Length; offset += blockSize)
				{
					byte[] block = new byte[blockSize];
					Array.Copy(cipher, offset, block, 0, blockSize);
					byte[] decrypted = rsa.Decrypt(block, false);
					plain.Write(decrypted, 0, decrypted.Length);
				}
				return plain.ToArray();
			}
		}

		static void Reply(HttpListenerContext context, int status, string text)
		{
			StandInServer.Reply(context, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
		}

		// The fields of a request as the game packs them: fixed-width ASCII fields, and strings with a two-digit
		// byte length in front (Core.packString_D2).
		class Request
		{
			readonly byte[] data;
			int position;

			public string Player { get; private set; }
			public string VersionName { get; private set; }
			public int VersionKey { get; private set; }

			public Request(byte[] data)
			{
				this.data = data;
			}

			public string Take(int length)
			{
				string text = Encoding.UTF8.GetString(data, position, length);
				position += length;
				return text;
			}

			public string Pack()
			{
				return Take(int.Parse(Take(2)));
			}

			public void Version()
			{
				VersionKey = int.Parse(Take(4));
				VersionName = Pack();
			}

			// random part, [match ID], nick, serial hash, version; returns the match ID (0 without one)
			public int Common(bool withMatchID)
			{
				Take(44);
				int id = withMatchID ? Convert.ToInt32(Take(8), 16) : 0;
				string nick = Pack();
				string hash = Take(44);
				Player = nick + "/" + hash;
				Version();
				return id;
			}
		}
	}
}
