/*
 * Runs the game executable under mono with --statistictest on a temporary copy of the game folder.
 * The run is given a mission script that places a headquarters and workers for each faction. The
 * test then reads the CSV it writes. It waits for the process to exit and checks the header's
 * column pairs, the first frame's worker counts and HP, and the number of lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>thrts.exe --statistictest as the command line starts it (Program.Exec, before the licence check): a mission
    /// script compiled from -i, its class -c run headless for -f frames, the counts and HP by unit type and faction
    /// written to -o, one pair of columns per type and faction, one line per frame.</summary>
    [Collection("Game")]
    public class StatisticTestTests
    {
        /// <summary>
        /// Each non-neutral faction gets a headquarters at grid 10 (faction 0) or Map.Count - 10,
        /// then Index + 1 workers: one for faction 0 and two for faction 1. The endless yield keeps
        /// the mission running for every frame.
        /// </summary>
        const string MissionScript = @"using System.Collections;
using System.Linq;
using thrts;
namespace StatisticTest
{
    public class TwoHeadquarters : Mission
    {
        public override string[] GetSelectableMaps() { return new string[] { ""LotusCraft/Map/Plain/plain.map"" }; }
        public override IEnumerable Update(IWorld world)
        {
            foreach (var faction in world.Factions.Where(f => f != null && !f.IsNeutral))
            {
                var key = faction.Parameter.GetType().Name;
                int grid = faction.Index == 0 ? 10 : world.Map.Count - 10;
                var headquarters = world.BuildingManager.Create(""LotusCraft."" + key + "".Headquarters"", faction, grid, grid, Def.ProgressMax, faction);
                for (int i = 0; i <= faction.Index; i++) world.PutUnitAroundBuilding(faction, ""LotusCraft."" + key + "".Worker"", headquarters);
            }
            while (true) yield return null;
        }
    }
}";

        /// <summary>
        /// Walks up from the test's base directory to the first ancestor holding game/thrts.exe and
        /// throws if no ancestor has one.
        /// </summary>
        static string GameFolder()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "game", "thrts.exe"))) return Path.Combine(dir.FullName, "game");
            }
            throw new DirectoryNotFoundException("game/thrts.exe");
        }

        /// <summary>
        /// Recursive copy of every file and subfolder, so the run writes out.csv in a copy rather
        /// than in the game folder.
        /// </summary>
        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        [Fact]
        public void TheCommandLineRunsTheMissionAndWritesCountsAndHPByUnitTypeAndFaction()
        {
            var folder = Path.Combine(Path.GetTempPath(), "thrts_" + Guid.NewGuid().ToString("N"));
            Copy(GameFolder(), folder);
            File.WriteAllText(Path.Combine(folder, "serial.xml"), string.Empty); // only its presence is checked before --statistictest
            File.WriteAllText(Path.Combine(folder, "mission.cs"), MissionScript);
            var start = new ProcessStartInfo("mono", "thrts.exe --statistictest -i mission.cs -c StatisticTest.TwoHeadquarters -o out.csv -f 100 -h y -r n")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
            };
            start.EnvironmentVariables["UMW_FRAME_LIMIT"] = "5000";
            using (var process = Process.Start(start))
            {
                // Fails if the process has not exited within 120 seconds.
                Assert.True(process.WaitForExit(120000));
            }

            var lines = File.ReadAllLines(Path.Combine(folder, "out.csv"));
            // Two columns per unit type and faction: the count, then an empty header cell over the
            // HP.
            Assert.Equal("LotusCraft.White.Worker(0),,LotusCraft.Red.Worker(1),,", lines[0]);
            var first = lines[1].Split(',');
            Assert.Equal("1", first[0]);
            Assert.Equal("2", first[2]);
            // With one worker against two, the second faction's HP is twice the first's. For
            // example, a first-column HP of 40 expects 80; this holds only if both factions'
            // workers start with equal HP.
            Assert.Equal(2 * int.Parse(first[1]), int.Parse(first[3]));
            // A header plus 100 frames makes 101 lines at most; the lower bound allows a run that
            // wrote somewhat fewer frames.
            Assert.InRange(lines.Length, 90, 101);
        }
    }
}
