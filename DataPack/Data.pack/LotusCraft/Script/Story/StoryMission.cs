/*
 * A story mission: the player's faction (the map's first slot) against the computer. It opens
 * with a short dialogue through the story UI (the game waits while it plays; a click advances
 * it), shows the win condition, and on a win records the mission and its difficulty in the story
 * save, which unlocks the next mission in the story menu.
 */
using System.Collections;
using System.Linq;
using thrts;

namespace LotusCraft.Common
{
    public abstract class StoryMission : BattleMission
    {
        public const string ConditionText = "勝利条件: 敵の建物をすべて壊す\n敗北条件: 自軍の建物をすべて壊される";

        /// <summary>Crystal the player gets on Easy.</summary>
        public const int EasyBonus = 100;

        /// <summary>The key the story menu looks for, such as "DalteNia.Prologue.01".</summary>
        public string SaveKey { get; private set; }

        public string[] Dialogue { get; private set; }

        protected StoryMission(string saveKey, string title, params string[] dialogue)
        {
            SaveKey = saveKey;
            Name = title;
            Description = dialogue.Length > 0 ? dialogue[0] : title;
            Dialogue = dialogue;
            Mode = MissionMode.Story;
        }

        /// <summary>The name the story menu uses for a difficulty (0, 1, 2).</summary>
        public static string DifficultyName(int difficulty)
        {
            switch (difficulty)
            {
                case 0: return "Easy";
                case 1: return "Normal";
                default: return "Hard";
            }
        }

        /// <summary>The human player: the map's first slot.</summary>
        protected static IFaction Player(IWorld world)
        {
            return world.Factions.FirstOrDefault(f => f != null && f.Index == 0);
        }

        protected override IEnumerable Play(IWorld world)
        {
            var player = Player(world);
            if (player != null && world.StoryUtilities != null && world.StoryUtilities.GetDifficulty() == 0)
            {
                player.IncResource(SharedNames.CrystalIndex, EasyBonus);
            }
            var ui = world.StoryUI;
            if (ui == null)
            {
                yield break;
            }
            ui.StartStoryEventMode();
            ui.PauseGame();
            ui.Show();
            foreach (var line in Dialogue)
            {
                int id = ui.ShowText(line);
                while (!ui.IsCompleted(id))
                {
                    yield return null;
                }
            }
            ui.Hide();
            ui.ResumeGame();
            ui.EndStoryEventMode();
            ui.ShowConditionText(ConditionText);
        }

        protected override void OnEnded(IWorld world)
        {
            var player = Player(world);
            if (player == null || player.State != FactionState.Win || world.StoryUtilities == null)
            {
                return;
            }
            world.StoryUtilities.SetDataToSaveData(SaveKey, "Clear");
            world.StoryUtilities.SetDataToSaveData(SaveKey + "." + DifficultyName(world.StoryUtilities.GetDifficulty()), "Clear");
        }
    }
}
