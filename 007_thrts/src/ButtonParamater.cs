/*
 * Abstract command button over a holder type. It holds a shortcut, a grid position pair, an image,
 * hover text, a kind, and one callback delegate for each interaction shape: plain press, bomb,
 * unit creation, building creation, end of building, picking units or buildings, picking a place,
 * and picking an object or a place. CanExecute and CanBombExecute report an ExecutableInfo for a
 * faction. Setters are protected, so only subclasses fill these in. GetButtonEffectAroundSelfFunc
 * is the one property any caller can set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace thrts
{
    public abstract class ButtonParamater<ButtonHolder> : IRunableButton<ButtonHolder>
    {
        public string ShortcutKeyword { get; protected set; }
        public Tuple<ButtonPosition, ButtonPosition> Position { get; protected set; }
        public string ButtonImagePath { get; protected set; }
        public Func<IFaction, IEnumerable<ColorTextLine>> MouseOverTextFunc { get; protected set; }
        public string ButtonName { get; protected set; }
        public ButtonKind Kind { get; protected set; }
        public Action<ButtonHolder, bool> NormalButtonEvent { get; protected set; }
        public Action<IBomb, BombButtonArguments, bool> BombButtonEvent { get; protected set; }
        public Action<ButtonHolder, bool> CreateUnitEvent { get; protected set; }
        /// <summary>
        /// Unlike the other events, this one returns a string.
        /// </summary>
        public Func<ButtonHolder, bool, string> CreateBuildingEvent { get; protected set; }
        public Action<ButtonHolder, bool> EndBuilding { get; protected set; }
        public Action<ButtonHolder, IEnumerable<IUnit>, IEnumerable<IBuilding>, bool> SelectUnitBuildingButtonEvent { get; protected set; }
        public Action<ButtonHolder, Vector2D, bool> SelectPlaceButtonEvent { get; protected set; }
        /// <summary>
        /// The place is a nullable Vector2D, so a call can carry targeted objects with no position.
        /// </summary>
        public Action<ButtonHolder, IEnumerable<IUnit>, IEnumerable<IBuilding>, IEnumerable<IResource>, Vector2D?, bool> SelectObjectOrPlaceButtonEvent { get; protected set; }
        /// <summary>
        /// Receives the faction, the whole set of holders and one holder.
        /// </summary>
        public Func<IFaction, IEnumerable<ButtonHolder>, ButtonHolder, ExecutableInfo> CanExecute { get; protected set; }
        public Func<IFaction, BombButtonArguments, ExecutableInfo> CanBombExecute { get; protected set; }
        public ReadOnlyCollection<ButtonParamater<ButtonHolder>> UpgradeButtonParamaterList { get; private set; }

        // Spell

        public string SpellName { get; protected set; }
        public int SpellLevel { get; protected set; }
        /// <summary>
        /// Spell-related members start here: name and level, plus a callback that yields the effect
        /// shown around the holder.
        /// </summary>
        public Func<ButtonHolder, ButtonEffectAroundTarget> GetButtonEffectAroundSelfFunc { get; set; }
    }
}
