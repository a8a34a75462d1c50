/*
 * Lays out and handles the button grid of the bottom status panel. Each Set...PositionCore call
 * stores buttons and places them on a grid whose cell size comes from the layout: unit select
 * buttons fill from the top row, building buttons follow them, and stay buttons take the bottom
 * row. Each time FocusedQueue runs, it places the first focused building's queue buttons right to
 * left along the top row. ButtonEventIfNeed checks a click against queue, stay, unit and building
 * buttons in that order. It runs selection events directly and returns network commands for the
 * other kinds. OnDraw draws every button that has a texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Network;

namespace thrts.Game
{
    using Size = System.Drawing.Size;

    /// <summary>
    /// 画面下の状態パネル。選択中のユニットと建物の選択ボタン、搭乗しているユニットの待機解除ボタン、
    /// 建物のキューのボタンを並べて描き、押されたら選び直し、待機解除、キューの取り消しを行います。
    /// </summary>
    internal class StatusPanel : UIPanelBase
    {
        /// <summary>選択ボタン (押すと選び直す)</summary>
        List<Tuple<ButtonCoreMember<IUnit>, Unit>> unitSelectButtons = new List<Tuple<ButtonCoreMember<IUnit>, Unit>>();
        List<Tuple<ButtonCoreMember<IBuilding>, Building>> buildingSelectButtons = new List<Tuple<ButtonCoreMember<IBuilding>, Building>>();

        /// <summary>待機解除ボタン (押すと乗っているユニットを降ろす)</summary>
        List<ButtonCoreMember<IUnit>> stayButtons = new List<ButtonCoreMember<IUnit>>();

        /// <summary>
        /// Grid cell size. Every Set...PositionCore call replaces it with layout.ButtonSize, so
        /// 40×40 applies only before the first call.
        /// </summary>
        Point2D buttonSize = new Point2D(40, 40);

        public StatusPanel(UIScene parent, umw.Vector2D position, Size size)
            : base(parent)
        {
            this.Position = position;
            this.Size = new thrts.Size(size.Width, size.Height);
        }

        /// <summary>
        /// Cells per row, at least 1; the inner Max avoids a division by zero when the button width
        /// is 0.
        /// </summary>
        int Columns { get { return Math.Max(1, Size.Width / Math.Max(1, buttonSize.X)); } }

        /// <summary>
        /// Used only to find the bottom row for stay buttons.
        /// </summary>
        int Rows { get { return Math.Max(1, Size.Height / Math.Max(1, buttonSize.Y)); } }

        /// <summary>
        /// Fills rows left to right; with 5 columns, index 7 and firstRow 0 gives column 2, row 1.
        /// </summary>
        Point2D GridPosition(int index, int firstRow)
        {
            return new Point2D(
                (int)Position.X + (index % Columns) * buttonSize.X,
                (int)Position.Y + (firstRow + index / Columns) * buttonSize.Y);
        }

        /// <summary>選択中のユニットの選択ボタンを、パネルの上から並べます。</summary>
        public void SetSelectButtonPositionCore(IEnumerable<Unit> units, UILayout layout)
        {
            buttonSize = layout.ButtonSize;
            // The whole list is replaced on each call; units without a select button are left out
            // and take no cell.
            unitSelectButtons = units.Where(a => a.SelectButton != null)
                .Select(a => Tuple.Create(a.SelectButton, a)).ToList();
            for (int i = 0; i < unitSelectButtons.Count; i++)
            {
                unitSelectButtons[i].Item1.Position = GridPosition(i, 0);
            }
        }

        /// <summary>選択中の建物の選択ボタンを、ユニットの後に並べます。</summary>
        public void SetSelectButtonPositionCore(IEnumerable<Building> buildings, UILayout layout)
        {
            buttonSize = layout.ButtonSize;
            buildingSelectButtons = buildings.Where(a => a.SelectButton != null)
                .Select(a => Tuple.Create(a.SelectButton, a)).ToList();
            for (int i = 0; i < buildingSelectButtons.Count; i++)
            {
                // Starts after the unit buttons using the count from the last unit call, so units
                // should be laid out before buildings; with 3 unit buttons, the first building
                // goes to cell 3.
                buildingSelectButtons[i].Item1.Position = GridPosition(unitSelectButtons.Count + i, 0);
            }
        }

        /// <summary>乗っているユニットの待機解除ボタンを、パネルの一番下の行から並べます。</summary>
        public void SetStayButtonPositionCore(IEnumerable<ButtonCoreMember<IUnit>> buttons, UILayout layout)
        {
            buttonSize = layout.ButtonSize;
            stayButtons = buttons.Where(a => a != null).ToList();
            for (int i = 0; i < stayButtons.Count; i++)
            {
                // Rows - 1 is the bottom row; a panel 120 high with 40-pixel buttons has rows
                // 0..2, so stay buttons go on row 2.
                stayButtons[i].Position = GridPosition(i, Rows - 1);
            }
        }

        /// <summary>フォーカス中の建物ひとつのキュー (ボタンを持つもの)</summary>
        IEnumerable<Tuple<ActionQueueElement, Building>> FocusedQueue()
        {
            // Only the first focused building's queue is shown and clickable.
            var building = Parent.ViewStatus.ForcusedBuildings.FirstOrDefault();
            if (building == null || building.QueueCollection == null)
            {
                return Enumerable.Empty<Tuple<ActionQueueElement, Building>>();
            }
            var queue = building.QueueCollection.Where(a => a.Button != null).Select(a => Tuple.Create(a, building)).ToList();
            for (int i = 0; i < queue.Count; i++)
            {
                // Right-aligned: element 0 takes the top-right cell and element 1 sits one button
                // width to its left. Positions are rewritten on every call, so hit tests and
                // drawing both see the current layout.
                queue[i].Item1.Button.Position = new Point2D(
                    (int)Position.X + Size.Width - (i + 1) * buttonSize.X,
                    (int)Position.Y);
            }
            return queue;
        }

        public bool IsOnPanel(Point2D position)
        {
            // Half-open ranges: the right and bottom edges count as outside the panel.
            return Position.X <= position.X && position.X < Position.X + Size.Width
                && Position.Y <= position.Y && position.Y < Position.Y + Size.Height;
        }

        /// <summary>
        /// マウスの左クリックで押されたボタンの処理をします。選択ボタンはその場で選び直し、
        /// 待機解除とキューの取り消しは命令を返します。
        /// </summary>
        public IEnumerable<NetworkCommandBase> ButtonEventIfNeed(MouseInfo mouseInfo)
        {
            var commands = new List<NetworkCommandBase>();
            var position = mouseInfo.MousePositionModFormat;

            // Queue buttons are tested first, so a queue button wins over any other button under
            // the cursor.
            var queue = FocusedQueue().FirstOrDefault(a => a.Item1.Button.IsMouseOver(position));
            if (queue != null)
            {
                // The cancel is returned as a command instead of changing the queue here.
                commands.Add(new BuildingQueueCanselCommand(queue.Item2.UniqueID, queue.Item1.UniqueID));
                return commands;
            }

            var stayButton = stayButtons.FirstOrDefault(a => a.Visible && a.IsMouseOver(position));
            if (stayButton != null)
            {
                // Finds the unit that owns the clicked stay button by scanning all units.
                var stayed = Parent.ViewStatus.Faction.World_.UnitManager_.GetAllUnits()
                    .FirstOrDefault(a => a.StayButton == stayButton);
                if (stayed != null)
                {
                    // The holder is the single selected object if there is one; otherwise it is
                    // the first focused unit or building whose StationList contains that unit.
                    var holder = Parent.ViewStatus.SingleSelectObject
                        ?? Parent.ViewStatus.ForcusedUnits.Cast<ITargetObject>().Concat(Parent.ViewStatus.ForcusedBuildings)
                            .FirstOrDefault(a => (a is Unit && ((Unit)a).StationList.Contains(stayed)) || (a is Building && ((Building)a).StationList.Contains(stayed)));
                    if (holder is Building)
                    {
                        commands.Add(new BuildingStayCanselCommand(holder.UniqueID, new[] { stayed.UniqueID }));
                    }
                    else if (holder is Unit)
                    {
                        commands.Add(new UnitStayCanselCommand(holder.UniqueID, new[] { stayed.UniqueID }));
                    }
                }
                // Returns even when no owner or holder was found, so a click on a stay button
                // never falls through to the select buttons.
                return commands;
            }

            var unitButton = unitSelectButtons.FirstOrDefault(a => a.Item1.Visible && a.Item1.IsMouseOver(position));
            if (unitButton != null && unitButton.Item1.Parameter.NormalButtonEvent != null)
            {
                // Selection runs locally at once and adds no command; the list returned is empty.
                unitButton.Item1.Parameter.NormalButtonEvent(unitButton.Item2, false);
                return commands;
            }

            var buildingButton = buildingSelectButtons.FirstOrDefault(a => a.Item1.Visible && a.Item1.IsMouseOver(position));
            if (buildingButton != null && buildingButton.Item1.Parameter.NormalButtonEvent != null)
            {
                buildingButton.Item1.Parameter.NormalButtonEvent(buildingButton.Item2, false);
            }
            return commands;
        }

        public override void OnDraw()
        {
            base.OnDraw();
            // Buttons without a texture become null and are dropped by the Where. Hidden stay
            // buttons are skipped, while select buttons are drawn regardless of Visible.
            // FocusedQueue also repositions the queue buttons here.
            foreach (var button in unitSelectButtons.Select(a => a.Item1.Parameter.Texture == null ? null : Tuple.Create(a.Item1.Position, a.Item1.Parameter.Texture))
                .Concat(buildingSelectButtons.Select(a => a.Item1.Parameter.Texture == null ? null : Tuple.Create(a.Item1.Position, a.Item1.Parameter.Texture)))
                .Concat(stayButtons.Where(a => a.Visible).Select(a => a.Parameter.Texture == null ? null : Tuple.Create(a.Position, a.Parameter.Texture)))
                .Concat(FocusedQueue().Select(a => a.Item1.Button.Parameter.Texture == null ? null : Tuple.Create(a.Item1.Button.Position, a.Item1.Button.Parameter.Texture)))
                .Where(a => a != null))
            {
                DrawRectangle(new umw.Vector2D(button.Item1.X, button.Item1.Y), umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0,
                    new umw.Vector2D(1, 1), new umw.RectF(0, 0, button.Item2.Size.X, button.Item2.Size.Y), button.Item2,
                    umw.Color.White, umw.AlphaBlend.Alpha, DrawingPriority);
            }
        }
    }
}
