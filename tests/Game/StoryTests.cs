using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>The story from the Title: Select_Story lists the chapters story.dat unlocks, a story mission starts
    /// in BattleOffline with the chosen difficulty and plays its dialogue through StoryUI (a click advances it).
    /// A mission is won quickly through the game's own API (the computer's faction made to lose, as the world's
    /// judge does) once its dialogue is over, instead of being played through.</summary>
    [Collection("Game")]
    public class StoryTests
    {
        /// <summary>BehindTheLicenceCheck.Run at the frame rate given, calling the action each frame with the
        /// game's current world (InputToExecEvents.Instance.GameWorld); returns the trace.</summary>
        static string[][] Play(string folder, int frames, int fps, Action<thrts.Game.World> eachFrame, params string[] events)
        {
            var gameWorld = typeof(thrts.Game.InputToExecEvents).GetProperty("GameWorld").GetGetMethod(true);
            thrts.Game.InputToExecEvents.Instance.GameWorld = null;
            return BehindTheLicenceCheck.Run(folder, frames, fps,
                () => eachFrame((thrts.Game.World)gameWorld.Invoke(thrts.Game.InputToExecEvents.Instance, null)), events);
        }

        /// <summary>A game folder with story.dat holding the keys given.</summary>
        static string StoryFolder(params string[] cleared)
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            if (cleared.Length > 0)
            {
                File.WriteAllBytes(Path.Combine(folder, "story.dat"), BitConverter.GetBytes(cleared.Length).Concat(cleared.SelectMany(key =>
                    new[] { key, "Clear" }.SelectMany(t => BitConverter.GetBytes(t.Length * 2).Concat(System.Text.Encoding.Unicode.GetBytes(t))))).ToArray());
            }
            return folder;
        }

        /// <summary>story.dat of the folder as SaveStory reads it.</summary>
        static string[] Saved(string folder)
        {
            var previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                thrts.SaveStory.Load();
                return thrts.SaveStory.SaveData.Keys.ToArray();
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }

        /// <summary>Makes the computer's faction lose (so the player's wins) once the mission's dialogue is over.</summary>
        static Action<thrts.Game.World> WinAfter(int frame)
        {
            int count = 0;
            return world =>
            {
                if (++count == frame) world.Factions_[1].Lose();
            };
        }

        /// <summary>The texts drawn at each frame, joined.</summary>
        static string[] Texts(string[][] trace, int frames)
        {
            var texts = new string[frames + 1];
            foreach (var f in trace.Where(f => f[1] == "text")) texts[int.Parse(f[0])] += f[2];
            return texts;
        }

        const string Title = "300 click left 310 350";

        [Fact]
        public void ADialogueAdvancesOnAClick()
        {
            var folder = StoryFolder();
            var texts = Texts(Play(folder, 1300, 1000, w => { }, Title, "500 click left 360 120", "1000 click left 400 300"), 1300);
            int first = Array.FindIndex(texts, t => t != null && t.Contains("見張りが叫んだ。「見知らぬ旗が近づいてくる！」"));
            int second = Array.FindIndex(texts, t => t != null && t.Contains("働き手"));
            Assert.True(first > 0 && first < 900);
            Assert.Contains("見張りが叫んだ。「見知らぬ旗が近づいてくる！」", texts[999]);
            Assert.True(second > 1000);
        }

        [Fact]
        public void AStoryMissionWonUnlocksTheNextInStoryDat()
        {
            var folder = StoryFolder();
            var trace = Play(folder, 2600, 500, WinAfter(1200), Title, "480 click left 240 575", "500 click left 360 120",
                "900 click left 400 300", "1000 click left 400 300", "2000 click right 400 300");
            var scenes = BehindTheLicenceCheck.Scenes(trace);
            int battle = Array.FindIndex(scenes, s => s.Contains("BattleOffline"));
            Assert.True(battle > 0);
            Assert.Contains("Select_Story", scenes.Last());
            Assert.Contains("DalteNia.Prologue.01", Saved(folder));
            Assert.Contains("DalteNia.Prologue.01.Normal", Saved(folder));
        }

        [Fact]
        public void TheFinalesWinLeadsToTheEndingAndTheEndingToTheTitle()
        {
            var folder = StoryFolder("DalteNia.Prologue.01", "DalteNia.Prologue.02", "DalteNia.Prologue.03", "DalteNia.White.01", "DalteNia.White.02", "DalteNia.White.03");
            var trace = Play(folder, 2800, 500, WinAfter(1200), Title, "480 click left 10 150", "500 click left 585 350",
                "900 click left 400 300", "1000 click left 400 300", "2000 click right 400 300", "2400 click right 400 300");
            var scenes = BehindTheLicenceCheck.Scenes(trace);
            int ending = Array.FindIndex(scenes, s => s.Contains("Ending"));
            Assert.True(Array.FindIndex(scenes, s => s.Contains("BattleOffline")) > 0);
            Assert.True(ending > 0);
            Assert.Contains("Title", scenes.Last());
            Assert.Contains("DalteNia.White.04", Saved(folder));
        }
    }
}
