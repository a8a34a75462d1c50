using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>In-battle jobs of the battle screen through the UI scene's own input, in the VS battle against the
    /// computer that BattleMouseTests builds: the UI keeps drawing, scroll by the screen edge and the minimap.</summary>
    [Collection("Game")]
    public class BattleScreenTests
    {
        static object Get(object o, string name) { return BattleMouseTests.Get(o, name); }

        /// <summary>The lines of text the engine stand-in traced as drawn, each with its frame.</summary>
        static List<Tuple<int, string>> TextsDrawn(int frames, Action<object, object> order, Func<object, bool> check)
        {
            var trace = Path.Combine(Path.GetTempPath(), "trace_" + Guid.NewGuid().ToString("N") + ".txt");
            Environment.SetEnvironmentVariable("UMW_TRACE", trace);
            try
            {
                BattleMouseTests.Battle(frames, order, check);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UMW_TRACE", null);
            }
            var texts = File.ReadAllLines(trace).Select(l => l.Split('\t')).Where(l => l[1] == "text")
                .Select(l => Tuple.Create(int.Parse(l[0]), l[2])).ToList();
            File.Delete(trace);
            return texts;
        }

        [Fact]
        public void TheBattleUIKeepsDrawingPastFiftyFrames()
        {
            var texts = TextsDrawn(1000, (world, uiScene) => { }, world => (int)Get(world, "CurrentTime") > 120);
            // the UI draws the elapsed time each frame
            Assert.True(texts.Count(t => t.Item2.StartsWith("経過時間")) > 100);
        }
    }
}
