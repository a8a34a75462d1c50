/*
 * Declares a button as a set of delegate slots. Kind decides what style of action the button has,
 * and each event delegate receives the holder object plus a trailing bool flag. CanExecute and
 * CanBombExecute are separate checks that return ExecutableInfo for a faction, describing whether
 * pressing the button may run.
 */
using System;

namespace thrts {
	/// <summary>
	/// ButtonHolder is contravariant (in), so a button typed for a base holder such as
	/// ITargetObject can be used where a button for IUnit or IBuilding is expected, because both of
	/// those derive from ITargetObject.
	/// </summary>
	public interface IRunableButton<in ButtonHolder> {
		/// <summary>
		/// このボタンの行動がどういうものかを決定する。
		/// </summary>
		ButtonKind Kind { get; }

		/// <summary>
		/// 普通にボタンが押された際のイベントを格納している。左クリック判定。
		///</summary>
		Action<ButtonHolder,bool> NormalButtonEvent { get; }

		/// <summary>
		/// ボムボタンの左クリックのやつ
		/// </summary>
		Action<IBomb, BombButtonArguments,bool> BombButtonEvent { get; }

		/// <summary>
		/// ユニット生産指示を出すイベントを格納している。
		/// </summary>
		Action<ButtonHolder,bool> CreateUnitEvent { get; }

		/// <summary>
		/// 建築指示を出すイベントを格納している。
		/// </summary>
		Func<ButtonHolder,bool, string> CreateBuildingEvent { get; }

		/// <summary>
		/// 建築ボタンを押した際のイベントを格納している。
		/// </summary>
		Action<ButtonHolder, bool> EndBuilding { get; }

		/// <summary>
		/// ターゲット指定スペル等、ターゲット指定型のボタンが押された際のイベントを格納している。
		/// </summary>
		Action<ButtonHolder, System.Collections.Generic.IEnumerable<IUnit>, System.Collections.Generic.IEnumerable<IBuilding>,bool> SelectUnitBuildingButtonEvent { get; }

		/// <summary>
		/// 着弾地点指定スペル等、着弾地点指定型のボタンが押された際のイベントを格納している。
		/// </summary>
		Action<ButtonHolder, Vector2D,bool> SelectPlaceButtonEvent { get; }

		/// <summary>
		/// ターゲットまたは着弾地点を指定する型のボタンが押された際のイベントを格納している。
		/// </summary>
		Action<ButtonHolder, System.Collections.Generic.IEnumerable<IUnit>, System.Collections.Generic.IEnumerable<IBuilding>, System.Collections.Generic.IEnumerable<IResource>,Vector2D?,bool> SelectObjectOrPlaceButtonEvent { get; }

		/// <summary>
		/// ボタンを押したときの実行可否を調べるイベントを格納している。
		/// </summary>
		Func<IFaction, System.Collections.Generic.IEnumerable<ButtonHolder>,ButtonHolder, ExecutableInfo> CanExecute { get; }

		/// <summary>
		/// ボムボタンを押したときの実行可否を調べるイベントを格納している。
		/// </summary>
		Func<IFaction,BombButtonArguments, ExecutableInfo> CanBombExecute { get; }
	}
}
