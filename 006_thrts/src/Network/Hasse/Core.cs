/*
 * The client core of the match and account service: it holds the serial read from serial.xml (its key
 * and the player's nick), the game version, and the state of the last answer of the service
 * (ServerState). Every request to the service is built from its pieces: a random prefix
 * (GetRand_b64), length-prefixed strings (packString_D2), the nick, the hash of the serial
 * (GetHash_b64) and the packed version; the text is encrypted with the service's public RSA key
 * (RsaEncrypt_b64, in blocks) and sent as base64.
 * serial.xml: <serial><key>the serial as typed</key><name>nick</name></serial>.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace thrts.Network.Hasse
{
    /// <summary>
    /// There is one shared instance. Account and AutoMatch check IsConnectSuccessed before posting,
    /// and Post, ReadSerialFile and Account.AuthAccount write state.
    /// </summary>
    public class Core
    {
        public enum ServerState
        {
            NotConnected,
            Connected,
            Unauthorized,
            Conflict,
            TimeOut,
            Error
        }

        /// <summary>
        /// Only the public key is held; RsaEncrypt_b64 loads it into a new provider on every call.
        /// </summary>
        const string publicKeyXml = "<RSAKeyValue><Modulus>nnptV0RUvF4nm0iRqUAXUgCAh9yp0Y0sKjD4d9ogsdCvPAMKjzggDFSF+Coyn4y1eVfYJ6G1k++EgbNBlR05Nd+2OjQ0+TpMK10Y54ZxOL3Jz2heqUjqyXD1GcQRs4tj8gIr5qOymgA5nxVlAzRcb/B+YvmZUmxbDn8px0qZrX7dRWseLNUCmoXHplPGfoblDhWV+FwdsbdAclft5vo05XBepug9SpbLrBBMykUJoFiCGMJhGQdwCgB9GEMU0UswgyHL/LlHGBpQhR/0wJ5nQqb39HWRQt0JnLSV9pW+8gzuM6MHC5kDehYo2LvosQGpJGQEkIg66PSKo0aOQePoxw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        static readonly Core instance = new Core();

        static Encoding utf8Encoding = Encoding.UTF8;

        /// <summary>
        /// State starts as NotConnected and is set again to NotConnected after a good serial read.
        /// It becomes Conflict on a bad serial, Connected after a successful AuthAccount, and one
        /// of the error states after a failed Post.
        /// </summary>
        public ServerState state { get; set; }

        int versionKey;
        string version = string.Empty;
        string serialKey = string.Empty;
        string nick = string.Empty;

        RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();

        Core()
        {
            state = ServerState.NotConnected;
        }

        public static Core Instance
        {
            get
            {
                return instance;
            }
        }

        public void SetVersion(int versionKey, string version)
        {
            this.versionKey = versionKey;
            this.version = version;
        }

        /**
        * serial.xml を読み込む。読めなければ Conflict (serial.xml が壊れている)
        */
        public void ReadSerialFile(string path)
        {
            try
            {
                XElement root = XDocument.Load(path).Root;
                XElement key = root.Element("key");
                // A missing key, or one that is empty after trimming, makes the serial unusable.
                // The name element is optional and defaults to an empty nick.
                if (key == null || key.Value.Trim().Length == 0)
                {
                    state = ServerState.Conflict;
                    return;
                }
                serialKey = key.Value.Trim();
                XElement name = root.Element("name");
                nick = name != null ? name.Value : string.Empty;
                state = ServerState.NotConnected;
            }
            catch (Exception)
            {
                state = ServerState.Conflict;
            }
        }

        /// <summary>
        /// This writes the same layout that ReadSerialFile reads, with the current key and nick.
        /// </summary>
        public void WriteSeraialFile(string path)
        {
            new XDocument(new XElement("serial",
                new XElement("key", serialKey),
                new XElement("name", nick))).Save(path);
        }

        public bool IsConnectSuccessed()
        {
            return state == ServerState.Connected;
        }

        /// <summary>
        /// The result is 4 base64 characters per 3 bytes. For example, Post's 33 bytes give exactly
        /// 44 characters with no padding.
        /// </summary>
        public string GetRand_b64(int length)
        {
            byte[] buffer = new byte[length];
            random.GetBytes(buffer);
            return Convert.ToBase64String(buffer);
        }

        /**
        * 2桁のバイト長 + 文字列 (maxLength バイトまでに切り詰める)
        */
        public static string packString_D2(string s, int maxLength)
        {
            if (s == null) s = string.Empty;
            // One UTF-16 character is dropped at a time until the UTF-8 size fits. For example,
            // with a maximum of 32, twelve 3-byte characters (36 bytes) lose two characters and
            // become "30" followed by 30 bytes. The "D2" prefix stays two digits only while the
            // maximum is at most 99.
            while (utf8Encoding.GetByteCount(s) > maxLength)
            {
                s = s.Substring(0, s.Length - 1);
            }
            return utf8Encoding.GetByteCount(s).ToString("D2") + s;
        }

        public string GetNick()
        {
            return nick;
        }

        public void SetNick(string nick)
        {
            this.nick = nick ?? string.Empty;
        }

        public string GetHash_b64()
        {
            // Post sends this SHA-256 hash of the trimmed serial, 44 base64 characters long, not
            // the serial key itself.
            return ComputeHash_b64(utf8Encoding.GetBytes(serialKey));
        }

        public string GetPackedVersionInfo()
        {
            // For example, version key 12 with version "1.0" gives "0012031.0". A key above 9999
            // widens the prefix beyond four digits.
            return versionKey.ToString("D4") + packString_D2(version, 16);
        }

        /**
        * 公開鍵で暗号化する。鍵長に収まるブロックごとに暗号化してつなげる
        */
        public string RsaEncrypt_b64(byte[] plain)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKeyXml);
                // PKCS#1 v1.5 padding (the false argument) uses 11 bytes of each key-sized block.
                // The plain text is therefore cut into chunks of KeySize/8 − 11 bytes.
                int blockSize = rsa.KeySize / 8 - 11;
                MemoryStream encrypted = new MemoryStream();
                // The offset == 0 term makes empty input still produce one encrypted block. For
                // example, 500 bytes with a 245-byte chunk size give chunks of 245, 245 and 10
                // bytes, and three cipher blocks of KeySize/8 bytes each.
                for (int offset = 0; offset < plain.Length || offset == 0; offset += blockSize)
                {
                    int length = Math.Min(blockSize, plain.Length - offset);
                    byte[] block = new byte[length];
                    Array.Copy(plain, offset, block, 0, length);
                    byte[] cipher = rsa.Encrypt(block, false);
                    encrypted.Write(cipher, 0, cipher.Length);
                }
                return Convert.ToBase64String(encrypted.ToArray());
            }
        }

        public string ComputeHash_b64(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(data));
            }
        }

        public static long GetUinxTime(DateTime time)
        {
            // Whole seconds since the Unix epoch; any fraction is truncated.
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /**
        * 本文 (共通の接頭辞 + extra) を暗号化して送信し、応答を返す。HTTP の状態は state に残す
        */
        internal string Post(string url, string userAgent, string extra)
        {
            // The body is built from a 44-character random prefix, the nick packed to 32 bytes,
            // the 44-character serial hash, the 4-digit version key with the packed version, then
            // extra. Each piece has a fixed width or a two-digit length prefix.
            string sendString = GetRand_b64(33);
            sendString += packString_D2(GetNick(), 32);
            sendString += GetHash_b64();
            sendString += GetPackedVersionInfo();
            sendString += extra;

            string encryptedData = RsaEncrypt_b64(utf8Encoding.GetBytes(sendString));

            using (WebClient client = new WebClient())
            {
                CredentialCache credentials = new CredentialCache();
                credentials.Add(new Uri(url), "Basic", new NetworkCredential(Match.Instance.username, Match.Instance.password));
                client.Credentials = credentials;
                // The user-agent suffix carries the action name, such as "authAccount" or
                // "fetchAccount".
                client.Headers.Add("user-agent", "LotusCraftMyUseragent/" + userAgent);
                try
                {
                    byte[] response = client.UploadData(url, utf8Encoding.GetBytes(encryptedData));
                    return utf8Encoding.GetString(response);
                }
                catch (WebException e)
                {
                    // No HTTP response, such as a timeout or a failed connection, becomes TimeOut;
                    // 401 or 403 becomes Unauthorized; 409 becomes Conflict; any other status
                    // becomes Error. Only WebException is caught, and a successful Post leaves
                    // state unchanged.
                    HttpWebResponse response = e.Response as HttpWebResponse;
                    if (response == null)
                    {
                        state = ServerState.TimeOut;
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        state = ServerState.Unauthorized;
                    }
                    else if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        state = ServerState.Conflict;
                    }
                    else
                    {
                        state = ServerState.Error;
                    }
                    return null;
                }
            }
        }
    }
}
