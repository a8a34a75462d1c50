/*
 * A button that, when clicked, narrows or moves the owning faction's selection to the unit or
 * building it stands for. The constructor fixes the button's position, image and kind, then
 * installs a click handler. The handler reads the faction from the clicked object and asks its
 * FactionStatus to either move focus or select only that object.
 */
namespace thrts.Game
{
    using System;
    using System.Linq;
    using System.IO;
    using umw;
    /// <summary>
    /// オブジェクトを選択するためのボタン
    /// </summary>
    class SelectObjectButtonParameter<ButtonHolder> : ButtonParameter<ButtonHolder> where ButtonHolder : ITargetObject
    {
        public SelectObjectButtonParameter(string buttonImagePath)
        {
            this.Position = Tuple.Create(ButtonPosition.MainWindow_From, ButtonPosition.MainWindow_From);
            this.ButtonImagePath = buttonImagePath;
            this.Kind = ButtonKind.Normal;
            // The bool argument is ignored; only the clicked object decides what happens.
            this.NormalButtonEvent = (ButtonHolder obj,bool _) =>
            {
                var faction = (Faction)obj.Faction;
                if (obj is Unit)
                {
                    // Skip(12).Any() is true only when 13 or more units are selected. Example: 5
                    // selected units whose focused kind matches this unit's KindID fall through to
                    // the else branch. 13 units, or a different focused kind, only move the focus.
                    if (faction.FactionStatus.SelectedUnits.Skip(12).Any() || faction.FactionStatus.ForcusedUnits.First().KindID != obj.KindID)
                    {
                        faction.FactionStatus.ChangeForcusToTarget(obj as Unit);
                    }
                    else
                    {
                        // With 12 or fewer units of the focused kind, the selection becomes just
                        // this unit. The last argument false is passed as is.
                        faction.FactionStatus.SetSelectedObjects(obj as Unit, null, null, false);
                    }
                }
                else if (obj is Building)
                {
                    // Uses the same threshold and kind test as the unit branch, but against the
                    // building selection.
                    if (faction.FactionStatus.SelectedBuildings.Skip(12).Any() || faction.FactionStatus.ForcusedBuildings.First().KindID != obj.KindID)
                    {
                        faction.FactionStatus.ChangeForcusToTarget(obj as Building);
                    }
                    else
                    {
                        var building = obj as Building;
                        // When the building's queue holds entries, the selection is left
                        // unchanged.
                        if (building != null && building.QueueCollection != null && building.QueueCollection.Any())
                        {
                            // キューが空でなければ削除ボタンを押せばよい
                        }
                        else
                        {
                            faction.FactionStatus.SetSelectedObjects(null, obj as Building, null, false);
                        }
                    }
                }
            };
        }
    };
}
