using System;
using System.Collections.Generic;

namespace thrts
{
	public interface IUnitManager
	{
		#region### IEnumerable<IUnit> GetUnits(Func<IUnit,bool>) ###
		/// <para>フィールド上のすべてのユニットのうち、</para>
		/// <para>引数predicateに"合致"する IUnit の列挙を返す。</para>
		/// <para>ゲーム内のすべてのユニットを順に調べ、</para>
		/// <para>引数predicateにそのユニットを渡した結果が true</para>
		/// <para>になる場合、ユニットが"合致"すると判定する。</para>
		/// <returns>IUnit型の列挙</returns>
		IEnumerable<IUnit> GetUnits(Func<IUnit,bool> predicate);
		#endregion#####################

		bool DontUseInitCost(IFaction faction, string parameterName);

		IUnit Create(UnitParameter parameter, float posX, float posY, IFaction belongto);

		/// <summary>
		/// パラメータの名前からユニットを生成します。
		/// </summary>
		/// <param name="parameter">パラメータの名前</param>
		/// <param name="camp">陣営</param>
		/// <param name="posX">座標X</param>
		IUnit Create(string parameter,IFaction camp, float posX, float posY,IFaction belongto);

		/// <summary>
		/// 引数で与えたユニットの各々を引数で与えたターゲットに対して行動させる。
		/// 命令によって、ユニットは分散する可能性がある。
		/// </summary>
		/// <param name="units">ユニットの列挙体</param>
		/// <param name="target">ターゲット</param>
		/// <param name="isAppend">直前の命令をキャンセルしてこの命令を出す（false）か</param>
		void SelectTarget(IEnumerable<IUnit> units, Vector2D target, bool isAppend);
		/// <summary>
		/// 引数で与えたユニットの各々を引数で与えたターゲットに対して行動させる。
		/// 命令によって、ユニットは分散する可能性がある。
		/// </summary>
		/// <param name="units">ユニットの列挙体</param>
		/// <param name="target">ターゲット</param>
		/// <param name="isAppend">直前の命令をキャンセルしてこの命令を出す（false）か</param>
		void SelectTarget(IEnumerable<IUnit> units, IUnit target, bool isAppend);
		/// <summary>
		/// 引数で与えたユニットの各々を引数で与えたターゲットに対して行動させる。
		/// 命令によって、ユニットは分散する可能性がある。
		/// </summary>
		/// <param name="units">ユニットの列挙体</param>
		/// <param name="target">ターゲット</param>
		/// <param name="isAppend">直前の命令をキャンセルしてこの命令を出す（false）か</param>
		void SelectTarget(IEnumerable<IUnit> units, IBuilding target, bool isAppend);
		/// <summary>
		/// 引数で与えたユニットの各々を引数で与えたターゲットに対して行動させる。
		/// 命令によって、ユニットは分散する可能性がある。
		/// </summary>
		/// <param name="units">ユニットの列挙体</param>
		/// <param name="target">ターゲット</param>
		/// <param name="isAppend">直前の命令をキャンセルしてこの命令を出す（false）か</param>
		void SelectTarget(IEnumerable<IUnit> units, IResource target, bool isAppend);
		void AttackMove(IEnumerable<int> uniqueID, ITargetObject target, bool isAppend);
		void AttackMove(IEnumerable<int> uniqueID, Vector2D pos, bool isAppend);
		void Patrol(IEnumerable<int> uniqueID, ITargetObject target, bool isAppend);
		void Patrol(IEnumerable<int> uniqueID, Vector2D pos, bool isAppend);
	}
}
