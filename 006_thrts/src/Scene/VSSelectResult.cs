/*
 * Carries the outcome of a versus room as an array of players. Each player has a name, user ID,
 * team and player numbers, a faction and a computer flag. Values are set only through the
 * constructors.
 */
using System.Windows.Forms;
using umw;
using thrts.Actor;
using thrts.Game;
using thrts.Network;

namespace thrts.Scene
{
    /// <summary>対人戦の部屋の選択肢</summary>
    class VSSelectResult
    {
        /// <summary>誰がどのチームか含めた情報</summary>
        public Player[] Players { get; private set; }
        /// <summary>
        /// The caller's array itself is kept, so later changes to that array show here.
        /// </summary>
        public VSSelectResult(Player[] players)
        {
            this.Players = players;
        }

        public class Player
        {
            public string Name { get; private set; }
            public int UserID { get; private set; }
            public int TeamNo { get; private set; }
            public int PlayerNo { get; private set; }
            public string Faction { get; private set; }
            public bool IsCom { get; private set; }

            public Player(string name, int userID, int teamNo, int playerNo, string faction, bool isCom)
            {
                this.Name = name;
                this.UserID = userID;
                this.TeamNo = teamNo;
                this.PlayerNo = playerNo;
                this.Faction = faction;
                this.IsCom = isCom;
            }
        }
    }
}
