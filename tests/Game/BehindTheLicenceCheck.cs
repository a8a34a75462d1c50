using System;
using System.IO;
using System.Linq;

namespace Tests.Game
{
    /// <summary>Runs the game as Program.Exec_ does from just behind the licence check (which always refuses here):
    /// in a game folder of its own (a copy of the game/Data.pack the build lays out, config.xml from the defaults),
    /// the engine stand-in initialised, VersionDefault.LoadDefault, the Logo scene and the loop, driven by an
    /// events file (UMW_EVENTS) for a number of frames, the trace (UMW_TRACE) read back.</summary>
    static class BehindTheLicenceCheck
    {
        /// <summary>A new game folder: Data.pack copied from the build's game folder, config.xml from the defaults
        /// (at 1280x720 when asked, as the Option screen and the setting tool save it).</summary>
        public static string NewGameFolder(bool at1280 = false)
        {
            var folder = Path.Combine(Path.GetTempPath(), "thrts_" + Guid.NewGuid().ToString("N"));
            Copy(DataPack(), Path.Combine(folder, "Data.pack"));
            var config = new Setting_ReaderWriter.SettingRoot();
            config.SetDefaultSetting();
            if (at1280) config.BasicSetting.DisplaySetting.Resolution = Setting_ReaderWriter.Resolution._1280x720;
            config.GetXElement().Save(Path.Combine(folder, "config.xml"));
            return folder;
        }

        /// <summary>Runs the game in the folder for the frames given, with the events (lines of the stand-in's events
        /// file format); returns the trace's lines (frame, kind, text).</summary>
        public static string[][] Run(string folder, int frames, params string[] events)
        {
            return Run(folder, frames, 100000, () => { }, events);
        }

        /// <summary>The same at the frame rate given, calling the action after each frame's update.</summary>
        public static string[][] Run(string folder, int frames, int fps, Action eachFrame, params string[] events)
        {
            var previous = Environment.CurrentDirectory;
            var trace = Path.Combine(folder, "trace.txt");
            var eventsFile = Path.Combine(folder, "events.txt");
            File.WriteAllLines(eventsFile, events);
            File.Delete(trace);
            Environment.SetEnvironmentVariable("UMW_TRACE", trace);
            Environment.SetEnvironmentVariable("UMW_EVENTS", eventsFile);
            Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", frames.ToString());
            Environment.CurrentDirectory = folder;
            try
            {
                thrts.Config.Instance.Load("config.xml");
                Directory.CreateDirectory("MOD/");
                Directory.CreateDirectory("MOD/Map/");
                Directory.CreateDirectory("replay/");
                // as Exec_ does for the config's resolution, before the check
                bool at1280 = thrts.Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution == Setting_ReaderWriter.Resolution._1280x720;
                if (at1280) thrts.Game.ScreenConfiguration.InitializeAs1280(); else thrts.Game.ScreenConfiguration.InitializeAs800();
                if (!umw.Core.Initialize("test", at1280 ? new umw.Point2D(1280, 720) : new umw.Point2D(800, 600), false)) throw new InvalidOperationException("Core.Initialize");
                umw.Core.TargetFPS = fps;
                thrts.VersionDefault.LoadDefault();
                umw.Core.AddScene(new thrts.Scene.Logo());
                while (umw.Core.DoEvent())
                {
                    umw.Core.Update();
                    eachFrame();
                }
            }
            finally
            {
                umw.Core.FinalizeCore();
                Environment.CurrentDirectory = previous;
                Environment.SetEnvironmentVariable("UMW_TRACE", null);
                Environment.SetEnvironmentVariable("UMW_EVENTS", null);
                Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", null);
            }
            return File.ReadAllLines(trace).Select(l => l.Split('\t')).ToArray();
        }

        /// <summary>The scene lists of the trace, frame by frame.</summary>
        public static string[][] Scenes(string[][] trace)
        {
            return trace.Where(f => f[1] == "scenes").Select(f => f[2].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
        }

        static string DataPack()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var data = Path.Combine(dir.FullName, "game", "Data.pack");
                if (Directory.Exists(data)) return data;
            }
            throw new DirectoryNotFoundException("game/Data.pack");
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
