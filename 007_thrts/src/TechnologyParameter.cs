/*
 * Describes one research item: cost, research time, prerequisites by name, button slot and text.
 * Its effect is given as up to four optional delegates, each returning bool: one receives a
 * UnitParameter, one a BulletParameter, one a BuildingParameter, and one the world and faction.
 * OnComplete is a virtual hook that is empty by default.
 */
using System;

namespace thrts
{
    /// <summary>
    /// テクノロジーのパラメータです。
    /// </summary>
    public abstract class TechnologyParameter<IButtonHolder> where IButtonHolder : ITargetObject
    {
        /// <summary>
        /// Null until set, unlike the empty-string text fields below it.
        /// </summary>
        public string ShortcutKeyword;

        /// <summary>
        /// 名前です。
        /// </summary>
        public string Name = string.Empty;

        // GUI周りの設定
        public string Description = string.Empty;
        public string ButtonDescription = string.Empty;
        public string IconPath = string.Empty;

        /// <summary>
        /// 支出属性
        /// </summary>
        public int[] Costs = new int[4];

        /// <summary>
        /// 研究
        /// </summary>
        public int TechTime;

        /// <summary>
        /// テクノロジーの効果の対象のターゲットです。
        /// </summary>
        public string[] TechTargets = new string[0];
        public bool DoesOnlyTarget = false;

        /// <summary>
        /// 前提テクノロジーパラメータを表現するもの
        /// </summary>
        public string[] RequireUnits = new string[0];
        public string[] RequireBuildings = new string[0];
        public string[] RequireTechnologies = new string[0];

        /// <summary>
        /// Has no initializer, so it is 0 until set.
        /// </summary>
        public int NextLevel;

        /// <summary>
        /// The default slot is column _4, row _2, out of the five values ButtonPosition allows on
        /// each axis.
        /// </summary>
        public ButtonPosition ButtonPosX = ButtonPosition._4;

        public ButtonPosition ButtonPosY = ButtonPosition._2;

        /// <summary>
        /// These four delegates are null unless assigned.
        /// </summary>
        public Func<UnitParameter, bool> UnitTechAction;

        public Func<BulletParameter, bool> BulletTechAction;

        public Func<BuildingParameter, bool> BuildingTechAction;

        public Func<IWorld, IFaction, bool> FreeTechAction;
        
        /// <summary>
        /// テクノロジーの完了したときの動作のケアに使う
        /// </summary>
        public virtual void OnComplete(ITargetObject holder) {}
    }
}
