/*
 * Keeps an editable map in memory and converts it to and from a flat binary buffer that is read
 * and written field by field in one fixed order. New builds blank terrain from the per-kind
 * configuration. LoadEnumerable reads a file in two stages, pausing between the object lists and
 * the terrain so a caller can spread the work, and Load runs both stages at once. Save writes
 * every section in the same order LoadEnumerable reads them, so the two must change together. A
 * leading version number decides which sections older files contain, and nested classes each write
 * and read their own fields in matching order.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using umw;

namespace thrts.GameCommon {
  /// <summary>
  /// Holds the whole map; the list and array properties are created once in the constructor and are
  /// then cleared, refilled or replaced by New and LoadEnumerable.
  /// </summary>
  public class MapFile: INotifyPropertyChanged {
    /// <summary>
    /// Current format number, matching the literal 4 that Save writes first.
    /// </summary>
    private const int Version = 4;
    public TerrainObject3D Terrain { get; set; }
    public Texture ShallowFogTexture { get; private set; }
    /// <summary>
    /// Set by New, which accepts only multiples of 16, or read straight from the file by
    /// LoadEnumerable.
    /// </summary>
    public int Size { get; private set; }
    /// <summary>
    /// Header strings are saved in the order Name, Description, Mission, Key and are read only from
    /// files of version 2 or higher.
    /// </summary>
    public string Name = string.Empty;
    public string Description = string.Empty;
    public string Mission = string.Empty;
    public string Key = string.Empty;
    /// <summary>
    /// Read only from version 4 files; loading an older file leaves the value already held.
    /// </summary>
    public int BGM = 0;
    /// <summary>
    /// Always 13 entries, because the file stores exactly 13 factions with no count in front.
    /// </summary>
    public Faction[] Factions { get; private set; }
    public List<Unit> Units { get; private set; }
    public List<Building> Buildings { get; private set; }
    public List<Resource> Resources { get; private set; }
    public List<Effect> Effects { get; private set; }
    public List<UnselectableObstacle> UnselectableObstacles { get; private set; }
    public ShallowFogParameter ShallowFog = new ShallowFogParameter();
    /// <summary>
    /// Each entry is an int pair; the arrays start empty so Save can write a zero count on a fresh
    /// map.
    /// </summary>
    public Tuple<int, int>[] BuildingRestrictionArea = new Tuple<int, int>[0];
    public Tuple<int, int>[] KeepoutArea = new Tuple<int, int>[0];
    public Area[] Areas = new Area[0];
    public EnvironmentParameter Environment = new EnvironmentParameter();
    /// <summary>
    /// Selects the MapFileConfiguration that supplies tip shapes and terrain textures for both New
    /// and loading.
    /// </summary>
    public MapKind Kind { get; private set; }

    /// <summary>
    /// Terrain stays null until New or a load succeeds, and Save returns false while it is null.
    /// </summary>
    public MapFile() {
      this.Factions = new Faction[13];
      for (var i = 0; i < 13; ++i) {
        this.Factions[i] = new Faction();
      }
      this.Units = new List<Unit>();
      this.Buildings = new List<Building>();
      this.Resources = new List<Resource>();
      this.Effects = new List<Effect>();
      this.UnselectableObstacles = new List<UnselectableObstacle>();
      this.Kind = MapKind.Hakurei;
    }

    /// <summary>
    /// For size 128 this builds a 128 by 128 terrain, but for 100 it returns false before touching
    /// any field; if Initialize fails, only BGM has already been reset.
    /// </summary>
    public bool New(int size, MapKind kind) {
      if (size % 16 != 0) {
        return false;
      }
      var mapFileConfiguration = MapFileConfiguration.Create(kind);

      this.BGM = 0;

      // The terrain is built in a local first, so a failed Initialize leaves the previous Terrain
      // and Size in place.
      var terrain = GraphicsManager.CreateTerrainObject3D();
      // Layer 0 receives every MapTipShape0 entry, while layer 1 receives only the first
      // MapTipShape1 entry.
      foreach (var t in mapFileConfiguration.MapTipShape0) {
        terrain.AddTipParts(0, t);
      }
      terrain.AddTipParts(1, mapFileConfiguration.MapTipShape1[0]);
      if (!terrain.Initialize(size, size)) {
        return false;
      }
      terrain.Generate(false);
      this.Terrain = terrain;
      this.Size = size;
      this.Kind = kind;

      // The vision buffer is always 256 by 256 bytes of 255 whatever the map size, and SetVision
      // is called only between LockVision and UnlockVision.
      var visions = new byte[256 * 256];
      for (var i = 0; i < visions.Length; i++) {
        visions[i] = 255;
      }
      this.Terrain.LockVision();
      this.Terrain.SetVision(visions);
      this.Terrain.UnlockVision();

      // Entry i of MapTipTop fills top slot i, and each texture is tried as .dds and then .png.
      for (var i = 0; i < Enumerable.Count(mapFileConfiguration.MapTipTop); i++) {
        var color = LoadTextureDDSorPNG(mapFileConfiguration.MapTipTop[i].Color);
        var normal = LoadTextureDDSorPNG(mapFileConfiguration.MapTipTop[i].Normal);
        var specular = LoadTextureDDSorPNG(mapFileConfiguration.MapTipTop[i].Specular);
        this.Terrain.SetTextureToTop(i, color, normal, specular);
      };
      for (var i = 0; i < Enumerable.Count(mapFileConfiguration.MapTipSide); i++) {
        var color = LoadTextureDDSorPNG(mapFileConfiguration.MapTipSide[i].Color);
        var normal = LoadTextureDDSorPNG(mapFileConfiguration.MapTipSide[i].Normal);
        var specular = LoadTextureDDSorPNG(mapFileConfiguration.MapTipSide[i].Specular);
        this.Terrain.SetTextureToSide(i, color, normal, specular);
      };

      // Null when the configuration has no shallow fog.
      this.ShallowFogTexture =
        mapFileConfiguration.ShallowFog != null ? LoadTextureDDSorPNG(
          mapFileConfiguration.ShallowFog.Color) : null;

      // Factions are replaced with new objects instead of being reset, so references held
      // elsewhere to the old instances keep their old values.
      for (var i = 0; i < 13; ++i) {
        this.Factions[i] = new Faction();
      }
      this.Units.Clear();
      this.Buildings.Clear();
      this.Resources.Clear();
      this.Effects.Clear();
      this.UnselectableObstacles.Clear();
      return true;
    }

    /// <summary>
    /// An iterator: nothing is read until the caller enumerates it, the first yield comes after the
    /// object lists and the second after everything else, so the terrain exists only once
    /// enumeration passes the first yield. Each replace pair runs string.Replace on every Kind, one
    /// pair after another in dictionary enumeration order; with A to B applied before B to C, a
    /// kind "A" ends as "C".
    /// </summary>
    public IEnumerable<object> LoadEnumerable(string path,
      Dictionary<string, string> replace = null, bool isExternal = false,
      bool glue = true) {
      byte[] bytes =
        null;
      // External paths are read from disk with File, and all others through FileManager.
      if (isExternal) {
        bytes = File.ReadAllBytes(path);
      } else {
        bytes = FileManager.ReadAllBytes(path);
      }
      var importer = new BufferImporter(bytes, 0);
      // Version gates: header strings and Kind need version 2 or higher, BGM needs 4, factions and
      // unit, building and resource lists need 1, effects need 3 and obstacles need 2.
      var version = importer.ImportAsInt();
      if (version > 1) {
        this.Name = importer.ImportAsString();
        this.Description = importer.ImportAsString();
        this.Mission = importer.ImportAsString();
        this.Key = importer.ImportAsString();
      }
      if (version >= 4) {
        this.BGM = importer.ImportAsInt();
      }
      if (version > 1) {
        // Kind is read before the configuration is created so that tip shapes and textures match
        // the file; version 0 and 1 files keep the current Kind.
        this.Kind = (MapKind)importer.ImportAsInt();
      }
      var configuration = MapFileConfiguration.Create(this.Kind);
      if (version > 0) {
        // Factions are imported into the existing objects in place, not recreated.
        for (var i = 0; i < 13; i++) {
          this.Factions[i].Import(importer);
          if (replace != null) {
            foreach (var r in replace) {
              this.Factions[i].Kind =
                this.Factions[i].Kind.Replace(r.Key,
                  r.Value);
            }
          }
        }
      }
      if (version > 0) {
        this.Units.Clear();
        // CheckCount bounds every count by the file length in bytes, so a negative or oversized
        // count throws InvalidDataException before anything is allocated; a 10-byte file claiming
        // 50 units throws.
        var numOfUnit = CheckCount(importer.ImportAsInt(), bytes.Length);
        for (var j = 0; j < numOfUnit; j++) {
          var unit = new Unit();
          unit.Import(importer);
          if (replace != null) {
            foreach (var r in replace) {
              unit.Kind = unit.Kind.Replace(r.Key, r.Value);
            }
          }
          this.Units.Add(unit);
        }
      }
      if (version > 0) {
        this.Buildings.Clear();
        var numOfBuilding = CheckCount(importer.ImportAsInt(), bytes.Length);
        for (var j = 0; j < numOfBuilding; j++) {
          var building = new Building();
          building.Import(importer);
          if (replace != null) {
            foreach (var r in replace) {
              building.Kind = building.Kind.Replace(r.Key, r.Value);
            }
          }
          this.Buildings.Add(building);
        }
      }
      if (version > 0) {
        this.Resources.Clear();
        var numOfResource = CheckCount(importer.ImportAsInt(), bytes.Length);
        for (var j = 0; j < numOfResource; j++) {
          var resource = new Resource();
          resource.Import(importer);
          if (replace != null) {
            foreach (var r in replace) {
              resource.Kind = resource.Kind.Replace(r.Key, r.Value);
            }
          }
          this.Resources.Add(resource);
        }
      }
      if (version >= 3) {
        this.Effects.Clear();
        var numOfEffect = CheckCount(importer.ImportAsInt(), bytes.Length);
        for (var i = 0; i < numOfEffect; i++) {
          var effect = new Effect();
          effect.Import(importer);
          if (replace != null) {
            foreach (var r in replace) {
              effect.Kind = effect.Kind.Replace(r.Key, r.Value);
            }
          }
          this.Effects.Add(effect);
        }
      }
      if (version > 1) {
        this.UnselectableObstacles.Clear();
        var numOfObstacle = CheckCount(importer.ImportAsInt(), bytes.Length);
        for (var j = 0; j < numOfObstacle; j++) {
          var obstacle = new UnselectableObstacle();
          // Obstacles receive the version because their layout grew at version 3.
          obstacle.Import(importer, version);
          if (replace != null) {
            foreach (var r in replace) {
              obstacle.Kind = obstacle.Kind.Replace(r.Key, r.Value);
            }
          }
          this.UnselectableObstacles.Add(obstacle);
        }
      }
      // First pause: the header, factions and object lists are loaded, while the terrain is still
      // the old one or null.
      yield return null;
      // Two strings are read and discarded; Save writes two empty strings here to keep this
      // layout.
      importer.ImportAsString();
      importer.ImportAsString();
      // Size comes from the file and is not checked against the multiple-of-16 rule used by New.
      this.Size = importer.ImportAsInt();
      var terrainData =
        importer.ImportAsBuffer();
      this.Terrain =
        GraphicsManager.CreateTerrainObject3D();
      foreach (var t in configuration.MapTipShape0) {
        this.Terrain.AddTipParts(0, t);
      }
      // The tip parts must be added before Load, in the same order New uses.
      this.Terrain.AddTipParts(1, configuration.MapTipShape1[0]);
      this.Terrain.Load(
        terrainData
        );
      // Koumakan maps always generate without glue, whatever the caller passed.
      if (this.Kind == MapKind.Koumakan) {
        glue = false;
      }
      this.Terrain.Generate(glue);
      var visions = new byte[256 * 256];
      for (var i = 0; i < visions.Length; i++) {
        visions[i] = 255;
      }
      this.Terrain.LockVision();
      this.Terrain.SetVision(visions);
      this.Terrain.UnlockVision();
      for (var i = 0; i < Enumerable.Count(configuration.MapTipTop); i++) {
        var color = LoadTextureDDSorPNG(configuration.MapTipTop[i].Color);
        var normal = LoadTextureDDSorPNG(configuration.MapTipTop[i].Normal);
        var specular = LoadTextureDDSorPNG(configuration.MapTipTop[i].Specular);
        this.Terrain.SetTextureToTop(i, color, normal, specular);
      };
      for (var i = 0; i < Enumerable.Count(configuration.MapTipSide); i++) {
        var color = LoadTextureDDSorPNG(configuration.MapTipSide[i].Color);
        var normal = LoadTextureDDSorPNG(configuration.MapTipSide[i].Normal);
        var specular =
          LoadTextureDDSorPNG(configuration.MapTipSide[i].Specular);
        this.Terrain.SetTextureToSide(i, color, normal, specular);
      };

      // The special texture set uses one fixed color and normal pair for every map kind, with no
      // specular.
      var color1 = LoadTextureDDSorPNG("LotusCraft/3D/Map/Flower/material1_color");
      var normal1 = LoadTextureDDSorPNG("LotusCraft/3D/Map/Flower/material1_normal");
      this.Terrain.SetTextureToSpecial(
        color1,
        normal1,
        null);

      this.ShallowFogTexture =
        configuration.ShallowFog != null
          ? LoadTextureDDSorPNG(
              configuration.ShallowFog.Color)
          : null;

      // The shallow fog section exists only from version 2; older files keep the fog settings
      // already held.
      if (version > 1) {
        this.ShallowFog.Enabled = importer.ImportAsBool();
        this.ShallowFog.Height = importer.ImportAsFloat();
        this.ShallowFog.Density = importer.ImportAsFloat();
        var fogCount = CheckCount(importer.ImportAsInt(), bytes.Length);
        this.ShallowFog.Positions =
          new Tuple<int, int>[fogCount];
        for (var i = 0; i < fogCount; i++) {
          var blockX = importer.ImportAsInt();
          var blockY = importer.ImportAsInt();
          this.ShallowFog.Positions[i] = new Tuple<int, int>(blockX, blockY);
        }
      }
      if (version > 1) {
        this.Environment.Import(importer);
      }
      // Three area sections follow in this order: building restriction pairs, keepout pairs, then
      // named areas; each pair is two ints read in order.
      if (version > 1) {
        var restrictionCount = CheckCount(importer.ImportAsInt(), bytes.Length);
        this.BuildingRestrictionArea = new Tuple<int, int>[restrictionCount];
        for (var j = 0; j < restrictionCount; j++) {
          // Within the constructor call the two ImportAsInt calls run left to right, giving Item1
          // and then Item2.
          this.BuildingRestrictionArea[j] = new Tuple<int, int>(importer.ImportAsInt(), importer.ImportAsInt());
        }
        var keepoutCount = CheckCount(importer.ImportAsInt(), bytes.Length);
        this.KeepoutArea = new Tuple<int, int>[keepoutCount];
        for (var j = 0; j < keepoutCount; j++) {
          this.KeepoutArea[j] = new Tuple<int, int>(importer.ImportAsInt(), importer.ImportAsInt());
        }
        var areaCount = CheckCount(importer.ImportAsInt(), bytes.Length);
        this.Areas = new Area[areaCount];
        for (var j = 0; j < areaCount; j++) {
          var name = importer.ImportAsString();
          var value = importer.ImportAsString();
          var areaType = importer.ImportAsInt();
          // Type 0 is a rectangle followed by four ints: start X, start Y, end X, end Y.
          if (areaType == 0) {
            var areaRectangle = new AreaRectangle();
            areaRectangle.Name = name;
            areaRectangle.Value = value;
            areaRectangle.Start.X = importer.ImportAsInt();
            areaRectangle.Start.Y = importer.ImportAsInt();
            areaRectangle.End.X = importer.ImportAsInt();
            areaRectangle.End.Y = importer.ImportAsInt();
            this.Areas[j] = areaRectangle;
          }
        }
      }
      // Second pause: every section has been read and the terrain is built and textured.
      yield return null;
    }

    /// <summary>
    /// Only non-external paths are checked first, and a missing external path surfaces as the
    /// exception from File.ReadAllBytes; draining the iterator runs both stages without
    /// replacements.
    /// </summary>
    public bool Load(string path, bool isExternal = false, bool glue = true) {
      if (!isExternal && !FileManager.Exists(path)) {
        return false;
      }
      {
        var e = this.LoadEnumerable(path, null, isExternal, glue);
        foreach (var obj in e) {
        }
      }
      return true;
    }

    /// <summary>
    /// Returns false without writing when no terrain exists; otherwise it always writes the version
    /// 4 layout, section by section, in the order LoadEnumerable reads.
    /// </summary>
    public bool Save(string path) {
      if (this.Terrain == null) {
        return false;
      }
      var exporter = new BufferExporter();
      exporter.Export(4);
      exporter.Export(this.Name);
      exporter.Export(this.Description);
      exporter.Export(this.Mission);
      exporter.Export(this.Key);
      exporter.Export(this.BGM);
      exporter.Export((int)this.Kind);
      for (var i = 0; i < 13; i++) {
        this.Factions[i].Export(exporter);
      }
      exporter.Export(this.Units.Count);
      for (var i = 0; i < this.Units.Count; i++) {
        this.Units[i].Export(exporter);
      }
      exporter.Export(this.Buildings.Count);
      for (var i = 0; i < this.Buildings.Count; i++) {
        this.Buildings[i].Export(exporter);
      }
      exporter.Export(this.Resources.Count);
      for (var i = 0; i < this.Resources.Count; i++) {
        this.Resources[i].Export(exporter);
      }
      exporter.Export(this.Effects.Count);
      for (var i = 0; i < this.Effects.Count; i++) {
        this.Effects[i].Export(exporter);
      }
      exporter.Export(this.UnselectableObstacles.Count());
      for (var i = 0; i < this.UnselectableObstacles.Count; i++) {
        this.UnselectableObstacles[i].Export(exporter);
      }
      // Two empty strings fill the slots the loader reads and discards.
      exporter.Export("");
      exporter.Export("");
      exporter.Export(this.Size);
      // The terrain's own serialized data is stored as one buffer, which Terrain.Load takes back
      // on reading.
      exporter.Export(this.Terrain.Save());
      exporter.Export(this.ShallowFog.Enabled);
      exporter.Export(this.ShallowFog.Height);
      exporter.Export(this.ShallowFog.Density);
      // Count of pairs first, then each pair as Item1 followed by Item2, mirroring the loader.
      exporter.Export(this.ShallowFog.Positions.Count());
      foreach (var p in this.ShallowFog.Positions) {
        exporter.Export(p.Item1);
        exporter.Export(p.Item2);
      }

      this.Environment.Export(exporter);

      exporter.Export(BuildingRestrictionArea.Count());
      foreach (var areaItem in BuildingRestrictionArea) {
        exporter.Export(areaItem.Item1);
        exporter.Export(areaItem.Item2);
      }

      exporter.Export(KeepoutArea.Count());
      foreach (var areaItem in KeepoutArea) {
        exporter.Export(areaItem.Item1);
        exporter.Export(areaItem.Item2);
      }

      exporter.Export(Areas.Count());
      foreach (var area in Areas) {
        exporter.Export(area.Name);
        exporter.Export(area.Value);
        // Rectangles are tagged with type 0, followed by the same four corner ints the loader
        // expects.
        if (area is AreaRectangle) {
          var rect = area as AreaRectangle;
          exporter.Export(0);
          exporter.Export(rect.Start.X);
          exporter.Export(rect.Start.Y);
          exporter.Export(rect.End.X);
          exporter.Export(rect.End.Y);
        }
      }

      // Writes through File to the given path, not through FileManager.
      File.WriteAllBytes(path, exporter.GetBuffer());
      return true;
    }

    /// <summary>
    /// Accepts 0 up to limit inclusive; with limit 1000, a count of 1000 passes and 1001 or -1
    /// throws.
    /// </summary>
    private static int CheckCount(int count, int limit) {
      if (count < 0 || count > limit) {
        throw new InvalidDataException("Invalid element count in map file.");
      }
      return count;
    }

    /// <summary>
    /// The .png path is tried only when the .dds call returns null, and whatever the second call
    /// returns is passed back.
    /// </summary>
    public static Texture LoadTextureDDSorPNG(string path) {
      var texture = GraphicsManager.CreateTexture(path + ".dds")
                    ?? GraphicsManager.CreateTexture(path + ".png");
      return texture;
    }

    #region PropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged with the given name when handlers are attached and does nothing
    /// otherwise.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName) {
      if (PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion PropertyChanged

    /// <summary>
    /// Four fields in a fixed order; Team defaults to -1 on fresh factions.
    /// </summary>
    public class Faction {
      public bool IsEnabled;
      public bool IsControlable;
      public string Kind = string.Empty;
      public int Team = -1;
      internal void Export(BufferExporter exporter) {
        exporter.Export(this.IsEnabled);
        exporter.Export(this.IsControlable);
        exporter.Export(this.Kind);
        exporter.Export(this.Team);
      }
      internal void Import(BufferImporter importer) {
        this.IsEnabled = importer.ImportAsBool();
        this.IsControlable = importer.ImportAsBool();
        this.Kind = importer.ImportAsString();
        this.Team = importer.ImportAsInt();
      }
    }
    /// <summary>
    /// Position is stored as two floats, unlike buildings and resources, which use ints.
    /// </summary>
    public class Unit {
      public string Kind = string.Empty;
      public Vector2D Position;
      public int Player = -1;
      internal void Export(BufferExporter exporter) {
        exporter.Export(this.Kind);
        exporter.Export(this.Position.X);
        exporter.Export(this.Position.Y);
        exporter.Export(this.Player);
      }
      internal void Import(BufferImporter importer) {
        this.Kind = importer.ImportAsString();
        this.Position.X = importer.ImportAsFloat();
        this.Position.Y = importer.ImportAsFloat();
        this.Player = importer.ImportAsInt();
      }
    }

    /// <summary>
    /// Position uses int grid coordinates, written and read as two ints.
    /// </summary>
    public class Building {
      public string Kind = string.Empty;
      public Point2D Position;
      public int Player = -1;
      internal void Export(BufferExporter exporter) {
        exporter.Export(this.Kind);
        exporter.Export(this.Position.X);
        exporter.Export(this.Position.Y);
        exporter.Export(this.Player);
      }
      internal void Import(BufferImporter importer) {
        this.Kind = importer.ImportAsString();
        this.Position.X = importer.ImportAsInt();
        this.Position.Y = importer.ImportAsInt();
        this.Player = importer.ImportAsInt();
      }
    }

    /// <summary>
    /// Same as a building but without a player, so only kind and two int coordinates are stored.
    /// </summary>
    public class Resource {
      public string Kind = string.Empty;
      public Point2D Position;
      internal void Export(BufferExporter exporter) {
        exporter.Export(this.Kind);
        exporter.Export(this.Position.X);
        exporter.Export(this.Position.Y);
      }
      internal void Import(BufferImporter importer) {
        this.Kind = importer.ImportAsString();
        this.Position.X = importer.ImportAsInt();
        this.Position.Y = importer.ImportAsInt();
      }
    }

    /// <summary>
    /// Ten fields in order: kind, two position floats, height offset, then three rotation and three
    /// scale floats.
    /// </summary>
    public class Effect {
      public string Kind = string.Empty;
      public Vector2D Position;
      public float HeightOffset;
      public Vector3D Rotation;
      public Vector3D Scale;
      internal void Export(BufferExporter exporter) {
        exporter.Export(this.Kind);
        exporter.Export(this.Position.X);
        exporter.Export(this.Position.Y);
        exporter.Export(this.HeightOffset);
        exporter.Export(this.Rotation.X);
        exporter.Export(this.Rotation.Y);
        exporter.Export(this.Rotation.Z);
        exporter.Export(this.Scale.X);
        exporter.Export(this.Scale.Y);
        exporter.Export(this.Scale.Z);
      }
      internal void Import(BufferImporter importer) {
        this.Kind = importer.ImportAsString();
        this.Position.X = importer.ImportAsFloat();
        this.Position.Y = importer.ImportAsFloat();
        this.HeightOffset = importer.ImportAsFloat();
        this.Rotation.X = importer.ImportAsFloat();
        this.Rotation.Y = importer.ImportAsFloat();
        this.Rotation.Z = importer.ImportAsFloat();
        this.Scale.X = importer.ImportAsFloat();
        this.Scale.Y = importer.ImportAsFloat();
        this.Scale.Z = importer.ImportAsFloat();
      }
    }

    /// <summary>
    /// Same ten-field layout as an effect when saved.
    /// </summary>
    public class UnselectableObstacle {
      public string Kind = string.Empty;
      public Vector2D Position;
      public float HeightOffset;
      public Vector3D Rotation;
      public Vector3D Scale;
      internal void Export(BufferExporter exporter) {
        exporter.Export(this.Kind);
        exporter.Export(this.Position.X);
        exporter.Export(this.Position.Y);
        exporter.Export(this.HeightOffset);
        exporter.Export(this.Rotation.X);
        exporter.Export(this.Rotation.Y);
        exporter.Export(this.Rotation.Z);
        exporter.Export(this.Scale.X);
        exporter.Export(this.Scale.Y);
        exporter.Export(this.Scale.Z);
      }
      /// <summary>
      /// Files older than version 3 hold only kind and position; scale is then set to 1 on each
      /// axis, while rotation and height offset stay zero.
      /// </summary>
      internal void Import(BufferImporter importer, int version) {
        this.Kind = importer.ImportAsString();
        this.Position.X = importer.ImportAsFloat();
        this.Position.Y = importer.ImportAsFloat();
        if (version >= 3) {
          this.HeightOffset = importer.ImportAsFloat();
          this.Rotation.X = importer.ImportAsFloat();
          this.Rotation.Y = importer.ImportAsFloat();
          this.Rotation.Z = importer.ImportAsFloat();
          this.Scale.X = importer.ImportAsFloat();
          this.Scale.Y = importer.ImportAsFloat();
          this.Scale.Z = importer.ImportAsFloat();
        } else {
          this.Scale.X = 1.0f;
          this.Scale.Y = 1.0f;
          this.Scale.Z = 1.0f;
        }
      }
    }

    /// <summary>
    /// Density starts at 0.04 on fresh maps; positions are int pairs saved after a count.
    /// </summary>
    public class ShallowFogParameter {
      public bool Enabled;
      public float Height;
      public float Density = 0.04f;
      public Tuple<int, int>[] Positions = new Tuple<int, int>[0];
    }
  }
}
