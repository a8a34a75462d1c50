/*
 * The two buildings every faction has. The headquarters stands from the start, trains workers,
 * gives supply and lets units garrison; the barracks is built by a worker, trains fighters and
 * researches the sharp shot.
 */
using System.Linq;
using thrts;

namespace LotusCraft.Common
{
    /// <summary>
    /// What both buildings share: models, images and the description shown in the panel.
    /// </summary>
    public abstract class BuildingBase : BuildingParameter
    {
        /// <summary>
        /// Display name is the faction title joined to the building title, and every asset path is
        /// built from the faction key and kind, so kind "barracks" gives models barracks.x,
        /// barracks_building.x and barracks_planned.x.
        /// </summary>
        protected BuildingBase(FactionNames names, string kind, string title)
        {
            Name = names.Title + "の" + title;
            ButtonDescription = Name;
            IconPath = "LotusCraft/Image/Icon/" + names.Key + "/" + kind;
            ThumbnailPath = "LotusCraft/Image/Thumbnail/" + names.Key + "/" + kind;
            ObjectPath = "LotusCraft/3D/Building/" + names.Key + "/" + kind + ".x";
            BuildingObjectPath = "LotusCraft/3D/Building/" + names.Key + "/" + kind + "_building.x";
            ConstructionPlannedObjectPath = "LotusCraft/3D/Building/" + names.Key + "/" + kind + "_planned.x";
            Animation = new TextureAnimation { Path = "LotusCraft/Image/Effect/building_touch", Width = 64, Height = 64, Count = new Point2D(1, 1), FrameCount = 1, FrameTime = 10 };
            BuildingAnimation = new TextureAnimation { Path = "LotusCraft/Image/Effect/building_work", Width = 64, Height = 64, Count = new Point2D(1, 1), FrameCount = 1, FrameTime = 10 };
            // The name is copied to a local so the description closure keeps the value set here,
            // whatever Name becomes later.
            var name = Name;
            // HP is read each time the description is built, so the panel shows the current value.
            Description = building => new ColorTextLine[] { name, "HP " + building.HP + " / " + building.MaxHP };
        }
    }

    /// <summary>
    /// The main building: trains workers, gives supply, holds up to four units.
    /// </summary>
    public abstract class HeadquartersBase : BuildingBase
    {
        protected HeadquartersBase(FactionNames names)
            : base(names, "headquarters", "本拠地")
        {
            HP = 1000;
            Armor = 1;
            Size = 3;
            ClickedWidth = 96;
            ClickedHeight = 96;
            Height = 64f;
            ViewRange = 320f;
            Supply = 20;
            Exp = 200;
            SelectPriority = 10;
            ShortcutKeyword = "Headquarters";
            Costs = Price.Crystal(400);
            MakingTime = 60 * Def.FPS;
            // Up to four units can garrison, and only the faction's worker and fighter kinds.
            Capacity = 4;
            StationableUnits = new string[] { names.Worker, names.Fighter };
            ButtonParams = new ButtonParameterHolder<IBuilding>[]
            {
                new ButtonParameterHolder<IBuilding>(new TrainButton(names.Worker, names.Title + "の働き手", Price.Crystal(50), "train_worker", ButtonPosition._0, ButtonPosition._0, "TrainWorker")),
            };
        }
    }

    /// <summary>
    /// Trains fighters and researches the sharp shot.
    /// </summary>
    public abstract class BarracksBase : BuildingBase
    {
        /// <summary>
        /// Shared with the computer player, which checks this before it sends a worker to build.
        /// </summary>
        public static readonly int[] Cost = Price.Crystal(150);

        protected BarracksBase(FactionNames names)
            : base(names, "barracks", "兵舎")
        {
            HP = 500;
            Armor = 1;
            Size = 2;
            ClickedWidth = 64;
            ClickedHeight = 64;
            Height = 48f;
            ViewRange = 256f;
            Supply = 10;
            Exp = 100;
            SelectPriority = 5;
            ShortcutKeyword = "Barracks";
            // A new array is built from the shared amount, so Costs and Cost are separate arrays
            // with the same price.
            Costs = Price.Crystal(Cost[0]);
            MakingTime = 30 * Def.FPS;
            // A barracks can only be built once the faction has its headquarters.
            RequireBuildings = new string[] { names.Headquarters };
            // One technology object serves both the technology list and the research button, so
            // the button researches exactly what the barracks lists.
            var technology = new SharpShotTechnology(names.Shot);
            TechnologyParams = new TechnologyParameter<ITargetObject>[] { technology };
            ButtonParams = new ButtonParameterHolder<IBuilding>[]
            {
                new ButtonParameterHolder<IBuilding>(new TrainButton(names.Fighter, names.Title + "の戦士", FighterBase.Cost, "train_fighter", ButtonPosition._0, ButtonPosition._0, "TrainFighter")),
                new ButtonParameterHolder<IBuilding>(new ResearchButton(technology, "sharpshot", "SharpShot")),
            };
        }
    }
}
