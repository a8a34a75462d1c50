/*
 * Turns mouse clicks on the UI scene into targeting state and network commands. A click on the
 * main view or the minimap becomes a screen position. That position is ray-cast onto the terrain,
 * or projected flat onto the map when the ray misses. The result is matched against objects under
 * the cursor, and the outcome either goes to ViewStatus.EventTarget or becomes a command for the
 * selected or focused units or buildings. Panel button clicks are resolved against the first
 * focused object's buttons. A grid of allowed tiles is also built around the cursor for the
 * building being placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Network;
using thrts.Extention;

namespace thrts.Game
{
    sealed partial class UIScene : Scene2D
    {
        /// <summary>
        /// Acts only while targeting mode is on and the left button was just pushed. It builds a
        /// world position and an object under the cursor and hands both to SetTarget, passing
        /// isAppend through.
        /// </summary>
        private void TargetModeLogic(MouseInfo mouseInfo, bool isAppend = false)
        {
            Faction viewFaction = ViewStatus.Faction;

            if (ViewStatus.EventTarget.IsTargetingMode && mouseInfo.LeftState == MouseState.Push)
            {
                // The minimap click is shifted by MiniMapXM and MiniMapYD and converted to map
                // coordinates. It is then projected back to screen space at the terrain height, so
                // the screen ray cast below serves minimap and main-view clicks alike.
                Func<umw.Vector2D> calcGetMapPos = () =>
                {
                    float x, y;
                    Utl.MiniMapPostoMapPos(mouseInfo.MousePosition.X - MiniMap.MiniMapXM,
                        mouseInfo.MousePosition.Y - MiniMap.MiniMapYD, out x, out y,
                        MiniMap.MiniXtoMap, MiniMap.MiniYtoMap);
                    Vector2D scPos = Utl.MapPostoScreenPos(x, y, World.Map_.GetHeightOnPoint(x, y));
                    return new umw.Vector2D(scPos.X, scPos.Y);
                };

                umw.Vector2D mousePosition = IsMiniMapArea(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y) ?
                    calcGetMapPos() : new umw.Vector2D((float)mouseInfo.AbsoluteMousePosition.X, (float)mouseInfo.AbsoluteMousePosition.Y);

                umw.Vector3D castedPosition;
                Vector3D mouseTargetPosition;

                // When the ray hits terrain, its 3D point is used. Otherwise the absolute mouse
                // position is projected onto the map with height 0.
                if (World.Map_.RayCastFromScreen(ref mousePosition, out castedPosition))
                {
                    mouseTargetPosition = new Vector3D(castedPosition.X, castedPosition.Y, castedPosition.Z);
                }
                else
                {
                    mouseTargetPosition = new Vector3D(
                        Utl.ScreenPostoMapPos((float)mouseInfo.AbsoluteMousePosition.X, (float)mouseInfo.AbsoluteMousePosition.Y), 0);
                }

                // The object lookup uses the screen-space position, not the cast map position.
                ITargetObject mouseTargetObject = World.GetObjectOnPosition(mousePosition.X, mousePosition.Y);
                Building b = mouseTargetObject as Building;
                // A building is passed as the target only if it belongs to the viewing faction or
                // is not ConstructionPlanned. Another faction's planned construction is passed as
                // null, so only the position is targeted.
                if (b != null)
                {
                    ViewStatus.EventTarget.SetTarget((Unit)null,
                        (b.Faction.Index == viewFaction.Index || b.State != BuildingStatus.ConstructionPlanned) ? b : null,
                        mouseTargetPosition, isAppend);
                }
                else
                {
                    // The "as Unit" cast yields null for resources and other non-unit objects, so
                    // those are targeted by position only.
                    ViewStatus.EventTarget.SetTarget(
                            mouseTargetObject as Unit, (Building)null, mouseTargetPosition, isAppend);
                }
            }
        }

        /// <summary>
        /// Returns a grid of tiles centred on the cursor, one cell per tile. A cell is true when
        /// GetCreatableAreaOnPoint reports BuildingFailedCode.None for the building in
        /// EventTarget.UserData and the current player's faction.
        /// </summary>
        private bool[,] GetEnableBuildingArea()
        {
            umw.Vector3D position;
            umw.Vector2D mousePos = new umw.Vector2D(Cursor.MouseInfo.AbsoluteMousePosition.X, Cursor.MouseInfo.AbsoluteMousePosition.Y);
            Vector2D castedPosition = World.Map_.RayCastFromScreen(ref mousePos, out position)
                ? new Vector2D(position.X, position.Y)
                : Utl.ScreenPostoMapPos(Cursor.MouseInfo.AbsoluteMousePosition.X, Cursor.MouseInfo.AbsoluteMousePosition.Y);

            int size = ViewStatus.EventTarget.Size;
            RectF range = new RectF(castedPosition.X, castedPosition.Y, size * Def.MapTipLengthOnField, size * Def.MapTipLengthOnField);

            // The corner is the cursor tile shifted back by half the size, using integer division.
            // For example, size 3 at tile (10,10) gives corners (9,9) and (12,12), a 3x3 grid
            // centred on the cursor. Size 4 shifts by 2, which puts the cursor at index 2 of 0..3.
            umw.Point2D topleft = World.Map_.GetMapTipIndex(range.X, range.Y);
            topleft.X -= size / 2; topleft.Y -= size / 2;
            Point2D bottomright = new Point2D(topleft.X + size, topleft.Y + size);

            // Both corners are clamped into 0..Map_.Count, so the grid shrinks at map edges. For
            // example, size 3 at tile (0,0) gives corners (-1,-1)→(0,0) and (2,2), a 2x2 grid.
            // Callers must not assume size x size. Since clamping keeps the order of the corners,
            // both dimensions stay non-negative.
            topleft.X = Math.Max(Math.Min(topleft.X, World.Map_.Count), 0);
            topleft.Y = Math.Max(Math.Min(topleft.Y, World.Map_.Count), 0);

            bottomright.X = Math.Max(Math.Min(bottomright.X, World.Map_.Count), 0);
            bottomright.Y = Math.Max(Math.Min(bottomright.Y, World.Map_.Count), 0);

            BuildingParameter target = ViewStatus.EventTarget.UserData as BuildingParameter;
            // Throws unless a BuildingParameter is being placed, so call this only during building
            // placement.
            if (target == null) throw new InvalidCastException("It is not buildingParameter.");

            // Cell [i, j] stands for map tile (topleft.X + i, topleft.Y + j).
            bool[,] ret = new bool[bottomright.X - topleft.X, bottomright.Y - topleft.Y];

            for (int j = 0; j < ret.GetLength(1); j++)
            {
                for (int i = 0; i < ret.GetLength(0); i++)
                {
                    ret[i, j] = World.BuildingManager_.GetCreatableAreaOnPoint(target, topleft.X + i, topleft.Y + j, World.Factions_[CurrentPlayerID])
                        == BuildingFailedCode.None;
                }
            }

            return ret;
        }

        /// <summary>
        /// All four edges are inclusive, and the test is in screen coordinates.
        /// </summary>
        public bool IsMiniMapArea(int screenX, int screenY)
        {
            return screenX >= MiniMap.MiniMapX && screenX <= MiniMap.MiniMapXR
                && screenY >= MiniMap.MiniMapY && screenY <= MiniMap.MiniMapYD;
        }

        /// <summary>
        /// Handles clicks outside the UI or on the minimap. It returns a position or object command
        /// for the current selection, or null when the click is on other UI or the selection is
        /// empty or mixed.
        /// </summary>
        public NetworkCommandBase SelectTarget(MouseInfo mouseInfo, bool isAppend = false)
        {
            if (!IsUIArea(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y) || IsMiniMapArea(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y))
            {
                // Exactly one of the two selections must be non-empty. A mix of units and
                // buildings returns null.
                if (ViewStatus.SelectedUnits.Any() && ViewStatus.SelectedBuildings.IsEmpty()
                    || ViewStatus.SelectedUnits.IsEmpty() && ViewStatus.SelectedBuildings.Any())
                {
                    Vector2D pos;
                    // Unlike TargetModeLogic, this minimap conversion projects back to screen
                    // space at height 0, not at the terrain height.
                    if (IsMiniMapArea(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y))
                    {
                        float mapPosX, mapPosY;
                        Utl.MiniMapPostoMapPos(mouseInfo.MousePosition.X - MiniMap.MiniMapXM,
                            mouseInfo.MousePosition.Y - MiniMap.MiniMapYD, out mapPosX, out mapPosY,
                            MiniMap.MiniXtoMap, MiniMap.MiniYtoMap);
                        pos = Utl.MapPostoScreenPos(mapPosX, mapPosY, 0);
                    }
                    else
                    {
                        pos = new Vector2D((float)mouseInfo.AbsoluteMousePosition.X, (float)mouseInfo.AbsoluteMousePosition.Y);
                    }

                    // Other factions' planned constructions are removed from the candidates. The
                    // result is a lazy query, and the checks below enumerate it again each time.
                    IEnumerable<ITargetObject> target = World.GetRowObjectsOnPosition(pos.X, pos.Y)
                        .Where(a => { Building b = a as Building; return !(b != null && b.State == BuildingStatus.ConstructionPlanned && b.Faction != ViewStatus.Faction); });

                    ITargetObject result = null;

                    // A single candidate is used as it is. With several, the first unit or
                    // non-planned building wins, then the viewer's own planned construction, then
                    // a resource. For example, a unit standing on a resource is chosen over the
                    // resource.
                    if (target.Count() <= 1)
                    {
                        result = target.FirstOrDefault();
                    }
                    else
                    {
                        result = target.FirstOrDefault(a => (a is Unit) || (a is Building && !((a as Building).State == BuildingStatus.ConstructionPlanned)));

                        if (result == null)
                        {
                            result = target.FirstOrDefault(a => { Building b = a as Building; if (b != null && b.State == BuildingStatus.ConstructionPlanned && b.Faction == ViewStatus.Faction) return true; return false; });
                        }
                        if (result == null)
                        {
                            result = target.FirstOrDefault(a => (a is Resource));
                        }
                    }


                    umw.Vector3D pos3d;
                    // A miss falls back to the flat map projection at height 0, the same as the
                    // other ray casts in this class.
                    if (!World.Map_.RayCastFromScreen(ref pos, out pos3d))
                    {
                        Vector2D mapPos = Utl.ScreenPostoMapPos(pos.X, pos.Y);
                        pos3d = new umw.Vector3D(mapPos.X, mapPos.Y, 0);
                    }
                    var tile = World.Map_.GetMapTipIndex(pos3d.X, pos3d.Y);
                    // An empty result, or a tile the viewing faction cannot see, gives a ground
                    // click and a move-to-position command. An object in an unseen tile is
                    // therefore never targeted directly.
                    if (result == null || !World.Map_.BeSeen(ViewStatus.Faction, tile.X, tile.Y))
                    {

                        float mapX = pos3d.X, mapY = pos3d.Y;
                        clickAndSelectEffects.ShowClickGroundEffect(pos3d);
                        if (ViewStatus.SelectedUnits.Any())
                        {
                            // Only the unit command carries previousSentUnitID and
                            // CurrentPlayerID. The building command has just the IDs, the point
                            // and isAppend.
                            return new UnitSelectPositionCommand(ViewStatus.SelectedUnits.Select(a => a.UniqueID),
                                previousSentUnitID, new umw.Vector2D(mapX, mapY), CurrentPlayerID, isAppend);
                        }
                        else
                        {
                            return new BuildingSelectPositionCommand(ViewStatus.SelectedBuildings.Select(a => a.UniqueID),
                            new umw.Vector2D(mapX, mapY), isAppend);
                        }
                    }


                    Faction faction = (Faction)result.Faction;

                    Unit u = result as Unit;
                    Building b2 = result as Building;
                    Resource r = result as Resource;
                    // The click effect is drawn with size 1 for units and with the parameter size
                    // for buildings and resources.
                    if (u != null)
                    {
                        clickAndSelectEffects.ShowClickObjectEffect(result.Pos, 1);
                    }
                    if (b2 != null)
                    {
                        clickAndSelectEffects.ShowClickObjectEffect(result.Pos, b2.Parameter.Size);
                    }
                    if (r != null)
                    {
                        clickAndSelectEffects.ShowClickObjectEffect(result.Pos, r.Parameter.Size);
                    }
                    // Here the selection holds only one kind, so this test just picks the command
                    // type for that kind.
                    if (ViewStatus.SelectedUnits.Any())
                    {
                        return new UnitSelectObjectCommand(ViewStatus.SelectedUnits.Select(a => a.UniqueID), result.GetTargetID(), isAppend);
                    }
                    else
                    {
                        return new BuildingSelectObjectCommand(ViewStatus.SelectedBuildings.Select(a => a.UniqueID), result.GetTargetID(), isAppend);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tests the cursor's current position, not the one in mouseInfo. Focused units take
        /// precedence over focused buildings. Outside the UI the result is null.
        /// </summary>
        private NetworkCommandBase RegisterAutoCast(MouseInfo mouseInfo)
        {
            if (IsUIArea(Cursor.MouseInfo.MousePosition.X, Cursor.MouseInfo.MousePosition.Y))
            {
                if (ViewStatus.ForcusedUnits.Any())
                {
                    return RegisterAutoCastCore<IUnit>(ViewStatus.ForcusedUnits, mouseInfo);
                }
                else if (ViewStatus.ForcusedBuildings.Any())
                {
                    return RegisterAutoCastCore<IBuilding>(ViewStatus.ForcusedBuildings, mouseInfo);
                }
                else
                {
                    RegisterAutoCastCore<IUnit>(ViewStatus.ForcusedUnits, mouseInfo);

                    if (ViewStatus.ForcusedBuildings.Any())
                    {
                        RegisterAutoCastCore<IBuilding>(ViewStatus.ForcusedBuildings, mouseInfo);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses only the first focused object's buttons, picking the first one under the cursor.
        /// The command requires that the button is visible, has SameButtonVisible, is not an Info
        /// button, and has an auto-cast entry under its upgrade key. The command lists the IDs of
        /// all focused objects.
        /// </summary>
        private NetworkCommandBase RegisterAutoCastCore<ButtonHolder>(IEnumerable<IEnableButton<ButtonHolder>> forcusedObjects, MouseInfo mouseInfo)
            where ButtonHolder : ITargetObject
        {
            IEnableButton<ButtonHolder> holder = forcusedObjects.FirstOrDefault();
            if (holder == null) return null;
            ButtonCoreMember<ButtonHolder> buttonBase = holder.EnableButtons.FirstOrDefault(a => a.IsMouseOver(mouseInfo.MousePositionModFormat));

            if (buttonBase != null && buttonBase.Visible && buttonBase.Parameter.SameButtonVisible && buttonBase.Parameter.Kind != ButtonKind.Info
                && holder.GetButtonAutoCast(buttonBase.ParameterHolder.UpgradeButtonKey()) != null)
            {
                // The generic type is matched exactly. Any holder type other than IUnit or
                // IBuilding gives null.
                if (typeof(ButtonHolder) == typeof(IUnit))
                {
                    // Sends the button's grid position (Position.Item1, Item2) and its parameter
                    // ID, with the final flag fixed to false.
                    return new UnitButtonAutoCastCommand(
                        forcusedObjects.Select(a => a.Holder.UniqueID),
                        buttonBase.Parameter.Position.Item1,
                        buttonBase.Parameter.Position.Item2,
                        buttonBase.Parameter.ButtonParameterID, false);
                }
                else if (typeof(ButtonHolder) == typeof(IBuilding))
                {
                    return new BuildingButtonAutoCastCommand(
                        forcusedObjects.Select(b => b.Holder.UniqueID),
                        buttonBase.Parameter.Position.Item1,
                        buttonBase.Parameter.Position.Item2,
                        buttonBase.Parameter.ButtonParameterID, false);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        private NetworkCommandBase GetFlareCommand(MouseInfo mouseInfo)
        {
            // The default is the flat projection of the absolute mouse position.
            Vector2D sc = Utl.ScreenPostoMapPos(mouseInfo.AbsoluteMousePosition.X, mouseInfo.AbsoluteMousePosition.Y);

            // On the minimap, the map coordinates are used directly, with no screen round-trip. On
            // the main view, a successful ray cast replaces the flat projection.
            if (IsMiniMapArea(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y))
            {
                float x, y;
                Utl.MiniMapPostoMapPos(mouseInfo.MousePosition.X - MiniMap.MiniMapXM,
                    mouseInfo.MousePosition.Y - MiniMap.MiniMapYD, out x, out y, 
                    MiniMap.MiniXtoMap, MiniMap.MiniYtoMap);
                sc = new Vector2D(x, y);
            }
            else
            {
                umw.Vector2D mpos = new umw.Vector2D((float)mouseInfo.AbsoluteMousePosition.X, (float)mouseInfo.AbsoluteMousePosition.Y);
                umw.Vector3D traycast;
                if (World.Map_.RayCastFromScreen(ref mpos, out traycast))
                    sc = new Vector2D(traycast.X, traycast.Y);
            }

            // The flare is tagged with the viewing faction's index.
            return new FlareCommand(ViewStatus.Faction.Index, new umw.Vector2D(sc.X, sc.Y));
        }


        /// <summary>
        /// Collects button commands for a click inside the UI. Outside the UI it returns an empty
        /// sequence.
        /// </summary>
        private IEnumerable<NetworkCommandBase> ButtonEventIfNeed(MouseInfo mouseInfo, bool isAppend)
        {
            if (IsUIArea(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y))
            {
                List<NetworkCommandBase> command = new List<NetworkCommandBase>();

                // Button-area clicks act only when focus is purely units or purely buildings. A
                // mixed focus adds nothing.
                if (uiTextureContainer.Layout.IsButtonArea(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y))
                {
                    if (ViewStatus.ForcusedUnits.Any() && ViewStatus.ForcusedBuildings.IsEmpty())
                    {
                        command.Add(ButtonEventIfNeedCore<IUnit>(ViewStatus.ForcusedUnits, ViewStatus.SelectedUnits, mouseInfo, isAppend));
                    }
                    else if (ViewStatus.ForcusedBuildings.Any() && ViewStatus.ForcusedUnits.IsEmpty())
                    {
                        command.Add(ButtonEventIfNeedCore<IBuilding>(ViewStatus.ForcusedBuildings, ViewStatus.SelectedBuildings, mouseInfo, isAppend));
                    }
                }
                else
                {
                    // Outside the button area, three things are checked in turn: the NeetFarmer
                    // button of the first NeetFarmer unit, then the first non-null bomb whose
                    // button is under the cursor, then the status panel.
                    Unit farmer = ViewStatus.Faction.NeetFarmer.FirstOrDefault();
                    if (farmer != null && farmer.NeetButton.IsMouseOver(mouseInfo.MousePositionModFormat))
                    {
                        ButtonEventIfNeedCore<IUnit>(ViewStatus.Faction.NeetFarmer, ViewStatus.Faction.NeetFarmer, farmer.NeetButton, false);
                    }


                    Bomb holder = ViewStatus.Faction.Bombs.ExceptNull().FirstOrDefault(b => b.Button.IsMouseOver(mouseInfo.MousePositionModFormat));
                    if (holder != null)
                    {
                        command.Add(ButtonEventIfNeedCore<IBomb>(holder.Button, holder, isAppend));
                    }

                    // The panel test uses the cursor's current position rather than the one in
                    // mouseInfo.
                    if (statusPanel.IsOnPanel(Cursor.MouseInfo.MousePositionModFormat))
                    {
                        command.AddRange(statusPanel.ButtonEventIfNeed(mouseInfo));
                    }
                }

                // Null results from the core calls are dropped here. The filter is lazy over the
                // finished list.
                return command.Where(a => a != null);
            }

            return Enumerable.Empty<NetworkCommandBase>();
        }

        /// <summary>
        /// Picks the first visible button under the cursor on the first focused object and passes
        /// it to the overload. That button may be null if none is under the cursor. When nothing is
        /// focused, the result is null.
        /// </summary>
        private NetworkCommandBase ButtonEventIfNeedCore<ButtonHolder>(IEnumerable<IEnableButton<ButtonHolder>> forcusedObjects, IEnumerable<IEnableButton<ButtonHolder>> selectedObjects, MouseInfo mouseInfo, bool isAppend)
            where ButtonHolder : ITargetObject
        {
            IEnableButton<ButtonHolder> holder = forcusedObjects.FirstOrDefault();
            if (holder != null)
            {
                ButtonCoreMember<ButtonHolder> buttonBase = holder.EnableButtons.Where(b => b.Visible).FirstOrDefault(a => a.IsMouseOver(mouseInfo.MousePositionModFormat));
                return ButtonEventIfNeedCore(forcusedObjects, selectedObjects, buttonBase, isAppend);
            }

            return null;
        }
    }
}
