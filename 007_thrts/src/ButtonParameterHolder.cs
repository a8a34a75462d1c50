/*
 * Pairs a current button with its upgrade buttons and records whether any of them is hidden from
 * other factions. The one-argument constructor chains to the two-argument one with an empty
 * upgrade list, then sets IsLocal again from current alone, which gives the same value.
 */
using System.Collections.Generic;
using System.Linq;

namespace thrts
{
    /// <summary>
    /// 現行のボタンとそのアップグレード版のボタンをまとめて保持します。
    /// </summary>
    public class ButtonParameterHolder<ButtonHolder>
    {
        /// <summary>
        /// 現行の、カレントのボタンです。
        /// </summary>
        public ButtonParameter<ButtonHolder> Current { get; private set; }

        /// <summary>
        /// アップグレードボタンのリストを返します。
        /// </summary>
        public List<ButtonParameter<ButtonHolder>> UpgradeButtonParameterList { get; private set; }

        /// <summary>
        /// 他勢力からは見えないボタンを含むか
        /// </summary>
        public bool IsLocal { get; protected set; }

        /// <summary>
        /// アップグレード版のボタンを持たずに初期化します。
        /// </summary>
        public ButtonParameterHolder(ButtonParameter<ButtonHolder> current)
            : this(current, Enumerable.Empty<ButtonParameter<ButtonHolder>>())
        { IsLocal = current.IsLocal; }

        /// <summary>
        /// 現行のボタンとアップグレード版のボタンを指定して初期化します。
        /// </summary>
        public ButtonParameterHolder(ButtonParameter<ButtonHolder> current, IEnumerable<ButtonParameter<ButtonHolder>> upgradeButtonParameter)
        {
            // current must not be null, because its IsLocal is read first. One local upgrade is
            // enough: current false with upgrades false and true gives true.
            IsLocal = current.IsLocal || upgradeButtonParameter.Any(a => a.IsLocal);
            Current = current;
            // Copied into a new List, so later changes to the caller's sequence are not seen; the
            // copy itself stays mutable through the property.
            UpgradeButtonParameterList = upgradeButtonParameter.ToList();
        }
    }
}
