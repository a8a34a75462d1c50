using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>The first scene as Program starts it, on the engine stand-in: the Logo fades and gives way
    /// to the Title.</summary>
    public class LogoTitleTests
    {
        [Fact]
        public void TheLogoLeadsToTheTitle()
        {
            var root = Path.Combine(Path.GetTempPath(), "logo_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "BGM"));
            File.WriteAllBytes(Path.Combine(root, "BGM", "Logo.ogg"), new byte[0]);
            var trace = Path.Combine(root, "trace.txt");
            Environment.SetEnvironmentVariable("UMW_TRACE", trace);
            Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", "120");
            try
            {
                Assert.True(umw.Core.Initialize("test", new umw.Point2D(800, 600), false));
                umw.Core.TargetFPS = 300;
                umw.FileManager.SetRootDirectories(new[] { root + "/" });
                var logoType = typeof(thrts.Program).Assembly.GetType("thrts.Scene.Logo");
                umw.Core.AddScene((umw.SceneBase)Activator.CreateInstance(logoType));
                while (umw.Core.DoEvent())
                {
                    umw.Core.Update();
                }
            }
            finally
            {
                umw.Core.FinalizeCore();
                Environment.SetEnvironmentVariable("UMW_TRACE", null);
                Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", null);
            }

            var scenes = File.ReadAllLines(trace).Select(l => l.Split('\t')).Where(f => f[1] == "scenes").ToList();
            int firstLogo = scenes.FindIndex(f => f[2].Split(' ').Contains("Logo"));
            int firstTitle = scenes.FindIndex(f => f[2].Split(' ').Contains("Title"));
            Assert.True(firstLogo >= 0);
            Assert.True(firstTitle > firstLogo);
            Assert.DoesNotContain("Logo", scenes.Last()[2].Split(' '));
        }
    }
}
