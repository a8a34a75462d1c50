// Stand-in for the umw engine, not the engine: the frame loop and the scene list, run headless.
// UMW_FRAME_LIMIT ends the loop after that many frames; UMW_TRACE names a file that gets, each
// frame, the scene list and the text drawn; UMW_EVENTS is read by Input.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace umw
{
    public static class Core
    {
        static readonly List<SceneBase> scenes = new List<SceneBase>();
        static readonly List<string> textsDrawn = new List<string>();
        static readonly Stopwatch clock = new Stopwatch();
        static double nextFrameAt;
        static bool exitRequested;
        static int frameLimit = -1;
        static StreamWriter trace;
        static long sceneOrder;

        public static Point2D DisplaySize { get; private set; }
        public static int TargetFPS { get; set; } = 60;
        /// <summary>Headless, the frame rate is the one the loop is paced to.</summary>
        public static float FPS { get { return TargetFPS; } }
        public static bool IsRendering { get; set; } = true;
        public static bool IsInitialized { get; private set; }
        public static bool IsFullScreenMode { get; private set; }
        public static bool IsWindowActive { get { return true; } }
        public static bool IsWindowMoving { get { return false; } }
        public static IntPtr WindowHandle { get; private set; }
        /// <summary>The number of frames run so far; the events file counts frames the same way.</summary>
        internal static int Frame { get; private set; }

        public static bool Initialize(string title, Point2D size, bool fullscreen)
        {
            DisplaySize = size;
            IsFullScreenMode = fullscreen;
            return Start();
        }

        public static bool Initialize(IntPtr windowHandle, int width, int height)
        {
            WindowHandle = windowHandle;
            DisplaySize = new Point2D(width, height);
            return Start();
        }

        static bool Start()
        {
            string limit = Environment.GetEnvironmentVariable("UMW_FRAME_LIMIT");
            frameLimit = string.IsNullOrEmpty(limit) ? -1 : int.Parse(limit);
            string tracePath = Environment.GetEnvironmentVariable("UMW_TRACE");
            if (!string.IsNullOrEmpty(tracePath) && trace == null) trace = new StreamWriter(tracePath, false) { AutoFlush = true };
            Input.Load(Environment.GetEnvironmentVariable("UMW_EVENTS"));
            clock.Restart();
            nextFrameAt = 0;
            Frame = 0;
            exitRequested = false;
            IsInitialized = true;
            return true;
        }

        public static void FinalizeCore()
        {
            foreach (var scene in scenes.Where(s => s.IsAlive).ToArray()) scene.Destruct(false);
            scenes.Clear();
            if (trace != null) { trace.Dispose(); trace = null; }
            IsInitialized = false;
        }

        /// <summary>Waits for the next frame and takes in its input; false once Exit was called or the
        /// frame limit is reached.</summary>
        public static bool DoEvent()
        {
            if (exitRequested || (frameLimit >= 0 && Frame >= frameLimit)) return false;
            double wait = nextFrameAt - clock.Elapsed.TotalMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
            nextFrameAt = Math.Max(nextFrameAt, clock.Elapsed.TotalMilliseconds) + 1000.0 / Math.Max(1, TargetFPS);
            Input.NextFrame(Frame);
            return true;
        }

        /// <summary>Runs one frame: every live scene updates in order of Priority (then the order they
        /// were added), then each draws; scenes added during the frame start with the next one.</summary>
        public static void Update()
        {
            textsDrawn.Clear();
            var running = scenes.Where(s => s.IsAlive).OrderBy(s => s.Priority).ThenBy(s => s.Order).ToArray();
            foreach (var scene in running) if (scene.IsAlive) scene.Step();
            foreach (var scene in running) if (scene.IsAlive) scene.Draw();
            foreach (var scene in scenes.Where(s => !s.IsAlive).ToArray()) scenes.Remove(scene);
            if (trace != null)
            {
                trace.WriteLine(Frame + "\tscenes\t" + string.Join(" ", scenes.Where(s => s.IsAlive).OrderBy(s => s.Priority).ThenBy(s => s.Order).Select(s => s.GetType().Name)));
                foreach (var text in textsDrawn) trace.WriteLine(Frame + "\ttext\t" + text.Replace("\r", "").Replace("\n", "\\n"));
            }
            Frame++;
        }

        public static void AddScene(SceneBase scene)
        {
            scene.Order = sceneOrder++;
            scenes.Add(scene);
            scene.OnStart();
        }

        public static void Exit() { exitRequested = true; }

        /// <summary>Delays the next frame by that many milliseconds.</summary>
        public static void InsertTime(int milliseconds) { nextFrameAt += milliseconds; }

        public static void ChangeScreenMode() { IsFullScreenMode = !IsFullScreenMode; }

        public static void Resize(Point2D size) { DisplaySize = size; }

        internal static void TextDrawn(string text) { if (!string.IsNullOrEmpty(text)) textsDrawn.Add(text); }
    }
}
