/*
 * Declares the world as the shared hub that a faction or resource reaches through its World
 * property. It exposes the current time, the unit, building, resource, sound, effect and story
 * managers, the faction list, and spatial queries over objects and bullets. It also supplies
 * random numbers, map and ground lookups, debug drawing, BGM changes, and helpers that place a new
 * unit near a building or a point.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace thrts
{
	public interface IWorld
	{
		int CurrentTime { get; }
		IUnitManager UnitManager { get; }
		IBuildingManager BuildingManager { get; }
		IResourceManager ResourceManager { get; }
		ISoundManager SoundManager { get; }
		IEffectManager EffectManager { get; }
		IStoryUI StoryUI { get; }
        IStoryUtilities StoryUtilities { get; }
		/// <summary>
		/// Factions is a ReadOnlyCollection, so callers cannot add or remove factions through it.
		/// </summary>
		ReadOnlyCollection<IFaction> Factions { get; }

		void ForceToUpdateVision();
		bool IsInPreparatoryPeriod();
		IEnumerable<IBullet> GetBulletsFromCircle(Circle2D mapCircle);

		ITargetObject GetObjectOnPosition(float absScreenPosX, float absScreenPosY);
		/// <summary>
		/// The eight-float overload takes a sky rectangle and a ground rectangle separately,
		/// matching the RectF overload below.
		/// </summary>
		IEnumerable<ITargetObject> GetObjectFromRectangle(
			float skyMapX, float skyMapY, float skyMapWidth, float skyMapHeight,
			float groundMapX, float groundMapY, float groundMapWidth, float groundMapHeight);
		IEnumerable<ITargetObject> GetObjectFromRectangle(RectF skyMapRectangle,RectF groundMapRectangle);
		IEnumerable<ITargetObject> GetObjectFromUserRectangle(RectI rectangle);
		IEnumerable<ITargetObject> GetObjectFromCircle(Circle2D mapCircle);
		/// <summary>
		/// The ground and sky flags choose which layers the line and rectangle queries search, as
		/// IUnit.GetAttackableSpace reports them as separate ground and sky flags.
		/// </summary>
		IEnumerable<ITargetObject> GetObjectOnLine(Vector2D start, Vector2D end, bool ground, bool sky);
		IEnumerable<ITargetObject> GetObjectOnRectangle(float centerX, float centerY, float width, float height, float angle, bool ground, bool sky);

		bool IsSameTeam(IFaction camp1, IFaction camp2);
		bool IsMaxDamage(IUnit dist, IUnit u);
		void WriteLine(int ind, string format, params object[] arg);

		#region### rand ###
		int NextRand();
		int NextRand(int max);
		int NextRand(int min, int max);
		double NextRandDouble();
		#endregion#########
		/// <summary>
		/// Maps a 2D field position to a 3D point, whereas IMap.GetHeightOnPoint returns only a
		/// height.
		/// </summary>
		Vector3D GetGroundAtPos(Vector2D position);
		Area[] AllPurposeArea { get; }
		IMap Map { get; }

		void DrawDebugCircle(Circle2D circle,float height,Color color);
        void DrawDebugRectangle(Vector3D pos, float width, float height, float angle, Color color);

		#region### sound ###
		void ChangeBGM(BGMList bgm);
		#endregion#########

		/// <summary>
		/// 建築物を中心に配置する。
		/// </summary>
		/// <param name="faction">陣営</param>
		/// <param name="parameter">Unit</param>
		/// <param name="building">建物</param>
		/// <param name="belongTo">付属先</param>
		/// <param name="target">marker</param>
		/// <returns>新たなユニット</returns>
		IUnit PutUnitAroundBuilding(IFaction faction,
			string parameter, IBuilding building,
			IFaction belongTo=null, Vector2D? target = null);

		/// <summary>
		/// 指定した座標を中心に生産する。
		/// </summary>
		/// <param name="faction">陣営</param>
		/// <param name="parameter">Unit</param>
		/// <param name="pos">座標</param>
		/// <param name="belongTo">付属先</param>
		/// <returns>新たなユニット</returns>
		IUnit PutUnitAroundPoint(IFaction faction,string parameter,
			Vector2D pos, IFaction belongTo=null);
		/// <summary>
		/// 指定した座標を中心に生産する。
		/// </summary>
		/// <param name="faction">陣営</param>
		/// <param name="parameter">Unit</param>
		/// <param name="pos">座標</param>
		/// <param name="belongTo">付属先</param>
		/// <returns>新たなユニット</returns>
		IUnit PutUnitAroundPoint(IFaction faction,
			UnitParameter parameter, Vector2D pos, IFaction belongTo=null);
	}
}
