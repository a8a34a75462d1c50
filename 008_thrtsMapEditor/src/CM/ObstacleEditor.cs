/*
 * Drives the editor's obstacle tools: placing new unselectable obstacles and selecting, moving and
 * tuning existing ones. SetEvents subscribes the mouse handlers for the current tab and registers
 * them with core.AddResetEvent, while Update runs each frame to set the cursor shape and hint text
 * and, in the edit tab, to outline the selection. Mouse down sets core.OnEventFlag, which blocks
 * further mouse-down handling until the left button is released. The Edited* properties let bound
 * controls read and change the rotation, scale and height offset of one selected obstacle;
 * NotifyChangeEditedParameter refreshes them all together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Forms;

using umw;

namespace thrtsMapEditor.CM
{
    class ObstacleEditor : PropertyChangedClass
    {
        public enum Tab
        {
            AddUnselectableObstacle,
            Edit
        }
        Core core;
        /// <summary>
        /// The obstacle type to place; null means nothing is chosen, and then clicks add nothing.
        /// </summary>
        UnselectableObstacleParameter selectedUnselectableObstacleInAddTab = null;

        #region バインディングするプロパティ
        public Tab SelectedTab { get; set; }
        public UnselectableObstacleParameter SelectedUnselectableObstacleInAddTab
        {
            get { return selectedUnselectableObstacleInAddTab; }

            set
            {
                selectedUnselectableObstacleInAddTab = value;
                OnPropertyChanged("SelectedUnselectableObstacleInAddTab");
            }
        }
        /// <summary>
        /// The obstacles picked in the edit tab; the mouse handlers, the outline drawing and the
        /// Edited* properties all read this list.
        /// </summary>
        public List<UnselectableObstacle> SelectedUnselectableObstacleInEditTab { get; private set; }
        #endregion
        public ObstacleEditor(Core core)
        {
            this.core = core;
            SelectedUnselectableObstacleInEditTab = new List<UnselectableObstacle>();
        }

        public void DeleteSelectedObstacles()
        {
            // Each selected obstacle is removed from the obstacle manager before the list is
            // cleared, so no removed obstacle stays selected.
            foreach (var Obstacle in SelectedUnselectableObstacleInEditTab) core.ObstacleManager.Remove(Obstacle);
            SelectedUnselectableObstacleInEditTab.Clear();
        }

        #region 宣言をまとめたプロパティ
        public bool IsToEditParameterEnabled
        {
            // Only true in the edit tab with exactly one obstacle selected; the empty setter gives
            // bindings a property they can assign without any effect.
            get { return SelectedTab == Tab.Edit && SelectedUnselectableObstacleInEditTab.Count == 1; }
            set { }
        }
        /// <summary>
        /// Raises change notices for the enable flag and all seven edited values at once, so bound
        /// controls show the current obstacle's data after a selection or value change.
        /// </summary>
        void NotifyChangeEditedParameter()
        {
            OnPropertyChanged("IsToEditParameterEnabled");
            OnPropertyChanged("EditedParameterRotX");
            OnPropertyChanged("EditedParameterRotY");
            OnPropertyChanged("EditedParameterRotZ");
            OnPropertyChanged("EditedParameterScaleX");
            OnPropertyChanged("EditedParameterScaleY");
            OnPropertyChanged("EditedParameterScaleZ");
            OnPropertyChanged("EditedParameterHeightOffset");
        }
        public float EditedParameterRotX
        {
            // Shows 0 when editing is disabled, so controls never read an obstacle that is not
            // singly selected.
            get { return IsToEditParameterEnabled ? SelectedUnselectableObstacleInEditTab[0].Rotation.X : 0f; }
            set
            {
                // The rotation is read, changed in one component and written back through the
                // obstacle's Rotation property so the change is applied.
                var rot = SelectedUnselectableObstacleInEditTab[0].Rotation;
                rot.X = value;
                SelectedUnselectableObstacleInEditTab[0].Rotation = rot;
                NotifyChangeEditedParameter();
            }
        }
        public float EditedParameterRotY
        {
            get { return IsToEditParameterEnabled ? SelectedUnselectableObstacleInEditTab[0].Rotation.Y : 0f; }
            set
            {
                var rot = SelectedUnselectableObstacleInEditTab[0].Rotation;
                rot.Y = value;
                SelectedUnselectableObstacleInEditTab[0].Rotation = rot;
                NotifyChangeEditedParameter();
            }
        }
        public float EditedParameterRotZ
        {
            get { return IsToEditParameterEnabled ? SelectedUnselectableObstacleInEditTab[0].Rotation.Z : 0f; }
            set
            {
                var rot = SelectedUnselectableObstacleInEditTab[0].Rotation;
                rot.Z = value;
                SelectedUnselectableObstacleInEditTab[0].Rotation = rot;
                NotifyChangeEditedParameter();
            }
        }
        public float EditedParameterScaleX
        {
            get { return IsToEditParameterEnabled ? SelectedUnselectableObstacleInEditTab[0].Scale.X : 0f; }
            set
            {
                // Same read, change and write-back pattern as the rotation setters, here applied
                // to Scale.
                var scale = SelectedUnselectableObstacleInEditTab[0].Scale;
                scale.X = value;
                SelectedUnselectableObstacleInEditTab[0].Scale = scale;
                NotifyChangeEditedParameter();
            }
        }
        public float EditedParameterScaleY
        {
            get { return IsToEditParameterEnabled ? SelectedUnselectableObstacleInEditTab[0].Scale.Y : 0f; }
            set
            {
                var scale = SelectedUnselectableObstacleInEditTab[0].Scale;
                scale.Y = value;
                SelectedUnselectableObstacleInEditTab[0].Scale = scale;
                NotifyChangeEditedParameter();
            }
        }
        public float EditedParameterScaleZ
        {
            get { return IsToEditParameterEnabled ? SelectedUnselectableObstacleInEditTab[0].Scale.Z : 0f; }
            set
            {
                var scale = SelectedUnselectableObstacleInEditTab[0].Scale;
                scale.Z = value;
                SelectedUnselectableObstacleInEditTab[0].Scale = scale;
                NotifyChangeEditedParameter();
            }
        }
        public float EditedParameterHeightOffset
        {
            get { return IsToEditParameterEnabled ? SelectedUnselectableObstacleInEditTab[0].HeightOffset : 0f; }
            set
            {
                SelectedUnselectableObstacleInEditTab[0].HeightOffset = value;
                NotifyChangeEditedParameter();
            }
        }
        #endregion



        /// <summary>
        /// Hooks up the mouse handlers for the tab now selected, then refreshes the bound edit
        /// values, which depend on the tab.
        /// </summary>
        public void SetEvents()
        {
            switch (SelectedTab)
            {
                case Tab.AddUnselectableObstacle:
                    SetEventAdd();
                    break;

                case Tab.Edit:
                    SetEventEdit();
                    break;

            }
            NotifyChangeEditedParameter();
        }





        #region 毎フレームの処理
        public void Update()
        {
            switch (SelectedTab)
            {
                case Tab.AddUnselectableObstacle:
                    UpdateAddTab();
                    break;

                case Tab.Edit:
                    UpdateEditTab();
                    break;
            }
        }
        void UpdateAddTab()
        {
            if (selectedUnselectableObstacleInAddTab != null)
            {
                // With Control held the cursor uses SetObjectSquare with the size in tiles;
                // otherwise it uses SetSquare with the size times 32 in world units.
                if (IsControlHolded())
                {
                    core.Cursor.SetObjectSquare(selectedUnselectableObstacleInAddTab.Parameter.Size);
                }
                else
                {
                    core.Cursor.SetSquare(selectedUnselectableObstacleInAddTab.Parameter.Size * 32);
                }
                core.Info = "選択不可障害物を配置する場所をクリックする。" +
                             "Controlを押すことで、グリッドに沿って配置が可能になる。";
            }
            else
            {
                core.Cursor.SetPoint();
                core.Info = "選択不可障害物を配置する場所をクリックする。" +
                             "選択不可障害物が選択されていない。";
            }
        }
        void UpdateEditTab()
        {
            core.Cursor.SetPoint();
            core.Info = "選択不可障害物を編集する。" +
                         "Shiftで同時選択が可能になる。" +
                         "Controlを押すことで、グリッドに沿って移動が可能になる。";


            // Draws two rectangles around each selected obstacle, 18 and 22 units wider than its
            // footprint and 4 units above it, giving a black and white outline; Size 2 gives 82
            // and 86.
            foreach (var selected in core.Obstacle.SelectedUnselectableObstacleInEditTab)
            {
                core.CoreScene.DrawDebugRectangle(
                    new umw.Vector3D(selected.Position.X, selected.Position.Y, selected.Position.Z + 4),
                    selected.Parameter.Parameter.Size * 32 + 18, selected.Parameter.Parameter.Size * 32 + 18, Color.Black);
                core.CoreScene.DrawDebugRectangle(
                    new umw.Vector3D(selected.Position.X, selected.Position.Y, selected.Position.Z + 4),
                    selected.Parameter.Parameter.Size * 32 + 22, selected.Parameter.Parameter.Size * 32 + 22, Color.White);
            }
        }
        #endregion


        #region マウスのイベント処理
        void SetEventAdd()
        {
            Point2D clickedPos = default(Point2D);
            core.SetDefaultMouseMoveEvent();
            // Starting from int.MinValue means the first click can never match the stored
            // position.
            clickedPos = new Point2D(int.MinValue, int.MinValue);

            var lInput = core.MouseDownObservable.Where(d => d.Button == MouseButtons.Left && !core.OnEventFlag).Subscribe(d =>
            {
                core.OnEventFlag = true;
                Point2D nowPos = new Point2D(d.X, d.Y);
                // A click at the same screen pixel as the last handled one adds nothing;
                // OnEventFlag is still set and is cleared on mouse up.
                if (nowPos == clickedPos)
                    return;
                clickedPos = nowPos;

                // Placing needs a loaded terrain and a chosen obstacle type.
                if (core.MapData.Terrain != null && selectedUnselectableObstacleInAddTab != null)
                {
                    if (IsControlHolded())
                    {
                        Point2D point = new Point2D();
                        if (core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref point))
                        {
                            // The obstacle is placed at each symmetry point from
                            // Utls.GetSymmetryPoints and at the clicked point itself.
                            foreach (var p in Utls.GetSymmetryPoints(core, point).Concat(new[] { point }))
                            {
                                core.ObstacleManager.AddUnselectableObstacle(selectedUnselectableObstacleInAddTab,
                                    GetPositionFromLatticePoint(selectedUnselectableObstacleInAddTab, p));
                            }
                        }
                    }
                    else
                    {
                        // Without Control, the exact ground point under the cursor is used, again
                        // together with its symmetry points.
                        Vector3D point = new Vector3D();
                        if (core.CoreScene.GetPointFromScreenPosition(new Point2D(d.X, d.Y), ref point))
                        {
                            var posVec = new Vector2D(point.X, point.Y);
                            foreach (var p in Utls.GetSymmetryPoints(core, posVec).Concat(new[] { posVec }))
                            {
                                core.ObstacleManager.AddUnselectableObstacle(selectedUnselectableObstacleInAddTab, p);
                            }
                        }
                    }
                }
            });

            var mouseUp = core.MouseUpObservable.Where(d => d.Button == MouseButtons.Left && core.OnEventFlag).Subscribe(_ =>
            {
                core.OnEventFlag = false;
            });

            core.AddResetEvent(lInput);
            core.AddResetEvent(mouseUp);
        }
        /// <summary>
        /// Entering the edit tab starts with an empty selection. Dragging moves the whole selection
        /// by the same offset the cursor has moved over the ground since mouse down.
        /// </summary>
        void SetEventEdit()
        {
            Vector3D originalPos;


            SelectedUnselectableObstacleInEditTab.Clear();
            core.SetDefaultMouseMoveEvent();

            bool moving = false;
            // Start positions of the selected obstacles, recorded at mouse down, so each move is
            // applied to where the obstacle began and not to its last position.
            var positions = new Dictionary<UnselectableObstacle, Vector3D>();
            originalPos = new Vector3D();

            var lInput = core.MouseDownObservable.Where(d => d.Button == MouseButtons.Left && !core.OnEventFlag).Subscribe(d =>
            {
                core.OnEventFlag = true;
                if (core.MapData.Terrain != null)
                {
                    var picked = core.CoreScene.GetObjectsOnPointBasedOnScreenPosition<UnselectableObstacle>(new Point2D(d.X, d.Y));
                    if (!IsShiftHolded())
                    {
                        // If the Distinct count equals the sum of both counts, none of the picked
                        // obstacles is already selected, so a plain click replaces the selection;
                        // clicking an already selected obstacle keeps the group so it can be
                        // dragged.
                        int holded = (SelectedUnselectableObstacleInEditTab.Concat(picked)).Distinct().Count();
                        if (holded == picked.Count() + SelectedUnselectableObstacleInEditTab.Count())
                        {
                            SelectedUnselectableObstacleInEditTab.Clear();
                        }
                    }

                    // Only obstacles not yet in the list are added, so Shift-clicking a selected
                    // obstacle does not add it twice.
                    SelectedUnselectableObstacleInEditTab.AddRange(picked.Where(__ => !SelectedUnselectableObstacleInEditTab.Contains(__)));

                    // A drag only starts if the click hits the ground; otherwise moving stays
                    // false and mouse moves do nothing.
                    if (core.CoreScene.GetPointFromScreenPosition(new Point2D(d.X, d.Y), ref originalPos))
                    {
                        moving = true;
                        positions.Clear();
                        foreach (var selected in SelectedUnselectableObstacleInEditTab)
                        {
                            positions.Add(selected, selected.Position);
                        }
                    }

                }
            });

            var mouseMove = core.MouseMoveObservable.Where(d => d.Button == MouseButtons.Left && core.OnEventFlag).Subscribe(d =>
            {
                if (moving)
                {
                    Vector3D now = new Vector3D();
                    bool hitGround = false;
                    if (core.CoreScene.GetPointFromScreenPosition(new Point2D(d.X, d.Y), ref now))
                    {
                        hitGround = true;
                    }
                    if (hitGround)
                    {
                        foreach (var selected in SelectedUnselectableObstacleInEditTab)
                        {
                            // New position = start position + cursor offset; with the cursor moved
                            // by (40, 0) since mouse down, an obstacle that started at (100, 200)
                            // goes to (140, 200).
                            var pos = now - originalPos + positions[selected];

                            if (IsControlHolded())
                            {
                                var lp = GetLatticePositionFromPosition(selected.Parameter, new Vector2D(pos.X, pos.Y));
                                selected.Warp(lp.X, lp.Y);
                            }
                            else
                            {
                                selected.Warp(pos.X, pos.Y);
                            }
                        }
                    }
                }
            });

            var mouseUp = core.MouseUpObservable.Where(d => d.Button == MouseButtons.Left && core.OnEventFlag).Subscribe(_ =>
            {
                core.OnEventFlag = false;
                moving = false;
                // Refreshes the edited values, since the selection may have changed with this
                // click.
                NotifyChangeEditedParameter();
            });

            core.AddResetEvent(lInput);
            core.AddResetEvent(mouseMove);
            core.AddResetEvent(mouseUp);
        }
        #endregion

        #region マウスハンドリングの補助メソッド
        bool IsShiftHolded()
        {
            return (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
        }
        bool IsControlHolded()
        {
            return (Control.ModifierKeys & Keys.Control) == Keys.Control;
        }
        /// <summary>
        /// Obstacles with an odd size are centered on a tile and those with an even size on a grid
        /// corner; for point (2, 3), Size 1 gives (80, 112) and Size 2 gives (64, 96).
        /// </summary>
        Vector2D GetPositionFromLatticePoint(UnselectableObstacleParameter param, Point2D point)
        {
            if (param.Parameter.Size % 2 == 1)
            {
                return new Vector2D(point.X * 32 + 16, point.Y * 32 + 16);
            }
            else
            {
                return new Vector2D(point.X * 32, point.Y * 32);
            }
        }
        /// <summary>
        /// Truncates the position to a tile index and then applies the same odd/even rule; (70,
        /// 100) gives (80, 112) for Size 1 and (64, 96) for Size 2.
        /// </summary>
        Vector2D GetLatticePositionFromPosition(UnselectableObstacleParameter param, Vector2D pos)
        {
            var latticepos = new Point2D((int)(pos.X / 32), (int)(pos.Y / 32));

            if (param.Parameter.Size % 2 == 1)
            {
                return new Vector2D(latticepos.X * 32 + 16, latticepos.Y * 32 + 16);
            }
            else
            {
                return new Vector2D(latticepos.X * 32, latticepos.Y * 32);
            }
        }
        #endregion

    }
}
