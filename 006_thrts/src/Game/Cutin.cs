/*
 * Loads tiled cut-in images in three layers and plays them as a short full-screen overlay that
 * pauses the world while it is alive. Cutin picks the tile grid size and the file path prefixes
 * for the current screen width, and it fills its three texture lists one tile per Update call.
 * CreateActor loops until all the lists are full and then builds a CutinActor. The actor fades in,
 * may slide in from a side, fades out and vanishes; it pauses the world when built and resumes it
 * in OnVanish. UITextureContainer and UISelectionTextureContainer are iterator-based loaders for
 * UI textures, and the second is exposed as a read-only dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using System.Windows.Forms;

namespace thrts.Game
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    class CutinActor : Actor2D
    {
        /// <summary>
        /// Source of the three texture lists and of the blend and darkness settings; the tile lists
        /// are indexed row-major with count.X columns.
        /// </summary>
        private Cutin cutin;

        /// <summary>
        /// Tile grid size as columns by rows, passed in from Cutin so the loops in OnDraw match the
        /// list lengths.
        /// </summary>
        private Point2D count;
        /// <summary>
        /// Scratch value reused for each tile's top-left corner while drawing.
        /// </summary>
        private Vector2D pos;
        private Vector2D scale;
        private RectF rect;
        /// <summary>
        /// Covers the whole screen; only its width and height are assigned here.
        /// </summary>
        private RectF backgroundRect;
        private Color backgroundColor;
        private int priority;

        private World world;

        public CutinActor(World world, Cutin cutin, Point2D count, int priority)
        {
            scale = new Vector2D(1, 1);
            // Each tile is 256 by 256, which matches the 256-pixel step used to place tiles in
            // OnDraw.
            rect = new RectF(0, 0, 256, 256);
            backgroundColor = Color.Black;
            this.world = world;
            this.cutin = cutin;
            this.count = count;
            this.priority = priority;
            this.Color = Color.White;
            // Starts fully transparent; the alpha movers below fade it in.
            this.Color.A = 0;

            backgroundRect.Width = ScreenConfiguration.ScreenWidth;
            backgroundRect.Height = ScreenConfiguration.ScreenHeight;

            // FromRight and FromLeft start one screen width off-screen and slide in, while
            // FromCenter starts in place and only fades; any other type gets no movers from this
            // constructor.
            if (cutin.cutin.Type == CutinType.FromRight)
            {
                Position.X = ScreenConfiguration.ScreenWidth * 1;
                Position.Y = 0;
                // The fade-in's completion callback adds the fade-out mover, and the fade-out's
                // callback vanishes the actor, which ends the cut-in.
                AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Power10, EasingEnd.Power0), 0, 10, a =>
                {
                    a.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Power10, EasingEnd.Power0), 15, 10, a_ =>
                        {
                            a_.BeVanished();
                        });
                });
                // Slides to X = -30, past the resting point, over the stretch given by (0, 7); the
                // next mover, at (7, 3), starts where that one ends and eases it back to 0, which
                // gives a small overshoot.
                AddMover(Actor2DMover.EasePositionTo(new Vector2D(-30, 0), EasingStart.Power10, EasingEnd.PowerMinus30), 0, 7, null);
                AddMover(Actor2DMover.EasePositionTo(new Vector2D(0, 0), EasingStart.Power10, EasingEnd.PowerMinus40), 7, 3, null);
            }
            else if (cutin.cutin.Type == CutinType.FromLeft)
            {
                Position.X = -ScreenConfiguration.ScreenWidth * 1;
                Position.Y = 0;
                AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Power10, EasingEnd.Power0), 0, 10, a =>
                {
                    a.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Power10, EasingEnd.Power0), 15, 10, a_ =>
                    {
                        a_.BeVanished();
                    });
                });
                // Mirror of the right-hand case: overshoots to X = 30 before settling at 0.
                AddMover(Actor2DMover.EasePositionTo(new Vector2D(30, 0), EasingStart.Power10, EasingEnd.PowerMinus30), 0, 7, null);
                AddMover(Actor2DMover.EasePositionTo(new Vector2D(0, 0), EasingStart.Power10, EasingEnd.PowerMinus40), 7, 3, null);
            }
            else if (cutin.cutin.Type == CutinType.FromCenter)
            {
                Position.X = 0;
                Position.Y = 0;
                AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Power10, EasingEnd.Power0), 0, 10, a =>
                {
                    a.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Power10, EasingEnd.Power0), 15, 10, a_ =>
                    {
                        a_.BeVanished();
                    });
                });
            }

            this.IsShown = true;
            this.IsUpdated = true;

            // Every constructed actor pauses the world, and OnVanish holds the matching resume, so
            // the two calls must stay paired.
            world.CutinPause();
        }

        public override void OnVanish(Actor2DReasonForVanished reason)
        {
            // Resumes for any vanish reason, not only the fade-out, so the pause taken in the
            // constructor is released however the actor ends.
            world.CutinResume();
        }

        public override void OnDraw()
        {
            // Darkness follows the actor's fade: for example, actor alpha 0.5 with BackgroundBlack
            // 0.6 gives a black overlay with alpha 0.3.
            backgroundColor.A = Color.A * cutin.BackgroundBlack;
            Scene.DrawRectangle(Vector2D.Zero, Vector2D.Zero, CenterPosition.UpperLeft, 0, scale, backgroundRect, null, backgroundColor, cutin.AlphaBlendBackground, priority);

            // The layers are issued in the order background, main, foreground, all at the same
            // priority.
            for (var x = 0; x < count.X; ++x)
            {
                for (var y = 0; y < count.Y; ++y)
                {
                    // Row-major index: with count (4, 2), tile x = 1, y = 1 is element 5 and is
                    // drawn at (256, 256).
                    var texture = cutin.TexturesBackground[x + y * count.X];
                    // Null entries are tiles whose file failed to load; they are skipped, which
                    // leaves a gap in the image.
                    if (texture != null)
                    {
                        pos.X = x * 256;
                        pos.Y = y * 256;

                        Scene.DrawRectangle(pos, Vector2D.Zero, CenterPosition.UpperLeft, 0, scale, rect, texture, Color, cutin.AlphaBlendBackground, priority);
                    }
                }
            }

            for (var x = 0; x < count.X; ++x)
            {
                for (var y = 0; y < count.Y; ++y)
                {
                    var texture = cutin.Textures[x + y * count.X];
                    if (texture != null)
                    {
                        pos.X = x * 256;
                        pos.Y = y * 256;
                        // Unlike the other two layers, this one goes through the actor's own
                        // DrawRectangle and always uses linear blending.
                        DrawRectangle(pos, Vector2D.Zero, CenterPosition.UpperLeft, 0, scale, rect, texture, Color, AlphaBlend.Linear, priority);
                    }
                }
            }

            for (var x = 0; x < count.X; ++x)
            {
                for (var y = 0; y < count.Y; ++y)
                {
                    var texture = cutin.TexturesForeground[x + y * count.X];
                    if (texture != null)
                    {
                        pos.X = x * 256;
                        pos.Y = y * 256;
                        Scene.DrawRectangle(pos, Vector2D.Zero, CenterPosition.UpperLeft, 0, scale, rect, texture, Color, cutin.AlphaBlendForeground, priority);
                    }
                }
            }
        }
    }


    class Cutin
    {
        /// <summary>
        /// Raw cut-in settings; CutinActor also reads the cut-in Type through this field.
        /// </summary>
        public thrts.Cutin cutin;
        /// <summary>
        /// Keeps its default when the screen width is neither 800 nor 1280; the expected tile count
        /// is then 0, and Update returns true at once with empty lists.
        /// </summary>
        private Point2D count;
        private string path;
        private string pathBackground;
        private string pathForeground;

        public AlphaBlend AlphaBlendBackground
        {
            get { return (AlphaBlend)cutin.BackgroundAlphaBlend; }
        }
        public AlphaBlend AlphaBlendForeground
        {
            get { return (AlphaBlend)cutin.ForegroundAlphaBlend; }
        }

        public float BackgroundBlack
        {
            get { return cutin.BackgroundBlack; }
        }

        /// <summary>
        /// Main-layer tiles; each of the three lists grows to count.X * count.Y entries, with null
        /// where a file was missing.
        /// </summary>
        public List<Texture> Textures = new List<Texture>();
        public List<Texture> TexturesBackground = new List<Texture>();
        public List<Texture> TexturesForeground = new List<Texture>();

        public Cutin(thrts.Cutin cutin)
        {
            this.cutin = cutin;

            if (ScreenConfiguration.ScreenWidth == 800)
            {
                this.count = this.cutin.Count800;
                this.path = this.cutin.Path800;
                this.pathBackground = this.cutin.BackgroundPath800;
                this.pathForeground = this.cutin.ForegroundPath800;
            }
            else if (ScreenConfiguration.ScreenWidth == 1280)
            {
                this.count = this.cutin.Count1280;
                this.path = this.cutin.Path1280;
                this.pathBackground = this.cutin.BackgroundPath1280;
                this.pathForeground = this.cutin.ForegroundPath1280;
            }

        }

        /// <summary>
        /// Shared by all instances: tile paths that failed once are remembered, so later loads add
        /// null without calling the loader again.
        /// </summary>
        private static System.Collections.Generic.HashSet<string> invalidFiles = new System.Collections.Generic.HashSet<string>();
        /// <summary>
        /// Loads at most one tile per call, filling the main list first, then the background list,
        /// then the foreground list, and returns true only once all three are full; with count (3,
        /// 2), 18 calls return false and the 19th returns true.
        /// </summary>
        public bool Update()
        {
            if (Textures.Count != this.count.X * this.count.Y)
            {
                LoadTexture(path, Textures);
                return false;
            }

            if (TexturesBackground.Count != this.count.X * this.count.Y)
            {
                LoadTexture(pathBackground, TexturesBackground);
                return false;
            }

            if (TexturesForeground.Count != this.count.X * this.count.Y)
            {
                LoadTexture(pathForeground, TexturesForeground);
                return false;
            }

            return true;
        }

        public CutinActor CreateActor(World world, int priority)
        {
            // Spins on Update until every tile is loaded, so the whole cut-in loads synchronously
            // before the actor exists.
            while (!Update())
            {
            }
            return new CutinActor(world, this, count, priority);
        }

        /// <summary>
        /// The next tile's grid cell comes from how many entries t already holds: with count.X = 3
        /// and 4 entries, x = 1 and y = 1, so the path is s followed by _1_1.
        /// </summary>
        private void LoadTexture(string s, List<Texture> t)
        {
            if (t.Count < this.count.X * this.count.Y)
            {
                var x = t.Count % this.count.X;
                var y = t.Count / this.count.X;
                var p = s + "_" + x + "_" + y;
                if (invalidFiles.Contains(p))
                {
                    // A null placeholder keeps the later tiles at their correct row-major index.
                    t.Add(null);
                    return;
                }
                var tt = Utls.LoadTextureDDSorPNG(p);
                t.Add(tt);
                if (tt == null)
                {
                    invalidFiles.Add(p);
                }
            }
        }
    }

    class UITextureContainer
    {
        public Dictionary<string, UIElement> UIElements
        {
            get { return this.Layout.UIElements; }
        }
        public UILayout Layout { get; private set; }

        public UITextureContainer(UILayout layout)
        {
            this.Layout = layout;
        }

        /// <summary>
        /// An iterator: nothing loads until it is enumerated, and every element's texture is loaded
        /// before the single yield.
        /// </summary>
        public IEnumerable<object> Load()
        {
            foreach (var keyAndValue in this.Layout.UIElements)
            {
                keyAndValue.Value.LoadTexture();
            }
            yield return 0;
        }
    }


    /// <summary>
    /// Read-only dictionary of selection marker textures keyed by file name; every mutator throws
    /// NotSupportedException, and IsReadOnly is true.
    /// </summary>
    class UISelectionTextureContainer : IDictionary<string, Texture>
    {
        static readonly List<string> texturePathList = new List<string>()
        {
            "System\\UI\\SelectionCircle1",
            "System\\UI\\SelectionCircle1_pre",
            "System\\UI\\SelectionCircle1_remark",
            "System\\UI\\SelectionCircle2",
            "System\\UI\\SelectionCircle2_pre",
            "System\\UI\\SelectionCircle2_remark",
            "System\\UI\\SelectionSquare1",
            "System\\UI\\SelectionSquare1_pre",
            "System\\UI\\SelectionSquare1_remark",
            "System\\UI\\SelectionSquare2",
            "System\\UI\\SelectionSquare2_pre",
            "System\\UI\\SelectionSquare2_remark",
            "System\\UI\\SelectionSquare3",
            "System\\UI\\SelectionSquare3_pre",
            "System\\UI\\SelectionSquare3_remark",
            "System\\UI\\SelectionSquare4",
            "System\\UI\\SelectionSquare4_pre",
            "System\\UI\\SelectionSquare4_remark",
        };
        readonly Dictionary<string, Texture> container;


        public UISelectionTextureContainer()
        {
            container = new Dictionary<string, Texture>();
        }
        /// <summary>
        /// Yields after each texture so a caller can spread loading over several steps; the key is
        /// the last path segment, such as SelectionCircle1_pre. Load must be enumerated only once,
        /// because a repeated key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public IEnumerable<object> Load()
        {

            foreach (var path in texturePathList)
            {
                var key = path.Split('\\').Last();
                container.Add(key, Utls.LoadTextureDDSorPNG(path));
                yield return 0;
            }
        }


        public void Add(string key, Texture value)
        {
            throw new NotSupportedException();
        }

        public bool ContainsKey(string key)
        {
            return this.container.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get { return this.container.Keys; }
        }

        public bool Remove(string key)
        {
            throw new NotSupportedException();
        }

        public bool TryGetValue(string key, out Texture value)
        {
            return this.container.TryGetValue(key, out value);
        }

        public ICollection<Texture> Values
        {
            get { return this.container.Values; }
        }

        /// <summary>
        /// A missing key on read throws KeyNotFoundException, as Dictionary does, and any write
        /// throws NotSupportedException.
        /// </summary>
        public Texture this[string key]
        {
            get
            {
                return this.container[key];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void Add(KeyValuePair<string, Texture> item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(KeyValuePair<string, Texture> item)
        {
            return this.container.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, Texture>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get { return this.container.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(KeyValuePair<string, Texture> item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<KeyValuePair<string, Texture>> GetEnumerator()
        {
            return this.container.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
