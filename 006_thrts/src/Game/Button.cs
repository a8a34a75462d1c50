/*
 * Loads a map's resource entries and builds command-panel buttons. Each resource entry loads its
 * 3D model, applies its emission colours and loads its thumbnail through the map's world. The
 * queue and select-object button parameters fix the button position and, for selection, a click
 * handler that refocuses or narrows the faction's current selection. The unit and building user
 * buttons each keep a static dictionary from ID to button, fed by a static counter; Init clears
 * both so a fresh set of buttons numbers from zero again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace thrts.Game
{
    class ResourceParamaterValue
    {
        public Map Map { get; private set; }
        public ResourceParamater Paramater { get; private set; }
        public int ResourceKindID { get; private set; }
        public Model3D Model { get; private set; }

        public ResourceParamaterValue(Map map, ResourceParamater paramater)
        {
            this.Map = map;
            this.Paramater = paramater;
            // Each entry takes the next value of the shared static counter, so the first gets
            // 0x08000000, the next 0x08000001, and so on; nothing here resets it.
            this.ResourceKindID = resourceKindID++;
        }

        public void Load()
        {
            Model = GraphicsManager.CreateModel3D(Paramater.ObjectPath);

            // A null model is accepted only when the path is empty; a non-empty path that yields
            // no model throws a LoadException naming the map, the resource and the path.
            if (Model == null && Paramater.ObjectPath != string.Empty)
                throw new LoadException("{0} : {1} : {2} が見つかりません。", Map.Name, Paramater.Name, Paramater.ObjectPath);

            if (Model != null)
            foreach (var w in Paramater.ObjectEmissionColors)
            {
                // Copies each colour's R, G, B and A channels into a umw.Color and sets it on the
                // model under the key in Item1.
                Model.SetEmissionColor(w.Item1, new umw.Color(w.Item2.R, w.Item2.G, w.Item2.B, w.Item2.A));
            }

            Map.World.LoadThumbnail(Paramater.ThumbnailPath);
        }

        private static int resourceKindID = 0x08000000;
    }

    class QueueButtonParamater<ButtonHolder> : ButtonParamater<ButtonHolder>
    {
        public int UniqueIDofQueue { get; protected set; }

        public QueueButtonParamater(Func<IFaction, IEnumerable<ColorTextLine>> mouseOverTextFunc,int uniqueIDofQueue)
        {
            this.MouseOverTextFunc = mouseOverTextFunc;
            this.UniqueIDofQueue = uniqueIDofQueue;
            // Queue buttons are placed at the centre on both axes.
            this.Position = Tuple.Create(ButtonPosition.Center, ButtonPosition.Center);
        }
    }

    class SelectObjectButtonParamater<ButtonHolder> : ButtonParamater<ButtonHolder>
        where ButtonHolder : ITargetObject
    {
        public SelectObjectButtonParamater(string buttonImagePath)
        {
            Position = Tuple.Create(ButtonPosition.Center, ButtonPosition.Center);
            ButtonImagePath = buttonImagePath;
            Kind = ButtonKind.Normal;
            // The first argument is the clicked object; its faction is cast to Faction to reach
            // FactionStatus.
            NormalButtonEvent = (obj,_) =>
                {
                    var faction = (Faction)obj.Faction;
                    if(obj is Unit)
                    {
                        // Skip(12).Any() is true only when more than 12 units are selected.
                        var closed = faction.FactionStatus.SelectedUnits.Skip(12).Any();
                        // With 13 units selected, or when the focused kind differs from the
                        // clicked kind, focus moves to the clicked unit. With 5 selected and the
                        // same kind focused, the selection is reduced to that unit alone.
                        if(closed || faction.FactionStatus.ForcusedUnits.First().KindID != obj.KindID)
                            faction.FactionStatus.ChangeForcusToTarget(obj as Unit);
                        else
                            faction.FactionStatus.SetSelectedObjects(obj as Unit,null,null,false);
                    }
                    else if(obj is Building)
                    {
                        var closed = faction.FactionStatus.SelectedBuildings.Skip(12).Any();
                        if(closed || faction.FactionStatus.ForcusedBuildings.First().KindID != obj.KindID)
                            faction.FactionStatus.ChangeForcusToTarget(obj as Building);
                        else
                        {
                            var building = obj as Building;
                            // A building whose queue holds items leaves the selection unchanged on
                            // this path.
                            if(building != null && building.QueueCollection != null && building.QueueCollection.Any())
                                return;

                            faction.FactionStatus.SetSelectedObjects(null,obj as Building,null,false);
                        }
                    }
                };
        }
    }

    sealed class NotUseUniqueIDUserButtonParamater<ButtonHolder> : UserButtonParamater<ButtonHolder>
    {
        public override UserButtonParamater<ButtonHolder> GetButtonParamaterWithUniqueID_(int uniqueID)
        {
            // This variant has no ID lookup, so any call throws.
            throw new NotSupportedException();
        }
    }

    sealed class UserUnitButtonParamater : UserButtonParamater<IUnit>
    {
        /// <summary>
        /// Maps each registered unit button's ID to the button; shared by all instances.
        /// </summary>
        static Dictionary<int, UserUnitButtonParamater> IDtoButtonHolder;

        static UserUnitButtonParamater()
        {
            IDtoButtonHolder = new Dictionary<int, UserUnitButtonParamater>();
        }

        /// <summary>
        /// Both the registry and the counter must be reset together. Otherwise later Add calls
        /// could meet keys already present.
        /// </summary>
        public static void Init()
        {
            IDtoButtonHolder.Clear();
            uniqueButtonID = 0;
        }

        public override UserButtonParamater<IUnit> GetButtonParamaterWithUniqueID_(int uniqueButtonID_)
        {
            return UserUnitButtonParamater.GetButtonParamaterWithUniqueID(uniqueButtonID_);
        }

        public static UserUnitButtonParamater GetButtonParamaterWithUniqueID(int uniqueButtonID_)
        {
            // An ID that was never registered makes the dictionary indexer throw
            // KeyNotFoundException.
            return IDtoButtonHolder[uniqueButtonID_];
        }

        protected override void SetCommonParamater(ButtonParamater<IUnit> param, object caller)
        {
            // Every call takes a new ID and adds this button under it before the base setup runs.
            // After Init the first button is 0, the second 1.
            ButtonParamaterID = uniqueButtonID++;
            IDtoButtonHolder.Add(ButtonParamaterID, this);
            base.SetCommonParamater(param, caller);
        }
    }

    sealed class UserBuildingButtonParamater : UserButtonParamater<IBuilding>
    {
        static Dictionary<int, UserBuildingButtonParamater> IDtoButtonHolder;

        static UserBuildingButtonParamater()
        {
            IDtoButtonHolder = new Dictionary<int, UserBuildingButtonParamater>();
        }

        public static void Init()
        {
            IDtoButtonHolder.Clear();
            uniqueButtonID = 0;
        }

        public override UserButtonParamater<IBuilding> GetButtonParamaterWithUniqueID_(int uniqueID)
        {
            return UserBuildingButtonParamater.GetButtonParamaterWithUniqueID(uniqueID);
        }

        public static UserBuildingButtonParamater GetButtonParamaterWithUniqueID(int uniqueID)
        {
            return IDtoButtonHolder[uniqueID];
        }

        protected override void SetCommonParamater(ButtonParamater<IBuilding> param, object caller)
        {
            // Same numbering and registration as the unit buttons, but in the building registry.
            ButtonParamaterID = uniqueButtonID++;
            IDtoButtonHolder.Add(ButtonParamaterID, this);
            base.SetCommonParamater(param, caller);
        }
    }
}
