/*
 * The player's account on the match service. AuthAccount sends the serial (through Core) and keeps
 * the account the service answers with (<account><id/><name/><num_match/><num_win/><rate/><rank/></account>);
 * a refusal leaves Core.state telling why (Unauthorized, Conflict, TimeOut). GetAccountInfo fetches the
 * account again, SetName changes the player name the service shows.
 */
using System;
using System.Xml.Linq;

namespace thrts.Network.Hasse
{
    public class Account
    {
        static readonly string baseurl = ServerAddress.Resolve("http://match.example/php/match/");
        static readonly Account instance = new Account();

        /// <summary>
        /// The shared Core instance: its state gates every call here, and Post records failures in
        /// it.
        /// </summary>
        Core core = Core.Instance;

        public XElement AccountInfo { get; private set; }

        Account()
        {
        }

        public static Account Instance
        {
            get
            {
                return instance;
            }
        }

        /**
        * シリアルで認証する。成功すればアカウント情報を保持する
        */
        public bool AuthAccount(string purpose)
        {
            // Conflict is set by ReadSerialFile for an unreadable serial or by a 409 answer. In
            // that state the method returns without sending any request.
            if (core.state == Core.ServerState.Conflict)
            {
                return false;
            }

            // The extra text is the purpose packed to 32 bytes behind a two-digit length, then the
            // Unix time as 16 hex digits. For example, "ab" at time 255 gives
            // "02ab00000000000000ff".
            string extra = Core.packString_D2(purpose, 32);
            extra += Core.GetUinxTime(DateTime.UtcNow).ToString("x16");
            string resultString = core.Post(baseurl + "auth_account.php", "authAccount", extra);
            XElement info = ParseAccount(resultString);
            if (info == null)
            {
                // A null result means Post failed and has already set state from the HTTP error. A
                // non-null answer without an account is treated as a refusal.
                if (resultString != null)
                {
                    core.state = Core.ServerState.Unauthorized;
                }
                return false;
            }

            AccountInfo = info;
            // This is the only place in the document that sets Connected, which every other
            // request here requires.
            core.state = Core.ServerState.Connected;
            return true;
        }

        public XElement GetAccountInfo()
        {
            if (!core.IsConnectSuccessed())
            {
                return null;
            }

            // On failure the previous AccountInfo is kept, but the caller receives null.
            XElement info = ParseAccount(core.Post(baseurl + "fetch_account.php", "fetchAccount", string.Empty));
            if (info != null)
            {
                AccountInfo = info;
            }
            return info;
        }

        public void SetName(string name)
        {
            if (!core.IsConnectSuccessed())
            {
                return;
            }

            core.Post(baseurl + "set_name.php", "setName", Core.packString_D2(name, 32));
            // The local nick changes even if the Post fails, so later requests and
            // WriteSeraialFile carry the new name.
            core.SetNick(name);
        }

        static XElement ParseAccount(string resultString)
        {
            if (resultString == null)
            {
                return null;
            }
            try
            {
                XElement info = XElement.Parse(resultString);
                // An answer counts as an account only if it parses as XML and has an id element.
                // Anything else, including a parse exception, yields null.
                if (info.Element("id") == null)
                {
                    return null;
                }
                return info;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
