/*
 * Paints terrain layers and ramps by dragging the left mouse button. EditMode picks a set of
 * handlers, and SetEvents attaches them to the core's mouse observables: modes 0 to 3 paint layers
 * 1, 2, -1 and 0, mode 4 sets ramps and mode 5 removes them. The square brush is an odd width
 * whose cells are precomputed as ring-ordered offsets. Each drag move applies the action to every
 * brush cell and to the symmetry points of each cell, and then regenerates the terrain. Releasing
 * the button bakes the heights. The shared OnEventFlag on the core marks that a drag is in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using System.Reactive.Linq;
using System.Windows.Forms;

namespace thrtsMapEditor.CM
{
    class TerrainLayerEditor : PropertyChangedClass
    {
        private Core core;
        private int editMode;
        public int EditMode
        {
            get
            {
                return this.editMode;
            }
            set
            {
                // Changing the mode immediately sets up handlers for the new mode.
                this.editMode = value;
                this.OnPropertyChanged("EditMode");
                this.SetEvents();
            }
        }
        private int brushSize = 3;
        /// <summary>
        /// Offsets exist only for brush sizes 1, 3, 5, 7 and 9, and the drag handlers look them up
        /// by BrushSize.
        /// </summary>
        Dictionary<int, Point2D[]> brushOffsets = new Dictionary<int, Point2D[]>();
        public int BrushSize
        {
            get 
            {
                return this.brushSize; 
            }
            set 
            {
                // Rounds to an odd number: 4 gives 5, 3 stays 3 and 0 gives 1. The cursor square
                // is 32 per brush cell, so a size of 3 shows as 96.
                this.brushSize = (value / 2) * 2 + 1;
                this.core.Cursor.SetSquare(this.BrushSize * 1.0f * 32);
            }
        }

        public TerrainLayerEditor(Core core, TerrainEditor editor)
        {
            this.core = core;
            this.brushOffsets.Add(1, this.GetBrushOffsets(1));
            this.brushOffsets.Add(3, this.GetBrushOffsets(3));
            this.brushOffsets.Add(5, this.GetBrushOffsets(5));
            this.brushOffsets.Add(7, this.GetBrushOffsets(7));
            this.brushOffsets.Add(9, this.GetBrushOffsets(9));
        }

        public void SetEvents()
        {
            this.core.SetDefaultMouseMoveEvent();
            this.core.Cursor.SetSquare(this.BrushSize*1.0f*32);

            // Modes outside 0 to 5 get only the default mouse-move handling and the cursor square.
            if(this.editMode == 0)
            {
                this.SetLayerEvents(1);
            }
            else if(this.editMode == 1)
            {
                this.SetLayerEvents(2);
            }
            else if(this.editMode == 2)
            {
                this.SetLayerEvents(-1);
            }
            else if(this.editMode == 3)
            {
                this.SetLayerEvents(0);
            }
            else if(this.editMode == 4) // set ramp
            {
                this.SetRampEvents();
            }
            if(this.editMode == 5) // remove ramp
            {
                this.RemoveRampEvents();
            }
        }

        /// <summary>
        /// Returns the centre first, then each ring d = 1..size/2 clockwise: the top row, the right
        /// column, the bottom row reversed and the left column. For a size of 3 this gives (0,0),
        /// (-1,-1), (0,-1), (1,-1), (1,0), (1,1), (0,1), (-1,1), (-1,0). Each ring adds 8d cells,
        /// so every cell of the size by size square appears exactly once. An even size throws.
        /// </summary>
        private Point2D[] GetBrushOffsets(int brushSize)
        {
            if (brushSize % 2 == 0)
            {
                throw new Exception();
            }
            var value = brushSize / 2;
            List<Point2D> result = new List<Point2D>();
            result.Add(new Point2D(0, 0));
            for (int d = 1; d <= value; d++)
            {
                for (int x = -d; x <= d; x++)
                {
                    result.Add(new Point2D(x, -d));
                }
                for (int y = -(d - 1); y <= (d - 1); y++)
                {
                    result.Add(new Point2D(d, y));
                }
                for (int x = d; x >= -d; x--)
                {
                    result.Add(new Point2D(x, d));
                }
                for (int y = d - 1; y >= -(d - 1); y--)
                {
                    result.Add(new Point2D(-d, y));
                }
            }

            return result.ToArray();
        }

        public void SetRampEvents()
        {
            // The left button sets the shared flag only when it is not already set.
            var mouseDown = this.core.MouseDownObservable
                .Where(d => d.Button == System.Windows.Forms.MouseButtons.Left)
                .Where(d => !core.OnEventFlag)
                .Subscribe(_ =>
                {
                    core.OnEventFlag = true;
                }
                );
            // Left-button moves pass only after a mouse-down and up to the next mouse-up; Repeat
            // subscribes again so each new drag opens a fresh window.
            var mouseMove = this.core.MouseMoveObservable
                .Where(d => d.Button == System.Windows.Forms.MouseButtons.Left)
                .SkipUntil(this.core.MouseDownObservable)
                .TakeUntil(this.core.MouseUpObservable)
                .Repeat()
                .Subscribe(d =>
                {
                    Point2D p = default(Point2D);
                    if (this.core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref p))
                    {
                        var brushOffsets = this.brushOffsets[this.BrushSize];
                        foreach (var offset in brushOffsets)
                        {
                            // The ramp is set on every brush cell and on that cell's symmetry
                            // points, and the terrain is regenerated once per move event.
                            this.core.MapData.Terrain.SetRamp(p.X + offset.X, p.Y + offset.Y);
                            var points = Utls.GetSymmetryPoints(this.core, new Point2D(p.X + offset.X, p.Y + offset.Y));
                            foreach (var point in points)
                            {
                                this.core.MapData.Terrain.SetRamp(point.X, point.Y);
                            }
                        }
                        this.core.MapData.Terrain.Generate(false);
                    }
                }
                );
            var mouseUp = this.core.MouseUpObservable
                .Where(d => d.Button == System.Windows.Forms.MouseButtons.Left)
                .Where(d => core.OnEventFlag)
                .Subscribe(_ =>
                {
                    // Heights are baked only on release, and only if the flag shows that a drag
                    // was under way.
                    this.core.MapData.Terrain.BakeHeight();
                    core.OnEventFlag = false;
                }
                );
            // The subscriptions are handed to the core; nothing here keeps them, so the core is
            // the only place they can be ended.
            core.AddResetEvent(mouseDown);
            core.AddResetEvent(mouseMove);
            core.AddResetEvent(mouseUp);
        }

        /// <summary>
        /// Same drag flow as SetRampEvents, but each brush cell and its symmetry points have their
        /// ramp removed.
        /// </summary>
        public void RemoveRampEvents()
        {
            var mouseDown = this.core.MouseDownObservable
                .Where(d => d.Button == System.Windows.Forms.MouseButtons.Left)
                .Where(d => !core.OnEventFlag)
                .Subscribe(_ =>
                {
                    core.OnEventFlag = true;
                }
                );
            var mouseMove = this.core.MouseMoveObservable
                .Where(d => d.Button == System.Windows.Forms.MouseButtons.Left)
                .SkipUntil(this.core.MouseDownObservable)
                .TakeUntil(this.core.MouseUpObservable)
                .Repeat()
                .Subscribe(d =>
                    {
                        Point2D p = default(Point2D);
                        if (this.core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref p))
                        {
                            var brushOffsets = this.brushOffsets[this.BrushSize];
                            foreach (var offset in brushOffsets)
                            {
                                this.core.MapData.Terrain.RemoveRamp(p.X + offset.X, p.Y + offset.Y);
                                var points = Utls.GetSymmetryPoints(this.core, new Point2D(p.X + offset.X, p.Y + offset.Y));
                                foreach (var point in points)
                                {
                                    this.core.MapData.Terrain.RemoveRamp(point.X, point.Y);
                                }
                            }
                            this.core.MapData.Terrain.Generate(false);
                        }
                    }
                    );
            var mouseUp = this.core.MouseUpObservable
                .Where(d => d.Button == System.Windows.Forms.MouseButtons.Left)
                .Where(d => core.OnEventFlag)
                .Subscribe(_ =>
                {
                    this.core.MapData.Terrain.BakeHeight();
                    core.OnEventFlag = false;
                }
                );
            core.AddResetEvent(mouseDown);
            core.AddResetEvent(mouseMove);
            core.AddResetEvent(mouseUp);
        }


        /// <summary>
        /// Same drag flow as SetRampEvents, but each brush cell and its symmetry points are set to
        /// the given layer, with 0 as the last argument.
        /// </summary>
        public void SetLayerEvents(int layer)
        {
            var mouseDown = this.core.MouseDownObservable
                .Where(d => d.Button == MouseButtons.Left)
                .Where(d => !core.OnEventFlag)
                .Subscribe(_ =>
                {
                    core.OnEventFlag = true;
                }
                );
            var mouseMove = this.core.MouseMoveObservable
                .Where(d => d.Button == MouseButtons.Left)
                .SkipUntil(this.core.MouseDownObservable)
                .TakeUntil(this.core.MouseUpObservable)
                .Repeat()
                .Subscribe(d =>
                    {
                        Point2D p = default(Point2D);
                        if (this.core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref p))
                        {
                            var brushOffsets = this.brushOffsets[this.BrushSize];
                            foreach (var offset in brushOffsets)
                            {
                                this.core.MapData.Terrain.SetLayer(p.X + offset.X, p.Y + offset.Y, layer, (int)0);
                                var points = Utls.GetSymmetryPoints(this.core, new Point2D(p.X + offset.X, p.Y + offset.Y));
                                foreach (var point in points)
                                {
                                    this.core.MapData.Terrain.SetLayer(point.X, point.Y, layer, (int)0);
                                }
                            }
                            this.core.MapData.Terrain.Generate(false);
                        }
                    }
                    );
            var mouseUp = this.core.MouseUpObservable
                .Where(d => d.Button == MouseButtons.Left)
                .Where(d => core.OnEventFlag)
                .Subscribe(_ =>
                {
                    this.core.MapData.Terrain.BakeHeight();
                    core.OnEventFlag = false;
                }
                );
            core.AddResetEvent(mouseDown);
            core.AddResetEvent(mouseMove);
            core.AddResetEvent(mouseUp);
        }

    }
}
