/*
 * Holds one match and drives it through WorldState. The constructor leaves it Initialising.
 * Initialize preloads the map and factions, builds the managers, scenes and COMs, and hands the
 * Load iterator to a LoadScene; OnEndLoading then adds the field and UI scenes and switches to
 * Playing. Each OnUpdated refreshes vision and steps the mission coroutine. While no pause flag or
 * counter is set, it also advances CurrentTime, effects and special areas, then calls JudgeWinner.
 * StartEscape marks the world Escaping, and the next OnUpdated vanishes both scenes. The class
 * also answers spatial queries, supplies seeded random numbers and IDs, and caches per-faction
 * models and thumbnails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Collision;
using umw;
using thrts.GameCommon;

namespace thrts.Game
{
    using Point2D = umw.Point2D;

    /// <summary>
    /// ひとつの対戦の世界。マップ、勢力、各マネージャー、フィールドとUIのシーン、COMを持ち、
    /// ロードから勝敗判定、終了(StartEscape)までを進めます。
    /// </summary>
    class World : IWorld
    {
        #region 部品

        public Map Map_ { get; private set; }
        /// <summary>
        /// The explicit interface members return the same instances as the public properties, so
        /// IWorld callers and concrete callers share one object.
        /// </summary>
        IMap IWorld.Map { get { return Map_; } }
        public Map Map { get { return Map_; } }

        /// <summary>
        /// Factions_ is in creation order, and CreateFactions passes that same position to each
        /// Faction constructor.
        /// </summary>
        public Faction[] Factions_ { get; private set; }
        public ReadOnlyCollection<IFaction> Factions { get; private set; }
        public int FactionCount { get { return Factions_.Length; } }
        public int TeamCount { get; private set; }

        public UnitManager UnitManager_ { get; private set; }
        public UnitManager UnitManager { get { return UnitManager_; } }
        IUnitManager IWorld.UnitManager { get { return UnitManager_; } }

        public BuildingManager BuildingManager_ { get; private set; }
        public BuildingManager BuildingManager { get { return BuildingManager_; } }
        IBuildingManager IWorld.BuildingManager { get { return BuildingManager_; } }

        public BulletManager BulletManager_ { get; private set; }
        public EffectManager EffectManager_ { get; private set; }
        IEffectManager IWorld.EffectManager { get { return EffectManager_; } }
        public ResourceManager ResourceManager_ { get; private set; }
        IResourceManager IWorld.ResourceManager { get { return ResourceManager_; } }
        public ObstacleManager ObstacleManager { get; private set; }
        public SoundManager SoundManager { get; private set; }
        ISoundManager IWorld.SoundManager { get { return SoundManager; } }
        public StoryUtilities StoryUtilities { get; private set; }
        IStoryUtilities IWorld.StoryUtilities { get { return StoryUtilities; } }
        IStoryUI IWorld.StoryUI { get { return UIScene.StoryUI; } }
        public MessageManager MessageManager { get; private set; }
        public ObjectDependencyEffects objectDependencyEffects;

        public FieldScene FieldScene { get; private set; }
        public UIScene UIScene { get; private set; }
        public LoadScene LoadScene { get; private set; }
        public MiniMap MiniMap { get; private set; }

        public COM[] COMs { get; private set; }
        public ResourceContainer ResourceContainer { get; private set; }
        public Dictionary<string, StaticSound> InternalSoundEffect { get; private set; }

        public Mission Mission { get; private set; }
        public InitializeParameter InitializeParameter { get; private set; }
        public bool IsCheatEnable { get { return InitializeParameter != null && InitializeParameter.EnableCheat; } }

        /// <summary>画面に映している勢力 (UIScene.CurrentPlayerID と同じもの)</summary>
        public int PlayerID
        {
            // Stored only in UIScene; World keeps no copy.
            get { return UIScene.CurrentPlayerID; }
            set { UIScene.CurrentPlayerID = value; }
        }

        public Area[] AllPurposeArea { get { return Map_.MapFile.Areas; } }

        #endregion

        #region テーブル

        public Dictionary<string, TextureEffectParameterValue> TextureEffectParameters { get; private set; }
        public Dictionary<string, ModelEffectParameterValue> ModelEffectParameters { get; private set; }
        public Dictionary<string, EffectParameterValue> EffectParameters { get; private set; }
        public Dictionary<string, SoundEffectParameterValue> SoundEffectParameters { get; private set; }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public EffectParameterValue GetEffectParameter(string parameter)
        {
            EffectParameterValue value = null;
            EffectParameters.TryGetValue(parameter, out value);
            return value;
        }

        /// <summary>
        /// Keyed by model path and faction index, so each faction holds its own model for the same
        /// path.
        /// </summary>
        Dictionary<Tuple<string, int>, umw.Model3D> factionModels = new Dictionary<Tuple<string, int>, umw.Model3D>();
        Dictionary<string, Texture> thumbnails = new Dictionary<string, Texture>();

        #endregion

        #region 状態

        public int CurrentTime { get; private set; }
        public int FPS { get { return Core.TargetFPS; } }
        public WorldState State { get; private set; }

        bool isPaused;
        /// <summary>
        /// Mission and cut-in pauses are counters, so nested pauses release only after every one
        /// has been resumed.
        /// </summary>
        int missionPauseCount;
        int cutinPauseCount;
        /// <summary>
        /// Null until a winner is judged; -1 means it was judged with no team left.
        /// </summary>
        int? winner;
        /// <summary>
        /// Pre-incremented from 0, so the first ID handed out is 1.
        /// </summary>
        int uniqueID;
        Random random;
        IEnumerator missionThread;
        int visionUpdateCount;

        List<string> damageLog = new List<string>();
        List<Tuple<int, int, int, int, int, int, int, Tuple<int>>> popLog = new List<Tuple<int, int, int, int, int, int, int, Tuple<int>>>();

        /// <summary>
        /// Vision is refreshed every 10 Playing frames of OnUpdated, or at once through
        /// ForceToUpdateVision.
        /// </summary>
        const int VisionUpdateInterval = 10;

        #endregion

        public World()
        {
            State = WorldState.Initialising;
            // PlayerID reads and writes through UIScene, so it is usable from construction onward.
            UIScene = new UIScene(this);
            TextureEffectParameters = new Dictionary<string, TextureEffectParameterValue>();
            ModelEffectParameters = new Dictionary<string, ModelEffectParameterValue>();
            EffectParameters = new Dictionary<string, EffectParameterValue>();
            SoundEffectParameters = new Dictionary<string, SoundEffectParameterValue>();
            InternalSoundEffect = new Dictionary<string, StaticSound>();
            // An empty array rather than null, so loops over COMs work before Initialize.
            COMs = new COM[0];
        }

        #region 初期化とロード

        /// <summary>
        /// マップと勢力を先読みし、マネージャーとシーンを作り、残りを読み込むロードシーンを登録します。
        /// </summary>
        public void Initialize(Mission mission, InitializeParameter initializeParameter)
        {
            State = WorldState.Loading;
            Mission = mission;
            InitializeParameter = initializeParameter;
            // The seed comes from the parameters, so NextRand gives the same sequence for the same
            // seed and the same order of calls.
            random = new Random(initializeParameter.RandSeed);
            CurrentTime = 0;

            ResourceContainer = new ResourceContainer();
            Map_ = new Map(this);
            // CreateFactions reads Map_.MapFile right after this, so the preload has to come
            // first.
            Map_.Preload(initializeParameter.MapString, initializeParameter.IsMapExternal);

            // Factions are created before the managers because MessageManager takes Factions_.
            var slots = CreateFactions(initializeParameter);

            FieldScene = new FieldScene(this, RendererConfig.GetShaderFlag());
            MiniMap = new MiniMap(this);
            UnitManager_ = new UnitManager(this);
            BuildingManager_ = new BuildingManager(this);
            BulletManager_ = new BulletManager(this);
            EffectManager_ = new EffectManager(this);
            ResourceManager_ = new ResourceManager(this);
            ObstacleManager = new ObstacleManager(this);
            SoundManager = new SoundManager(this);
            objectDependencyEffects = new ObjectDependencyEffects(this);
            StoryUtilities = new StoryUtilities(this);
            MessageManager = new MessageManager(this, Factions_);

            // COMs need Mission and playerInformations, both set above.
            COMs = CreateCOMs(initializeParameter);

            UIScene.PreLoad();

            // Load(slots) is only an iterator here; none of its body runs until LoadScene pulls
            // items from it.
            LoadScene = new LoadScene(Load(slots), this);
            // OnEndLoading switches the state to Playing; until then, OnUpdated returns early.
            LoadScene.EndLoading += OnEndLoading;
            Core.AddScene(LoadScene);
        }

        /// <summary>
        /// 勢力を作ります。プレイヤーがいれば (対戦) プレイヤーごとに一つ、並び順に。いなければ (ストーリーやシングル)
        /// マップの有効な勢力枠ごとに一つ (操作できる枠が人間、ほかはミッションの COM)。
        /// 戻り値はマップの勢力番号から勢力番号への表です。
        /// </summary>
        int[] CreateFactions(InitializeParameter initializeParameter)
        {
            var mapFactions = Map_.MapFile.Factions;
            var players = initializeParameter.Players.Where(a => a.IsEnable && !a.IsObserver).ToList();
            var factions = new List<Faction>();
            var informations = new List<InitializeParameter.PlayerInformation>();
            int[] slots;

            // With players, map slot i belongs to the i-th enabled non-observer player; 2 players
            // on a 4-slot map give slots {0, 1, -1, -1}, so Load skips map objects of slots 2 and
            // 3.
            if (players.Count > 0)
            {
                slots = Enumerable.Range(0, mapFactions.Length).Select(i => i < players.Count ? i : -1).ToArray();
                foreach (var player in players)
                {
                    var faction = new Faction(factions.Count, this);
                    // A negative team gives the faction its own index as its team; the third
                    // faction, for example, becomes team 2.
                    faction.Preload(ReplaceKeyword(player.Faction), Define.Colors[factions.Count % Define.Colors.Length],
                        player.Team >= 0 ? player.Team : factions.Count, player.IsRandomFaction);
                    faction.PlayerName = player.Name;
                    faction.NetworkUserID = player.UserID;
                    faction.IsHuman = !player.IsCom;
                    faction.TwitterID = player.TwitterID;
                    faction.TwitterName = player.TwitterName;
                    faction.TwitterImageURL = player.TwitterImageURL;
                    faction.AutomatchRank = player.Rank;
                    // b is the bomb slot; empty entries are skipped without shifting later slots.
                    for (int b = 0; b < player.Bomb.Length; b++)
                    {
                        if (!string.IsNullOrEmpty(player.Bomb[b]))
                        {
                            faction.Preload(player.Bomb[b], b, player.IsRandomBomb[b]);
                        }
                    }
                    factions.Add(faction);
                    informations.Add(player);
                }
            }
            else
            {
                slots = new int[mapFactions.Length];
                for (int i = 0; i < mapFactions.Length; i++)
                {
                    // Disabled slots stay -1 and map to no faction; enabled slots are numbered in
                    // order of appearance.
                    slots[i] = -1;
                    var slot = mapFactions[i];
                    if (!slot.IsEnabled)
                    {
                        continue;
                    }
                    var faction = new Faction(factions.Count, this);
                    faction.Preload(ReplaceKeyword(slot.Kind), Define.Colors[factions.Count % Define.Colors.Length],
                        slot.Team >= 0 ? slot.Team : factions.Count);
                    faction.IsHuman = slot.IsControlable;
                    slots[i] = factions.Count;
                    factions.Add(faction);
                    // A null entry marks a faction with no player behind it; CreateCOMs,
                    // JudgeWinner and CheckCOMToGiveUp rely on this.
                    informations.Add(null);
                }
            }

            Factions_ = factions.ToArray();
            Factions = new ReadOnlyCollection<IFaction>(Factions_.Cast<IFaction>().ToList());
            // The largest team number plus 1; teams {0, 0, 3} give 4, and no factions give 0.
            TeamCount = Factions_.Length == 0 ? 0 : Factions_.Max(a => a.Team) + 1;
            playerInformations = informations.ToArray();
            return slots;
        }

        InitializeParameter.PlayerInformation[] playerInformations;

        /// <summary>
        /// COM の勢力ごとに、ミッションが返す COM (勢力の型名から COM の型名への表) を作ります。
        /// COM の勢力は、COM のプレイヤーの勢力と、プレイヤーのいないときの人間でない勢力です。
        /// </summary>
        COM[] CreateCOMs(InitializeParameter initializeParameter)
        {
            var coms = new List<COM>();
            var comNames = Mission.GetCOMs();
            for (int i = 0; i < Factions_.Length; i++)
            {
                var player = playerInformations[i];
                // With a player, only COM players get a COM; without one, human and neutral
                // factions are skipped.
                if (player != null ? !player.IsCom : Factions_[i].IsHuman || Factions_[i].IsNeutral)
                {
                    continue;
                }
                string comName;
                // A missing mapping is skipped for a map faction but is an error for a COM player.
                if (!comNames.TryGetValue(Factions_[i].Parameter.GetType().FullName, out comName))
                {
                    if (player == null)
                    {
                        continue;
                    }
                    throw new LoadException("{0} : {1} のCOMが見つかりません。", Mission.GetType().FullName, Factions_[i].Parameter.GetType().FullName);
                }
                // The COM type is found by full name in the script cache, and info.Create makes a
                // new instance for this faction.
                var info = Script.Cache.COMInstance.FirstOrDefault(a => a.FullName == comName);
                if (info == null)
                {
                    throw new LoadException("{0} が見つかりません。", comName);
                }
                // Map factions without player information get Normal difficulty.
                coms.Add(new COM(this, info.Create(), Factions_[i], player != null ? player.COMDifficulty : COMDifficulty.Normal));
            }
            return coms.ToArray();
        }

        string ReplaceKeyword(string kind)
        {
            string replaced;
            // Lets the mission substitute kind names from the map file; unknown kinds pass through
            // unchanged.
            if (Mission.ReplacedKeywordsOnMap.TryGetValue(kind, out replaced))
            {
                return replaced;
            }
            return kind;
        }

        /// <summary>
        /// ロードシーンが進める微小スレッドです。
        /// </summary>
        IEnumerable<object> Load(int[] slots)
        {
            // Each yielded item returns control to LoadScene between steps.
            foreach (var o in Map_.Load())
            {
                yield return o;
            }

            UnitManager_.Init(FactionCount);
            UnitManager_.SetMapTipCount(Map_.Count);
            BuildingManager_.Init(FactionCount);

            Map_.SetCollisions();
            Map_.SetFog();
            Map_.SetEffect();
            yield return null;

            foreach (var faction in Factions_)
            {
                foreach (var o in faction.Load())
                {
                    yield return o;
                }
            }

            // 勢力が読み込みで集めたエフェクトと効果音の実体
            foreach (var value in TextureEffectParameters.Values) value.Load();
            foreach (var value in ModelEffectParameters.Values) value.Load();
            foreach (var value in EffectParameters.Values) value.Load(FieldScene);
            foreach (var value in SoundEffectParameters.Values) value.Load();
            yield return null;

            foreach (var o in objectDependencyEffects.Load())
            {
                yield return o;
            }

            // These nine system sounds stay in InternalSoundEffect by name for the rest of the
            // match.
            foreach (var key in new[] { "Chat", "ChooseUnit", "Click", "Clock", "Cutin", "FailedClick", "Flare", "Gong", "Warning" })
            {
                InternalSoundEffect[key] = umw.SoundManager.CreateStaticSound("System/SoundEffect/" + key + ".wav", 4, 1.0f, false);
            }

            foreach (var o in UIScene.Load())
            {
                yield return o;
            }
            MessageManager.Load(UIScene);

            var mapFile = Map_.MapFile;
            foreach (var item in mapFile.Resources)
            {
                ResourceManager_.Create(ReplaceKeyword(item.Kind), item.Position.X, item.Position.Y);
            }
            foreach (var item in mapFile.UnselectableObstacles)
            {
                // Obstacle height is the ground height at its point plus the offset from the file.
                float z = Map_.GetHeightOnPoint(item.Position.X, item.Position.Y) + item.HeightOffset;
                ObstacleManager.Create(ReplaceKeyword(item.Kind), item.Position.X, item.Position.Y, z,
                    item.Rotation.X, item.Rotation.Y, item.Rotation.Z, item.Scale.X, item.Scale.Y, item.Scale.Z);
            }
            yield return null;

            foreach (var item in mapFile.Buildings)
            {
                // Objects of an out-of-range player or an unused slot are skipped, so the -1
                // entries from CreateFactions drop their map objects.
                if (item.Player < 0 || item.Player >= slots.Length || slots[item.Player] < 0)
                {
                    continue;
                }
                var faction = Factions_[slots[item.Player]];
                BuildingManager_.Create(ReplaceKeyword(item.Kind), faction, item.Position.X, item.Position.Y, 100f, faction);
            }
            foreach (var item in mapFile.Units)
            {
                if (item.Player < 0 || item.Player >= slots.Length || slots[item.Player] < 0)
                {
                    continue;
                }
                var faction = Factions_[slots[item.Player]];
                UnitManager_.Create(ReplaceKeyword(item.Kind), faction, item.Position.X, item.Position.Y, faction);
            }
            yield return null;

            // COMs are initialized only after all map units and buildings exist.
            foreach (var com in COMs)
            {
                com.Initialize();
            }

            Mission.OnInitialize(this);
            // The mission coroutine is created here but is first advanced by OnUpdated.
            missionThread = Mission.Update(this).GetEnumerator();

            // Forces a vision update so the first frame already shows the fog for PlayerID.
            ForceToUpdateVision();
            yield return null;
        }

        void OnEndLoading()
        {
            Core.AddScene(FieldScene);
            Core.AddScene(UIScene);
            State = WorldState.Playing;
        }

        #endregion

        #region 毎フレーム

        /// <summary>
        /// フィールドシーンの更新の後に呼ばれます。時間を進め、ミッションを動かし、勝敗を判定します。
        /// </summary>
        public void OnUpdated()
        {
            if (State == WorldState.Escaping)
            {
                // Escaping lasts one OnUpdated; after it becomes Escaped, later calls return at
                // the next check.
                FieldScene.BeVanished();
                UIScene.BeVanished();
                State = WorldState.Escaped;
                return;
            }
            if (State != WorldState.Playing)
            {
                return;
            }

            // The counter counts Playing frames even while paused, and ForceToUpdateVision resets
            // it to 0, so vision is redrawn every 10th frame.
            if (++visionUpdateCount >= VisionUpdateInterval)
            {
                ForceToUpdateVision();
            }

            // ミッションの一時停止 (会話中) でもミッション自身は進めます (会話の終わりを待つのはミッションです)。
            if (missionThread != null && !isPaused && cutinPauseCount == 0 && !missionThread.MoveNext())
            {
                // Once the coroutine ends it is dropped, and the mission is not stepped again.
                missionThread = null;
            }
            // Time, effects and the win check stop while paused, but vision and the mission above
            // have already run this frame.
            if (!CanProgressGames())
            {
                return;
            }

            CurrentTime++;
            objectDependencyEffects.Update();
            Map_.UpdateSpecialArea();

            JudgeWinner();
        }

        /// <summary>
        /// プレイヤーの勢力はユニットも建物も無くなったら負けにし (ほかの勢力の勝ち負けはミッションが決める)、
        /// 負けていない勢力がひとつのチームだけになったらそのチームを勝ちとします。
        /// </summary>
        void JudgeWinner()
        {
            // The winner is judged only once; later calls change nothing.
            if (winner.HasValue)
            {
                return;
            }

            for (int i = 0; i < Factions_.Length; i++)
            {
                var faction = Factions_[i];
                // Only factions with player information lose automatically; factions without one
                // are left to the mission.
                if (playerInformations[i] != null && !faction.IsNeutral && !faction.DoesNotLose && faction.State == FactionState.Normal
                    && faction.UnitCount == 0 && faction.BuildingCount == 0)
                {
                    faction.Lose();
                }
            }

            var players = Factions_.Where(a => !a.IsNeutral).ToArray();
            // A faction already set to Win ends the match with its team before the last-team
            // check.
            var won = players.FirstOrDefault(a => a.State == FactionState.Win);
            if (won != null)
            {
                winner = won.Team;
                return;
            }

            var aliveTeams = players.Where(a => a.State != FactionState.Lose).Select(a => a.Team).Distinct().ToArray();
            // More than one team must exist among non-neutral factions, so a one-team game never
            // ends here. Teams {0, 1, 1} with team 0 lost give aliveTeams {1} and winner 1; if
            // every faction has lost, the winner is -1.
            if (players.Select(a => a.Team).Distinct().Count() > 1 && aliveTeams.Length <= 1)
            {
                winner = aliveTeams.Length == 1 ? aliveTeams[0] : -1;
                // The remaining Normal factions, which all belong to the winning team, are set to
                // Win.
                foreach (var faction in players.Where(a => a.State == FactionState.Normal))
                {
                    faction.Win();
                }
            }
        }

        public bool HasJudgedWinner()
        {
            return winner.HasValue;
        }

        /// <summary>勝ったチーム。決まっていなければ null。</summary>
        public int? GetWinner()
        {
            return winner;
        }

        /// <summary>
        /// 人間がみな投了したチームのCOMも投了させます。
        /// </summary>
        public void CheckCOMToGiveUp()
        {
            for (int i = 0; i < Factions_.Length; i++)
            {
                var player = playerInformations[i];
                if (player == null || !player.IsCom || Factions_[i].State != FactionState.Normal)
                {
                    continue;
                }
                // Humans on this COM player's team; a team with no human players never makes its
                // COM give up.
                var humans = Enumerable.Range(0, Factions_.Length)
                    .Where(j => playerInformations[j] != null && !playerInformations[j].IsCom && Factions_[j].Team == Factions_[i].Team);
                if (humans.Any() && humans.All(j => Factions_[j].State == FactionState.Lose))
                {
                    Factions_[i].Lose();
                }
            }
        }

        public void StartEscape()
        {
            // Other states are left as they are, so a second call, or a call before Initialize,
            // has no effect.
            if (State == WorldState.Playing || State == WorldState.Loading)
            {
                State = WorldState.Escaping;
            }
        }

        #endregion

        #region 一時停止

        public bool CanProgressGames()
        {
            // Requires Playing, no pause flag, and both pause counters at zero.
            return State == WorldState.Playing && !isPaused && missionPauseCount == 0 && cutinPauseCount == 0;
        }

        public void Pause()
        {
            isPaused = true;
        }

        public bool IsPaused()
        {
            return isPaused;
        }

        public void MissionPause()
        {
            missionPauseCount++;
        }

        public void MissionResume()
        {
            // A resume at zero is ignored, so an extra resume cannot cancel a later pause.
            if (missionPauseCount > 0) missionPauseCount--;
        }

        public void CutinPause()
        {
            cutinPauseCount++;
        }

        public void CutinResume()
        {
            if (cutinPauseCount > 0) cutinPauseCount--;
        }

        public bool IsInPreparatoryPeriod()
        {
            // Inclusive: with a PreparatoryPeriodTime of 600, the period covers times 0 through
            // 600.
            return CurrentTime <= Mission.PreparatoryPeriodTime;
        }

        #endregion

        #region 読み込み

        /// <summary>勢力ごとのモデルを読み込みます。パスが空か読めなければ false。</summary>
        public bool LoadFactionObject(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            foreach (var faction in Factions_)
            {
                var key = Tuple.Create(path, faction.Index);
                // Pairs already cached are skipped, so repeated calls for one path load nothing
                // new.
                if (factionModels.ContainsKey(key))
                {
                    continue;
                }
                var model = GraphicsManager.CreateModel3D(path);
                if (model == null)
                {
                    // Stops at the first faction whose model fails; models already loaded for
                    // earlier factions stay cached.
                    return false;
                }
                factionModels.Add(key, model);
            }
            return true;
        }

        public umw.Model3D GetFactionModel(string path, IFaction faction)
        {
            umw.Model3D model = null;
            factionModels.TryGetValue(Tuple.Create(path, faction.Index), out model);
            return model;
        }

        public void LoadThumbnail(string path)
        {
            // Empty and already loaded paths return at once; a failed load is not cached, so the
            // next call tries it again.
            if (string.IsNullOrEmpty(path) || thumbnails.ContainsKey(path))
            {
                return;
            }
            var texture = Utls.LoadTextureDDSorPNG(path);
            if (texture != null)
            {
                thumbnails.Add(path, texture);
            }
        }

        public Texture GetThumbnailTexture(string path)
        {
            Texture texture = null;
            if (path != null)
            {
                thumbnails.TryGetValue(path, out texture);
            }
            return texture;
        }

        public void ChangeBGM(BGMList bgm)
        {
            BGM.Play(bgm);
        }

        #endregion

        #region 乱数とID

        public int GetUniqueID()
        {
            return ++uniqueID;
        }

        public int NextRand()
        {
            return random.Next();
        }

        public int NextRand(int max)
        {
            // As with Random.Next(max), the result is from 0 up to but not including max; min in
            // the next overload is inclusive and max exclusive.
            return random.Next(max);
        }

        public int NextRand(int min, int max)
        {
            return random.Next(min, max);
        }

        public double NextRandDouble()
        {
            return random.NextDouble();
        }

        #endregion

        #region 問い合わせ

        public bool IsSameTeam(IFaction camp1, IFaction camp2)
        {
            // Null on either side never counts as the same team.
            return camp1 != null && camp2 != null && camp1.Team == camp2.Team;
        }

        /// <summary>u が dist に与えた累積ダメージが、dist を攻撃した勢力の中で最大かどうか。</summary>
        public bool IsMaxDamage(IUnit dist, IUnit u)
        {
            var store = ((Unit)dist).DamageStore;
            int mine = store[u.Faction.Index];
            // True only if u's faction dealt some damage and no faction dealt more; ties count, so
            // {30, 30, 0} is true for both factions 0 and 1.
            return mine > 0 && store.All(a => a <= mine);
        }

        public IEnumerable<IBullet> GetBulletsFromCircle(Circle2D mapCircle)
        {
            return BulletManager_.GetBulletsFromCircle(mapCircle);
        }

        IEnumerable<ITargetObject> AllObjects()
        {
            // Escaping units are left out of every query built on this.
            return UnitManager_.GetAllUnits().Where(u => !u.IsEscaping).Cast<ITargetObject>()
                .Concat(BuildingManager_.GetAllBuildings().Cast<ITargetObject>())
                .Concat(ResourceManager_.GetAllResources().Cast<ITargetObject>());
        }

        static int ClickedWidthOf(ITargetObject o)
        {
            // Types other than Unit, Building and Resource have a 0×0 click area, so only their
            // exact foot point is hit.
            if (o is Unit) return ((Unit)o).ClickedWidth;
            if (o is Building) return ((Building)o).ClickedWidth;
            if (o is Resource) return ((Resource)o).ClickedWidth;
            return 0;
        }

        static int ClickedHeightOf(ITargetObject o)
        {
            if (o is Unit) return ((Unit)o).ClickedHeight;
            if (o is Building) return ((Building)o).ClickedHeight;
            if (o is Resource) return ((Resource)o).ClickedHeight;
            return 0;
        }

        /// <summary>
        /// スクリーン(絶対)座標の点を、クリック範囲(足元を下辺の中心とする幅×高さ)に含むオブジェクトを、手前から順に返します。
        /// </summary>
        public IEnumerable<ITargetObject> GetRowObjectsOnPosition(float absScreenPosX, float absScreenPosY)
        {
            return AllObjects()
                .Where(o =>
                {
                    var screen = Utl.MapPostoScreenPos(o.Pos);
                    float w = ClickedWidthOf(o);
                    float h = ClickedHeightOf(o);
                    // The area spans w/2 on either side of the foot and h above it; foot (100,
                    // 200) with w 40 and h 60 covers x 80..120 and y 140..200.
                    return screen.X - w / 2 <= absScreenPosX && absScreenPosX <= screen.X + w / 2
                        && screen.Y - h <= absScreenPosY && absScreenPosY <= screen.Y;
                })
                .OrderByDescending(o => Utl.MapPostoScreenPos(o.Pos).Y)
                .ToArray();
        }

        public ITargetObject GetObjectOnPosition(float absScreenPosX, float absScreenPosY)
        {
            return GetRowObjectsOnPosition(absScreenPosX, absScreenPosY).FirstOrDefault();
        }

        /// <summary>スクリーン(絶対)座標の矩形に足元が入るオブジェクト。</summary>
        public IEnumerable<ITargetObject> GetObjectFromUserRectangle(RectI rectangle)
        {
            return AllObjects()
                .Where(o =>
                {
                    var screen = Utl.MapPostoScreenPos(o.Pos);
                    // Only the foot point is tested, inclusive on all edges.
                    return rectangle.X <= screen.X && screen.X <= rectangle.X + rectangle.Width
                        && rectangle.Y <= screen.Y && screen.Y <= rectangle.Y + rectangle.Height;
                })
                .ToArray();
        }

        public IEnumerable<ITargetObject> GetObjectFromRectangle(
            float skyMapX, float skyMapY, float skyMapWidth, float skyMapHeight,
            float groundMapX, float groundMapY, float groundMapWidth, float groundMapHeight)
        {
            return GetObjectFromRectangle(
                new RectF(skyMapX, skyMapY, skyMapWidth, skyMapHeight),
                new RectF(groundMapX, groundMapY, groundMapWidth, groundMapHeight));
        }

        public IEnumerable<ITargetObject> GetObjectFromRectangle(RectF skyMapRectangle, RectF groundMapRectangle)
        {
            return AllObjects()
                .Where(o =>
                {
                    // Flying or landing units are tested against the sky rectangle, and everything
                    // else against the ground rectangle.
                    var r = IsInSky(o) ? skyMapRectangle : groundMapRectangle;
                    return r.X <= o.Pos.X && o.Pos.X <= r.X + r.Width && r.Y <= o.Pos.Y && o.Pos.Y <= r.Y + r.Height;
                })
                .ToArray();
        }

        static bool IsInSky(ITargetObject o)
        {
            var unit = o as Unit;
            return unit != null && (unit.FlyingState == FlyingState.Flying || unit.FlyingState == FlyingState.Landing);
        }

        public IEnumerable<ITargetObject> GetObjectFromCircle(Circle2D mapCircle)
        {
            return AllObjects().Where(o => o.IsHit(mapCircle.Position.X, mapCircle.Position.Y, mapCircle.Radius)).ToArray();
        }

        public IEnumerable<ITargetObject> GetObjectOnLine(Vector2D start, Vector2D end, bool ground, bool sky)
        {
            float dx = end.X - start.X;
            float dy = end.Y - start.Y;
            float length2 = dx * dx + dy * dy;
            return AllObjects()
                .Where(o => IsInSky(o) ? sky : ground)
                .Where(o =>
                {
                    // Projects the object onto the segment and clamps t to 0..1 to get the nearest
                    // point; a zero-length line tests only the start point.
                    float t = length2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((o.Pos.X - start.X) * dx + (o.Pos.Y - start.Y) * dy) / length2));
                    // With radius 0, the object is hit when its own hit test covers that nearest
                    // point.
                    return o.IsHit(start.X + dx * t, start.Y + dy * t, 0);
                })
                .ToArray();
        }

        public IEnumerable<ITargetObject> GetObjectOnRectangle(float centerX, float centerY, float width, float height, float angle, bool ground, bool sky)
        {
            // Rotates each offset by -angle degrees into the rectangle's local frame, where an
            // axis-aligned half-width and half-height check decides the hit.
            double rad = -angle * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad);
            float sin = (float)Math.Sin(rad);
            return AllObjects()
                .Where(o => IsInSky(o) ? sky : ground)
                .Where(o =>
                {
                    float x = o.Pos.X - centerX;
                    float y = o.Pos.Y - centerY;
                    float lx = x * cos - y * sin;
                    float ly = x * sin + y * cos;
                    return Math.Abs(lx) <= width / 2 && Math.Abs(ly) <= height / 2;
                })
                .ToArray();
        }

        /// <summary>フィールド座標を中心とする size×size チップの範囲にある障害物(ユニット、建物、資源)。</summary>
        public IEnumerable<ITargetObject> GetObstacle(Map map, Vector2D field, int size)
        {
            var tip = map.GetMapTipIndex(field.X, field.Y);
            return GetObstacleFromMapTip(tip, size, 0);
        }

        /// <summary>チップ tip を中心とする size×size チップ(縁を margin だけ内側に寄せる)に掛かる、ユニット、建物、資源。</summary>
        public IEnumerable<ITargetObject> GetObstacleFromMapTip(Point2D tip, int size, float margin)
        {
            // Distinct removes objects reported more than once.
            return HitUserData(tip, size, margin).OfType<ITargetObject>().Distinct().ToArray();
        }

        /// <summary>チップの範囲に、建てられない進入禁止エリア(がけ、水没ゾーンを除く)があるかどうか。</summary>
        public bool HasUnselectableObstacleFromMapTip(Point2D tip, int size, float margin)
        {
            return HitUserData(tip, size, margin).OfType<KeepoutArea>().Any(a => !a.Layer1);
        }

        /// <summary>
        /// A shared buffer reused by every call; HitUserData copies what it needs into a new list
        /// before returning.
        /// </summary>
        CollisionObject[] hitObjects = new CollisionObject[1024];

        IEnumerable<object> HitUserData(Point2D tip, int size, float margin)
        {
            // Tip (10, 10) with size 3 gives left 9 * 32 = 288; adding size * 16 = 48 gives the
            // center 336 passed on, with side 96 - 2 * margin.
            float left = (tip.X - size / 2) * 32f;
            float top = (tip.Y - size / 2) * 32f;
            float length = size * 32f - margin * 2;
            // All type and team bits are set, so no attribute filters anything out.
            var attribute = new CollisionObjectAttribute()
            {
                TypeGroup = 0xffff,
                TypeMask = 0xffff,
                Team = Team.TeamAll,
                TeamMask = Team.TeamAll,
            };
            int count;
            FieldScene.CollisionMap.GetHitRectangle(left + size * 16f, top + size * 16f, length, length, 0, ref attribute, hitObjects, out count);
            var result = new List<object>();
            for (int i = 0; i < count; i++)
            {
                var userData = hitObjects[i].UserData;
                var pathFinding = userData as PathFindingObject;
                var obstacle = userData as ObstacleObject;
                // Only path-finding and obstacle shapes are kept, and their UserData is returned
                // rather than the shape itself.
                if (pathFinding != null)
                {
                    result.Add(pathFinding.UserData);
                }
                else if (obstacle != null)
                {
                    result.Add(obstacle.UserData);
                }
            }
            return result;
        }

        /// <summary>チップ tip を中心とする size×size チップの高さがすべて同じかどうか。</summary>
        public bool IsFlatFromMaptip(Map map, Point2D tip, int size)
        {
            // Same centering as HitUserData: for an even size the area reaches one tip further
            // right and down, so size 4 at tip 10 covers 8..11.
            int left = tip.X - size / 2;
            int top = tip.Y - size / 2;
            // Checking two opposite corners is enough to reject a rectangle that reaches off the
            // map.
            if (map.OutofMap(left, top) || map.OutofMap(left + size - 1, top + size - 1))
            {
                return false;
            }
            int height = map.GetHeight(left, top);
            for (int y = top; y < top + size; y++)
            {
                for (int x = left; x < left + size; x++)
                {
                    if (map.GetHeight(x, y) != height)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool IsFlat(Map map, Vector3D pos, int size)
        {
            return IsFlatFromMaptip(map, map.GetMapTipIndex(pos.X, pos.Y), size);
        }

        public float GetGroundHeightAtPos(Vector3D pos)
        {
            return Map_.GetHeightOnPoint(pos.X, pos.Y);
        }

        public Vector3D GetGroundAtPos(Vector2D position)
        {
            return new Vector3D(position.X, position.Y, Map_.GetHeightOnPoint(position.X, position.Y));
        }

        #endregion

        #region ユニットの配置

        public IUnit PutUnitAroundBuilding(IFaction faction, string parameter, IBuilding building, IFaction belongTo = null, Vector2D? target = null)
        {
            var unitParameter = faction.GetUnitParameter(parameter);
            var start = target.HasValue ? target.Value : new Vector2D(building.Pos.X, building.Pos.Y);
            // Building.Parameter.Size * 16 plus the unit radius; size 3 and radius 10 give 58.
            float firstRadius = building.Parameter.Size * 16f + unitParameter.Radius;
            return PutUnitAround(unitParameter, new Vector2D(building.Pos.X, building.Pos.Y), firstRadius, start, belongTo ?? faction);
        }

        public IUnit PutUnitAroundPoint(IFaction faction, string parameter, Vector2D pos, IFaction belongTo = null)
        {
            return PutUnitAroundPoint(faction, faction.GetUnitParameter(parameter), pos, belongTo);
        }

        public IUnit PutUnitAroundPoint(IFaction faction, UnitParameter parameter, Vector2D pos, IFaction belongTo = null)
        {
            // Radius 0 makes the first ring a single candidate at pos itself.
            return PutUnitAround(parameter, pos, 0, pos, belongTo ?? faction);
        }

        /// <summary>
        /// center から半径 firstRadius の輪を外へ広げながら、置ける場所のうち toward に近い順に試してユニットを置きます。
        /// </summary>
        IUnit PutUnitAround(UnitParameter parameter, Vector2D center, float firstRadius, Vector2D toward, IFaction belongTo)
        {
            // Rings are one unit diameter apart, but at least 8 apart.
            float step = Math.Max(parameter.Radius * 2, 8f);
            for (int ring = 0; ring < 32; ring++)
            {
                float radius = firstRadius + ring * step;
                // Candidates follow the circumference divided by the step, with a minimum of 8;
                // radius 58 and step 20 give (int)(364.4 / 20) = 18.
                int count = ring == 0 && radius == 0 ? 1 : Math.Max(8, (int)(2 * Math.PI * radius / step));
                var candidates = Enumerable.Range(0, count)
                    .Select(i => new Vector2D(
                        center.X + radius * (float)Math.Cos(2 * Math.PI * i / count),
                        center.Y + radius * (float)Math.Sin(2 * Math.PI * i / count)))
                    .OrderBy(p => Utl.GetDistance2(p, toward));
                foreach (var p in candidates)
                {
                    // A null from Create moves on to the next candidate; after 32 rings without
                    // success, null is returned.
                    var unit = UnitManager_.Create(parameter, p.X, p.Y, belongTo);
                    if (unit != null)
                    {
                        return unit;
                    }
                }
            }
            return null;
        }

        #endregion

        #region 視界

        /// <summary>見ている勢力の視界と特殊エリアを、すぐに地形へ反映します。</summary>
        public void ForceToUpdateVision()
        {
            // Resetting the counter here delays the next periodic update by a full interval.
            visionUpdateCount = 0;
            Map_.UpdateVision(PlayerID);
            Map_.UpdateSpecialMaterial(PlayerID);
        }

        #endregion

        #region 記録とデバッグ

        public void WriteLine(int ind, string format, params object[] arg)
        {
            // Only messages for the viewed faction are shown; others are dropped.
            if (ind == PlayerID)
            {
                UIScene.AppendLogMessage(string.Format(format, arg), Define.ColorsUMW[ind % Define.ColorsUMW.Length]);
            }
        }

        public void AddDamageLog(string log)
        {
            damageLog.Add(log);
        }

        public void AddPopLog(Tuple<int, int, int, int, int, int, int, Tuple<int>> log)
        {
            popLog.Add(log);
        }

        public void DrawDebugCircle(Circle2D circle, float height, Color color)
        {
            // Passes height as the vector's Y and map Y as its Z; the rectangle below does the
            // same.
            FieldScene.DrawDebugCircle(new umw.Vector3D(circle.Position.X, height, circle.Position.Y), circle.Radius, new umw.Color(color.R, color.G, color.B, color.A));
        }

        public void DrawDebugRectangle(Vector3D pos, float width, float height, float angle, Color color)
        {
            FieldScene.DrawDebugRectangle(new umw.Vector3D(pos.X, pos.Z, pos.Y), width, height, angle, new umw.Color(color.R, color.G, color.B, color.A));
        }

        /// <summary>
        /// 現在の状態(時間、勢力、ユニット、建物、資源、ダメージと生産の記録)をテキストで書き出します。
        /// </summary>
        public void ExportAllState(string path, object x = null)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Time," + CurrentTime);
            foreach (var f in Factions_)
            {
                // Resources 0 to 3 are written, a fixed set of four.
                sb.AppendLine(string.Format("Faction({0}),{1},{2},Team{3},{4},{5},{6},{7},{8},Population{9}/{10}",
                    f.Index, f.Name, f.State, f.Team, f.GetResource(0), f.GetResource(1), f.GetResource(2), f.GetResource(3),
                    f.UnitCount, f.Population, f.Supply));
            }
            foreach (var u in UnitManager_.GetAllUnits())
            {
                sb.AppendLine(string.Format("Unit({0}),{1},{2},Faction{3},HP{4},{5},{6},{7}",
                    u.Index, u.UniqueID, u.Parameter.GetType().FullName, u.Faction.Index, u.HP, u.Pos.X, u.Pos.Y, u.Pos.Z));
            }
            foreach (var b in BuildingManager_.GetAllBuildings())
            {
                sb.AppendLine(string.Format("Building({0}),{1},{2},Faction{3},HP{4},{5},{6},{7}",
                    b.Index, b.UniqueID, b.Parameter.GetType().FullName, b.Faction.Index, b.HP, b.Pos.X, b.Pos.Y, b.Progress));
            }
            foreach (var r in ResourceManager_.GetAllResources())
            {
                sb.AppendLine(string.Format("Resource({0}),HP{1},{2},{3}", r.UniqueID, r.HP, r.Pos.X, r.Pos.Y));
            }
            foreach (var log in damageLog)
            {
                sb.AppendLine("Damage," + log);
            }
            foreach (var log in popLog)
            {
                sb.AppendLine("Pop," + log);
            }
            // Overwrites any existing file at path.
            File.WriteAllText(path, sb.ToString());
        }

        #endregion
    }
}
