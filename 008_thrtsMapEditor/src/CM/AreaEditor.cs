/*
 * Lets the user edit map areas in three tabs. In the Keepout and BuildingRestriction tabs the user
 * paints or erases single tiles. In the AllPurposeArea tab the user drags a rectangle for the
 * selected area. SetEvents subscribes left-button handlers to the core's mouse observables for the
 * tab that is current at call time, and hands each subscription to core.AddResetEvent. The
 * handlers share core.OnEventFlag with the other editors: a press sets it and the matching release
 * clears it. Property setters raise change notifications for the values bound to them, and
 * selecting an area also moves the cursor's area square onto that area.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Forms;
using Point2D = umw.Point2D;
using Vector2D = umw.Vector2D;
using Vector3D = umw.Vector3D;

/// <summary>
/// マップエディタのエリア編集の定義
/// </summary>
namespace thrtsMapEditor.CM
{
    /// <summary>
    /// エリア編集パラメーターの定義
    /// </summary>
    class AreaEditor : PropertyChangedClass
    {
        /// <summary>
        /// Keepout and BuildingRestriction share the tile-painting handlers of
        /// SetEventsTypicalArea, while AllPurposeArea uses the drag-rectangle handlers of
        /// SetEventsAllPurposeArea.
        /// </summary>
        public enum Tab
        {
            Keepout,
            BuildingRestriction,
            AllPurposeArea,
        }

        private Core core;

        /// <summary>
        /// 侵入禁止エリア編集モード
        /// </summary>
        private int editModeKeepout;

        /// <summary>
        /// 建物侵入禁止エリア編集モード
        /// </summary>
        private int editModeBuildingRestriction;

        /// <summary>
        /// 選択中のタブ
        /// </summary>
        public Tab SelectedTab { get; set; }
        /// <summary>
        /// With 0, a click or drag adds keepout tiles; with 1, it removes them. Any other value
        /// makes the mouse handlers do nothing.
        /// </summary>
        public int EditModeKeepout
        {
            get { return editModeKeepout; }
            set
            {
                editModeKeepout = value;
                OnPropertyChanged(nameof(EditModeKeepout));
            }
        }
        /// <summary>
        /// Same convention as EditModeKeepout: 0 adds building restriction tiles, 1 removes them,
        /// and other values do nothing.
        /// </summary>
        public int EditModeBuildingRestriction
        {
            get { return editModeBuildingRestriction; }
            set
            {
                editModeBuildingRestriction = value;
                OnPropertyChanged(nameof(EditModeBuildingRestriction));
            }
        }

        /// <summary>
        /// 選択中のエリア
        /// </summary>
        private thrts.Area selectedArea;
        public thrts.Area SelectedArea
        {
            get { return selectedArea; }
            // Also notifies the three properties derived from the selection, so bound controls
            // refresh together.
            set
            {
                selectedArea = value;
                OnPropertyChanged(nameof(SelectedArea));
                OnPropertyChanged(nameof(IsSelectedAreaEnabled));
                OnPropertyChanged(nameof(SelectedAreaName));
                OnPropertyChanged(nameof(SelectedAreaValue));
                // A non-null selection is cast to AreaRectangle, and its lattice corners times 32
                // become the cursor's area square. For example, Start (2,3) and End (5,6) give
                // (64,96) and (160,192).
                if(selectedArea is not null)
                {
                    var selectedAreaRectangle = selectedArea as thrts.AreaRectangle;
                    this.core.Cursor.SetAreaSquare(
                        new Vector2D(
                            selectedAreaRectangle.Start.X * 32,
                            selectedAreaRectangle.Start.Y * 32),
                        new Vector2D(
                            selectedAreaRectangle.End.X * 32, 
                            selectedAreaRectangle.End.Y * 32));
                }
            }
        }

        /// <summary>
        /// 選択中のエリアが編集可能か否か
        /// </summary>
        public bool IsSelectedAreaEnabled
        {
            get { return !(selectedArea is null); }
        }
        /// <summary>
        /// Reads as an empty string with no selection; a write with no selection is dropped without
        /// any notification.
        /// </summary>
        public string SelectedAreaName 
        {
            get
            {
                if (!(selectedArea is null)) return selectedArea.Name;
                else return string.Empty;
            }
            set
            {
                if (selectedArea is null) return;
                selectedArea.Name = value;
                OnPropertyChanged(nameof(SelectedAreaName));
            }
        }
        /// <summary>
        /// Same null handling as SelectedAreaName, applied to the area's Value.
        /// </summary>
        public string SelectedAreaValue
        {
            get
            {
                if (!(selectedArea is null)) return selectedArea.Value;
                else return string.Empty;
            }
            set
            {
                if (selectedArea is null) return;
                selectedArea.Value = value;
                OnPropertyChanged(nameof(SelectedAreaValue));
            }
        }

        /// <summary>
        /// シミュレータ上のエリアのリスト
        /// </summary>
        public ObservableCollection<thrts.Area> AreaList
        {
            // Returns the collection held by core.AreaManager, so the list bound here is that
            // manager's list.
            get { return this.core.AreaManager.Area; }
        }

        public AreaEditor(Core core)
        {
            this.core = core;
        }

        /// <summary>
        /// 四角い格子エリアを追加
        /// </summary>
        public void AddRectangleArea()
        {
            // A new rectangle only gets a placeholder name here; its corners are set later by
            // dragging in the AllPurposeArea tab.
            var area = new thrts.AreaRectangle();
            area.Name = "未設定(四角)";
            this.core.AreaManager.AddArea(area);
            // Raised after AreaManager has changed the list, so listeners see the new entry.
            OnPropertyChanged(nameof(AreaList));
        }

        /// <summary>
        /// エリアを削除
        /// </summary>
        /// <param name="area">削除するエリア</param>
        public void RemoveArea(thrts.Area area)
        {
            // A null area is ignored and raises no notification.
            if (area is null) return;
            this.core.AreaManager.RemoveArea(area);
            OnPropertyChanged(nameof(AreaList));
        }

        /// <summary>
        /// The handler set is chosen once, from the tab current at call time, so this must run
        /// again after SelectedTab changes. A tab outside the three values subscribes nothing.
        /// </summary>
        public void SetEvents()
        {
            if(this.SelectedTab == Tab.Keepout || this.SelectedTab == Tab.BuildingRestriction)
                this.SetEventsTypicalArea();
            else if (this.SelectedTab == Tab.AllPurposeArea)
                this.SetEventsAllPurposeArea();
        }
    
        private void SetEventsTypicalArea()
        {
            this.core.SetDefaultMouseMoveEvent();
            // One-tile object square, snapped to the grid by Cursor.Update.
            this.core.Cursor.SetObjectSquare(1);

            // A left press starts a stroke only while core.OnEventFlag is clear, and sets the flag
            // so further presses are ignored until the release handler clears it.
            var mouseDown = this.core.MouseDownObservable
                .Where(d => d.Button == MouseButtons.Left && !this.core.OnEventFlag)
                .Subscribe(d => 
                {
                    this.core.OnEventFlag = true;
                    if (!(this.core.MapData.Terrain is null))
                    {
                        Point2D pos = default;
                        // The screen point becomes a tile lattice point, and times 32 gives the
                        // world coordinate for AreaManager; for example, lattice (3,5) becomes
                        // (96,160). If there is no terrain or the lookup fails, nothing changes,
                        // but the flag still stays set.
                        if (this.core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref pos))
                        {
                            if(this.SelectedTab == Tab.Keepout)
                            {
                                if (EditModeKeepout == 0) this.core.AreaManager.AddKeepoutArea(pos.X * 32, pos.Y * 32);
                                else if (EditModeKeepout == 1) this.core.AreaManager.RemoveKeepoutArea(pos.X * 32, pos.Y * 32);
                            }
                            else if(this.SelectedTab == Tab.BuildingRestriction)
                            {
                                if (EditModeBuildingRestriction == 0) this.core.AreaManager.AddBuildingRestrictionArea(pos.X * 32, pos.Y * 32);
                                else if (EditModeBuildingRestriction == 1) this.core.AreaManager.RemoveBuildingRestrictionArea(pos.X * 32, pos.Y * 32);
                            }
                        }
                    }
                });
            // Left-button moves pass only between a mouse-down and the next mouse-up. Repeat
            // resubscribes after each release, so every later drag paints tile by tile with the
            // same add-or-remove choice as the press.
            var mouseMove = this.core.MouseMoveObservable
                .Where(d => d.Button == MouseButtons.Left)
                .SkipUntil(this.core.MouseDownObservable)
                .TakeUntil(this.core.MouseUpObservable)
                .Repeat()
                .Subscribe(d => 
                {
                    if (!(this.core.MapData.Terrain is null))
                    {
                        Point2D pos = default;
                        if (this.core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref pos))
                        {
                            if(this.SelectedTab == Tab.Keepout)
                            {
                                if (EditModeKeepout == 0) this.core.AreaManager.AddKeepoutArea(pos.X * 32, pos.Y * 32);
                                else if (EditModeKeepout == 1) this.core.AreaManager.RemoveKeepoutArea(pos.X * 32, pos.Y * 32);
                            }
                            else if(this.SelectedTab == Tab.BuildingRestriction)
                            {
                                if (EditModeBuildingRestriction == 0) this.core.AreaManager.AddBuildingRestrictionArea(pos.X * 32, pos.Y * 32);
                                else if (EditModeBuildingRestriction == 1) this.core.AreaManager.RemoveBuildingRestrictionArea(pos.X * 32, pos.Y * 32);
                            }
                        }
                    }                    
                });
            // Clears the flag only if a press set it, so a release without a matching press does
            // nothing.
            var mouseUp = this.core.MouseUpObservable
                .Where(d => d.Button == MouseButtons.Left && this.core.OnEventFlag)
                .Subscribe(_ => 
                {
                    this.core.OnEventFlag = false;
                });

            this.core.AddResetEvent(mouseDown);
            this.core.AddResetEvent(mouseMove);
            this.core.AddResetEvent(mouseUp);
        }
        private void SetEventsAllPurposeArea()
        {
            this.core.SetDefaultMouseMoveEvent();
            this.core.Cursor.SetPoint();

            // Shared by the three closures below: the press sets both, a move updates end, and the
            // release commits them to the selected area.
            var start = default(thrts.Point2D);
            var end = default(thrts.Point2D);

            // A press counts only with terrain loaded and an area selected.
            var mouseDown = this.core.MouseDownObservable
                .Where(d => d.Button == MouseButtons.Left && !this.core.OnEventFlag)
                .Where(_ => !(this.core.MapData.Terrain is null) && IsSelectedAreaEnabled)
                .Where(_ => !(this.SelectedArea is null))
                .Subscribe(d => 
                {
                    this.core.OnEventFlag = true;
                    Point2D pos = default;
                    // If the lookup fails, start and end keep their earlier values (default on the
                    // first drag), and the release still writes them.
                    if (this.core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref pos))
                    {
                        // Both corners start at the clicked point, so the first preview is a
                        // zero-size square.
                        start.X = pos.X;
                        start.Y = pos.Y;
                        end.X = pos.X;
                        end.Y = pos.Y;
                        //始点、終点の座標の四角を描画
                        var s = this.SelectedArea as thrts.AreaRectangle;
                        this.core.Cursor.SetAreaSquare(
                            new Vector2D(start.X * 32, start.Y * 32),
                            new Vector2D(end.X * 32, end.Y * 32));
                    }
                });
            // Off the lattice, end keeps its last value and the preview is redrawn unchanged.
            var mouseMove = this.core.MouseMoveObservable
                .Where(d => d.Button == MouseButtons.Left)
                .Where(_ => !(this.core.MapData.Terrain is null) && IsSelectedAreaEnabled)
                .Where(_ => !(this.SelectedArea is null))
                .SkipUntil(this.core.MouseDownObservable)
                .TakeUntil(this.core.MouseUpObservable)
                .Repeat()
                .Subscribe(d => 
                {
                    Point2D pos = default;
                    if (this.core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref pos))
                    {
                        end.X = pos.X;
                        end.Y = pos.Y;
                    }
                    this.core.Cursor.SetAreaSquare(
                        new Vector2D(start.X * 32, start.Y * 32),
                        new Vector2D(end.X * 32, end.Y * 32));
                });
            var mouseUp = this.core.MouseUpObservable
                .Where(d => d.Button == MouseButtons.Left && this.core.OnEventFlag)
                .Where(_ => !(this.core.MapData.Terrain is null) && IsSelectedAreaEnabled)
                .Where(_ => !(this.SelectedArea is null))
                .Subscribe(_ => 
                {
                    // The corners are stored in lattice units, not times 32, and may be in either
                    // order, since the cursor preview uses a midpoint and absolute sizes.
                    this.core.OnEventFlag = false;
                    //始点と終点確定
                    var s = this.SelectedArea as thrts.AreaRectangle;
                    s.Start = start;
                    s.End = end;
                    // After committing, the cursor goes back to a plain point marker.
                    this.core.Cursor.SetPoint();
                });

            this.core.AddResetEvent(mouseDown);
            this.core.AddResetEvent(mouseMove);
            this.core.AddResetEvent(mouseUp);
        }
    }
}
