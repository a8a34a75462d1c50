/*
 * Blends terrain materials by dragging the left mouse button with a round brush. Size, Fallout and
 * Value are snapped or clamped, and the terrain brush is rebuilt from all three whenever any of
 * them changes. Size also resizes the circle cursor. SetEvents rebuilds the brush, attaches
 * left-button handlers to the core's mouse observables and hands the subscriptions to the core.
 * While dragging, each move finds the world point under the mouse and blends the Target material
 * there.
 */
using System;
using System.Linq;
using umw;
using System.Reactive.Linq;
using System.Windows.Forms;

namespace thrtsMapEditor.CM
{
    class TerrainMaterialEditor : PropertyChangedClass
    {
        private Core core;
        private int target;
        public int Target
        {
            get
            {
                return this.target;
            }
            set
            {
                // Target only records which material to blend; it takes effect on the next drag
                // move.
                this.target = value;
                this.OnPropertyChanged("Target");
            }
        }
        private float size = 1.0f;
        public float Size
        {
            get 
            {
                return this.size; 
            }
            set 
            {
                // Rounds down to steps of 0.25: 1.3 gives 130, then 125, which is 1.25. The cursor
                // radius is half of Size times 32, so 1.25 gives 20.
                var tmp = (int)(value * 100.0f);
                tmp = (tmp / 25) * 25;
                this.size = tmp / 100.0f; 
                this.core.MapData.Terrain.GenerateBrush(this.size, this.fallout, this.value_);
                this.core.Cursor.SetCircle(this.Size * 32.0f / 2.0f);
                this.OnPropertyChanged("Size"); 
            }
        }
        private float fallout;
        public float Fallout
        {
            get 
            {
                return this.fallout; 
            }
            set 
            {
                // Rounds down to steps of 0.1: 0.37 gives 37, then 30, which is 0.3.
                var tmp = (int)(value * 100.0f);
                tmp = (tmp / 10) * 10;
                this.fallout = tmp/100.0f; 
                this.core.MapData.Terrain.GenerateBrush(this.size, this.fallout, this.value_);
                this.OnPropertyChanged("Fallout"); 
            }
        }
        private int value_ = 128;
        public int Value
        {
            get 
            {
                return this.value_; 
            }
            set 
            {
                this.value_ = value;
                // Clamps to the range 1 to 255, so 300 becomes 255 and 0 becomes 1.
                this.value_ = Math.Min(this.value_, 255);
                this.value_ = Math.Max(this.value_, 1);
                this.core.MapData.Terrain.GenerateBrush(this.size, this.fallout, this.value_);
                this.OnPropertyChanged("Value"); 
            }
        }

        public TerrainMaterialEditor(Core core, TerrainEditor editor)
        {
            this.core = core;
        }

        public void SetEvents()
        {
            // Rebuilds the brush from the current settings before any painting, even if no setter
            // has run yet.
            this.core.MapData.Terrain.GenerateBrush(this.size, this.fallout, this.value_);
            this.core.SetDefaultMouseMoveEvent();
            this.core.Cursor.SetCircle(this.Size * 32.0f / 2.0f);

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
                    // Terrain is checked on each move; moves are skipped while no terrain exists.
                    if (this.core.MapData.Terrain != null)
                    {
                        Vector3D p = default(Vector3D);
                        // Uses the continuous world point under the mouse, not a tile lattice
                        // point, and applies no symmetry.
                        if (this.core.CoreScene.GetPointFromScreenPosition(new Point2D(d.X, d.Y), ref p))
                        {
                            this.core.MapData.Terrain.AddBlendUsingBrush(this.Target, p.X, p.Y);
                        }
                    }
                }
                );
            var mouseUp = this.core.MouseUpObservable
                .Where(d => d.Button == System.Windows.Forms.MouseButtons.Left)
                .Where(d => core.OnEventFlag)
                .Subscribe(_ =>
                {
                    // Release only clears the flag; blending does no height baking.
                    core.OnEventFlag = false;
                }
                );
            core.AddResetEvent(mouseDown);
            core.AddResetEvent(mouseMove);
            core.AddResetEvent(mouseUp);
        }
    }
}
