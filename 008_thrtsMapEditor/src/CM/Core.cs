/*
 * Central controller of the map editor. It starts the rendering core, builds the faction list and
 * the per-tab editors and object managers, and then keeps the form fields (name, description,
 * mission, key, BGM) in sync with the loaded MapFile. New and Load both build a fresh MapFile
 * first and only clear the scene once it succeeds, then share LoadInternal to rebuild objects;
 * Save copies the live state back into MapData before writing. Mouse input arrives as Rx
 * observables: each tab's handlers are registered through SetEvents, and their subscriptions are
 * collected in resetEvents so switching tabs disposes the old ones. Most public operations become
 * no-ops until Initialize succeeds and after FinalizeCore marks the viewer closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reactive.Linq;
using thrtsMapEditor.CM.Parameters;
using thrtsMapEditor.GUI;
using umw;
using thrts;
using thrts.GameCommon;
using System.IO;

namespace thrtsMapEditor.CM
{
    using thrts = global::thrts;

    class Core
        : PropertyChangedClass
    {
        /// <summary>
        /// Shared reference to the editor core; the class itself never assigns it, so whoever
        /// creates the Core must set it.
        /// </summary>
        public static Core Instance { get; set; }

        /// <summary>
        /// Becomes true only after umw.Core.Initialize succeeds; Update, Resize, New, Save, Load
        /// and SetEvents check it before touching the scene or managers.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public MainWindow Window;

        /// <summary>
        /// Created in the constructor, unlike the other editors, which exist only after Initialize
        /// succeeds.
        /// </summary>
        public TerrainEditor Terrain { get; private set; }

        
        
        public FactionEditor Faction { get; private set; }

        public UnitEditor Unit { get; private set; }

        public BuildingEditor Building { get; private set; }

        public ResourceEditor Resource { get; private set; }

        public EffectEditor Effect { get; private set; }

        public ObstacleEditor Obstacle { get; private set; }

        public EnvironmentEditor Environment { get; private set; }

        public AreaEditor Area { get; private set; }

        /// <summary>
        /// Index 0 is always a FactionParameter wrapping null, meaning "no faction"; the rest
        /// follow the order of the script cache.
        /// </summary>
        public FactionParameter[] Factions { get; private set; }

        /// <summary>
        /// Subset of Factions allowed by the current Mission text; UpdateSelectableFactions always
        /// keeps the null entry.
        /// </summary>
        public FactionParameter[] SelectableFactions { get; private set; }

        public CoreScene CoreScene { get; private set; }

        public MapFile MapData { get; private set; }



        public UnitManager UnitManager { get; private set; }

        public BuildingManager BuildingManager { get; private set; }

        public ResourceManager ResourceManager { get; private set; }

        public EffectManager EffectManager { get; private set; }

        public ObstacleManager ObstacleManager { get; private set; }

        public AreaManager AreaManager { get; private set; }

        public ShallowFogManager ShallowFogManager { get; private set; }



        public ResourceContainer ResourceContainer { get; private set; }

        /// <summary>
        /// Set once by FinalizeCore and never cleared; after that, Update, Resize, New, Save, Load
        /// and SetEvents all return early.
        /// </summary>
        private bool isViewerClosed;

        /// <summary>
        /// Chooses which editor's SetEvents binds mouse input and which editor UpdateEditor drives
        /// each frame.
        /// </summary>
        public enum Tab
        {
            Terrain,
            Faction,
            Unit,
            Building,
            Resource,
            Effect,
            Obstacle,
            Environment,
            Area,
        }

        private Tab selectedTab;

        /// <summary>
        /// Plain setter with no change notification and no rebinding; call SetEvents after changing
        /// it to swap the active mouse handlers.
        /// </summary>
        public Tab SelectedTab
        {
            get
            {
                return this.selectedTab;
            }
            set
            {
                this.selectedTab = value;
            }
        }

        private int symmetry;

        public int Symmetry
        {
            get
            {
                return this.symmetry;
            }
            set
            {
                this.symmetry = value;
                this.OnPropertyChanged("Symmetry");
            }
        }

        private string name = string.Empty;

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                this.OnPropertyChanged("Name");
            }
        }

        private string description = string.Empty;

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
                this.OnPropertyChanged("Description");
            }
        }

        private string key = string.Empty;

        public string Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
                this.OnPropertyChanged("Key");
            }
        }

        private string mission = string.Empty;

        public string Mission
        {
            get
            {
                return this.mission;
            }
            // Changing the mission changes which factions may be chosen: disabled factions are
            // dropped first, the selectable list is rebuilt, then the faction tab gets the new
            // list if a window is attached. This setter dereferences Faction, which Initialize
            // creates, so it must not run before Initialize.
            set
            {
                this.mission = value;

                this.Faction.RemoveDisableFactions();

                this.UpdateSelectableFactions();
                if (this.Window != null)
                {
                    this.Window.editor_faction.SetFactions(this.SelectableFactions);
                }

                this.OnPropertyChanged("Mission");
            }
        }

        private BGMParameter bgm;

        public BGMParameter BGM
        {
            get
            {
                return this.bgm;
            }
            set
            {
                this.bgm = value;
                this.OnPropertyChanged("BGM");
            }
        }

        public BGMParameter[] BGMParameters { get; private set; }

        private string mousePosition = "(00000,00000,00000,)(000,000)";

        public string MousePosition
        {
            get
            {
                return this.mousePosition;
            }
            set
            {
                this.mousePosition = value;
                this.OnPropertyChanged("MousePosition");
            }
        }

        public Cursor Cursor { get; private set; }

        /// <summary>
        /// The four mouse streams are supplied by the caller at construction and are the only input
        /// source; every handler in this class filters and subscribes to them.
        /// </summary>
        public IObservable<MouseEventArgs> MouseDownObservable { get; private set; }

        public IObservable<MouseEventArgs> MouseMoveObservable { get; private set; }

        public IObservable<MouseEventArgs> MouseUpObservable { get; private set; }

        public IObservable<MouseEventArgs> MouseWheelObservable { get; private set; }
        
        /// <summary>
        /// Shared guard between right-drag panning and middle-drag rotation: a drag starts only
        /// while it is false, and wheel zoom is ignored while it is true, so only one camera
        /// gesture runs at a time.
        /// </summary>
        public bool OnEventFlag { get; set; }

        /// <summary>
        /// Holds every subscription registered for the current tab; ResetEvents disposes and clears
        /// them all.
        /// </summary>
        private List<IDisposable> resetEvents = new List<IDisposable>();

        /// <summary>
        /// Working directory captured at construction; Save and Load restore it before doing file
        /// work, then switch to the map file's folder.
        /// </summary>
        private string defaultCurrentDirectory = string.Empty;

        public bool ShowGrid { get; set; }

        private string info = "";

        public string Info
        {
            get
            {
                return this.info;
            }
            set
            {
                this.info = value;
                this.OnPropertyChanged("Info");
            }
        }

        /// <summary>
        /// The mouse-move subscription made here is not added to resetEvents, so it survives tab
        /// switches and keeps CoreScene.MousePosition current for the whole session.
        /// </summary>
        public Core(IObservable<MouseEventArgs> mouseDownObservable, 
                    IObservable<MouseEventArgs> mouseMoveObservable, 
                    IObservable<MouseEventArgs> mouseUpObservable,
                    IObservable<MouseEventArgs> mouseWheelObservable)
        {
            this.IsInitialized = false;
            this.MouseDownObservable = mouseDownObservable;
            this.MouseMoveObservable = mouseMoveObservable;
            this.MouseUpObservable = mouseUpObservable;
            this.MouseWheelObservable = mouseWheelObservable;
            this.Terrain = new TerrainEditor(this);
            // The Where filter drops moves that arrive before Initialize has created CoreScene.
            mouseMoveObservable.Where(_ => this.CoreScene != null).Subscribe(d =>
                {
                    this.CoreScene.MousePosition = new umw.Point2D(d.X, d.Y);
                });

            this.defaultCurrentDirectory = Directory.GetCurrentDirectory();

            this.ShowGrid = true;
        }

        /// <summary>
        /// Returns false and leaves IsInitialized false if the rendering core fails to start; in
        /// that case none of the editors, managers or scene are created. On success it ends by
        /// calling New, so a blank map is loaded before the method returns true.
        /// </summary>
        public bool Initialize(IntPtr handle, int width, int height)
        {
            if (!umw.Core.Initialize(handle, width, height))
            {
                return false;
            }

            // Set before the rest of the setup runs because SetEvents and New, called at the end,
            // both return early while it is false.
            this.IsInitialized = true;

            VersionDefault.LoadDefault();

            List<FactionParameter> factions = new List<FactionParameter>();
            // The null entry stands for an empty faction slot; Save writes it as an empty Kind
            // string and LoadInternal maps an empty Kind back to it.
            factions.Add(new FactionParameter(null));
            foreach (var f in thrts.Script.Cache.FactionParameterInstance)
            {
                factions.Add(new FactionParameter(f.Create()));
            }
            this.Factions = factions.ToArray();
            this.UpdateSelectableFactions();

            // init
            this.Faction = new FactionEditor(this);
            this.Unit = new UnitEditor(this);
            this.Building = new BuildingEditor(this);
            this.Resource = new ResourceEditor(this);
            this.Effect = new EffectEditor(this);
            this.Obstacle = new ObstacleEditor(this);
            this.Environment = new EnvironmentEditor(this);
            this.Area = new AreaEditor(this);

            Scene3DShaderFlags shaderFlags = RendererConfig.GetShaderFlag();
 
            // The scene is created and registered before the managers and before New, which adds
            // and removes terrain through CoreScene.
            this.CoreScene = new CoreScene(this, width, height, shaderFlags);
            umw.Core.AddScene(this.CoreScene);

            this.MapData = new MapFile();

            this.UnitManager = new UnitManager(this);

            this.BuildingManager = new BuildingManager(this);

            this.ResourceManager = new ResourceManager(this);

            this.EffectManager = new EffectManager(this);

            this.ObstacleManager = new ObstacleManager(this);

            this.ShallowFogManager = new ShallowFogManager(this);

            this.AreaManager = new AreaManager(this);

            this.Cursor = new Cursor(this);
            
            this.ResourceContainer = new ResourceContainer();

            // Each entry pairs a display label with a BGMList value; Save stores the value as an
            // int and LoadInternal finds the entry whose int matches.
            List<BGMParameter> bgmParameters = new List<BGMParameter>();
            bgmParameters.Add(new BGMParameter("なし", BGMList.None));
            bgmParameters.Add(new BGMParameter("戦闘：博麗神社", BGMList.StageAI_1_Hakurei));
            bgmParameters.Add(new BGMParameter("戦闘：人里", BGMList.StageAI_2_Jinzato));
            bgmParameters.Add(new BGMParameter("戦闘：魔法の森", BGMList.StageAI_3_Makai));
            bgmParameters.Add(new BGMParameter("戦闘：竹林", BGMList.StageAI_4_Takebayashi));
            bgmParameters.Add(new BGMParameter("戦闘：旧都", BGMList.StageAI_5_Kyuto));
            bgmParameters.Add(new BGMParameter("戦闘：仙界", BGMList.StageAI_6_Senkai));
            bgmParameters.Add(new BGMParameter("戦闘：妖怪の山", BGMList.StageAI_7_Yokainoyama));
            bgmParameters.Add(new BGMParameter("戦闘：太陽の畑", BGMList.StageAI_8_Tainohatake));
            bgmParameters.Add(new BGMParameter("戦闘：天界", BGMList.StageAI_9_Tenkai));
            bgmParameters.Add(new BGMParameter("戦闘：紅魔館", BGMList.StageAI_10_Kouakan));
            bgmParameters.Add(new BGMParameter("戦闘：人里(夜)", BGMList.StageAI_11_Jinzato_night));
            bgmParameters.Add(new BGMParameter("戦闘：夢幻館の門", BGMList.StageAI_12_Mutounofu));

            bgmParameters.Add(new BGMParameter("会話1(蟒酒宴)", BGMList.Talk_1_Unshiyoshinen));
            bgmParameters.Add(new BGMParameter("会話2(蟒酒宴)", BGMList.Talk_2_Unshiyoshinen));
            bgmParameters.Add(new BGMParameter("会話3(蟒酒宴)", BGMList.Talk_3_Unshiyoshinen));

            bgmParameters.Add(new BGMParameter("勝利(蟒酒宴)", BGMList.Win_Unshiyoshinen));
            bgmParameters.Add(new BGMParameter("敗北(蟒酒宴)", BGMList.Lose_Unshiyoshinen));

            this.BGMParameters = bgmParameters.ToArray();
            // Default selection is the first entry, the BGMList.None item.
            this.BGM = this.BGMParameters[0];

            // Binds the handlers of the current SelectedTab; this works here because IsInitialized
            // is already true.
            this.SetEvents();

            this.New(16, MapKind.Hakurei);

            return true;
        }

        /// <summary>
        /// Per-frame pump: after initialization and until FinalizeCore, each call lets the
        /// rendering core process its events, and the core updates only when DoEvent returns true.
        /// </summary>
        public void Update()
        {
            if (this.IsInitialized)
            {
                if (!isViewerClosed && umw.Core.DoEvent())
                {
                    umw.Core.Update();
                }
            }
        }

        /// <summary>
        /// Builds SelectableFactions from Mission. An empty Mission, or one with only blank lines,
        /// allows every faction. Otherwise each non-empty line is matched against the full names in
        /// the script mission cache, every match is instantiated, and their GetEnableFactions
        /// results are combined. Example: Mission "A\n\nB" gives lines ["A","B"]; if only A exists
        /// and enables "X.Red", the result is the null entry plus any faction whose parameter type
        /// full name is "X.Red". If no line matches, only the null entry remains.
        /// </summary>
        public void UpdateSelectableFactions()
        {
            if (this.Mission == string.Empty)
            {
                this.SelectableFactions = this.Factions;
                return;
            }

            // Splitting on '\n' leaves empty strings for blank lines and a trailing newline; the
            // next line removes them.
            var missions = this.Mission.Split('\n');
            missions = missions.Where(d => d != string.Empty).ToArray();
            if (missions.Count() == 0)
            {
                this.SelectableFactions = this.Factions;
                return;
            }
            var missionInstances = thrts.Script.Cache.MissionInstance.Where(d => missions.Contains(d.FullName)).ToArray();
            var missionClasses = missionInstances.Select(d => d.Create());
            var enableFactions = missionClasses.SelectMany(d => d.GetEnableFactions()).ToArray();

            // The null entry passes the first test, so "no faction" is always selectable.
            this.SelectableFactions = this.Factions.Where(
                d => d.Parameter == null || enableFactions.Contains(d.Parameter.GetType().FullName)
                ).ToArray();
        }

        /// <summary>
        /// Sets the closed flag first so calls arriving during or after shutdown are ignored. Only
        /// when initialized does it destroy the unit, building, resource, effect and obstacle
        /// managers and then shut down the rendering core.
        /// </summary>
        public void FinalizeCore()
        {
            this.isViewerClosed = true;

            if (this.IsInitialized)
            {
                this.UnitManager.Destroy();
                this.BuildingManager.Destroy();
                this.ResourceManager.Destroy();
                this.EffectManager.Destroy();
                this.ObstacleManager.Destroy();
                
                umw.Core.FinalizeCore();
            }
        }

        /// <summary>
        /// Resizes both the render target and the scene's projection; does nothing before
        /// initialization or after closing.
        /// </summary>
        public void Resize(int width, int height)
        {
            if (this.IsInitialized && !this.isViewerClosed)
            {
                umw.Core.Resize(new umw.Point2D(width, height));
                this.CoreScene.ResizePerspective(width, height);
            }
        }

        /// <summary>
        /// Disposing each stored subscription detaches the current tab's handlers; the list is then
        /// emptied so the next SetEvents starts clean.
        /// </summary>
        public void ResetEvents()
        {
            foreach (var e in this.resetEvents)
            {
                e.Dispose();
            }
            this.resetEvents.Clear();
        }

        /// <summary>
        /// Lets editors register their own subscriptions so the next ResetEvents disposes them
        /// along with the rest.
        /// </summary>
        public void AddResetEvent(IDisposable d)
        {
            this.resetEvents.Add(d);
        }

        /// <summary>
        /// Registers the shared camera controls: right drag pans, middle drag rotates, and the
        /// wheel zooms. All subscriptions go into resetEvents, so they last only until the next
        /// ResetEvents.
        /// </summary>
        public void SetDefaultMouseMoveEvent()
        {
            // カメラの視点移動
            {
                // Last pointer position for this gesture; it is captured by both lambdas below and
                // updated on every move so each step uses only the change since the previous
                // event.
                thrts.Vector2D pos = new thrts.Vector2D();
                // The down handler only starts a pan when no other gesture holds OnEventFlag.
                var eventDown = this.MouseDownObservable.Where(d => d.Button == MouseButtons.Right && !this.OnEventFlag);
                // Moves are taken only between a mouse down and the next mouse up; Repeat
                // resubscribes after each up so the next drag is tracked again.
                var eventMove = this.MouseMoveObservable.Where(d => d.Button == MouseButtons.Right).SkipUntil(this.MouseDownObservable).TakeUntil(this.MouseUpObservable).Repeat();
                this.resetEvents.Add(eventDown.Subscribe(d =>
                    {
                        pos.X = d.X;
                        pos.Y = d.Y;
                        this.OnEventFlag = true;
                    }));
                this.resetEvents.Add(eventMove.Subscribe(d =>
                    {
                        // Delta is old minus new, so the sign is opposite to the pointer motion.
                        // Example: pos (100,50) and a move to (110,50) give dx = -10, dy = 0, so
                        // MoveCamera(-10, 0).
                        float dx = pos.X - d.Location.X;
                        float dy = pos.Y - d.Location.Y;
                        if (dx != 0 || dy != 0)
                        {
                            this.CoreScene.MoveCamera((int)dx, (int)dy);
                        }
                        pos.X = d.Location.X;
                        pos.Y = d.Location.Y;
                    }));
            }
            // Releases the guard only if a right-button gesture set it, so any later gesture can
            // start.
            var eventUp = this.MouseUpObservable.Where(d => d.Button == MouseButtons.Right && this.OnEventFlag);
            this.resetEvents.Add(eventUp.Subscribe(_ =>
                {
                    this.OnEventFlag = false;
                }));

            // カメラの方向転換
            {
                // Same pattern as the pan block, with its own position and the middle button,
                // feeding RotCamera instead of MoveCamera.
                thrts.Vector2D pos = new thrts.Vector2D();
                var eventDown = this.MouseDownObservable.Where(d => d.Button == MouseButtons.Middle && !this.OnEventFlag);
                var eventMove = this.MouseMoveObservable.Where(d => d.Button == MouseButtons.Middle).SkipUntil(this.MouseDownObservable).TakeUntil(this.MouseUpObservable).Repeat();
                this.resetEvents.Add(eventDown.Subscribe(d =>
                {
                    pos.X = d.X;
                    pos.Y = d.Y;
                    this.OnEventFlag = true;
                }));
                this.resetEvents.Add(eventMove.Subscribe(d =>
                {
                    float dx = pos.X - d.Location.X;
                    float dy = pos.Y - d.Location.Y;
                    if (dx != 0 || dy != 0)
                    {
                        this.CoreScene.RotCamera((int)dx, (int)dy);
                    }
                    pos.X = d.Location.X;
                    pos.Y = d.Location.Y;
                }));
            }
            // Clears the guard on a middle-button release, matching the rotation gesture started
            // above.
            var eventUp2 = this.MouseUpObservable.Where(d => d.Button == MouseButtons.Middle && this.OnEventFlag);
            this.resetEvents.Add(eventUp2.Subscribe(_ =>
            {
                this.OnEventFlag = false;
            }));
            
            // ズーム
            this.resetEvents.Add(this.MouseWheelObservable.Where(_ => !this.OnEventFlag).Subscribe(d =>
            {
                // The integer division happens before the multiplication: Delta 120 gives 60,
                // Delta -240 gives -120, and any Delta with magnitude below 120 gives 0.
                this.CoreScene.ZoomCamera(d.Delta / 120 * 60);
            }));
        }
       

        public void MoveScreen(int dx, int dy)
        {
            this.CoreScene.MoveCamera(dx, dy);
        }
        
        /// <summary>
        /// Replaces the current map with a new one of the given size and kind. The scene is cleared
        /// only if MapFile.New succeeds, so a failure leaves the current map untouched. Returns
        /// false when not initialized or after the viewer is closed.
        /// </summary>
        public bool New(int size, MapKind kind)
        {
            if (this.IsInitialized && !this.isViewerClosed)
            {
                var temp = new MapFile();
                if (temp.New(size, kind))
                {
                    if (this.MapData.Terrain != null)
                    {
                        // The old terrain is detached here because RemoveAllObjects only clears
                        // the managers; LoadInternal then adds the new terrain.
                        this.CoreScene.RemoveObject(this.MapData.Terrain);
                    }

                    RemoveAllObjects();

                    var sb = new StringBuilder();
                    // The log builder is discarded: a fresh map has no entity lists, so nothing is
                    // reported as missing.
                    this.LoadInternal(sb, temp);

                    //カメラの初期位置
                    this.CoreScene.SetFreeCameraTarget(new umw.Vector2D(0.0f, 0.0f));

                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Copies the live editor state into MapData, section by section, and writes it out. The
        /// working directory is reset to the startup folder first, and after writing it is set to
        /// the saved file's folder whether or not the write succeeded.
        /// </summary>
        public bool Save(string path)
        {
            Directory.SetCurrentDirectory(this.defaultCurrentDirectory);

            if (this.IsInitialized && !this.isViewerClosed)
            {
                this.MapData.Name = this.Name;
                this.MapData.Description = this.Description;
                this.MapData.Mission = this.Mission;
                this.MapData.Key = this.Key;
                // Stored as the BGMList value's int; LoadInternal reverses this by matching that
                // int against BGMParameters.
                this.MapData.BGM = (int)this.BGM.BGM;

                // factions
                foreach (var f in this.Faction.Factions.Select((v, i) => Tuple.Create(i, v)))
                {
                    // Slots are written by index, so FactionEditor.Factions and MapData.Factions
                    // are expected to line up one-to-one. Kind is the parameter type's full name,
                    // or an empty string for the "no faction" entry, which is the form
                    // LoadInternal expects.
                    this.MapData.Factions[f.Item1].IsEnabled = f.Item2.IsEnabled;
                    this.MapData.Factions[f.Item1].IsControlable = f.Item2.IsControlable;
                    if (f.Item2.Faction.Parameter != null)
                    {
                        this.MapData.Factions[f.Item1].Kind = f.Item2.Faction.Parameter.GetType().FullName;
                    }
                    else
                    {
                        this.MapData.Factions[f.Item1].Kind = string.Empty;
                    }
                    this.MapData.Factions[f.Item1].Team = (int)f.Item2.Team;
                }

                // units
                this.MapData.Units.Clear();
                foreach (var u in this.UnitManager.Units)
                {
                    MapFile.Unit unit = new MapFile.Unit();
                    unit.Kind = u.Parameter.Parameter.GetType().FullName;
                    unit.Position.X = u.Position.X;
                    unit.Position.Y = u.Position.Y;
                    unit.Player = u.Player;
                    this.MapData.Units.Add(unit);
                }

                // buildings
                this.MapData.Buildings.Clear();
                foreach (var u in this.BuildingManager.Buildings)
                {
                    MapFile.Building building = new MapFile.Building();
                    building.Kind = u.Parameter.Parameter.GetType().FullName;
                    // Building and resource positions are stored as the world coordinate divided
                    // by 32 and truncated, e.g. 100 becomes 3 and -10 becomes 0. Units and effects
                    // keep raw float coordinates.
                    building.Position.X = (int)(u.Position.X / 32f);
                    building.Position.Y = (int)(u.Position.Y / 32f);
                    building.Player = u.Player;
                    this.MapData.Buildings.Add(building);
                }

                // resources
                this.MapData.Resources.Clear();
                foreach (var u in this.ResourceManager.Resources)
                {
                    MapFile.Resource resource = new MapFile.Resource();
                    resource.Kind = u.Parameter.Parameter.GetType().FullName;
                    resource.Position.X = (int)(u.Position.X / 32f);
                    resource.Position.Y = (int)(u.Position.Y / 32f);
                    this.MapData.Resources.Add(resource);
                }

                // effects
                this.MapData.Effects.Clear();
                foreach (var u in this.EffectManager.Effects)
                {
                    MapFile.Effect effect = new MapFile.Effect();
                    effect.Kind = u.Parameter.Parameter.GetType().FullName;
                    effect.Position.X = u.Position.X;
                    effect.Position.Y = u.Position.Y;
                    effect.HeightOffset = u.HeightOffset;
                    effect.Rotation.X = u.Rotation.X;
                    effect.Rotation.Y = u.Rotation.Y;
                    effect.Rotation.Z = u.Rotation.Z;
                    effect.Scale.X = u.Scale.X;
                    effect.Scale.Y = u.Scale.Y;
                    effect.Scale.Z = u.Scale.Z;
                    this.MapData.Effects.Add(effect);
                }

                // Unselect Obstacle
                this.MapData.UnselectableObstacles.Clear();
                foreach (var u in this.ObstacleManager.UnselectableObstacles)
                {
                    MapFile.UnselectableObstacle s = new MapFile.UnselectableObstacle();
                    s.Kind = u.Parameter.Parameter.GetType().FullName;
                    s.Position.X = u.Position.X;
                    s.Position.Y = u.Position.Y;
                    s.HeightOffset = u.HeightOffset;
                    s.Rotation.X = u.Rotation.X;
                    s.Rotation.Y = u.Rotation.Y;
                    s.Rotation.Z = u.Rotation.Z;
                    s.Scale.X = u.Scale.X;
                    s.Scale.Y = u.Scale.Y;
                    s.Scale.Z = u.Scale.Z;
                    this.MapData.UnselectableObstacles.Add(s);
                }

                // shallow fog
                this.MapData.ShallowFog.Enabled = this.Terrain.ShallowFog.Enable;
                this.MapData.ShallowFog.Height = this.Terrain.ShallowFog.Height;
                this.MapData.ShallowFog.Density = this.Terrain.ShallowFog.Density;
                // The areas held by the manager are stored as-is; LoadInternal scales the stored
                // values by 32 × 16 before passing them back to AddArea.
                this.MapData.ShallowFog.Positions = this.ShallowFogManager.ShallowFogAreas.ToArray();

                // env
                this.MapData.Environment = this.Environment.Param;

                // area
                this.MapData.BuildingRestrictionArea = this.AreaManager.BuildingRestrictionArea.ToArray();
                this.MapData.KeepoutArea = this.AreaManager.KeepoutArea.ToArray();
                this.MapData.Areas = this.AreaManager.Area.ToArray();

                // Result of the file write is returned, but MapData has already been updated even
                // if the write fails.
                var ret =  this.MapData.Save(path);

                Directory.SetCurrentDirectory(Path.GetDirectoryName(path));

                return ret;
            }
            return false;
        }

        /// <summary>
        /// Loads a map file into a temporary MapFile and replaces the scene only if that succeeds.
        /// errorLog always gets a value: empty on the failure paths, and on success it lists entity
        /// kinds that could not be resolved.
        /// </summary>
        public bool Load(string path, out string errorLog)
        {
            Directory.SetCurrentDirectory(this.defaultCurrentDirectory);

            StringBuilder sb = new StringBuilder();
            if (this.IsInitialized && !this.isViewerClosed)
            {
                var temp = new MapFile();
                if (temp.Load(path, true, false))
                {
                    this.RemoveAllObjects();
                    if (this.MapData.Terrain != null)
                    {
                        this.CoreScene.RemoveObject(this.MapData.Terrain);
                    }
                    this.LoadInternal(sb, temp);
                    errorLog = sb.ToString();

                    Directory.SetCurrentDirectory(Path.GetDirectoryName(path));

                    return true;
                }
                // Nothing has been appended to the builder on this path, so the log is empty.
                errorLog = sb.ToString();
                return false;
            }
            errorLog = sb.ToString();
            return false;
        }

        /// <summary>
        /// Makes next the current map and rebuilds the editor from it: form fields, faction slots,
        /// then placed objects, fog, environment and areas. Objects whose kind cannot be resolved
        /// are skipped and their kind names collected; for each object type, only the first entry
        /// at a given position is placed and later duplicates are dropped without a log line.
        /// Callers must clear the scene and the old terrain beforehand.
        /// </summary>
        private void LoadInternal(StringBuilder sb, MapFile next)
        {
            this.MapData = next;
            if (this.MapData.Terrain != null)
            {
                this.CoreScene.AddObject(this.MapData.Terrain);
                // Terrain is added to the scene and its heights baked before any object is placed.
                this.MapData.Terrain.BakeHeight();
            }

            List<string> notFindEntities = new List<string>();

            this.Name = this.MapData.Name;
            this.Description = this.MapData.Description;
            // Assigning through the property runs the Mission setter, which refreshes
            // SelectableFactions before the faction slots below are filled.
            this.Mission = this.MapData.Mission;
            this.Key = this.MapData.Key;
            // First needs a BGMParameters entry whose int matches the stored BGM; if no entry
            // matches, First throws.
            this.BGM = this.BGMParameters.Where(d => (int)d.BGM == this.MapData.BGM).First();
            // factions
            foreach (var f in this.MapData.Factions.Select((v, i) => Tuple.Create(i, v)))
            {
                // A Kind with no matching faction type makes FirstOrDefault return null, leaving
                // the slot without a faction; units and buildings for that slot then fail to
                // resolve below.
                this.Faction.Factions[f.Item1].IsEnabled = f.Item2.IsEnabled;
                this.Faction.Factions[f.Item1].IsControlable = f.Item2.IsControlable;
                if (f.Item2.Kind != string.Empty)
                {
                    this.Faction.Factions[f.Item1].Faction = this.Factions.Where(d => d.Parameter != null && d.Parameter.GetType().FullName == f.Item2.Kind).FirstOrDefault();
                }
                else
                {
                    this.Faction.Factions[f.Item1].Faction = this.Factions.Where(d => d.Parameter == null).FirstOrDefault();
                }
                this.Faction.Factions[f.Item1].Team = (FactionEditor.Team)f.Item2.Team;
            }

            // units
            HashSet<umw.Vector2D> unitPositions = new HashSet<umw.Vector2D>();
            // Each unit is resolved through the faction of the slot its Player indexes, matching
            // the unit parameter's type full name against Kind.
            foreach (var u in this.MapData.Units)
            {
                var unitFaction = this.Faction.Factions[u.Player].Faction;
                var unit = unitFaction == null ? null : unitFaction.Units.Where(d => d.Parameter.GetType().FullName == u.Kind).FirstOrDefault();
                if (unit != null)
                {
                    var pos = new umw.Vector2D(u.Position.X, u.Position.Y);
                    // Lookup runs before the duplicate check, so an unresolved kind is logged even
                    // when its position repeats one already placed.
                    if (!unitPositions.Contains(pos))
                    {
                        this.UnitManager.Add(unit, u.Player, pos);
                        unitPositions.Add(pos);
                    }
                }
                else
                {
                    notFindEntities.Add(u.Kind);
                }
            }

            // buildings
            HashSet<umw.Point2D> buildingPositions = new HashSet<umw.Point2D>();
            foreach (var u in this.MapData.Buildings)
            {
                var pos = new umw.Point2D(u.Position.X, u.Position.Y);
                // Unlike units, the duplicate check comes first, so a repeated position is skipped
                // before lookup and never logged. The stored integers are passed to Add unchanged.
                if (!buildingPositions.Contains(pos))
                {
                    var buildingFaction = this.Faction.Factions[u.Player].Faction;
                    var building = buildingFaction == null ? null : buildingFaction.Buildings.Where(d => d.Parameter.GetType().FullName == u.Kind).FirstOrDefault();
                    if (building != null)
                    {
                        this.BuildingManager.Add(building, u.Player, pos);
                        buildingPositions.Add(pos);
                    }
                    else
                    {
                        notFindEntities.Add(u.Kind);
                    }
                }
            }

            // resources
            HashSet<umw.Point2D> resourcePositions = new HashSet<umw.Point2D>();
            foreach (var u in this.MapData.Resources)
            {
                // Resources, effects and obstacles are resolved from their manager's parameter
                // list, with no dependence on faction slots.
                var resource = this.ResourceManager.ResourceParameters.Where(d => d.Parameter.GetType().FullName == u.Kind).FirstOrDefault();
                if (resource != null)
                {
                    var pos = new umw.Point2D(u.Position.X, u.Position.Y);
                    if (!resourcePositions.Contains(pos))
                    {
                        this.ResourceManager.Add(resource, new umw.Point2D(u.Position.X, u.Position.Y));
                        resourcePositions.Add(pos);
                    }
                }
                else
                {
                    notFindEntities.Add(u.Kind);
                }
            }

            // effects
            HashSet<umw.Vector2D> effectPositions = new HashSet<umw.Vector2D>();
            foreach (var u in this.MapData.Effects)
            {
                var effect = this.EffectManager.EffectParameters.Where(d => d.Parameter.GetType().FullName == u.Kind).FirstOrDefault();
                if (effect != null)
                {
                    var pos = new umw.Vector2D(u.Position.X, u.Position.Y);
                    if (!effectPositions.Contains(pos))
                    {
                        // HeightOffset, rotation and scale are applied to the returned object
                        // after it is added at its position.
                        Effect e = this.EffectManager.Add(effect, new umw.Vector2D(u.Position.X, u.Position.Y));
                        effectPositions.Add(pos);
                        e.HeightOffset = u.HeightOffset;
                        e.Rotation = new umw.Vector3D(u.Rotation.X, u.Rotation.Y, u.Rotation.Z);
                        e.Scale = new umw.Vector3D(u.Scale.X, u.Scale.Y, u.Scale.Z);
                    }
                }
                else
                {
                    notFindEntities.Add(u.Kind);
                }
            }

            // obstacle
            HashSet<umw.Vector2D> obstaclePositions = new HashSet<umw.Vector2D>();
            foreach (var u in this.MapData.UnselectableObstacles)
            {
                var obstacle = this.ObstacleManager.UnselectableObstacleParameters.Where(d => d.Parameter.GetType().FullName == u.Kind).FirstOrDefault();
                if (obstacle != null)
                {
                    var pos = new umw.Vector2D(u.Position.X, u.Position.Y);
                    if (!obstaclePositions.Contains(pos))
                    {
                        // Here the position is recorded before the obstacle is created, unlike
                        // effects, which record it after Add.
                        obstaclePositions.Add(pos);
                        var o = this.ObstacleManager.AddUnselectableObstacle(obstacle, new umw.Vector2D(u.Position.X, u.Position.Y));
                        o.HeightOffset = u.HeightOffset;
                        o.Rotation = new umw.Vector3D(u.Rotation.X, u.Rotation.Y, u.Rotation.Z);
                        o.Scale = new umw.Vector3D(u.Scale.X, u.Scale.Y, u.Scale.Z);
                    }
                }
                else
                {
                    notFindEntities.Add(u.Kind);
                }
            }

            // shallow fog
            this.Terrain.ShallowFog.Enable = this.MapData.ShallowFog.Enabled;
            this.Terrain.ShallowFog.Height = this.MapData.ShallowFog.Height;
            this.Terrain.ShallowFog.Density = this.MapData.ShallowFog.Density;
            foreach (var p in this.MapData.ShallowFog.Positions)
            {
                // Stored fog coordinates are multiplied by 32 × 16 = 512 before being added, e.g.
                // (2, 3) becomes (1024, 1536).
                this.ShallowFogManager.AddArea(p.Item1 * 32f * 16f, p.Item2 * 32f * 16f);
            }

            // env
            this.Environment.Param = this.MapData.Environment;
            // The environment parameters are adopted from the file and applied to the scene
            // immediately.
            this.Environment.Param.Apply(this.CoreScene);

            // area
            foreach (var p in next.BuildingRestrictionArea)
            {
                // Building-restriction and keep-out coordinates are multiplied by 32, e.g. (4, 5)
                // becomes (128, 160); general areas are added unchanged.
                this.AreaManager.AddBuildingRestrictionArea(p.Item1 * 32f, p.Item2 * 32f);
            }
            foreach (var p in next.KeepoutArea)
            {
                this.AreaManager.AddKeepoutArea(p.Item1 * 32f, p.Item2 * 32f);
            }
            foreach (var area in next.Areas)
            {
                this.AreaManager.AddArea(area);
            }

            //カメラの初期位置
            this.CoreScene.SetFreeCameraTarget(new umw.Vector2D(0.0f, 0.0f));

            // Distinct makes each missing kind appear once, however many entries used it.
            if (notFindEntities.Count() > 0)
            {
                sb.Append("以下のオブジェクトが見つかりません。\n");
                foreach (var n in notFindEntities.Distinct())
                {
                    sb.Append("「" + n + "」\n");
                }
            }
        }
        
        /// <summary>
        /// Rebinds mouse input for the current SelectedTab: the previous tab's subscriptions are
        /// disposed and Info is cleared before the selected editor registers its own. Does nothing
        /// before initialization or after closing.
        /// </summary>
        public void SetEvents()
        {
            if (this.isViewerClosed)
            {
                return;
            }
            if (!this.IsInitialized)
            {
                return;
            }

            this.ResetEvents();
            this.Info = "";

            switch (this.SelectedTab)
            {
                case Tab.Terrain:
                    this.Terrain.SetEvents();
                    break;
                case Tab.Faction:
                    this.Faction.SetEvents();
                    break;
                case Tab.Unit:
                    this.Unit.SetEvents();
                    break;
                case Tab.Building:
                    this.Building.SetEvents();
                    break;
                case Tab.Resource:
                    this.Resource.SetEvents();
                    break;
                case Tab.Effect:
                    this.Effect.SetEvents();
                    break;
                case Tab.Obstacle:
                    this.Obstacle.SetEvents();
                    break;
                case Tab.Environment:
                    this.Environment.SetEvents();
                    break;
                case Tab.Area:
                    this.Area.SetEvents();
                    break;
                default:
                    break;
            }

        }

        //OnRendered用
        public void UpdateEditor()
        {
            // Per-frame hook meant for the render callback; only the Obstacle and Effect tabs have
            // per-frame work, and every other tab does nothing here.
            switch (this.SelectedTab)
            {
                case Tab.Obstacle:
                    this.Obstacle.Update();
                    break;
                case Tab.Effect:
                    this.Effect.Update();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Empties every object manager, including fog and areas. The terrain stays in the scene
        /// and callers detach it themselves.
        /// </summary>
        private void RemoveAllObjects()
        {
            this.UnitManager.RemoveAll();
            this.BuildingManager.RemoveAll();
            this.ResourceManager.RemoveAll();
            this.EffectManager.RemoveAll();
            this.ObstacleManager.RemoveAll();
            this.ShallowFogManager.Reset();
            this.AreaManager.RemoveAll();
        }
    }
}
