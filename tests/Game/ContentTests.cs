/*
 * Loads the default content from a fresh game folder and checks that the script cache holds the
 * factions, bombs and missions the game looks up by full name, plus at least one COM entry. The
 * folder holds a copied Data.pack and a default config.xml. The cache is checked after loading
 * returns, once the working directory has been restored.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>The data folder the build lays out beside thrts.exe, compiled and loaded as the start does it
    /// (VersionDefault.LoadDefault): the Cache holds what the game looks up by name.</summary>
    [Collection("Game")]
    public class ContentTests
    {
        [Fact]
        public void LoadDefaultListsTheFactionsBombsAndMissionsTheGameNames()
        {
            var previous = Environment.CurrentDirectory;
            // The working directory points at the new folder only for the load, and the finally
            // restores it even if loading throws, so later tests in the collection start from the
            // same directory.
            Environment.CurrentDirectory = BehindTheLicenceCheck.NewGameFolder();
            try
            {
                thrts.VersionDefault.LoadDefault();
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }

            var factions = thrts.Script.Cache.FactionParameterInstance.Select(f => f.FullName).ToList();
            foreach (var name in new[] { "White", "Red", "Green", "Blue", "Black" })
                Assert.Contains("LotusCraft.Faction." + name, factions);
            var bombs = thrts.Script.Cache.BombParameterInstance.Select(b => b.FullName).ToList();
            foreach (var name in new[] { "Reinforce", "Fast", "Increase", "Attack", "Revive", "TownPortal" })
                Assert.Contains("LotusCraft.Bomb." + name, bombs);
            var missions = thrts.Script.Cache.MissionInstance.Select(m => m.FullName).ToList();
            Assert.Contains("LotusCraft.LotusCraft1v1MissionForMultiplayer", missions);
            Assert.Contains("LotusCraft.Story.StoryWhite04", missions);
            Assert.Contains(missions, m => m.StartsWith("DalteNia.Story.Story"));
            Assert.NotEmpty(thrts.Script.Cache.COMInstance);
        }
    }
}
