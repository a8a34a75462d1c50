/*
 * The five factions share one plain set of definitions: a worker that gathers and builds, a
 * fighter, a headquarters that trains the worker, a barracks that trains the fighter and researches
 * one technology, and the fighter's shot. Each faction file only derives these with its key
 * ("White", "Red", ...), which gives the full names LotusCraft.<key>.Worker and so on. The bases
 * are abstract, so the game's script cache lists only the faction classes themselves.
 */
using System.Collections.Generic;
using thrts;

namespace LotusCraft.Common
{
    /// <summary>
    /// The full names of one faction's units, buildings and bullet, built from its key.
    /// </summary>
    public class FactionNames
    {
        public readonly string Key;
        public readonly string Title;
        public readonly string Worker;
        public readonly string Fighter;
        public readonly string Headquarters;
        public readonly string Barracks;
        public readonly string Shot;

        public FactionNames(string key, string title)
        {
            Key = key;
            Title = title;
            Worker = "LotusCraft." + key + ".Worker";
            Fighter = "LotusCraft." + key + ".Fighter";
            Headquarters = "LotusCraft." + key + ".Headquarters";
            Barracks = "LotusCraft." + key + ".Barracks";
            Shot = "LotusCraft." + key + ".Shot";
        }

        /// <summary>
        /// The names of the faction with this key (White, Red, Green, Blue or Black).
        /// </summary>
        public static FactionNames Of(string key)
        {
            switch (key)
            {
                case "White": return new FactionNames(key, "白");
                case "Red": return new FactionNames(key, "赤");
                case "Green": return new FactionNames(key, "緑");
                case "Blue": return new FactionNames(key, "青");
                case "Black": return new FactionNames(key, "黒");
                default: return new FactionNames(key, key);
            }
        }
    }

    /// <summary>
    /// The common names of the effects and sounds every faction uses.
    /// </summary>
    public static class SharedNames
    {
        public const string HitEffect = "LotusCraft.Effect.Hit";
        public const string HealEffect = "LotusCraft.Effect.Heal";
        public const string HitSound = "LotusCraft.Sound.Hit";
        public const string TrainedSound = "LotusCraft.Sound.Trained";
        public const string Crystal = "LotusCraft.Resource.Crystal";
        public const int CrystalIndex = 0;
    }

    /// <summary>
    /// A faction: its units, buildings, effects and sounds, and the starting resources.
    /// </summary>
    public abstract class FactionBase : FactionParameter
    {
        public const int StartingCrystal = 200;

        public FactionNames Names { get; private set; }

        protected FactionBase(string key)
        {
            Names = FactionNames.Of(key);
            Name = Names.Title + "の勢力";
            MaxSupply = 100;
            ImageOnSelection1280 = "LotusCraft/Image/Faction/1280/" + key;
            ImageOnSelection800 = "LotusCraft/Image/Faction/800/" + key;
            ImageLongOnSelection1280 = "LotusCraft/Image/Faction/1280/" + key + "_long";
            ImageLongOnSelection800 = "LotusCraft/Image/Faction/800/" + key + "_long";
            Units = new string[] { Names.Worker, Names.Fighter };
            Buildings = new string[] { Names.Headquarters, Names.Barracks };
            TextureEffects = new string[] { SharedNames.HitEffect, SharedNames.HealEffect };
            SoundEffects = new string[] { SharedNames.HitSound, SharedNames.TrainedSound };
            Tags = new string[] { key };
        }

        public override void OnLoaded(IFaction faction)
        {
            faction.SetResource(SharedNames.CrystalIndex, StartingCrystal);
        }

        /// <summary>
        /// The faction's names, for a faction whose parameter comes from this data folder.
        /// </summary>
        public static FactionNames NamesOf(IFaction faction)
        {
            var parameter = faction.Parameter as FactionBase;
            return parameter != null ? parameter.Names : null;
        }
    }
}
