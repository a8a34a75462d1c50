/*
 * The automatic match queue of the match service: Enter puts the player in the queue, Leave takes
 * him out, Check asks whether a match was made (the lounge's <match> XML plus <host_id>, the player
 * that hosts), GetWaits tells how many players wait.
 */
using System;

namespace thrts.Network.Hasse
{
    public class AutoMatch
    {
        static readonly string baseurl = ServerAddress.Resolve("http://match.example/php/match/");
        static readonly AutoMatch instance = new AutoMatch();

        Core core = Core.Instance;

        AutoMatch()
        {
        }

        public static AutoMatch Instance
        {
            get
            {
                return instance;
            }
        }

        public void Enter()
        {
            if (!core.IsConnectSuccessed())
            {
                return;
            }
            core.Post(baseurl + "enter_automatch.php", "enterAutoMatch", Core.GetUinxTime(DateTime.UtcNow).ToString("x16"));
        }

        public void Leave()
        {
            if (!core.IsConnectSuccessed())
            {
                return;
            }
            core.Post(baseurl + "leave_automatch.php", "leaveAutoMatch", Core.GetUinxTime(DateTime.UtcNow).ToString("x16"));
        }

        public string Check()
        {
            if (!core.IsConnectSuccessed())
            {
                return null;
            }
            return core.Post(baseurl + "check_automatch.php", "checkAutoMatch", Core.GetUinxTime(DateTime.UtcNow).ToString("x16"));
        }

        public int GetWaits()
        {
            if (!core.IsConnectSuccessed())
            {
                return -1;
            }
            return int.Parse(core.Post(baseurl + "waits_automatch.php", "waitsAutoMatch", string.Empty));
        }
    }
}
