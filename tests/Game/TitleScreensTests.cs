using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>Title's other screens, reached with the mouse from the Title as a player does. The art is not in the
    /// content, and a blank image is 1x1 (no point lies inside it), so the buttons clicked get an image header of
    /// a button's size in the test's game folder.</summary>
    [Collection("Game")]
    public class TitleScreensTests
    {
        internal static void Button(string folder, string path, string over)
        {
            BehindTheLicenceCheck.ButtonArt(folder, 60, 30, path, path + over);
        }

        [Fact]
        public void OptionSavesTheWindowModeAndResolutionToConfigWhenLeft()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            Button(folder, "System/Title/800/option", "_onmouse");
            Button(folder, "System/Option/800/Return", "_Over");
            Button(folder, "System/Option/800/Window_Fullscreen", "_Over");
            Button(folder, "System/Option/800/Resolution_1280", "_Over");

            var trace = BehindTheLicenceCheck.Run(folder, 700,
                "300 click left 310 515",       // Title: option (305, 510)
                "450 click left 260 90",        // Option: full screen (43 + 208, 83) once the row has slid in
                "470 click left 330 160",       // Option: 1280x720 (113 + 208, 153)
                "520 click left 710 40");       // Option: return (704, 33)
            var scenes = BehindTheLicenceCheck.Scenes(trace);

            int option = Array.FindIndex(scenes, s => s.Contains("Option"));
            Assert.True(option > 0);
            Assert.Contains(scenes.Skip(option), s => s.Contains("Title") && !s.Contains("Option"));
            var display = XDocument.Load(Path.Combine(folder, "config.xml")).Descendants("画面モード").Single().Parent;
            Assert.Equal(Setting_ReaderWriter.WindowMode.Fullscreen, (Setting_ReaderWriter.WindowMode)Enum.Parse(typeof(Setting_ReaderWriter.WindowMode), display.Element("画面モード").Value));
            Assert.Equal(Setting_ReaderWriter.Resolution._1280x720, (Setting_ReaderWriter.Resolution)Enum.Parse(typeof(Setting_ReaderWriter.Resolution), display.Element("解像度").Value));
        }

        [Fact]
        public void TheSoundRoomAndTheGalleryAreReachedFromTheTitleAndLeadBack()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            Button(folder, "System/Title/800/sound", "_onmouse");
            Button(folder, "System/Title/800/gallery", "_onmouse");
            Button(folder, "System/Replay/800/Return", "_Over");

            var trace = BehindTheLicenceCheck.Run(folder, 1000,
                "300 click left 355 555",       // Title: sound room (350, 550)
                "450 click left 712 38",        // SoundRoom: return (707, 33)
                "650 click left 565 555",       // Title: gallery (560, 550)
                "800 click left 712 38");       // Gallery: return (707, 33)
            var scenes = BehindTheLicenceCheck.Scenes(trace).Select(s => string.Join(" ", s.Where(n => n == "Title" || n == "SoundRoom" || n == "Gallery"))).ToArray();
            var visited = scenes.Where((s, i) => i == 0 || s != scenes[i - 1]).ToArray();
            Assert.Equal(new[] { "Title", "SoundRoom", "Title", "Gallery", "Title" }, visited.Where(s => s.Length > 0 && !s.Contains(" ")).ToArray());
        }
    }
}
