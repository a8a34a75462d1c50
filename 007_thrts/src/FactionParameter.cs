/*
 * Definition data for a faction: portrait images at two sizes, name, supply cap, and name lists
 * for units, buildings, effects, tags and sounds. It also holds the common unit buttons and the
 * starting camera position. OnLoaded is an empty virtual hook a subclass can override.
 */
using System.Collections.Generic;

namespace thrts
{
    /// <summary>勢力用のパラメータ</summary>
    public class FactionParameter
    {
        /// <summary>選択中の軍勢立ち絵</summary>
        public string ImageOnSelection1280 = string.Empty;
        /// <summary>選択中の軍勢立ち絵</summary>
        public string ImageOnSelection800 = string.Empty;
        /// <summary>選択中の軍勢立ち絵（横長）</summary>
        public string ImageLongOnSelection1280 = string.Empty;
        /// <summary>選択中の軍勢立ち絵（横長）</summary>
        public string ImageLongOnSelection800 = string.Empty;

        public string Name = string.Empty;
        /// <summary>
        /// The supply cap defaults to 200.
        /// </summary>
        public int MaxSupply = 200;

        /// <summary>
        /// Every name list starts as an empty array, not null, so callers can loop over it without
        /// a check.
        /// </summary>
        public string[] Units = new string[] { };
        public string[] Buildings = new string[] { };
        public string[] TextureEffects = new string[] { };
        public string[] ModelEffects = new string[] { };
        public string[] Effects = new string[] { };
        public string[] Tags = new string[] { };
        public string[] SoundEffects = new string[] { };
        /// <summary>
        /// A mutable List, unlike the arrays above, so entries can be added after construction.
        /// </summary>
        public List<ButtonParameterHolder<IUnit>> CommonUnitButton = new List<ButtonParameterHolder<IUnit>>();

        /// <summary>カメラの初期位置</summary>
        public Point2D DefaultScreenPosition = new Point2D();

        /// <summary> ---デフォルトではfalse</summary>
        public bool IsNeutral = false;

        /// <summary> ---呼び出されるタイミングは、FactionParameterを読み込み終わった直後(最後)---</summary>
        public virtual void OnLoaded(IFaction faction)
        {
        }
    }
}
