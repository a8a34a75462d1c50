using System;

namespace Collision
{
    /// <summary>
    /// Team bits of a collision object: team n is 1 &lt;&lt; n (Faction.TeamFriend), a mask may hold several.
    /// TeamAll and All are one value: every team.
    /// </summary>
    [Flags]
    public enum Team
    {
        None = 0,
        Team1 = 1,
        Team2 = 2,
        Team3 = 4,
        Team4 = 8,
        Team5 = 16,
        Team6 = 32,
        Team7 = 64,
        Team8 = 128,
        TeamAll = 255,
        All = TeamAll,
    }
}
