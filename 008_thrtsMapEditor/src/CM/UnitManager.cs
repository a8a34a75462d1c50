/*
 * Holds the placed units. Each Unit records its player and parameter, takes its height from the
 * terrain when constructed, fetches its animation textures, and creates a circular collision
 * object in the scene's collision map that points back to it. UnitManager adds, removes and draws
 * units. RemoveDisableUnits drops every unit whose player's faction no longer lists its parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace thrtsMapEditor.CM
{
  internal class Unit
  {
    // --------------------------------------------------

    public int Player
    {
      get;
      private set;
    }

    public UnitParameter Parameter
    {
      get;
      private set;
    }

    private Vector3D position;
    /// <summary>
    /// 位置
    /// </summary>
    public Vector3D Position
    {
      get { return this.position; }
    }

    // --------------------------------------------------

    private Core core;

    private Texture texture, textureFrame;
    private Collision.CollisionObject collision;

    // --------------------------------------------------

    public Unit(Core core, UnitParameter parameter, int player, Vector2D position)
    {
      this.core = core;
      this.Parameter = parameter;
      this.Player = player;

      this.position.X = position.X;
      this.position.Y = position.Y;
      float h = 0;
      // h starts at 0 and receives the terrain height under the given x and y, so the unit sits on
      // the ground.
      core.CoreScene.GetHeight(position, out h);
      this.position.Z = h;

      // テクスチャをロード
      core.ResourceContainer.LoadFactionTexture(parameter.Parameter.Animation.Path);
      core.ResourceContainer.LoadFactionTexture(parameter.Parameter.AnimationFrame.Path);
      this.texture = core.ResourceContainer.GetFactionTexture(parameter.Parameter.Animation.Path);
      this.textureFrame = core.ResourceContainer.GetFactionTexture(parameter.Parameter.AnimationFrame.Path);

      // 何だが無いと拙いことがあるらしいので作成
      this.collision = new Collision.CollisionObjectCircle(core.CoreScene.CollisionMap,
        parameter.Parameter.Radius, 0x0001, 0x0001);
      collision.PositionX = position.X;
      collision.PositionY = position.Y;
      collision.MyTeam = Collision.Team.TeamAll;
      collision.TeamMask = Collision.Team.TeamAll;
      // UserData links the collision object back to this unit.
      collision.UserData = this;
      collision.IsHit = true;
    }

    // --------------------------------------------------

    public void Destroy()
    {
      // Only the collision object is released; the textures stay with core.ResourceContainer.
      if (collision != null)
      {
        collision.Dispose();
      }
    }

    public void Draw()
    {
      // DrawUnit takes the position by ref, so a copy of it is passed.
      // The colour is always white and the player number is passed through.
      var pos = new umw.Vector3D(this.position.X, this.position.Y, this.position.Z);
      var col = Color.White;
      this.core.CoreScene.DrawUnit(
        ref pos,
        this.Parameter.Parameter.Animation, texture, this.Parameter.Parameter.AnimationFrame, textureFrame,
        0, ref col,
        0,
        this.Player);
    }

    /// <summary>
    /// Player numbers 0 to 12 select Faction0 to Faction12. Any other number, or a player without a
    /// faction, makes the unit disabled. Otherwise the result is whether that faction's Units
    /// contains this unit's parameter.
    /// </summary>
    public bool IsEnable()
    {
      FactionParameter faction = null;
      if (this.Player == 0)
      {
        faction = this.core.Faction.Faction0.Faction;
      }
      else if (this.Player == 1)
      {
        faction = this.core.Faction.Faction1.Faction;
      }
      else if (this.Player == 2)
      {
        faction = this.core.Faction.Faction2.Faction;
      }
      else if (this.Player == 3)
      {
        faction = this.core.Faction.Faction3.Faction;
      }
      else if (this.Player == 4)
      {
        faction = this.core.Faction.Faction4.Faction;
      }
      else if (this.Player == 5)
      {
        faction = this.core.Faction.Faction5.Faction;
      }
      else if (this.Player == 6)
      {
        faction = this.core.Faction.Faction6.Faction;
      }
      else if (this.Player == 7)
      {
        faction = this.core.Faction.Faction7.Faction;
      }
      else if (this.Player == 8)
      {
        faction = this.core.Faction.Faction8.Faction;
      }
      else if (this.Player == 9)
      {
        faction = this.core.Faction.Faction9.Faction;
      }
      else if (this.Player == 10)
      {
        faction = this.core.Faction.Faction10.Faction;
      }
      else if (this.Player == 11)
      {
        faction = this.core.Faction.Faction11.Faction;
      }
      else if (this.Player == 12)
      {
        faction = this.core.Faction.Faction12.Faction;
      }

      if (faction == null)
      {
        return false;
      }

      return faction.Units.Contains(this.Parameter);
    }
  }

  internal class UnitManager
  {
    // --------------------------------------------------

    private List<Unit> units = new List<Unit>();

    public ICollection<Unit> Units
    {
      get { return this.units; }
    }

    // --------------------------------------------------

    private Core core;

    // --------------------------------------------------

    public UnitManager(Core core)
    {
      this.core = core;
    }

    // --------------------------------------------------

    public Unit Add(UnitParameter parameter, int player, Vector2D position)
    {
      // The new unit builds its collision object and fetches its textures before it is stored, and
      // the caller receives the same instance.
      var unit = new Unit(this.core, parameter, player, position);

      this.units.Add(unit);

      return unit;
    }

    public void Remove(Unit unit)
    {
      units.Remove(unit);
      unit.Destroy();
    }

    public void RemoveAll()
    {
      // Every unit is destroyed first, and then Clear empties the list in one step.
      foreach (var unit in units)
      {
        unit.Destroy();
      }
      units.Clear();
    }

    public void RemoveDisableUnits()
    {
      // Units are collected first and removed afterwards, because Remove changes the list that the
      // foreach is walking.
      var removeUnits = new List<Unit>();
      foreach (var unit in this.units)
      {
        if (!unit.IsEnable())
        {
          removeUnits.Add(unit);
        }
      }
      foreach (var item in removeUnits)
      {
        this.Remove(item);
      }
    }

    public void Destroy()
    {
      this.RemoveAll();
    }

    public void Draw()
    {
      foreach (var unit in this.units)
      {
        unit.Draw();
      }
    }
  }
}
