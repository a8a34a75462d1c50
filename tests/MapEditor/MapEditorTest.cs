/*
 * Drives the map editor's Core through four Rx subjects that carry the view's mouse events. Each
 * test runs in a fresh temporary folder holding a copy of Data.pack and a MOD source that adds a
 * Rock obstacle and a Smoke effect. The constructor makes that folder current before building
 * Core, and Dispose finalizes Core, resets static state and deletes the folder. NewMap and EditMap
 * build a mirrored 32-tile map by switching tabs, calling SetEvents and clicking or dragging, and
 * Content snapshots the result. The tests compare snapshots across Save and Load, read the saved
 * file through MapFile and the game's script cache, start a battle on it, and check how unknown
 * kinds, unknown factions and a bad size are handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reactive.Subjects;
using System.Windows.Forms;
using thrts.GameCommon;
using thrtsMapEditor.CM;
using Xunit;

namespace Tests.MapEditor
{
    // The editor's core works in the current folder (Data.pack, MOD/) on the engine stand-in: these tests run alone.
    [CollectionDefinition("MapEditor", DisableParallelization = true)]
    public class MapEditorCollection { }

    // The map editor's core (008 CM) driven as its main window drives it: mouse events on the view,
    // tabs chosen, then Core.SetEvents; New, Save and Load as the menu calls them.
    [Collection("MapEditor")]
    public class MapEditorTest : IDisposable
    {
        // The content has no obstacle and no map effect: a MOD adds one of each.
        const string ModSource = @"using thrts;
namespace TestMod
{
    public class Rock : UnselectableObstacleParameter
    {
        public Rock() { Name = ""Rock""; Size = 2; ObjectPath = ""TestMod/rock""; }
    }
    public class Smoke : EffectParameter
    {
        public Smoke() { Name = ""Smoke""; IsEnabledInMap = true; EffectPath = ""TestMod/smoke""; }
    }
}";
        /// <summary>
        /// The mission the saved maps are made for; the game lists MOD/Map files under this key in
        /// MissionToExternalMapInformations.
        /// </summary>
        const string Mission1v1 = "LotusCraft.LotusCraft1v1MissionForMultiplayer";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, which
        /// Dispose removes.
        /// </summary>
        readonly string directory = Path.Combine(Path.GetTempPath(), "mapeditor_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the directory from
        /// before the constructor changes it.
        /// </summary>
        readonly string previousDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// Click and Drag push events into these subjects, and Core receives them in place of the
        /// view's events.
        /// </summary>
        readonly Subject<MouseEventArgs> mouseDown = new Subject<MouseEventArgs>();
        readonly Subject<MouseEventArgs> mouseMove = new Subject<MouseEventArgs>();
        readonly Subject<MouseEventArgs> mouseUp = new Subject<MouseEventArgs>();
        readonly Subject<MouseEventArgs> mouseWheel = new Subject<MouseEventArgs>();
        readonly Core core;

        public MapEditorTest()
        {
            // Three levels up from the test binaries is where the DataPack folder is looked for.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
            CopyDirectory(Path.Combine(root, "DataPack", "Data.pack"), Path.Combine(directory, "Data.pack"));
            Directory.CreateDirectory(Path.Combine(directory, "MOD"));
            File.WriteAllText(Path.Combine(directory, "MOD", "MapObjects.cs"), ModSource);
            // Core reads Data.pack and MOD/ from the current folder, so this must come before Core
            // is built.
            Environment.CurrentDirectory = directory;

            core = new Core(mouseDown, mouseMove, mouseUp, mouseWheel);
            // The view is 800 × 600 with a zero window handle; the tests' screen points use this
            // size, with (400, 300) at its centre.
            Assert.True(core.Initialize(IntPtr.Zero, 800, 600));
            // Set only after Initialize succeeds, so code that reaches the editor through the
            // static sees this core.
            Core.Instance = core;
        }

        public void Dispose()
        {
            // The core is finalized first, before static state is reset and the folder is removed.
            core.FinalizeCore();
            // The engine stand-in's data root and the script cache are static: as the game's tests leave them.
            umw.FileManager.SetRootDirectories(new[] { "./" });
            // The cache holds what LoadDefault read from this folder; clearing it keeps one test's
            // MOD/Map listing out of the next.
            thrts.Script.Cache.Clear();
            // The current directory is restored before the folder is deleted, so the deletion does
            // not target the working directory.
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(directory, true);
        }

        static void CopyDirectory(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // The relative part starts after from plus one separator: from "A/Data.pack" and
                // file "A/Data.pack/x/y.png" give "x/y.png". This requires that from does not end
                // in a separator.
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                // Each file's parent folder is created here, so nested folders need no separate
                // pass.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        void Click(int x, int y)
        {
            // Press and release at one point, with no move in between.
            mouseDown.OnNext(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            mouseUp.OnNext(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        void Drag(int x0, int y0, int x1, int y1)
        {
            mouseDown.OnNext(new MouseEventArgs(MouseButtons.Left, 1, x0, y0, 0));
            // A single move gives the editor one step from start to end. With equal points it is a
            // press in place, which is how EditMap makes single brush strokes.
            mouseMove.OnNext(new MouseEventArgs(MouseButtons.Left, 0, x1, y1, 0));
            mouseUp.OnNext(new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
        }

        umw.Point2D TileAt(int x, int y)
        {
            var lattice = new umw.Point2D();
            // Fails the test when the point does not fall on the terrain; the lattice point holds
            // the tile's x and y.
            Assert.True(core.CoreScene.GetTileLatticePointFromScreenPosition(new umw.Point2D(x, y), ref lattice));
            return lattice;
        }

        void SetFaction(int slot, string name, FactionEditor.Team team)
        {
            var faction = core.Faction.Factions[slot];
            // The faction is found by display name; Single throws unless exactly one faction shows
            // that name.
            faction.Faction = core.Factions.Single(f => f.ToString() == name);
            faction.IsEnabled = true;
            faction.IsControlable = true;
            faction.Team = team;
        }

        // What the editor holds of a map, in a form to compare.
        string[] Content()
        {
            var content = new List<string>();
            // Each line starts with its kind, so the sort below keeps kinds apart and a mismatch
            // names what changed.
            content.Add("info " + core.Name + "|" + core.Description + "|" + core.Mission + "|" + core.Key + "|" + core.BGM + "|" + core.MapData.Size + "|" + core.MapData.Kind);
            content.AddRange(core.Faction.Factions.Select((f, i) => "faction " + i + " " + f.IsEnabled + " " + f.IsControlable + " " + f.Faction + " " + f.Team));
            content.Add("layers " + string.Join(",", core.MapData.Terrain.GetLayerHeights()));
            // Positions are in world coordinates, 32 per tile, as the camera setup and the
            // building check use.
            content.AddRange(core.UnitManager.Units.Select(u => "unit " + u.Parameter + " " + u.Player + " " + u.Position.X + "," + u.Position.Y));
            content.AddRange(core.BuildingManager.Buildings.Select(b => "building " + b.Parameter + " " + b.Player + " " + b.Position.X + "," + b.Position.Y));
            content.AddRange(core.ResourceManager.Resources.Select(r => "resource " + r.Parameter + " " + r.Position.X + "," + r.Position.Y));
            content.AddRange(core.EffectManager.Effects.Select(e => "effect " + e + " " + e.Position.X + "," + e.Position.Y + " " + e.HeightOffset + " " + e.Rotation.Y + " " + e.Scale.X));
            content.AddRange(core.ObstacleManager.UnselectableObstacles.Select(o => "obstacle " + o.Parameter + " " + o.Position.X + "," + o.Position.Y + " " + o.HeightOffset));
            content.AddRange(core.AreaManager.KeepoutArea.Select(p => "keepout " + p));
            content.AddRange(core.AreaManager.BuildingRestrictionArea.Select(p => "restriction " + p));
            content.AddRange(core.AreaManager.Area.OfType<thrts.AreaRectangle>().Select(a => "area " + a.Name + " " + a.Value + " " + a.Start.X + "," + a.Start.Y + " " + a.End.X + "," + a.End.Y));
            content.Add("fog " + core.Terrain.ShallowFog.Enable + " " + core.Terrain.ShallowFog.Height + " " + string.Join(" ", core.ShallowFogManager.ShallowFogAreas));
            content.Add("environment " + core.Environment.DirectionalLightRotX + " " + core.Environment.DirectionalLightPowerG + " " + core.Environment.AmbientLightSkyR);
            // An ordinal sort makes the snapshot independent of the order the managers hold things
            // in after a load, and of the culture.
            content.Sort(StringComparer.Ordinal);
            return content.ToArray();
        }

        void MakeMap()
        {
            // Used by the tests that need no tile picked before editing.
            NewMap();
            EditMap();
        }

        // A new 32 x 32 map mirrored across x (Symmetry 2), the view over tile (8, 16).
        void NewMap()
        {
            // 32 is a multiple of 16; the last test shows that 40 is refused.
            Assert.True(core.New(32, MapKind.Hakurei));
            // At 32 world units per tile, (256, 512) is tile (8, 16).
            core.CoreScene.SetFreeCameraTarget(new umw.Vector2D(8 * 32, 16 * 32));
            // Set after New. Later units, buildings, resources, obstacles and terrain strokes get
            // mirror images across x, and the effect does not.
            core.Symmetry = 2;
        }

        // Everything the main window's tabs do.
        void EditMap()
        {
            core.SelectedTab = Core.Tab.Faction;
            // SetEvents follows each change of tab or mode, before any click or drag meant for it;
            // the same pattern repeats below.
            core.SetEvents();
            // These display names are saved as LotusCraft.Faction.White and
            // LotusCraft.Faction.Red, as the second test checks.
            SetFaction(0, "白の勢力", FactionEditor.Team.Team1);
            SetFaction(1, "赤の勢力", FactionEditor.Team.Team2);

            core.SelectedTab = Core.Tab.Terrain;
            core.Terrain.SelectedTab = TerrainEditor.Tab.Layer;
            // Mode 1 and then mode 4, one stroke each, give the raised block and then the ramps
            // counted in the first test.
            core.Terrain.Layer.EditMode = 1;
            core.SetEvents();
            Drag(400, 300, 400, 300);
            core.Terrain.Layer.EditMode = 4;
            core.SetEvents();
            // This stroke is 150 px left of the first, where the ramp block shares one tile with
            // the raised block.
            Drag(250, 300, 250, 300);

            core.Terrain.SelectedTab = TerrainEditor.Tab.Material;
            core.SetEvents();
            // Target, Size and Value are set after SetEvents and before the drag that paints with
            // them.
            core.Terrain.Material.Target = 1;
            core.Terrain.Material.Size = 2;
            core.Terrain.Material.Value = 200;
            // A 20 px drag along the row from the centre.
            Drag(400, 300, 420, 300);

            core.SelectedTab = Core.Tab.Unit;
            core.Unit.SelectedTab = UnitEditor.Tab.Add;
            core.Unit.SelectedPlayerInAddTab = 0;
            // Relies on SetFaction having filled slot 0; this takes the first unit kind of that
            // faction.
            core.Unit.SelectedUnitInAddTab = core.Faction.Factions[0].Faction.Units[0];
            core.SetEvents();
            Click(400, 300);

            core.SelectedTab = Core.Tab.Building;
            core.Building.SelectedTab = BuildingEditor.Tab.Add;
            core.Building.SelectedPlayerInAddTab = 1;
            // Player 1 gets the first building kind of slot 1's faction, placed 50 px above the
            // centre.
            core.Building.SelectedBuildingInAddTab = core.Faction.Factions[1].Faction.Buildings[0];
            core.SetEvents();
            Click(400, 250);

            core.SelectedTab = Core.Tab.Resource;
            core.Resource.SelectedTab = ResourceEditor.Tab.Add;
            // Single holds because the content offers exactly one resource kind.
            core.Resource.SelectedResourceInAddTab = core.ResourceManager.ResourceParameters.Single();
            core.SetEvents();
            Click(400, 350);

            core.SelectedTab = Core.Tab.Effect;
            core.Effect.SelectedTab = EffectEditor.Tab.Add;
            // Single holds because the MOD's Smoke is the only effect kind.
            core.Effect.SelectedEffectInAddTab = core.EffectManager.EffectParameters.Single();
            core.SetEvents();
            Click(350, 300);
            // Only one effect exists because effects are not mirrored. The values set here appear
            // in Content as HeightOffset, Rotation.Y and Scale.X.
            var effect = core.EffectManager.Effects.Single();
            effect.HeightOffset = 5;
            effect.Rotation = new umw.Vector3D(0, 90, 0);
            effect.Scale = new umw.Vector3D(2, 2, 2);

            core.SelectedTab = Core.Tab.Obstacle;
            core.Obstacle.SelectedTab = ObstacleEditor.Tab.AddUnselectableObstacle;
            // The MOD's Rock, placed 50 px right of the centre and mirrored.
            core.Obstacle.SelectedUnselectableObstacleInAddTab = core.ObstacleManager.UnselectableObstacleParameters.Single();
            core.SetEvents();
            Click(450, 300);

            core.SelectedTab = Core.Tab.Area;
            core.Area.SelectedTab = AreaEditor.Tab.Keepout;
            core.SetEvents();
            // A keepout stamp at the centre, then a building restriction 100 px to its left.
            Drag(400, 300, 400, 300);
            core.Area.SelectedTab = AreaEditor.Tab.BuildingRestriction;
            core.SetEvents();
            Drag(300, 300, 300, 300);
            core.Area.SelectedTab = AreaEditor.Tab.AllPurposeArea;
            core.SetEvents();
            // The area must exist and be selected before its name and value are set and before the
            // drag gives its corners.
            core.Area.AddRectangleArea();
            core.Area.SelectedArea = core.Area.AreaList.Single();
            core.Area.SelectedAreaName = "Start0";
            core.Area.SelectedAreaValue = "0";
            // A 40 × 40 px rectangle around the centre; Content records its start and end.
            Drag(380, 280, 420, 320);

            core.SelectedTab = Core.Tab.Terrain;
            core.Terrain.SelectedTab = TerrainEditor.Tab.ShallowFog;
            // Enable and Height are set before the click that adds a fog area at the centre.
            core.Terrain.ShallowFog.Enable = true;
            core.Terrain.ShallowFog.Height = 12;
            core.SetEvents();
            Click(400, 300);

            core.SelectedTab = Core.Tab.Environment;
            core.SetEvents();
            // Set directly, with no mouse input; Content reads these three values back.
            core.Environment.DirectionalLightRotX = 30;
            core.Environment.DirectionalLightPowerG = 128;
            core.Environment.AmbientLightSkyR = 100;

            core.Mission = Mission1v1;
            core.Name = "Two Shrines";
            core.Description = "A test map";
            core.Key = "TwoShrines";
            // The BGM is picked by its enum value; the saved file stores that value's int, as the
            // second test checks.
            core.BGM = core.BGMParameters.Single(b => b.BGM == thrts.BGMList.Battle_Hitozato);

            // The window redraws the view each frame.
            core.Update();
        }

        [Fact]
        public void AMapMadeAndEditedInTheEditorIsSavedAndLoadedBackWithTheSameContent()
        {
            NewMap();
            // Read on the flat map before EditMap, as the tile at the centre of the view.
            var tile = TileAt(400, 300);
            EditMap();

            // The brush (3 x 3) raised the picked tiles to layer 2 (4 levels), and their mirror images;
            // then ramps (one level over their layer) went on 3 x 3 tiles sharing one tile with them,
            // and on their mirror images.
            var heights = core.MapData.Terrain.GetLayerHeights();
            // Mirroring maps tile x to 32 − x in the same row; for example, x = 8 gives 24.
            Assert.Equal(4, heights[tile.X + tile.Y * 32]);
            Assert.Equal(4, heights[(32 - tile.X) + tile.Y * 32]);
            // 16 = 2 × 9 raised tiles, less the one tile each ramp block takes over; 18 = 2 × 9
            // ramp tiles at an odd height.
            Assert.Equal(16, heights.Count(h => h == 4));
            Assert.Equal(18, heights.Count(h => h % 2 == 1));
            // Symmetry placed each unit, building, resource and obstacle twice; the effect once.
            var units = core.UnitManager.Units.ToArray();
            Assert.Equal(2, units.Length);
            // The world x values of mirror twins add up to 33 × 32 = 1056, within two decimal
            // places: a unit at 272 has its twin at 784.
            Assert.Equal(33 * 32, units[0].Position.X + units[1].Position.X, 2);
            Assert.Equal(2, core.BuildingManager.Buildings.Count);
            Assert.Equal(2, core.ResourceManager.Resources.Count);
            Assert.Equal(2, core.ObstacleManager.UnselectableObstacles.Count);
            // The snapshot before saving, compared with the loaded map below.
            var made = Content();

            string path = Path.Combine(directory, "two_shrines.map");
            Assert.True(core.Save(path));
            // A new 16-tile map in between shows that Load restores the content rather than
            // finding it still in place.
            Assert.True(core.New(16, MapKind.Hakurei));
            Assert.Empty(core.UnitManager.Units);

            string error;
            Assert.True(core.Load(path, out error));
            // A clean load reports an empty error string, not null.
            Assert.Equal(string.Empty, error);
            Assert.Equal(made, Content());
        }

        [Fact]
        public void AMapSavedInModMapIsListedForItsMissionAndReadByTheGame()
        {
            MakeMap();
            Directory.CreateDirectory(Path.Combine(directory, "MOD", "Map"));
            string path = Path.Combine(directory, "MOD", "Map", "two_shrines.map");
            Assert.True(core.Save(path));

            // The game lists MOD/Map/ when it loads the scripts (VersionDefault.LoadDefault).
            Environment.CurrentDirectory = directory;
            // Lists the map saved above under its mission; Single below holds because this is the
            // only file in MOD/Map.
            thrts.VersionDefault.LoadDefault();
            var listed = thrts.Script.Cache.MissionToExternalMapInformations[Mission1v1].Single();
            Assert.Equal("Two Shrines", listed.Name);
            Assert.Equal("TwoShrines", listed.Key);
            Assert.True(listed.IsExternal);

            var map = new MapFile();
            // The saved file is read here with the game's own MapFile rather than the editor.
            Assert.True(map.Load(listed.Path, true, false));
            Assert.Equal(32, map.Size);
            Assert.Equal((int)thrts.BGMList.Battle_Hitozato, map.BGM);
            Assert.Equal("LotusCraft.Faction.White", map.Factions[0].Kind);
            Assert.Equal("LotusCraft.Faction.Red", map.Factions[1].Kind);
            Assert.Equal(core.UnitManager.Units.Select(u => Tuple.Create(u.Player, u.Position.X, u.Position.Y)),
                map.Units.Select(u => Tuple.Create(u.Player, u.Position.X, u.Position.Y)));
            // The file holds building positions in tiles: the editor's world x and y divided by 32
            // and truncated, so 400.0 gives 12.
            Assert.Equal(core.BuildingManager.Buildings.Select(b => Tuple.Create(b.Player, (int)(b.Position.X / 32f), (int)(b.Position.Y / 32f))),
                map.Buildings.Select(b => Tuple.Create(b.Player, b.Position.X, b.Position.Y)));
            Assert.Equal(core.MapData.Terrain.GetLayerHeights(), map.Terrain.GetLayerHeights());
            // Both Rocks, the one placed and its mirror, are saved under the MOD's namespace and
            // class name.
            Assert.Equal(new[] { "TestMod.Rock", "TestMod.Rock" }, map.UnselectableObstacles.Select(o => o.Kind));
            // Keepout and building restriction are not listed among the areas; only the rectangle
            // named Start0 is.
            Assert.Equal("Start0", map.Areas.Single().Name);
        }

        [Fact]
        public void ABattleStartsOnAMapSavedInModMap()
        {
            MakeMap();
            Directory.CreateDirectory(Path.Combine(directory, "MOD", "Map"));
            string path = Path.Combine(directory, "MOD", "Map", "two_shrines.map");
            Assert.True(core.Save(path));
            // The editor's core is finalized before the game engine is initialized below.
            core.FinalizeCore();

            // The game: scripts and MOD/Map loaded, then BattleOffline against the computer on the listed map,
            // as VSComSelect fills its InitializeParameter (the battle classes are the game's own, reached by name).
            Environment.CurrentDirectory = directory;
            // The engine runs at 800 × 600, and Initialize must return true for the battle to run.
            Assert.True(umw.Core.Initialize("test", new umw.Point2D(800, 600), false));
            thrts.VersionDefault.LoadDefault();
            var listed = thrts.Script.Cache.MissionToExternalMapInformations[Mission1v1].Single();
            var game = typeof(MapFile).Assembly;
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            // Creates a type from the game's assembly by its name, allowing non-public
            // constructors.
            Func<string, object[], object> create = (type, args) => Activator.CreateInstance(game.GetType(type), all, null, args, null);
            Func<object, string, object> get = (o, name) => o.GetType().GetProperty(name, all).GetValue(o);

            var initialize = create("thrts.Game.InitializeParameter", new object[0]);
            // The listed map's key and IsExternal flag, set as the listing gives them.
            initialize.GetType().GetField("MapString").SetValue(initialize, listed.Key);
            initialize.GetType().GetField("IsMapExternal").SetValue(initialize, listed.IsExternal);
            var players = (System.Collections.IList)initialize.GetType().GetField("Players").GetValue(initialize);
            // Slot 0 is a human White player on team 0 and slot 1 a computer Red player on team 1,
            // each with three bombs.
            foreach (var player in new[] { Tuple.Create("LotusCraft.Faction.White", 0, false), Tuple.Create("LotusCraft.Faction.Red", 1, true) })
            {
                var information = create("thrts.Game.InitializeParameter+PlayerInformation", new object[0]);
                var type = information.GetType();
                type.GetField("IsEnable").SetValue(information, true);
                type.GetField("Faction").SetValue(information, player.Item1);
                type.GetField("Team").SetValue(information, player.Item2);
                type.GetField("IsCom").SetValue(information, player.Item3);
                type.GetField("Name").SetValue(information, player.Item3 ? "com00" : "player");
                type.GetField("Bomb").SetValue(information, new[] { "LotusCraft.Bomb.Reinforce", "LotusCraft.Bomb.Fast", "LotusCraft.Bomb.Increase" });
                players.Add(information);
            }
            // A fresh mission, created from the script cache's instance with the matching full
            // name.
            var mission = thrts.Script.Cache.MissionInstance.Single(m => m.FullName == Mission1v1).Create();
            var returnTarget = Enum.ToObject(game.GetType("thrts.Game.BattleOffline+ReturnTarget"), 0);
            var battle = (umw.SceneBase)create("thrts.Game.BattleOffline", new object[] { mission, initialize, false, returnTarget });
            // Added to the engine so that each Update below advances it.
            umw.Core.AddScene(battle);
            var world = get(battle, "World");

            // Runs up to 600 frames, each a DoEvent and then an Update, and stops once the world
            // is Playing with CurrentTime past 2.
            for (int frame = 0; frame < 600 && !(get(world, "State").ToString() == "Playing" && (int)get(world, "CurrentTime") > 2); frame++)
            {
                Assert.True(umw.Core.DoEvent());
                umw.Core.Update();
            }
            Assert.Equal("Playing", get(world, "State").ToString());
            var map = (MapFile)get(get(world, "Map_"), "MapFile");
            Assert.Equal("Two Shrines", map.Name);
            Assert.Equal(32, map.Size);
            // The map's objects stand in the battle: the white workers placed in the editor beside the ones the mission gives.
            var units = ((thrts.IUnitManager)get(world, "UnitManager_")).GetUnits(u => u.Faction.Index == 0).ToList();
            Assert.Equal(core.UnitManager.Units.Count + 3, units.Count);
        }

        [Fact]
        public void ObjectsOfKindsNoScriptHasAreLeftOutOfTheLoadedMapAndNamed()
        {
            MakeMap();
            string path = Path.Combine(directory, "two_shrines.map");
            Assert.True(core.Save(path));
            // The same map where a MOD that is not here placed a unit.
            var map = new MapFile();
            Assert.True(map.Load(path, true, false));
            // Only the first unit gets the unknown kind; its mirror keeps the real one.
            map.Units[0].Kind = "AbsentMod.Giant";
            // Saved back over the editor's file, so core.Load reads the changed kind.
            Assert.True(map.Save(path));

            string error;
            Assert.True(core.Load(path, out error));
            // The error names the dropped kind in 「」 brackets, and Load still returns true.
            Assert.Contains("「AbsentMod.Giant」", error);
            // The mirror unit still loads, and the buildings are untouched.
            Assert.Single(core.UnitManager.Units);
            Assert.Equal(2, core.BuildingManager.Buildings.Count);
        }

        [Fact]
        public void UnitsOfAFactionNoScriptHasAreLeftOutOfTheLoadedMapAndNamed()
        {
            MakeMap();
            string path = Path.Combine(directory, "two_shrines.map");
            Assert.True(core.Save(path));
            // The same map where the first slot holds a faction of a MOD that is not here.
            var map = new MapFile();
            Assert.True(map.Load(path, true, false));
            // Slot 0 now names an unknown faction, while the units keep their kinds.
            map.Factions[0].Kind = "AbsentMod.Faction.Purple";
            string unitKind = map.Units[0].Kind;
            Assert.True(map.Save(path));

            string error;
            Assert.True(core.Load(path, out error));
            Assert.Contains("「" + unitKind + "」", error);
            // Neither unit loads and the error names their kind; slot 1's two buildings still
            // load.
            Assert.Empty(core.UnitManager.Units);
            Assert.Equal(2, core.BuildingManager.Buildings.Count);
        }

        [Fact]
        public void ANewMapOfASizeNotAMultipleOf16IsRefusedAndTheOpenMapStays()
        {
            MakeMap();
            var made = Content();

            // New returns false for 40 (2 × 16 + 8) and leaves everything the snapshot covers as
            // it was.
            Assert.False(core.New(40, MapKind.Hakurei));
            Assert.Equal(made, Content());
        }
    }
}
