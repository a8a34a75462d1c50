/*
 * Describes a faction through name lists of units, buildings, texture, model and plain effects,
 * tags and sound effects, plus a supply cap, a neutral flag, common unit buttons and a default
 * screen position.
 */
using System.Collections.Generic;

namespace thrts
{
    public class FactionParamater
    {
        public string Name = string.Empty;
        public bool IsNeutral = false;
        /// <summary>
        /// The supply cap defaults to 200.
        /// </summary>
        public int MaxSupply = 200;

        public string[] Units = new string[0];
        /// <summary>
        /// A List, unlike the other collections, so entries can be added after construction.
        /// </summary>
        public List<ButtonParamaterHolder<IUnit>> CommonUnitButton = new List<ButtonParamaterHolder<IUnit>>();
        public string[] Buildings = new string[0];
        public string[] TextureEffects = new string[0];
        public string[] ModelEffects = new string[0];
        public string[] Effects = new string[0];
        public Point2D DefaultScreenPosition = default(Point2D);

        public string[] Tags = new string[0];

        public string[] SoundEffects = new string[0];

        /// <summary>
        /// 陣営が読み込まれた後に呼ばれます。
        /// </summary>
        public virtual void OnLoaded(IFaction faction)
        {
        }
    }
}
