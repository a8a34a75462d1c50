/*
 * Describes one command button, generic over the object that owns it, such as IUnit or IBuilding.
 * Derived classes fill the protected setters. Kind records the sort of button, and the handler
 * delegates differ in what they receive: just the holder, selected units and buildings, a map
 * point, or a bomb with BombButtonArguments. Handlers left unset stay null. CanExecute is given
 * the faction, every selected holder and one holder, and answers with an ExecutableInfo. Position
 * is a pair of ButtonPosition values from 0 to 4, and ButtonParameterHolder pairs an instance with
 * its upgrades.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace thrts
{
    /// <summary>
    /// ボタンのパラメータです。
    /// このクラスは継承して使われることを想定しています。
    /// </summary>
    public abstract class ButtonParameter<ButtonHolder> : IRunableButton<ButtonHolder>
    {
        /// <summary>
        /// ボタンの殻画像のパスです。
        /// </summary>
        public string ButtonImagePath { get; protected set; }

        /// <summary>
        /// マウスオーバ時のテキストを返すデリゲートです。
        /// </summary>
        public Func<IFaction, IEnumerable<ColorTextLine>> MouseOverTextFunc { get; protected set; }

        /// <summary>
        /// ボタンのUI上の場所を取得します。
        /// </summary>
        public Tuple<ButtonPosition, ButtonPosition> Position { get; protected set; }

        /// <summary>
        /// Like nearly every property here it can be set only from derived classes.
        /// GetButtonEffectAroundSelfFunc is the exception: it has a public setter, so outside code
        /// may replace it.
        /// </summary>
        public string ButtonName { get; protected set; }

        /// <summary>
        /// ボタンの種類を取得します。
        /// </summary>
        public ButtonKind Kind { get; protected set; }

        /// <summary>
        /// 通常ボタンを押した時のイベントです。
        /// </summary>
        public Action<ButtonHolder, bool> NormalButtonEvent { get; protected set; }

        /// <summary>
        /// BOMBコマンドボタンを押した時のイベントです。
        /// </summary>
        public Action<IBomb, BombButtonArguments, bool> BombButtonEvent { get; protected set; }

        /// <summary>
        /// 生産系のボタンを押した時のイベントです。
        /// </summary>
        public Action<ButtonHolder, bool> CreateUnitEvent { get; protected set; }

        /// <summary>
        /// 建物生成系のボタンを押した時のイベントです。
        /// </summary>
        public Func<ButtonHolder, bool, string> CreateBuildingEvent { get; protected set; }
        /// <summary>
        /// Receives the same holder and bool as CreateUnitEvent but returns nothing, whereas
        /// CreateBuildingEvent returns a string.
        /// </summary>
        public Action<ButtonHolder, bool> EndBuilding { get; protected set; }
        /// <summary>
        /// 指定系のボタンを押した時のイベントです。
        /// </summary>
        public Action<ButtonHolder, IEnumerable<IUnit>, IEnumerable<IBuilding>, bool> SelectUnitBuildingButtonEvent { get; protected set; }

        /// <summary>
        /// 指定系のボタンを押した時のイベントです。
        /// </summary>
        public Action<ButtonHolder, Vector2D, bool> SelectPlaceButtonEvent { get; protected set; }

        /// <summary>
        /// 指定系のボタンを押した時のイベントです。
        /// </summary>
        public Action<ButtonHolder, IEnumerable<IUnit>, IEnumerable<IBuilding>, IEnumerable<IResource>, Vector2D?, bool> SelectObjectOrPlaceButtonEvent { get; protected set; }

        /// <summary>
        /// ボタンを押す事ができるかを調べるデリゲートです。
        /// </summary>
        public Func<IFaction, IEnumerable<ButtonHolder>, ButtonHolder, ExecutableInfo> CanExecute { get; protected set; }

        /// <summary>
        /// BOMBボタン用のデリゲートです。
        /// </summary>
        public Func<IFaction, BombButtonArguments, ExecutableInfo> CanBombExecute { get; protected set; }

        /// <summary>
        /// ボタンのショートカットキーを取得します。
        /// </summary>
        public string ShortcutKeyword { get; protected set; }

        /// <summary>
        /// アップグレードボタンのリストを返します。
        /// </summary>
        public ReadOnlyCollection<ButtonParameter<ButtonHolder>> UpgradeButtonParameterList { get; private set; }

        /// <summary>
        /// スペル名を取得します。
        /// </summary>
        public string SpellName { get; protected set; }

        /// <summary>
        /// スペルレベルを取得します。
        /// </summary>
        public int SpellLevel { get; protected set; }

        /// <summary>
        /// 他勢力からは見えないボタンであれば返します。
        /// </summary>
        public bool IsLocal { get; protected set; }

        /// <summary>
        /// ボタンの周りに来るエフェクトに関するイベントを取得します。
        /// </summary>
        public Func<ButtonHolder, ButtonEffectAroundTarget> GetButtonEffectAroundSelfFunc { get; set; }
    }
}
