using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>MOD scripts compiled at run time and loaded by Cache: a mission loads, a script calling
    /// System.IO.File is refused by ScriptCheck (InvalidMethodChecker).</summary>
    public class ScriptCheckTests
    {
        static string ModDirectory(string name, string source)
        {
            var dir = Path.Combine(Path.GetTempPath(), "mod_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), source);
            return dir + Path.DirectorySeparatorChar;
        }

        [Fact]
        public void AModMissionIsCompiledAndLoaded()
        {
            var dir = ModDirectory("TestMission.cs",
                "namespace TestMod { public class TestMission : thrts.Mission { " +
                "#if TESTSYMBOL\n public int Symbol = 1;\n#endif\n } }");
            thrts.Script.Cache.Clear();
            thrts.Script.Cache.Load(new thrts.Script.ModCompileParameter(new[] { "TESTSYMBOL" }, dir));

            var mission = thrts.Script.Cache.MissionInstance.Single(m => m.FullName == "TestMod.TestMission");
            Assert.NotNull(mission.Create().GetType().GetField("Symbol"));
        }

        [Fact]
        public void AModScriptCallingSystemIOFileIsRefused()
        {
            var dir = ModDirectory("Evil.cs",
                "namespace EvilMod { public class EvilMission : thrts.Mission { " +
                "public EvilMission() { System.IO.File.Delete(\"config.xml\"); } } }");
            thrts.Script.Cache.Clear();

            var e = Assert.Throws<InvalidProgramException>(() => thrts.Script.Cache.Load(new thrts.Script.ModCompileParameter(dir)));
            Assert.Contains("System.IO.File.Delete", e.Message);
            Assert.Empty(thrts.Script.Cache.MissionInstance);
        }
    }
}
