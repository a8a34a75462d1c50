/*
 * Gives story code read access to mission difficulty and the local player's current selection, and
 * write access to the story save data.
 */
using System;
using System.Linq;
using thrts.Extention;
using umw;

namespace thrts.Game
{
    class StoryUtilities: IStoryUtilities
    {
        World world;

        public StoryUtilities(World world)
        {
            this.world = world;
        }

        public int GetDifficulty()
        {
            return world.InitializeParameter.MissionDifficulty;
        }

        public bool IsSelected(IUnit unit)
        {
            // Selection is looked up in the faction at index PlayerID, so it reflects the local
            // player only.
            return world.Factions_[world.PlayerID].FactionStatus.SelectedUnits.Contains(unit);
        }
        public bool IsSelected(IBuilding building)
        {
            return world.Factions_[world.PlayerID].FactionStatus.SelectedBuildings.Contains(building);
        }

        /// <summary>
        /// Overwrites an existing key or adds a new one, then saves at once, so each call writes
        /// the save.
        /// </summary>
        public void SetDataToSaveData(string key,string value)
        {
            if (SaveStory.SaveData.ContainsKey(key))
                SaveStory.SaveData[key] = value;
            else
                SaveStory.SaveData.Add(key, value);
            SaveStory.Save();
        }
    }
}
