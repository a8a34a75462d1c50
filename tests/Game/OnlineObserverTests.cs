using System.IO;
using Xunit;

namespace Tests.Game
{
    /// <summary>The online lobby's observers: the host, alone in the room it built (the game in this process, as the
    /// online peers' host), clicks its own team text in VSOnlineSelect and becomes an observer.</summary>
    [Collection("Game")]
    public class OnlineObserverTests
    {
        [Fact]
        public void TheHostsClickOnAPlayersTeamMakesThePlayerAnObserver()
        {
            OnlineTests.StartMatchServer();
            int id = OnlineTests.SignedInAs("observer player");
            var folder = BehindTheLicenceCheck.NewGameFolder();
            OnlinePeer.Main(new[] { folder, "observer", id.ToString(), "observer player", OnlineTests.FreePort().ToString() });
            Assert.True(File.Exists(Path.Combine(folder, "observer.txt")), File.ReadAllText(Path.Combine(folder, "trace.txt")));
            Assert.Contains("観戦者", File.ReadAllText(Path.Combine(folder, "observer.txt")).Split(','));
        }
    }
}
