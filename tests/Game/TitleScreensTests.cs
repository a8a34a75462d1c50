using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>Title's other screens, reached with the mouse from the Title as a player does, on the button
    /// pictures the content ships.</summary>
    [Collection("Game")]
    public class TitleScreensTests
    {
        /// <summary>The scene of the type alive in the engine stand-in's scene list, if any.</summary>
        internal static T Alive<T>() where T : umw.SceneBase
        {
            var scenes = (System.Collections.Generic.IEnumerable<umw.SceneBase>)typeof(umw.Core).GetField("scenes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return scenes.OfType<T>().FirstOrDefault(s => s.IsAlive);
        }

        static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void OptionSavesTheWindowModeAndResolutionToConfigWhenLeft()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            var trace = BehindTheLicenceCheck.Run(folder, 700,
                "300 click left 310 515",       // Title: option (305, 510)
                "450 click left 260 90",        // Option: full screen (43 + 208, 83) once the row has slid in
                "470 click left 330 160",       // Option: 1280x720 (113 + 208, 153)
                "520 click left 1170 50");      // Option, laid out again at 1280x720: return (1164, 44)
            var scenes = BehindTheLicenceCheck.Scenes(trace);

            int option = Array.FindIndex(scenes, s => s.Contains("Option"));
            Assert.True(option > 0);
            Assert.Contains(scenes.Skip(option), s => s.Contains("Title") && !s.Contains("Option"));
            var display = XDocument.Load(Path.Combine(folder, "config.xml")).Descendants("画面モード").Single().Parent;
            Assert.Equal(Setting_ReaderWriter.WindowMode.Fullscreen, (Setting_ReaderWriter.WindowMode)Enum.Parse(typeof(Setting_ReaderWriter.WindowMode), display.Element("画面モード").Value));
            Assert.Equal(Setting_ReaderWriter.Resolution._1280x720, (Setting_ReaderWriter.Resolution)Enum.Parse(typeof(Setting_ReaderWriter.Resolution), display.Element("解像度").Value));
        }

        /// <summary>The sound room: a track clicked plays through the BGM controller (the one before fades out and goes)
        /// and shows its notes. The gallery: a character, its picture and its cut-in (a right click closes each), back.</summary>
        [Fact]
        public void TheSoundRoomPlaysATrackAndTheGalleryShowsACharactersPicturesAndLeadBack()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            var bgms = new System.Collections.Generic.Dictionary<int, string>();
            int frame = 0;
            var trace = BehindTheLicenceCheck.Run(folder, 1000, 100000, () =>
            {
                var room = Alive<thrts.Scene.SoundRoom>();
                if (room != null) bgms[frame] = string.Join(" ", ((System.Collections.IEnumerable)Field(Field(room, "bgmController"), "bgms")).Cast<object>().Select(b => Field(b, "Path") + ":" + Field(b, "Fadeout")));
                frame++;
            },
                "300 click left 355 555",       // Title: sound room (350, 550)
                "350 click left 105 175",       // SoundRoom: the fifth track (100, 170)
                "450 click left 712 38",        // SoundRoom: return (707, 33)
                "650 click left 565 555",       // Title: gallery (560, 550)
                "700 click left 105 5",         // Gallery: the first character (100, 0)
                "720 click left 15 5",          // the character: its picture (10, 0)
                "740 click right 400 300",
                "760 click left 15 95",         // the character: its cut-in (10, 90)
                "780 click right 400 300",
                "800 click right 400 300",      // the character closes
                "850 click left 712 38");       // Gallery: return (707, 33)
            Assert.Equal("BGM/Option.ogg:False", bgms[340]);
            Assert.Equal("BGM/Option.ogg:True BGM/Battle_Hakurei.ogg:False", bgms[360]);
            Assert.Equal("BGM/Battle_Hakurei.ogg:False", bgms[440]);
            Assert.Contains(trace, f => f[1] == "text" && f[2].StartsWith("ちょうど博麗神社のマップが出来た頃で、\\n"));
            var scenes = BehindTheLicenceCheck.Scenes(trace).Select(s => string.Join(" ", s.Where(n => n == "Title" || n == "SoundRoom" || n == "Gallery" || n == "CharactorImage" || n == "Image"))).ToArray();
            var visited = scenes.Where((s, i) => i == 0 || s != scenes[i - 1]).ToArray();
            Assert.Equal(new[] { "Title", "SoundRoom", "Title", "Gallery", "Gallery CharactorImage", "Gallery CharactorImage Image", "Gallery CharactorImage",
                "Gallery CharactorImage Image", "Gallery CharactorImage", "Gallery", "Title" }, visited.Where(s => s.Length > 0 && !(s.Contains("Title") && s.Contains(" "))).ToArray());
        }

        /// <summary>A track picked again while it still fades out (after another was picked) plays again.</summary>
        [Fact]
        public void TheSoundRoomPlaysATrackPickedAgainWhileItFadesOut()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            var bgms = new System.Collections.Generic.Dictionary<int, string>();
            int frame = 0;
            BehindTheLicenceCheck.Run(folder, 500, 100000, () =>
            {
                var room = Alive<thrts.Scene.SoundRoom>();
                if (room != null) bgms[frame] = string.Join(" ", ((System.Collections.IEnumerable)Field(Field(room, "bgmController"), "bgms")).Cast<object>().Select(b => Field(b, "Path") + ":" + Field(b, "Fadeout")));
                frame++;
            },
                "300 click left 355 555",       // Title: sound room (350, 550)
                "350 click left 105 175",       // SoundRoom: the fifth track (100, 170)
                "370 click left 105 85");       // SoundRoom: the second track (100, 80), BGM/Option.ogg, still fading out
            Assert.Equal("BGM/Option.ogg:False", bgms[490]);
        }
    }
}
