/*
 * Describes one auto-cast ability, generic over its holder. Derived classes set its name, firing
 * interval, whether it starts enabled, and its button slot. CastAction has a public setter and
 * returns bool. OnToggle is an empty hook that is given the holder and the new on or off flag.
 */
using System;

namespace thrts
{
    /// <summary>
    /// 自動実行能力パラメータ。
    /// </summary>
    public abstract class AutoCastParameter<IButtonHolder>
    {
        /// <summary>
        /// AutoCast の名称です。
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// A public field defaulting to false, so any code holding the parameter can set it.
        /// </summary>
        public bool IsSpellAutocast = false;

        /// <summary>
        /// 表示専用画像はセットしているのかが判定されるフラグ
        /// </summary>
        public bool IsButtonSetup = false;

        /// <summary>
        /// AutoCast の発動間隔を取得します。
        /// </summary>
        public int CastInterval { get; protected set; }

        /// <summary>
        /// 最初に自動実行能力を有効にするかどうか
        /// </summary>
        public bool DefaultAutoCastEnable { get; protected set; }

        /// <summary>
        /// AutoCast の実行するイベントです。
        /// </summary>
        public Func<IButtonHolder, bool> CastAction { get; set; }

        /// <summary>
        /// 自動実行能力をON/OFFにした時に呼ばれます。
        /// </summary>
        public virtual void OnToggle(IButtonHolder holder, bool flag) { }

        /// <summary>
        /// ボタンのUI上の場所を取得します。
        /// </summary>
        public ButtonPosition ButtonPosX { get; protected set; }

        /// <summary>
        /// ボタンのUI上の場所を取得します。
        /// </summary>
        public ButtonPosition ButtonPosY { get; protected set; }
    }
}
