/*
 * The missions started from the menus: the one-on-one battle that VS COM (and the online lounge
 * and auto-match) offer, the two-on-two one, the single mission of the mission list, and the
 * developer's three test missions.
 */
using thrts;
using LotusCraft.Common;

namespace LotusCraft
{
    /// <summary>
    /// One against one, player or computer, on the plain map.
    /// </summary>
    public class LotusCraft1v1MissionForMultiplayer : BattleMission
    {
        public LotusCraft1v1MissionForMultiplayer()
        {
            Name = "1 vs 1";
            Description = "ふたつの勢力が戦います。相手の建物をすべて壊した方の勝ちです。";
            Mode = MissionMode.VS;
        }
    }

    /// <summary>
    /// Two against two on the plain map (the developer's IP-address screen names it).
    /// </summary>
    public class LotusCraft2v2MissionForMultiplayer : BattleMission
    {
        public LotusCraft2v2MissionForMultiplayer()
        {
            Name = "2 vs 2";
            Description = "ふたりずつのチームで戦います。相手チームの建物をすべて壊した方の勝ちです。";
            Mode = MissionMode.VS;
            TheNumberOfMaximumSelectablePlayersInTeam = 2;
        }
    }
}

namespace LotusCraft.Single
{
    /// <summary>
    /// The player's faction (the map's first slot) against the computer (its second slot).
    /// </summary>
    public class Skirmish : BattleMission
    {
        public Skirmish()
        {
            Name = "小競り合い";
            Description = "コンピューターの勢力と戦います。相手の建物をすべて壊せば勝ちです。";
            Mode = MissionMode.Single;
        }
    }
}

namespace LotusCraft.Test
{
    /// <summary>
    /// The developers' test battles, started from the developer menu only.
    /// </summary>
    public abstract class TestMission : BattleMission
    {
        protected TestMission(string developer)
        {
            Name = "テストミッション(開発者" + developer + ")";
            Description = "開発用のミッションです。";
            Mode = MissionMode.Story;
        }
    }

    public class TestMissionForDeveloperA : TestMission
    {
        public TestMissionForDeveloperA() : base("A") { }
    }

    public class TestMissionForDeveloperB : TestMission
    {
        public TestMissionForDeveloperB() : base("B") { }
    }

    public class TestMissionForDeveloperC : TestMission
    {
        public TestMissionForDeveloperC() : base("C") { }
    }
}
