/*
 * Declares the mutable per-game state of one faction: its identity and team, supply, population
 * and indexed resources, the unit, building and bullet parameters it can use, and checks on
 * technologies, units and buildings. Callers reach the surrounding world through World, edit
 * button parameters and visibility per kind by name, and change the faction's outcome through Win
 * or Lose.
 */
using System.Collections.Generic;

namespace thrts
{
	/// <summary>
	/// ゲーム中に変動するユーザ情報
	/// </summary>
	public interface IFaction
	{
		IWorld World { get; }
		int Index { get; }
		Color Color { get; }
		string Name { get; }
		/// <summary>
		/// Unlike the other identity members above it, PlayerName has a setter, so callers may
		/// rename the player during a game.
		/// </summary>
		string PlayerName { get; set; }
		FactionState State { get; }
		int Team { get; }
		/// <summary>
		/// 陣営単位で値を保存できます
		/// </summary>
		Dictionary<string, object> UserValues { get; }

		bool IsNeutral { get; set; }
		bool DoesNotLose { get; set; }

		/// <summary>
		/// 使用可能なユニット、建築物、自機
		/// </summary>
		FactionParameter Parameter { get; }

		/// <summary>
		/// 使用可能なボム
		/// </summary>
		IBomb[] Bombs { get; } //使用可能なボムの配列.これを配置できるかどうかはボム自身が調べることになる.

		/// <summary>
		/// 物資
		/// </summary>
		int Supply { get; }

		/// <summary>
		/// 人口
		/// </summary>
		int Population { get; }

		/// <summary>
		/// 農民
		/// </summary>
		IEnumerable<IUnit> NeetFarmer { get; }
		/// <summary>
		/// 兵士
		/// </summary>
		IEnumerable<IUnit> NeetSoldire { get; }


        /// <summary>
        /// クエストなどのイベント用
        /// </summary>
        bool IsCreatedUnitOnceForGame(string parameterName);

        /// <summary>
        /// Resources are addressed by an integer index, and SetResource, IncResource and
        /// DecResource take the same index that GetResource reads.
        /// </summary>
        int GetResource(int index);

        void SetResource(int index, int value);
        void IncResource(int index, int value);
        void DecResource(int index, int value);
        UnitParameter GetUnitParameter(string name);
        void ChangeUnitButtonParameter(string name, ButtonParameterHolder<IUnit> target, ButtonParameterHolder<IUnit> newButtonParameter);
        bool GetUnitButtonVisible(string name, ButtonParameterHolder<IUnit> target);
        void SetUnitButtonVisible(string name, ButtonParameterHolder<IUnit> target, bool visible);
        int GetUnitKindID(string name);
        bool ContainsUnitgKind(string name);
        BuildingParameter GetBuildingParameter(string name);
        void ChangeBuildingButtonParameter(string name, ButtonParameterHolder<IBuilding> target, ButtonParameterHolder<IBuilding> newButtonParameter);
        bool GetBuildingButtonVisible(string name, ButtonParameterHolder<IBuilding> target);
        void SetBuildingButtonVisible(string name, ButtonParameterHolder<IBuilding> target, bool visible);
        int GetBuildingKindID(string name);
        bool ContainsBuildingKind(string name);
        BulletParameter GetBulletParameter(string name);
        IRunableButton<IUnit> GetUnitSpellButtonParameter(string unitParameterName, SpellButtonKey spellButtonKey);
        IRunableButton<IBuilding> GetBuildingSpellButtonParameter(string buildingParameterName, SpellButtonKey spellButtonKey);
        bool ContainsBulletKind(string name);
        string AddpendTechnology(ITargetObject obj, TechnologyParameter<ITargetObject> param);
        /// <summary>
        /// requires is a string array, the second overload adds a holder object, and isTeched
        /// defaults to true in both.
        /// </summary>
        bool IsSatisfyTechnologies(string[] requires, bool isTeched = true);
        bool IsSatisfyTechnologies(ITargetObject holder, string[] requires, bool isTeched = true);
        /// <summary>
        /// createdOnly defaults to true, while IsSatisfyBuildings below has no such flag.
        /// </summary>
        bool IsSatisfyUnits(string[] requires, bool createdOnly = true);
        bool IsSatisfyBuildings(string[] requires);
        IEnumerable<ISpell> GetSpellWithName(string className);
        /// <summary>
        /// inc defaults to 1, as in ISpell.LvUp, whose comment allows a negative value to lower the
        /// level.
        /// </summary>
        bool LvUpSpellWithName(string name, int inc = 1);
        void GetSite(float range, float x, float y, int time);
        void Win();
        void Lose();
        void ReloadParameters();
        void MoveScreenPosition(Vector2D position);
    }
}
