// Stand-in for the umw engine, not the engine: scenes and their lifecycle. 3-D rendering,
// lighting, camera and effects are accepted and ignored.
using System.Collections.Generic;
using System.Linq;

namespace umw
{
    /// <summary>What Scene2D and Scene3D share. Core.AddScene calls OnStart at once; each frame a live
    /// scene runs OnFirstUpdate (first frame only), OnUpdating, its actors, OnUpdated, then OnDraw.
    /// BeVanished makes it dead at once; OnVanish and OnDestruct follow at the end of its update, or at
    /// once when it is not updating. Core.FinalizeCore runs OnDestruct of the scenes still alive.</summary>
    public abstract class SceneBase
    {
        bool started, vanishing, updating;
        internal long Order;

        public int Priority { get; set; }
        public bool IsAlive { get; private set; } = true;

        public virtual void OnStart() { }
        public virtual void OnFirstUpdate() { }
        public virtual void OnUpdating() { }
        public virtual void OnUpdated() { }
        public virtual void OnDraw() { }
        public virtual void OnVanish() { }
        public virtual void OnDestruct() { }

        public virtual void BeVanished()
        {
            if (!IsAlive) return;
            IsAlive = false;
            vanishing = true;
            if (!updating) Destruct(true);
        }

        internal void Step()
        {
            updating = true;
            try
            {
                if (!started) { started = true; OnFirstUpdate(); }
                if (IsAlive) OnUpdating();
                if (IsAlive) UpdateActors();
                if (IsAlive) OnUpdated();
            }
            finally { updating = false; }
            if (vanishing) Destruct(true);
        }

        internal void Draw()
        {
            OnDraw();
            DrawActors();
        }

        /// <summary>OnVanish (when vanished, not at shutdown), the actors' ends, then OnDestruct.</summary>
        internal void Destruct(bool vanished)
        {
            vanishing = false;
            IsAlive = false;
            if (vanished) OnVanish();
            DestructActors();
            OnDestruct();
        }

        internal abstract void UpdateActors();
        internal abstract void DrawActors();
        internal abstract void DestructActors();
    }

    public class Scene2D : SceneBase
    {
        readonly List<Actor2D> actors = new List<Actor2D>();
        long actorOrder;

        public Scene2D() { }
        public Scene2D(bool obscuringUnder) { }

        public RectI ViewpointTarget;
        public Vector2D ViewpointForcus { get; set; }

        public IEnumerable<Actor2D> AllActors { get { return actors.Where(a => a.IsAlive).ToArray(); } }

        public void AddActor(Actor2D actor)
        {
            actor.Scene = this;
            actor.Order = actorOrder++;
            actors.Add(actor);
            actor.OnStart();
        }

        internal override void UpdateActors()
        {
            foreach (var actor in actors.OrderBy(a => a.Priority).ThenBy(a => a.Order).ToArray())
                if (actor.IsAlive && IsAlive) actor.Step();
            actors.RemoveAll(a => !a.IsAlive);
        }

        internal override void DrawActors()
        {
            foreach (var actor in actors.Where(a => a.IsAlive && a.IsShown).OrderBy(a => a.DrawingPriority).ThenBy(a => a.Order).ToArray())
                actor.Draw();
        }

        internal override void DestructActors()
        {
            foreach (var actor in actors.ToArray()) actor.SceneGone();
            actors.Clear();
        }

        public void DrawText(Vector2D position, Vector2D offset, CenterPosition center, string text, int fontSize, Color color, Font font, int priority) { Core.TextDrawn(text); }
        public void DrawText(Vector2D position, string text, Font font, CenterPosition center = CenterPosition.UpperLeft, int drawingPriority = 0, Vector2D? offset = null, int? fontSize = null, Color? fontColor = null) { Core.TextDrawn(text); }

        public void DrawRectangle(Vector2D pos, Vector2D rotateCenter, CenterPosition center, float rotate, Vector2D scale, RectF srcRect, Texture texture, Color color, AlphaBlend alpha, int priority) { }
        public void DrawRectangle(Vector2D pos, Vector2D rotateCenter, CenterPosition center, float rotate, Vector2D scale, RectF srcRect, Texture texture, Color[] color, AlphaBlend alpha, int priority) { }
        public void DrawRectangle(Vector2D pos, Texture texture, int priority, Vector2D? rotateCenter, CenterPosition center, float rotate, Vector2D? scale, RectF srcRect, Color[] color, AlphaBlend alpha) { }

        public void DrawLine(Vector2D a, Vector2D b, Color colorA, Color colorB, float width, AlphaBlend alpha, int priority) { }
    }

    public class Scene3D : SceneBase
    {
        readonly List<Actor3D> actors = new List<Actor3D>();
        long actorOrder;

        public Scene3D(Scene3DSpriteRendererParamater[] renderers, Scene3DShaderFlags flags)
        {
            SpriteRenderers = renderers.Select(r => new SpriteRenderer3D()).ToList();
        }

        public IList<SpriteRenderer3D> SpriteRenderers { get; private set; }
        public float DeltaFrame { get; set; }

        public void AddActor(Actor3D actor)
        {
            actor.Scene = this;
            actor.Order = actorOrder++;
            actors.Add(actor);
            actor.OnStart();
        }

        /// <summary>Actors update in order of Priority, then the order they were added.</summary>
        internal override void UpdateActors()
        {
            foreach (var actor in actors.OrderBy(a => a.Priority).ThenBy(a => a.Order).ToArray())
                if (actor.IsAlive && IsAlive) actor.Step();
            actors.RemoveAll(a => !a.IsAlive);
        }

        internal override void DrawActors()
        {
            foreach (var actor in actors.Where(a => a.IsAlive && a.IsShown).ToArray()) actor.OnDraw();
        }

        internal override void DestructActors()
        {
            foreach (var actor in actors.ToArray()) actor.SceneGone();
            actors.Clear();
        }

        public SpriteRenderer3D AddSpriteRenderer(SpriteRenderer3DStage stage, int order)
        {
            var renderer = new SpriteRenderer3D();
            SpriteRenderers.Add(renderer);
            return renderer;
        }
        public LineRenderer3D AddLineRenderer(SpriteRenderer3DStage stage, int order) { return new LineRenderer3D(); }
        public void AddObject(Object3D item) { }
        public void RemoveObject(Object3D item) { }
        public Effect CreateEffect(string path, bool loop) { return new Effect(); }
        public EffectHandle PlayEffect(Effect effect) { return new EffectHandle(); }
        /// <summary>Room for more effect instances: nothing is played here, so all of it.</summary>
        public int GetEffectRestInstanceCount() { return int.MaxValue; }
        public void SetAmbient(Color sky, Color ground) { }
        public void SetDirectionLight(Vector3D direction, Color color) { }
        public void SetSSAOParameters(float a, float b, float c, float d, float e) { }
        public void SetGrareBloomParamaters(int level, float a, float b, float c, Color color) { }
        public void SetViewpointEnable(int index, bool enable) { }
        public void SetViewpointTarget(int index, RectI target) { }
        public void SetViewpointOrthographicProjection(int index, float width, float height, float zn, float zf) { }
        public void SetViewpointPerspectiveProjection(int index, float fov, float aspect, float zn, float zf) { }
        public void SetViewpointCamera(int index, Vector3D eye, Vector3D at, Vector3D up) { }
    }
}
