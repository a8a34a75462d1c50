/*
 * Wraps a script ButtonParameter for in-game use, adding an ID, a loaded texture, visibility flags
 * and a list of wrapped upgrade buttons. Derived types are built through GetButtonSettedParameter,
 * which calls the factory once for the current button and once per upgrade. It passes each
 * ButtonParameter to SetCommonParameter, the virtual hook that derived types override. Most
 * properties read straight through to Parameter, so Parameter must be set before they are used.
 * Load then fills Texture from ButtonImagePath, and Size follows the texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using thrts.Extention;

namespace thrts.Game
{
    /// <summary>
    /// スクリプトのボタン(ButtonParameter)を、ゲーム中に使う形(ID、テクスチャー、強化ボタンの列)に包んだもの。
    /// ユニット用、建物用、IDを使わないもの(ButtonXXX.cs)の基底です。
    /// </summary>
    abstract class UserButtonParameter<ButtonHolder> : IRunableButton<ButtonHolder>
    {
        /// <summary>ID の採番に使うカウンタ (各派生の Init で 0 に戻す)</summary>
        protected static int uniqueButtonID;

        /// <summary>包んでいるボタン</summary>
        public ButtonParameter<ButtonHolder> Parameter { get; private set; }

        /// <summary>ネットワーク越しにボタンを特定するための ID</summary>
        public int ButtonParameterID { get; protected set; }

        /// <summary>強化ボタンの列</summary>
        public IEnumerable<UserButtonParameter<ButtonHolder>> UpgradeButtonParameterList { get; private set; }

        /// <summary>ボタンの型名とインスタンスのハッシュの組 (UpgradeButtonKey の元)</summary>
        public Tuple<int, int> HashKey { get { return Parameter.GetHash(); } }

        /// <summary>
        /// Null until Load or ChangeTexture sets it, in which case Size reports 0×0.
        /// </summary>
        public umw.Texture Texture { get; private set; }

        /// <summary>ボタンの大きさ (テクスチャーの大きさ)</summary>
        public Size Size { get { return Texture == null ? new Size(0, 0) : new Size(Texture.Size.X, Texture.Size.Y); } }

        /// <summary>ボタンを描く倍率</summary>
        public umw.Vector2D Scale { get { return new umw.Vector2D(1, 1); } }

        /// <summary>ボタン左上の位置 (システムボタンは自分の位置を持つ。他は画面の配置のボタン欄で、列と行から決まる)</summary>
        public Point2D Point
        {
            get
            {
                // A system button carries its own position and skips the layout lookup.
                var system = Parameter as SystemButtonParameter<ButtonHolder>;
                if (system != null) return system.ButtonPosition;
                if (Position == null) return new Point2D(0, 0); // 選択ボタンなど: 置く所は StatusPanel が決める
                // Any resolution other than 1280x720 uses the 800x600 layout.
                var layout = Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution == Setting_ReaderWriter.Resolution._1280x720
                    ? UIDefinition.UI_1280x720 : UIDefinition.UI_800x600;
                // The layout turns the script's column and row pair into a screen point.
                return layout.ButtonPoint(Position.Item1, Position.Item2);
            }
        }

        /// <summary>ボタンを表示するかどうか</summary>
        public bool Visible { get; set; }

        /// <summary>同じボタンを持つものが並んだとき表示するかどうか</summary>
        public bool SameButtonVisible { get; set; }

        public bool IsSystemButton { get { return Parameter is SystemButtonParameter<ButtonHolder>; } }

        public Action<ButtonHolder> SystemButtonEvent
        {
            get
            {
                var system = Parameter as SystemButtonParameter<ButtonHolder>;
                // Null for non-system buttons, so callers check before invoking.
                return system != null ? system.PushButtonEvent : null;
            }
        }

        /// <summary>キューのボタンなら、そのキューの種類の ID。それ以外は -1。</summary>
        public int UniqueIDofQueueKind
        {
            get
            {
                var queue = Parameter as QueueButtonParameter<ButtonHolder>;
                // -1 marks every button that is not a queue button.
                return queue != null ? queue.UniqueIDofQueue : -1;
            }
        }

        #region ButtonParameter の値

        /// <summary>
        /// Each of these reads Parameter on every access, so they throw a NullReferenceException
        /// before Parameter is set, and they reflect any later SetParameter.
        /// </summary>
        public string ButtonImagePath { get { return Parameter.ButtonImagePath; } }
        public Func<IFaction, IEnumerable<ColorTextLine>> MouseOverTextFunc { get { return Parameter.MouseOverTextFunc; } }
        public Tuple<ButtonPosition, ButtonPosition> Position { get { return Parameter.Position; } }
        public string ButtonName { get { return Parameter.ButtonName; } }
        public ButtonKind Kind { get { return Parameter.Kind; } }
        public Action<ButtonHolder, bool> NormalButtonEvent { get { return Parameter.NormalButtonEvent; } }
        public Action<IBomb, BombButtonArguments, bool> BombButtonEvent { get { return Parameter.BombButtonEvent; } }
        public Action<ButtonHolder, bool> CreateUnitEvent { get { return Parameter.CreateUnitEvent; } }
        public Func<ButtonHolder, bool, string> CreateBuildingEvent { get { return Parameter.CreateBuildingEvent; } }
        public Action<ButtonHolder, bool> EndBuilding { get { return Parameter.EndBuilding; } }
        public Action<ButtonHolder, IEnumerable<IUnit>, IEnumerable<IBuilding>, bool> SelectUnitBuildingButtonEvent { get { return Parameter.SelectUnitBuildingButtonEvent; } }
        public Action<ButtonHolder, Vector2D, bool> SelectPlaceButtonEvent { get { return Parameter.SelectPlaceButtonEvent; } }
        public Action<ButtonHolder, IEnumerable<IUnit>, IEnumerable<IBuilding>, IEnumerable<IResource>, Vector2D?, bool> SelectObjectOrPlaceButtonEvent { get { return Parameter.SelectObjectOrPlaceButtonEvent; } }
        public Func<IFaction, IEnumerable<ButtonHolder>, ButtonHolder, ExecutableInfo> CanExecute { get { return Parameter.CanExecute; } }
        public Func<IFaction, BombButtonArguments, ExecutableInfo> CanBombExecute { get { return Parameter.CanBombExecute; } }
        public string ShortcutKeyword { get { return Parameter.ShortcutKeyword; } }
        public string SpellName { get { return Parameter.SpellName; } }
        public int SpellLevel { get { return Parameter.SpellLevel; } }
        public bool IsLocal { get { return Parameter.IsLocal; } }
        public Func<ButtonHolder, ButtonEffectAroundTarget> GetButtonEffectAroundSelfFunc { get { return Parameter.GetButtonEffectAroundSelfFunc; } }

        #endregion

        protected UserButtonParameter()
        {
            // New wrappers start visible with an empty upgrade list; GetButtonSettedParameter
            // replaces that list.
            Visible = true;
            SameButtonVisible = true;
            UpgradeButtonParameterList = Enumerable.Empty<UserButtonParameter<ButtonHolder>>();
        }

        /// <summary>ID から同じ種類のボタンを取り出します。</summary>
        public abstract UserButtonParameter<ButtonHolder> GetButtonParameterWithUniqueID_(int uniqueID);

        /// <summary>包むボタンを設定します。派生はここで ID を採番します。</summary>
        protected virtual void SetCommonParameter(ButtonParameter<ButtonHolder> param, object caller)
        {
            // Overrides need to reach this base so that Parameter is set; Point, HashKey and the
            // read-through properties all depend on it.
            Parameter = param;
        }

        /// <summary>
        /// A private member of the generic declaration can be called from the static factory
        /// through a UserButtonParameter&lt;T&gt; reference, which a protected member cannot.
        /// </summary>
        void SetCommonParameterInternal(ButtonParameter<ButtonHolder> param, object caller)
        {
            SetCommonParameter(param, caller);
        }

        public void SetParameter(ButtonParameter<ButtonHolder> param, object caller = null)
        {
            // Goes through the same virtual as the factory, so derived handling also applies to
            // buttons set after construction.
            SetCommonParameter(param, caller);
        }

        public void SetSystemParamter(SystemButtonParameter<ButtonHolder> param)
        {
            // The system parameter is stored as Parameter itself; IsSystemButton, Point and
            // SystemButtonEvent recognize it by its type.
            SetCommonParameter(param, null);
        }

        /// <summary>
        /// ボタンの組(現在のボタンと強化ボタン)から、それぞれを create で作って包んだものを返します。
        /// </summary>
        protected static UserButtonParameter<T> GetButtonSettedParameter<T>(Func<UserButtonParameter<T>> create, ButtonParameterHolder<T> holder, object caller)
        {
            // create is called once per wrapper and needs to return a new instance each time; the
            // current button and every upgrade get their own wrapper with the same caller.
            var current = create();
            current.SetCommonParameterInternal(holder.Current, caller);
            // ToList builds the upgrade wrappers once here, instead of making new ones on every
            // enumeration.
            current.UpgradeButtonParameterList = holder.UpgradeButtonParameterList
                .Select(param =>
                {
                    var upgrade = create();
                    upgrade.SetCommonParameterInternal(param, caller);
                    return upgrade;
                })
                .ToList();
            return current;
        }

        /// <summary>ボタン画像を読み込みます。</summary>
        public void Load(Func<string, umw.Texture> loader)
        {
            // A null or empty path leaves the previous Texture in place.
            if (!string.IsNullOrEmpty(ButtonImagePath))
            {
                Texture = loader(ButtonImagePath);
            }
        }

        public void ChangeTexture(umw.Texture texture)
        {
            Texture = texture;
        }
    }
}
