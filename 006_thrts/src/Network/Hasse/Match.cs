/*
 * Singleton client for a match server over HTTP. Each request method builds a text record from
 * fields supplied by Core (a random value, the padded nick, a hash and version info) plus its own
 * fixed-width fields, RSA-encrypts it through Core, and posts the Base64 result with Basic
 * credentials to one PHP script under a shared base URL. The instance holds match state that the
 * requests read and write: MatchID, set by JoinMatch directly or from digit-only replies to
 * RegisterMatch and StartMatch and sent by most later requests; gameType; and a set of player
 * tokens added through AddPlayer, which ReportMatch appends. Reset clears this state between
 * matches. Most network and encryption errors inside the request methods are caught and turned
 * into empty, null, false or fixed error strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

using System.Text.RegularExpressions;

using System.Windows.Forms;


using thrts.Game;
using thrts.Scene;


namespace thrts.Network.Hasse
{
    public class Match
    {
        /// <summary>
        /// Every endpoint URL is this base plus a script name. The same full URL is used both as
        /// the key for the credential and as the upload target, so the two must stay identical for
        /// the Basic credentials to be offered.
        /// </summary>
        static readonly string baseurl = ServerAddress.Resolve("http://match.example/php/match/");
        /// <summary>
        /// The constructor is private, so this field and the Instance property hand out the same
        /// object, and all match state below is shared process-wide.
        /// </summary>
        public static readonly Match instance = new Match();

        /// <summary>
        /// Sent as Basic credentials on every request. The constructor starts them as "anonymous"
        /// with an empty password, and Reset leaves both untouched.
        /// </summary>
        public string username { get; set; }
        public string password { get; set; }

        /// <summary>
        /// Zero means no match: CloseMatch refuses to run at zero, Reset sets it back to zero, and
        /// JoinMatch only stores values of 1 or more. Most requests send it as 8 lowercase hex
        /// digits, e.g. 300 becomes "0000012c".
        /// </summary>
        public int MatchID { get; set; }
        /// <summary>
        /// Requests write this with format "x1", so each member is one hex digit: IP_CONNECT is 0,
        /// the automatch members run from 1 to 5, and AUTOMATCH_TEST is 15, sent as "f".
        /// </summary>
        public enum GameType { 
            IP_CONNECT,
            AUTOMATCH_TEAM,
            AUTOMATCH_1V1,
            AUTOMATCH_2V2,
            AUTOMATCH_3V3,
            AUTOMATCH_4V4,
            AUTOMATCH_TEST = 15
        }
        public GameType gameType { get; set; }

        /// <summary>
        /// Used to turn each plain record into bytes before encryption; the Base64 request body is
        /// likewise sent as UTF-8 bytes.
        /// </summary>
        static Encoding utf8Encoding = Encoding.UTF8;

        /// <summary>
        /// Captured once when the singleton is built. Every request takes its random prefix, nick,
        /// hash, version block and RSA encryption from this object.
        /// </summary>
        Core core = Core.Instance;

        /// <summary>
        /// Per-match player tokens added through AddPlayer; being a set, adding an equal string
        /// twice keeps one copy. ReportMatch sends the non-empty ones in the set's enumeration
        /// order, which HashSet does not define.
        /// </summary>
        HashSet<string> playerUids = new HashSet<string>();
 
        Match()
        {
            username = "anonymous";
            password = string.Empty;
            gameType = GameType.IP_CONNECT;
            // This assignment is process-wide: with the default proxy set to null, other WebClient
            // and WebRequest instances in the program also connect directly unless they set their
            // own proxy.
            WebRequest.DefaultWebProxy = null;
        }

        /// <summary>
        /// Returns the same object as the public instance field.
        /// </summary>
        public static Match Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Returns the match state to its starting values, so the next match begins with no ID, no
        /// player tokens and a direct IP connection type. The credentials are kept.
        /// </summary>
        public void Reset()
        {
            playerUids.Clear();
            MatchID = 0;
            gameType = GameType.IP_CONNECT;
        }


        public int GetPlayerUidCount() {
            // Counts only non-empty tokens, the same filter ReportMatch applies; e.g. the set
            // {"a", "", "b"} gives 2.
            return playerUids.Where(i => i.Length > 0).Count();
        }

        /**
        * 代理サーバを取得する
        */
        public string RequestAlternativeHost()
        {
            // Returns null both when the core reports no connection and when the request fails, so
            // callers cannot tell these two cases apart. Otherwise the raw response text is
            // returned unparsed.
            if (!core.IsConnectSuccessed()) return null;

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            // Common header: the random value, the nick padded by packString_D2 to width 32, the
            // core hash and the packed version info. This request carries no match ID.
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();

            sendString += Core.Instance.GetPackedVersionInfo();

            //暗号化する
            string EncryptedData = string.Empty;
            // If encryption throws, the exception is dropped and EncryptedData stays the empty
            // string, which is then what gets posted.
            try
            {
                EncryptedData = core.RsaEncrypt_b64(utf8Encoding.GetBytes(sendString));
            }
            catch (Exception) { }

            string resultString = string.Empty;
            // A fresh WebClient is created for each call and disposed on exit, so no headers or
            // credentials carry over between requests.
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    // The credential is registered for this exact script URL and the Basic scheme,
                    // so it applies only to this address.
                    credentials.Add(new Uri(baseurl + "start_exchanger.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/startExchanger");
                    // UploadData posts the UTF-8 bytes of the Base64 text as the request body and
                    // blocks until the whole response arrives.
                    byte[] response = client.UploadData(baseurl + "start_exchanger.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception)
                {
                    resultString = null;
                }
            }
            return resultString;
        }

        /**
        * エラーログを送信する
        */
        public bool uploadErr(string path)
        {
            // Reads the whole file into memory and forwards it under a name prefixed with the
            // match ID in decimal, e.g. MatchID 42 and path "logs/err.txt" give "42_err.txt". Any
            // exception, including a missing file, leaves the result false.
            if (!core.IsConnectSuccessed())
            {
                return false;
            }

            bool result = false;
            try
            {

                using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    byte[] buf = new byte[fs.Length];
                    fs.Read(buf, 0, buf.Length);
                    // The prefix uses MatchID's plain ToString, not the 8-digit hex form that the
                    // request header uses.
                    result = uploadErr( MatchID + "_" + System.IO.Path.GetFileName(path) , buf);
                }
            }
            catch (Exception)
            {
                
            }
            return result;
        }

        /// <summary>
        /// The header, the error name and a hash of the payload go inside the RSA block. The
        /// payload itself is attached as plain Base64 after a "|" separator, so only the small
        /// header passes through RSA.
        /// </summary>
        public bool uploadErr(string errName, byte[] data)
        {
            if (!core.IsConnectSuccessed())
            {
              return false;
            }

            // A null payload stops here with false, before anything is built.
            if (data == null) return false;

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            // Here the match ID follows the random value directly, as 8 lowercase hex digits.
            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();

            sendString += Core.packString_D2(errName, 99);
            // The hash of the raw payload travels inside the encrypted header, next to the
            // unencrypted copy that is sent after the separator.
            sendString += core.ComputeHash_b64(data);

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                string key = core.RsaEncrypt_b64(utf8Encoding.GetBytes(sendString));
                // Body layout: the encrypted header, then "|", then the Base64 of the payload.
                EncryptedData = key + "|" + Convert.ToBase64String(data);
            }
            catch (Exception) { }

            using (WebClient client = new WebClient())
            {
              try
              {
                  CredentialCache credentials = new CredentialCache();
                  credentials.Add(new Uri(baseurl + "upload_err.php"), "Basic", new NetworkCredential(username, password));
                  client.Credentials = credentials;
                  client.Headers.Add("user-agent", "LotusCraftMyUseragent/uploadErr");
                  byte[] response = client.UploadData(baseurl + "upload_err.php", Encoding.UTF8.GetBytes(EncryptedData));
                  Encoding.UTF8.GetString(response);
              }
              catch (Exception) { }
            }
            return true;
        }

        /// <summary>
        /// Uses the same layout as uploadErr but without the name and hash fields: the encrypted
        /// header, then "|", then the Base64 replay bytes. A network exception returns false; any
        /// response text counts as success.
        /// </summary>
        public bool UploadReplay(byte[] data)
        {
            if (!core.IsConnectSuccessed())
            {
              return false;
            }

            if (data == null) return false;

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            // Header order here is: random value, match ID in hex, padded nick, hash, version
            // info.
            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                string key = core.RsaEncrypt_b64(utf8Encoding.GetBytes(sendString));
                EncryptedData = key + "|" + Convert.ToBase64String(data);
            }
            catch (Exception) { }

            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "upload_replay.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/uploadReplay");
                    byte[] response = client.UploadData(baseurl + "upload_replay.php", Encoding.UTF8.GetBytes(EncryptedData));
                    Encoding.UTF8.GetString(response);
                }
                catch (Exception) { return false; }
            }
            return true;
        }

        /**
        * ラウンジで待機中の部屋のXMLを取得する
        */
        public string GetLoungeXml()
        {
            //送信データを構築
            string sendString = core.GetRand_b64(33);
            // No connection check is made here. On any failure the result is the empty string
            // rather than null; on success the raw reply is returned for the caller to parse.
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                EncryptedData = core.RsaEncrypt_b64(tmpdata);
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                  CredentialCache credentials = new CredentialCache();
                  credentials.Add(new Uri(baseurl + "fetch_lounges.php"), "Basic", new NetworkCredential(username, password));
                  client.Credentials = credentials;
                  client.Headers.Add("user-agent", "LotusCraftMyUseragent/fetchLounges");
                  byte[] response = client.UploadData(baseurl + "fetch_lounges.php", Encoding.UTF8.GetBytes(EncryptedData));
                  resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception) { }
            }

            return resultString;
        }

        /// <summary>
        /// Asks the server about the given port. Returns true only when the reply contains
        /// "Success" or "success"; network errors and any other reply give false. No connection
        /// check is made first.
        /// </summary>
        public bool CheckReachable(int port)
        {
            //送信データを構築
            string sendString = core.GetRand_b64(33);
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();
            // The port is padded to five digits, e.g. 8080 becomes "08080" and 37564 stays
            // "37564".
            sendString += port.ToString("D5");

            //暗号化する
            string EncryptedData = string.Empty;
            bool isSuccess = false;
            try
            {
                byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                EncryptedData = core.RsaEncrypt_b64(tmpdata);
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "check_reachable.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/checkReachable");
                    byte[] response = client.UploadData(baseurl + "check_reachable.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                    // The pattern is unanchored, so the word may appear anywhere in the reply.
                    isSuccess = Regex.Match(resultString, "(S|s)uccess").Success;
                }
                catch (Exception) { }
            }

            return isSuccess;
        }

        /// <summary>
        /// Publishes a room, and when the server answers with digits only, takes that number as the
        /// new match ID through JoinMatch. The result is true only if that ID differs from the
        /// current MatchID and is at least 1. Any other reply, a failure or the same ID gives
        /// false.
        /// </summary>
        public bool RegisterMatch(VSOnlineRoomInformation info, int key)
        {
            if (!core.IsConnectSuccessed())
            {
                return false;
            }

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();
            if (info != null)
            {
                string ipAddrs = string.Empty;
                // Each non-empty local IPv4 address is followed by a comma, so two addresses A and
                // B become "A,B," with a trailing comma, and the list is packed to width 99.
                foreach (var address in GameNetwork.Instance.GetLocalIPv4())
                {
                    if (address.Length > 0) ipAddrs += address + ",";
                }
                sendString += Core.packString_D2(ipAddrs, 99);
                sendString += info.Port.ToString("D5");
                sendString += key.ToString("x8");
                sendString += Core.packString_D2(info.RoomName, 99);
                // Only whether a password exists is sent: a non-empty room password becomes "***",
                // and an empty one stays empty.
                sendString += Core.packString_D2((info.Password.Length < 1) ? string.Empty : "***", 99);
                sendString += Core.packString_D2(info.Mission, 99);
                // The observer maximum is written as two decimal digits, e.g. 3 becomes "03".
                sendString += info.ObserverMax.ToString("D2");
                sendString += (info.IsCoopMode) ? "1" : "0";
                sendString += (info.IsForBeginner) ? "1" : "0";
            }
            else
            {
                // With no room info, fixed test values fill the same fields in the same order and
                // widths. The key comes from thrts.Version.VersionKey instead of the argument.
                sendString += Core.packString_D2("", 99);
                sendString += "37564";
                sendString += thrts.Version.VersionKey.ToString("x8");
                sendString += Core.packString_D2("testRoom", 99);
                sendString += Core.packString_D2("password", 99);
                sendString += Core.packString_D2("testMission", 99);
                sendString += "00";
                sendString += "0";
                sendString += "0";
            }
            // Value from Core.GetUinxTime for the current UTC time, written as 16 hex digits,
            // followed by the game type as one hex digit.
            long valid_from = Core.GetUinxTime(DateTime.UtcNow);
            sendString += valid_from.ToString("x16");
            int tgType = (int)gameType;
            sendString += tgType.ToString("x1");

            {
                //暗号化する
                string EncryptedData = string.Empty;
                try
                {
                    byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                    EncryptedData = core.RsaEncrypt_b64(tmpdata);
                }
                catch (Exception) { }

                bool result = false;
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        CredentialCache credentials = new CredentialCache();
                        credentials.Add(new Uri(baseurl + "submit_match.php"), "Basic", new NetworkCredential(username, password));
                        client.Credentials = credentials;
                        client.Headers.Add("user-agent", "LotusCraftMyUseragent/submitMatch");
                        byte[] response = client.UploadData(baseurl + "submit_match.php", Encoding.UTF8.GetBytes(EncryptedData));
                        string resultString = Encoding.UTF8.GetString(response);

                        // The anchored pattern accepts a reply made only of digits; in .NET, $
                        // also matches before a single final newline, and int.Parse tolerates that
                        // whitespace. A digit string too large for int makes int.Parse throw, and
                        // the catch turns that into false.
                        if (Regex.Match(resultString, "^[0-9]+$").Length > 0)
                        {
                            int matchId = int.Parse(Regex.Replace(resultString, "[0-9]+", "$&"));
                            if (matchId != MatchID)
                            {
                                result = JoinMatch(matchId);
                            }
                        }
                    }
                    catch (Exception) { }
                }
                return result;
            }
        }

        /// <summary>
        /// Reports the current room occupancy. Returns the fixed error text when disconnected, the
        /// empty string if the request fails, and otherwise the raw reply.
        /// </summary>
        public string SetInroomPlayerCount(int players, int observers = 0)
        {
            if (!core.IsConnectSuccessed())
            {
                return "ERROR: connect failed.\n";
            }

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();
            // Players and observers are each written with "x1", one hex digit for 0 to 15 (e.g. 12
            // becomes "c"). A count of 16 or more yields two digits and moves every later field.
            sendString += players.ToString("x1");
            sendString += observers.ToString("x1");
            long valid_from = Core.GetUinxTime(DateTime.UtcNow);
            sendString += valid_from.ToString("x16");
            int tgType = (int)gameType;
            sendString += tgType.ToString("x1");

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                EncryptedData = core.RsaEncrypt_b64(tmpdata);
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "set_inroom_count.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/inroomCount");
                    byte[] response = client.UploadData(baseurl + "set_inroom_count.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception) { }
            }

            return resultString;
        }
        /// <summary>
        /// Sends the header with the match ID plus the timestamp, but no game type. Returns the
        /// server's raw reply, the fixed error text when disconnected, or the empty string if the
        /// request fails.
        /// </summary>
        public string Keepalive()
        {
            if (!core.IsConnectSuccessed())
            {
                return "ERROR: connect failed.\n";
            }

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();
            // Timestamp from Core.GetUinxTime for the current UTC time, written as 16 hex digits.
            long valid_from = Core.GetUinxTime(DateTime.UtcNow);
            sendString += valid_from.ToString("x16");

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                EncryptedData = core.RsaEncrypt_b64(tmpdata);
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "keepalive_match.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/keepaliveMatch");
                    byte[] response = client.UploadData(baseurl + "keepalive_match.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception) { }
            }

            return resultString;
        }

        /// <summary>
        /// Builds the same body as TransWait (header with match ID, timestamp, game type). Only the
        /// target script and user agent differ, so the server tells the two apart by endpoint
        /// alone.
        /// </summary>
        public string TransSelect(object arg = null)
        {
            if (!core.IsConnectSuccessed())
            {
                return "ERROR: connect failed.\n";
            }

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();
            long valid_from = Core.GetUinxTime(DateTime.UtcNow);
            sendString += valid_from.ToString("x16");
            int tgType = (int)gameType;
            // The game type is written as a single hex digit, as in RegisterMatch.
            sendString += tgType.ToString("x1");

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                EncryptedData = core.RsaEncrypt_b64(tmpdata);
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "go_select.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/transSelect");
                    byte[] response = client.UploadData(baseurl + "go_select.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception) { }
            }

            return resultString;
        }
        /// <summary>
        /// Same body as TransSelect, posted to the wait script. Returns the raw reply, the fixed
        /// error text, or the empty string on failure.
        /// </summary>
        public string TransWait(object arg = null)
        {
            if (!core.IsConnectSuccessed())
            {
                return "ERROR: connect failed.\n";
            }

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();
            long valid_from = Core.GetUinxTime(DateTime.UtcNow);
            sendString += valid_from.ToString("x16");
            int tgType = (int)gameType;
            sendString += tgType.ToString("x1");

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                EncryptedData = core.RsaEncrypt_b64(tmpdata);
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "go_wait.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/transWait");
                    byte[] response = client.UploadData(baseurl + "go_wait.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception) { }
            }

            return resultString;
        }
        /// <summary>
        /// Checks MatchID before the connection, so an unregistered match reports that error even
        /// when offline. MatchID is not cleared here; Reset does that.
        /// </summary>
        public string CloseMatch()
        {
            if (MatchID == 0)
            {
                return "ERROR: Match not registered.";
            }
            if (!core.IsConnectSuccessed())
            {
                return "ERROR: connect failed.\n";
            }

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            // Uses uppercase "X8" unlike the other requests, e.g. 300 becomes "0000012C" rather
            // than "0000012c".
            sendString += MatchID.ToString("X8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                EncryptedData = core.RsaEncrypt_b64(tmpdata);
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "remove_match.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/removeMatch");
                    byte[] response = client.UploadData(baseurl + "remove_match.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception) { }
            }

            return resultString;
        }

        /// <summary>
        /// IDs below 1 are rejected without touching state. Otherwise the ID is stored first and
        /// then passed to GameNetwork.Instance.InitLogFile, so that call sees the new value.
        /// </summary>
        public bool JoinMatch(int matchID)
        {
            if (matchID < 1) return false;
            MatchID = matchID;
            GameNetwork.Instance.InitLogFile(MatchID);
            return true;
        }

        /// <summary>
        /// Sends the match start with an optional player table. A non-null arg must be a
        /// VSSelectResult, or an ArgumentException is thrown before any request; null sends a
        /// player count of "00" and an empty table.
        /// </summary>
        public string StartMatch(object arg = null)
        {
            if (!core.IsConnectSuccessed())
            {
                return "ERROR: connect failed.\n";
            }

            string eplistString = string.Empty;

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();

            if (arg != null)
            {
                VSSelectResult svsr = arg as VSSelectResult;
                if (svsr != null) {
                    // The player count is two decimal digits, e.g. 4 players give "04".
                    sendString += svsr.Players.Count().ToString("D2");
                    int nextComID = 1;
                    //ユーザ情報テーブルを並び替え
                    foreach (var pl in svsr.Players.OrderBy( a => a.PlayerNo ) )
                    {
                        int UserID = pl.UserID;
                        if (pl.IsCom || UserID < 1000000)
                        {
                            UserID = nextComID++;
                        }
                        // Each entry is the ID (8 hex digits), the team (2 digits), the player
                        // number (2 digits) and the faction packed to width 99, concatenated with
                        // no separator.
                        eplistString += UserID.ToString("x8");
                        eplistString += pl.TeamNo.ToString("D2");
                        eplistString += pl.PlayerNo.ToString("D2");
                        eplistString += Core.packString_D2(pl.Faction, 99);
                    }
                }
                else
                {
                  throw new ArgumentException();
                }
            }
            else
            {
              // With no selection result, only the count field is written, and the player table
              // stays empty.
              sendString += "00";
            }
            long valid_from = Core.GetUinxTime(DateTime.UtcNow);
            sendString += valid_from.ToString("x16");

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                // The header and the player table are encrypted separately and joined with "|".
                // With no table, the second part is RsaEncrypt_b64 of an empty byte array.
                byte[] newdata = utf8Encoding.GetBytes(eplistString);
                EncryptedData = core.RsaEncrypt_b64(tmpdata);
                EncryptedData = EncryptedData + "|" + core.RsaEncrypt_b64(newdata);
            }
            catch (Exception) { }

            string returnString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                  CredentialCache credentials = new CredentialCache();
                  credentials.Add(new Uri(baseurl + "start_match.php"), "Basic", new NetworkCredential(username, password));
                  client.Credentials = credentials;
                  client.Headers.Add("user-agent", "LotusCraftMyUseragent/startMatch");
                  byte[] response = client.UploadData(baseurl + "start_match.php", Encoding.UTF8.GetBytes(EncryptedData));
                  returnString = Encoding.UTF8.GetString(response);

                  // A digit-only reply replaces MatchID through JoinMatch when it differs. The raw
                  // reply is returned either way, whether or not it was a number.
                  if (Regex.Match(returnString, "^[0-9]+$").Length > 0)
                  {
                      int matchId = int.Parse(Regex.Replace(returnString, "[0-9]+", "$&"));
                      if (matchId != MatchID) {
                          JoinMatch( matchId );
                      }
                  }
                }
                catch (Exception) { }
            }

            return returnString;
        }

        /// <summary>
        /// A null dictionary throws ArgumentException. A null entry, bomb list or bomb string
        /// returns an error text before any request is sent, even if earlier entries were already
        /// built.
        /// </summary>
        public string SetBombs(Dictionary<int, Tuple<int, string[]>> playerBombs)
        {
            if (!core.IsConnectSuccessed())
            {
                return "ERROR: connect failed.\n";
            }
            string eplistString = string.Empty;

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();

            if (playerBombs != null)
            {
                // The entry count is two decimal digits, e.g. 3 players give "03".
                sendString += playerBombs.Count().ToString("D2");
                int nextComID = 1;
                // Entries go out ordered by dictionary key, and Item1 is the ID written. Values
                // below 1000000 are renumbered 1, 2, 3 in that order, e.g. keys 1 and 2 with Item1
                // 5 and 2000000 give "00000001" and "001e8480".
                foreach (var pl in playerBombs.OrderBy(a => a.Key))
                {
                    if (pl.Value == null || pl.Value.Item2 == null) return "ERROR : bombs is null";
                    int playerNo = pl.Value.Item1;
                    if (playerNo < 1000000) playerNo = nextComID++;
                    eplistString += playerNo.ToString("x8");
                    // Each bomb name is packed to width 99 right after its owner's ID, with no
                    // count of bombs per player.
                    foreach (string aBomb in pl.Value.Item2)
                    {
                        if (aBomb == null) return "ERROR : bomb is null";
                        eplistString += Core.packString_D2(aBomb, 99);
                    }
                }
            }
            else
            {
              throw new ArgumentException();
            }
            long valid_from = Core.GetUinxTime(DateTime.UtcNow);
            sendString += valid_from.ToString("x16");

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                byte[] tmpdata = utf8Encoding.GetBytes(sendString);
                byte[] newdata = utf8Encoding.GetBytes(eplistString);
                EncryptedData = core.RsaEncrypt_b64(tmpdata);
                EncryptedData = EncryptedData + "|" + core.RsaEncrypt_b64(newdata);
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "set_bombs.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/setBombs");
                    byte[] response = client.UploadData(baseurl + "set_bombs.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception) { }
            }

            return resultString;
        }

        /// <summary>
        /// A non-null arg must be a BattleResult; other types throw ArgumentException. A null arg
        /// sends "00" as the winner.
        /// </summary>
        public string ReportMatch(object arg = null)
        {
            if (!core.IsConnectSuccessed())
            {
                return "ERROR: connect failed.\n";
            }

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += core.GetHash_b64();
            sendString += Core.Instance.GetPackedVersionInfo();
            if (arg != null)
            {
                BattleResult result = arg as BattleResult;
                if (result != null)
                {
                    // The winner is written as two decimal digits, e.g. 3 becomes "03".
                    sendString += result.Winner.ToString("D2");
                }
                else
                {
                  throw new ArgumentException();
                }
            }
            else
            {
              sendString += "00";
            }
            string uidEpList = string.Empty;
            // Player tokens are not encrypted again. Each is appended after the encrypted header
            // with a leading "|", e.g. tokens T1 and T2 give "<encrypted>|T1|T2".
            foreach (var uid in playerUids.Where( a =>  a.Length > 0) ) {
                uidEpList += "|" + uid;
            }

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                string data = core.RsaEncrypt_b64(utf8Encoding.GetBytes(sendString));
                EncryptedData = data + uidEpList;
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "report_match.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/reportMatch");
                    byte[] response = client.UploadData(baseurl + "report_match.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception) { }
            }

            return resultString;
        }

        /// <summary>
        /// A null kind or name returns an error before the connection check.
        /// </summary>
        public string SetMap(string kind, string name)
        {
          if (kind == null || name == null) return "ERROR : argument is null";

            if (!core.IsConnectSuccessed())
            {
                return "ERROR: connect failed.\n";
            }

            //送信データを構築
            string sendString = core.GetRand_b64(33);
            // Field order differs from the other requests: the hash comes before the nick, and the
            // match ID follows the version info.
            sendString += core.GetHash_b64();
            sendString += Core.packString_D2(core.GetNick(), 32);
            sendString += Core.Instance.GetPackedVersionInfo();

            sendString += MatchID.ToString("x8");
            sendString += Core.packString_D2(kind, 99);
            sendString += Core.packString_D2(name, 99);

            //暗号化する
            string EncryptedData = string.Empty;
            try
            {
                string data = core.RsaEncrypt_b64(utf8Encoding.GetBytes(sendString));
                EncryptedData = data;
            }
            catch (Exception) { }

            string resultString = string.Empty;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(baseurl + "set_map.php"), "Basic", new NetworkCredential(username, password));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/setMap");
                    byte[] response = client.UploadData(baseurl + "set_map.php", Encoding.UTF8.GetBytes(EncryptedData));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (Exception) { }
            }

            return resultString;
        }

        /// <summary>
        /// Drops the player tokens without touching MatchID or gameType, unlike Reset. The result
        /// is true in every case.
        /// </summary>
        public bool ClearUids()
        {
            playerUids.Clear();
            return true;
        }
        /// <summary>
        /// Builds a player token by RSA-encrypting a random value, the nick, the hash, the team and
        /// the civ. Encryption errors are not caught here and reach the caller.
        /// </summary>
        public string ComputeUid(string nick, string hash, string civ, int team)
        {
            string r = core.GetRand_b64(33);
            // Nick and civ are each prefixed with their UTF-8 byte length in two digits, e.g. nick
            // "abc" gives "03abc". A value of 100 bytes or more would give three digits.
            r += Encoding.UTF8.GetBytes(nick).Length.ToString("D2") + nick;
            r += hash;
            // The team is one digit for 0 to 9; larger values write more digits.
            r += team.ToString("D1");
            r += Encoding.UTF8.GetBytes(civ).Length.ToString("D2") + civ;
            string retUid = core.RsaEncrypt_b64(Encoding.UTF8.GetBytes(r));
            return retUid;
        }

        /// <summary>
        /// Uses fixed nick and hash values and otherwise builds the token the same way as the
        /// four-argument overload.
        /// </summary>
        public string ComputeUid(string civ, int team)
        {
            return ComputeUid("名無しの飲兵衛", "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=", civ, team);
        }

        /// <summary>
        /// Stores a token that ReportMatch will send. An equal string already in the set is not
        /// added again.
        /// </summary>
        public void AddPlayer(string uid)
        {
            playerUids.Add(uid);
        }
    }

}
