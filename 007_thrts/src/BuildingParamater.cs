/*
 * Static definition of a building type: name, shortcut, model, animation and icon paths, HP,
 * armor, size, costs, build time, supply, prerequisites, stationed-unit rules, path and placement
 * flags, plus the buttons, technologies, auto-casts and spells it offers. Most fields start at
 * empty arrays or strings rather than null. Hook methods for load, plan decision, construction
 * start, completion and vanishing are empty virtuals, so a subclass overrides only the events it
 * cares about. Description builds tooltip lines from the live building.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts
{
    public class BuildingParamater
    {
        /// <summary>
        /// Fixed key strings exposed as constants, so every user of them shares one spelling.
        /// </summary>
        public const string ReactorKey = "reactor_key";
        public const string WaitAutoProductionKey = "wait_enqueue_auto_production_key";
        public string Name = string.Empty;
        public string ShortcutKeyword;
        public IEnumerable<TechnologyParameter<ITargetObject>> TechnologyParams = new TechnologyParameter<ITargetObject>[0];
        public ButtonParamaterHolder<IBuilding>[] ButtonParams = new ButtonParamaterHolder<IBuilding>[0];
        public TextureAnimation Animation = new TextureAnimation();
        public TextureAnimation BuildingAnimation = new TextureAnimation();
        public string ObjectPath = string.Empty;
        public Tuple<int, Color>[] ObjectEmissionColors = new Tuple<int, Color>[0];
        public string BuildingObjectPath = string.Empty;
        public string ConstructionPlannedObjectPath = string.Empty;
        public string IconPath = "";
        public string ThumbnailPath = "";
        public int SelectPriority;
        public bool IsBuildedInOnlyFieldOfVision;
        public int HP;
        public int Supply = 0;
        public string[] Bullets = new string[0];
        public int ClickedWidth;
        public int ClickedHeight;
        /// <summary>
        /// The default build time is 1, not 0.
        /// </summary>
        public int MakingTime = 1;
        /// <summary>
        /// Four cost slots, all starting at zero.
        /// </summary>
        public int[] Costs = new int[4];
        /// <summary>
        /// int.MaxValue leaves the count effectively uncapped unless a subclass lowers it.
        /// </summary>
        public int MaximumExists = int.MaxValue;
        public string[] RequireBuildings = new string[0];
        public float Height;
        public bool PathThrough;
        public bool PathThroughOnlyAlly;
        public int Size = 1;
        public string[] StationableUnits = new string[0];
        /// <summary>
        /// The default range is 32 units, used alongside StationableUnits.
        /// </summary>
        public float StayedUnitBonusRange = 32;
        public int Armor;
        public float ViewRange;
        public int Capacity;
        public int Crenelle;
        public int Exp = 100;
        public bool IsAttackedAutomatically = true;
        public bool CanStayedUnitsAttack;
        public bool DoesRequireWorkerToStay;
        public bool DoesRequireWorkerToTouch;
        public bool IsBuiltOnRamp;
        public AutoCastParamater<IBuilding>[] AutocasterParams = new AutoCastParamater<IBuilding>[0];
        public SpellParamater<IBuilding>[] SpellParams = new SpellParamater<IBuilding>[0];
        /// <summary>
        /// Returns no lines unless a building type replaces the delegate.
        /// </summary>
        public Func<IBuilding, IEnumerable<ColorTextLine>> Description = b => Enumerable.Empty<ColorTextLine>();
        public string ButtonDescription = string.Empty;

        /// <summary>
        /// Empty by default, so no resource kinds are listed unless one is set.
        /// </summary>
        public IEnumerable<int> EnableBuildingOnResourceKindSequence = Enumerable.Empty<int>();

        public IFaction Faction { get { return __faction; } }
        IFaction __faction;

        public virtual void OnLoad(IFaction faction) { }
        public virtual void OnDecidePlan(IBuilding building) { }
        public virtual void OnStartConstruction(IBuilding building) { }
        public virtual void OnCompleted(IBuilding building) { }
        public virtual void OnVanish(IBuilding building) { }
    }
}
