// Stand-in for the umw engine, not the engine: 2-D and 3-D actors, movers and their timers.
// Drawing is not done; the text an actor or a scene draws goes to the trace (see Core.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace umw
{
    /// <summary>Called each frame of a mover's run; count goes 1..max. The return value is not used.</summary>
    public delegate bool Actor2DMoverFunction(Actor2D actor, int count, int max);

    public delegate void Actor2DCallback(Actor2D actor);

    /// <summary>An actor in a Scene2D. Each frame while IsUpdated: OnFirstUpdate (first frame only),
    /// its movers, OnUpdate, then the Update event; when drawn (IsShown): OnDraw, then DrawActor.</summary>
    public class Actor2D
    {
        class Mover
        {
            public Actor2DMoverFunction Function;
            public int Start, Length, Tick;
            public Actor2DCallback OnEnd;
        }

        readonly List<Mover> movers = new List<Mover>();
        bool started, vanishing, updating;
        internal long Order;

        public Vector2D Position;
        public Color Color = Color.White;
        public Vector2D Scale = new Vector2D(1, 1);
        public Vector2D CenterOffset;
        public CenterPosition CenterPosition { get; set; }
        public int DrawingPriority { get; set; }
        /// <summary>The update order among the scene's actors (then the order they were added).</summary>
        public int Priority { get; set; }
        public float Angle { get; set; }
        public bool IsShown { get; set; } = true;
        public bool IsUpdated { get; set; } = true;
        public bool IsAlive { get; private set; } = true;
        public Scene2D Scene { get; internal set; }

        public event Action<Actor2D> Update;

        public virtual void OnStart() { }
        public virtual void OnFirstUpdate() { }
        public virtual void OnUpdate() { }
        public virtual void OnDraw() { }
        public virtual void OnVanish(Actor2DReasonForVanished reason) { }
        public virtual void OnDestruct() { }
        protected virtual void DrawActor() { }

        /// <summary>Starts a mover after start frames from now; it runs length frames, then onEnd.</summary>
        public void AddMover(Actor2DMoverFunction mover, int start, int length, Actor2DCallback onEnd)
        {
            movers.Add(new Mover { Function = mover, Start = start, Length = length, OnEnd = onEnd });
        }
        public void AddMover(Actor2DMoverFunction mover, int start, int length) { AddMover(mover, start, length, null); }
        public void AddMover(Actor2DMoverFunction mover) { AddMover(mover, 0, 1, null); }

        public void BeVanished()
        {
            if (!IsAlive) return;
            IsAlive = false;
            if (updating) vanishing = true;
            else End(Actor2DReasonForVanished.CalledBeVanished);
        }

        internal void Step()
        {
            if (!IsUpdated) return;
            updating = true;
            try
            {
                if (!started) { started = true; OnFirstUpdate(); }
                foreach (var mover in movers.ToArray())
                {
                    if (!IsAlive) break;
                    if (mover.Tick++ < mover.Start) continue;
                    int count = mover.Tick - mover.Start;
                    mover.Function(this, count, mover.Length);
                    if (count >= mover.Length)
                    {
                        movers.Remove(mover);
                        if (mover.OnEnd != null) mover.OnEnd(this);
                    }
                }
                if (IsAlive) EngineUpdate();
                if (IsAlive) OnUpdate();
                if (IsAlive && Update != null) Update(this);
            }
            finally { updating = false; }
            if (vanishing) End(Actor2DReasonForVanished.CalledBeVanished);
        }

        internal virtual void EngineUpdate() { }

        internal void Draw()
        {
            OnDraw();
            DrawActor();
        }

        internal void SceneGone()
        {
            if (!IsAlive && !vanishing) return;
            IsAlive = false;
            End(Actor2DReasonForVanished.SceneVanished);
        }

        void End(Actor2DReasonForVanished reason)
        {
            vanishing = false;
            OnVanish(reason);
            OnDestruct();
        }

        public void DrawText(Vector2D position, Vector2D offset, CenterPosition center, string text, int fontSize, Color color, Font font, int priority) { Core.TextDrawn(text); }
        public void DrawText(Vector2D position, string text, Font font, CenterPosition center = CenterPosition.UpperLeft, int drawingPriority = 0, Vector2D? offset = null, int? fontSize = null, Color? fontColor = null) { Core.TextDrawn(text); }

        public void DrawRectangle(Vector2D pos, Vector2D rotateCenter, CenterPosition center, float rotate, Vector2D scale, RectF srcRect, Texture texture, Color color, AlphaBlend alpha, int priority) { }
        public void DrawRectangle(Vector2D pos, Vector2D rotateCenter, CenterPosition center, float rotate, Vector2D scale, RectF srcRect, Texture texture, Color[] color, AlphaBlend alpha, int priority) { }
        public void DrawRectangle(Vector2D pos, Texture texture, RectF? srcRect, CenterPosition center, float rotate, Vector2D? scale, Vector2D? rotateCenter, Color[] color, AlphaBlend alpha, int priority) { }
    }

    public class Actor2DSprite : Actor2D
    {
        public Texture Texture { get; set; }
        public RectF Src;
        public AlphaBlend AlphaBlend { get; set; } = AlphaBlend.Alpha;
    }

    public class Actor2DText : Actor2D
    {
        int fontSize = -1;

        public string Text { get; set; } = "";
        public Font Font { get; set; }
        /// <summary>The size the text is drawn at; until set, the font's own size.</summary>
        public int FontSize { get { return fontSize >= 0 ? fontSize : Font != null ? Font.FontSize : 0; } set { fontSize = value; } }

        protected override void DrawActor() { Core.TextDrawn(Text); }
    }

    /// <summary>A text box. A left push inside it (Position, TextBoxSize) or StartToEdit makes it the
    /// one the input method types into; while it is, its Text follows InputMethod.Text.</summary>
    public class Actor2DInputMethod : Actor2D
    {
        static Actor2DInputMethod editing;
        string text = "";
        int fontSize = -1;

        public Point2D TextBoxSize;
        public Color TextBoxBackgroundColor = Color.Black;
        public Color ComposingColor = Color.White;
        public Color ComposingSelectedColor = Color.White;
        public Color CandidateColor = Color.White;
        public Color CandidateSelectedColor = Color.White;
        public bool DoAlwaysShowsCursor { get; set; } = true;
        public int TextMergin { get; set; }
        public Font Font { get; set; }
        /// <summary>The size the text is drawn at; until set, the font's own size.</summary>
        public int FontSize { get { return fontSize >= 0 ? fontSize : Font != null ? Font.FontSize : 0; } set { fontSize = value; } }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; if (editing == this) InputMethod.Text = text; }
        }

        public void StartToEdit()
        {
            editing = this;
            InputMethod.Text = text;
            InputMethod.Enable = true;
        }

        internal override void EngineUpdate()
        {
            if (Mouse.LeftState == MouseState.Push
                && new RectI((int)Position.X, (int)Position.Y, TextBoxSize.X, TextBoxSize.Y).Contains(Mouse.Position.X, Mouse.Position.Y))
                StartToEdit();
            if (editing == this && InputMethod.Enable) text = InputMethod.Text;
        }

        protected override void DrawActor() { Core.TextDrawn(text); }
    }

    public static class Actor2DMover
    {
        public static Actor2DMoverFunction EaseAlphaTo(float to) { return EaseAlphaTo(to, EasingStart.Liner, EasingEnd.Liner); }

        public static Actor2DMoverFunction EaseAlphaTo(float to, EasingStart start, EasingEnd end)
        {
            float? from = null;
            return (actor, count, max) =>
            {
                if (from == null) from = actor.Color.A;
                actor.Color.A = from.Value + (to - from.Value) * Ease(start, end, count, max);
                return true;
            };
        }

        public static Actor2DMoverFunction EasePositionTo(Vector2D to) { return EasePositionTo(to, EasingStart.Liner, EasingEnd.Liner); }

        public static Actor2DMoverFunction EasePositionTo(Vector2D to, EasingStart start, EasingEnd end)
        {
            Vector2D? from = null;
            return (actor, count, max) =>
            {
                if (from == null) from = actor.Position;
                actor.Position = from.Value + (to - from.Value) * Ease(start, end, count, max);
                return true;
            };
        }

        /// <summary>A cubic from 0 to 1 whose slopes at the ends are 2 to the power (in tenths) the
        /// enums carry, slowed by a positive start or a negative end; kept at most 2 so that it never
        /// overshoots.</summary>
        static float Ease(EasingStart start, EasingEnd end, int count, int max)
        {
            if (max <= 0 || count >= max) return 1;
            float t = (float)count / max;
            float s0 = (float)Math.Min(2, Math.Pow(2, -(int)start / 10.0)), s1 = (float)Math.Min(2, Math.Pow(2, (int)end / 10.0));
            return (s0 + s1 - 2) * t * t * t + (3 - 2 * s0 - s1) * t * t + s0 * t;
        }
    }

    /// <summary>An actor in a Scene3D. Each frame while IsUpdated: OnFirstUpdate (first frame only),
    /// OnUpdate, and Time counts one more.</summary>
    public class Actor3D
    {
        bool started, vanishing, updating;
        internal long Order;

        public int Priority { get; set; }
        public bool IsShown { get; set; } = true;
        public bool IsUpdated { get; set; } = true;
        public bool IsAlive { get; private set; } = true;
        /// <summary>The number of frames this actor has updated.</summary>
        public int Time { get; private set; }
        public Scene3D Scene { get; internal set; }

        public virtual void OnStart() { }
        public virtual void OnFirstUpdate() { }
        public virtual void OnUpdate() { }
        public virtual void OnDraw() { }
        public virtual void OnVanish() { }
        public virtual void OnDestruct() { }

        public void BeVanished()
        {
            if (!IsAlive) return;
            IsAlive = false;
            if (updating) vanishing = true;
            else End(true);
        }

        internal void Step()
        {
            if (!IsUpdated) return;
            updating = true;
            try
            {
                if (!started) { started = true; OnFirstUpdate(); }
                if (IsAlive) OnUpdate();
                Time++;
            }
            finally { updating = false; }
            if (vanishing) End(true);
        }

        internal void SceneGone()
        {
            if (!IsAlive && !vanishing) return;
            IsAlive = false;
            End(false);
        }

        void End(bool vanished)
        {
            vanishing = false;
            if (vanished) OnVanish();
            OnDestruct();
        }
    }

    /// <summary>A named UI image with its place. LoadTexture loads its path as given, else with .dds, else
    /// with .png (blank when none is there).</summary>
    public class UIElement
    {
        public UIElement(string name, string texturePath, Vector2D position, CenterPosition centerPosition)
        {
            Name = name;
            TexturePath = texturePath;
            Position = position;
            CenterPosition = centerPosition;
        }

        public string Name { get; private set; }
        public string TexturePath { get; private set; }
        public Texture Texture { get; set; }
        public Vector2D Position;
        public CenterPosition CenterPosition { get; set; }

        public void LoadTexture()
        {
            string path = new[] { TexturePath, TexturePath + ".dds", TexturePath + ".png" }.FirstOrDefault(FileManager.Exists);
            Texture = GraphicsManager.CreateTexture(path ?? TexturePath);
        }
    }
}
