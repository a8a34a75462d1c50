/*
 * Base type for orders given to buildings, tracking two sets: the buildings the order was added to
 * and the buildings currently engaged in it. Both sets ignore duplicate adds and removes of absent
 * buildings. The base IsValid and IsValidFor always return false, so subclasses decide validity.
 * BuildingOrderAttack decides it from its target's existence and each building's weapon range.
 */
using System.Collections.Generic;
using umw;

namespace thrts.Game
{
    /// <summary>
    /// Buildingへの作成指示
    /// </summary>
    class BuildingOrder
    {
        /// <summary>
        /// Buildings this order applies to; IsValid in the attack subclass needs at least one.
        /// </summary>
        protected HashSet<Building> buildings { get; private set; }
        /// <summary>
        /// Buildings currently engaged with this order, kept apart from the ones merely assigned to
        /// it.
        /// </summary>
        protected HashSet<Building> engagingUnits { get;private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BuildingOrder()
        {
            buildings = new HashSet<Building>();
            engagingUnits = new HashSet<Building>();
        }

        /// <summary>
        /// 注文に建物を追加する
        /// </summary>
        /// <param name="building">追加したい建物</param>
		public void AddBuilding( Building building )
        {
            buildings.Add(building);
        }

        /// <summary>
        /// 注文から建物を削除する
        /// </summary>
        /// <param name="building">削除したい建物</param>
		public void RemoveBuilding( Building building )
        {
            buildings.Remove(building);
        }

        /// <summary>
        /// 担当中の建物を追加する(必ず呼ばないといけないよ)
        /// </summary>
        /// <param name="building">追加したい建物</param>
		public virtual void AddEngagingBuilding( Building building )
        {
            engagingUnits.Add(building);
        }

        /// <summary>
        /// 担当中の建物を削除する
        /// </summary>
        /// <param name="building">削除したい建物</param>
		public virtual void RemoveEnagingBuilding( Building building )
        {
            engagingUnits.Remove(building);
        }
        /// <summary>
        /// 今この注文が有効化(どうやって判断するかは各自がオーバーライドすべし＜ココ大事＞
        /// </summary>
        public virtual bool IsValid()
        {
            return false;
        }

        /// <summary>
        /// 指定した建物が有効か(どうやって判断するかは各自がオーバーライドすべし＜ココ大事＞
        /// </summary>
        public virtual bool IsValidFor(Building building)
        {
            return false;
        }
    }

    class BuildingOrderAttack : BuildingOrder
    {
        /// <summary>
        /// 攻撃対象
        /// </summary>
        public ITargetObject Target { get; private set; }

        /// <summary>
        /// (普通の)コンスト
        /// </summary>
        /// <param name="target">攻撃対象</param>
        public BuildingOrderAttack(ITargetObject target)
            : base()
        {
            this.Target = target;
        }

        /// <summary>
        /// 有効かどうかの判別。
        /// targetが死んでると有効ではありません。(buildingsが１つ以上あることが前提)
        /// </summary>
        public override bool IsValid()
        {
            // A target that no longer exists invalidates the order, however many buildings hold
            // it.
            if (!Target.Exists())
            {
                return false;
            } 
            
            return buildings.Count > 0;
        }

        /// <summary>
        /// 指定したBuildingの射程内にTargetがいるかどうかの判別
        /// </summary>
        public override bool IsValidFor(Building building) 
        {
            if (!Target.Exists())
            {
                return false;
            }
            Vector3D targPos = Target.Pos; //buildingが現在狙っている相手
            Vector3D position = building.Pos;

            float diffX = position.X - targPos.X;
            float diffY = position.Y - targPos.Y;

            // Squared distance on the X/Y plane only; Z is ignored, and comparing against the
            // squared range avoids a square root.
            float dist = diffX * diffX + diffY * diffY;

            //射程外(攻撃NG)
            BulletParameter info = building.GetModifiedBulletParameter();
            // A building without bullet parameters can never satisfy the order.
            if (info != null)
            {
                float range = info.MaxRange;
                // Example: MaxRange 10 gives a limit of 100, so offsets of 6 and 8 (36 + 64 = 100)
                // are still in range, while 6 and 9 (117) are not.
                if (dist > range * range)
                {
                    return false;
                }
                return true;
            }

            //射程ナシ(noAttackで作られまくった状態だと)
            return false;
        }
    }
}
