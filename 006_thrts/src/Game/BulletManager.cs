/*
 * Owns every projectile of a World. The Create overloads resolve a bullet parameter for the
 * shooting unit or building and work out a starting velocity and a travel range. That velocity
 * covers aim lead toward moving units, random scatter on buildings and an upward kick against
 * gravity. Each new Bullet goes into a slot list. Update advances existing bullets, retires those
 * that no longer exist, frees their slots for reuse through emptyIndex and keeps them in
 * BulletLogs for a few updates. Draw renders whatever still sits in a slot.
 */
using System;
using System.Linq;

namespace thrts.Game
{
    /// <summary>
    /// 弾管理
    /// </summary>
    class BulletManager
    {
        /// <summary>
        /// 関連付くゲーム
        /// </summary>
        public World World { get; private set; }

        /// <summary>
        /// 弾管理
        /// </summary>
        /// <param name="world">関連付くゲーム</param>
        public BulletManager(World world)
        {
            World = world;
            // The array starts with five null entries, so each list must be created here before
            // Update touches it.
            for (int i = 0; i < this.BulletLogs.Length; i++)
            {
                this.BulletLogs[i] = new System.Collections.Generic.List<Bullet>();
            }
        }

        #region DCS
        /// <summary>
        /// 存在しないか、も含めたすべての弾を返す。
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.IEnumerable<IBullet> GetAllBulletsIncludingNonExists()
        {
            // This is a lazy query over the live slot list. Update and Create both write to that
            // list, so enumeration must finish before either runs, or List throws
            // InvalidOperationException.
            return bullets.Where(a => a != null);
        }

        /// <summary>
        /// 指定された円の範囲内のブレットを取り出す。
        /// </summary>
        /// <param name="mapCircle"></param>
        /// <returns></returns>
        public System.Collections.Generic.IEnumerable<IBullet> GetBulletsFromCircle(Circle2D mapCircle)
        {
            return bullets.Where(a => a != null && a.Exists && Utl.InCircle(a.Pos, mapCircle));
        }
        #endregion GetBulletsFromCircle

        /// <summary>
        /// すべての弾の移動処理を行う
        /// </summary>
        public void Update()
        {
            // ログは２回目以降
            // それ以外の動作はワーニング対処のための待避
            for (int i = this.BulletLogs.Length - 1; i > 0; i--)
            {
                // The shift runs from the top index down so that each list copies its predecessor
                // before the predecessor is overwritten. With five lists, a bullet retired in one
                // update stays logged through the next four updates, then drops off the end.
                this.BulletLogs[i].Clear();
                this.BulletLogs[i].AddRange(this.BulletLogs[i - 1]);
            }
            foreach (var log in this.BulletLogs[0])
            {
                // This clears LastHit on the bullets retired in the previous update; they stay in
                // BulletLogs[1] onward with LastHit now null.
                log.LastHit = null;
            }
            this.BulletLogs[0].Clear();

            // Count is re-read on each pass, so a bullet appended during another bullet's Update
            // is also processed in this same pass.
            for (int i = 0; i < this.bullets.Count; i++)
            {
                if (this.bullets[i] != null)
                {
                    if (this.bullets[i].Exists)
                    {
                        this.bullets[i].Update();
                    }
                    else
                    {
                        // A retired bullet goes to the newest log and its slot becomes null. The
                        // index is queued so the next Create fills that hole instead of growing
                        // the list.
                        this.BulletLogs[0].Add(this.bullets[i]);
                        this.bullets[i] = null;
                        this.emptyIndex.Enqueue(i);
                    }
                }
            }
        }

        /// <summary>
        /// すべての弾の描画、エフェクト処理を行う
        /// </summary>
        public void Draw()
        {
            // Every occupied slot is drawn, including a bullet whose Exists turned false after the
            // last Update, because only Update empties slots.
            for (int i = 0; i < this.bullets.Count; i++)
            {
                if (this.bullets[i] != null)
                {
                    this.bullets[i].Draw();
                }
            }
        }

        /// <summary>
        /// 管理された弾の一覧
        /// </summary>
        private System.Collections.Generic.List<Bullet> bullets = new System.Collections.Generic.List<Bullet>();

        /// <summary>
        /// 戦場ログ
        /// あたりにくさの評価で使われます。
        /// なければ近くないと当たってくれない
        /// </summary>
        internal System.Collections.Generic.List<Bullet>[] BulletLogs = new System.Collections.Generic.List<Bullet>[5];

        /// <summary>
        /// 空いているスロット
        /// </summary>
        private System.Collections.Generic.Queue<int> emptyIndex = new System.Collections.Generic.Queue<int>();

        /// <summary>
        /// 弾生成
        /// </summary>
        /// <param name="parameter">弾のパラメータ</param>
        /// <param name="generator">生成者</param>
        /// <param name="target">攻撃対象</param>
        /// <param name="pos">位置</param>
        /// <returns>弾</returns>
        public Bullet Create(string parameter, ITargetObject generator, ITargetObject target, Vector3D pos)
        {
            // The generator is expected to be a Unit or a Building. Faction is only set from those
            // two, and it is dereferenced below without a null check.
            Faction faction = null;
            var unit = generator as Unit;
            var building = generator as Building;
            BulletParameter bulletParam = null;
            if (unit != null)
            {
                faction = unit.Parameter.Faction as Faction;
                // The owner's modified parameter takes priority when one exists; the faction's
                // base entry is the fallback.
                bulletParam = unit.GetModifiedBulletParameter(parameter);
            }
            if (building != null)
            {
                faction = building.Parameter.Faction as Faction;
                bulletParam = building.GetModifiedBulletParameter(parameter);
            }
            // 一括処理化
            var param = faction.GetBulletParameterValue(parameter);
            // The faction entry is required even when a modified parameter was found; without it
            // no bullet is made and null is returned.
            if (param == null)
            {
                return null;
            }
            if (bulletParam == null)
            {
                bulletParam = param.Parameter;
            }
            var ret = this._Create(bulletParam, param, generator, target, pos);

            return ret;
        }

        /// <summary>
        /// 弾生成
        /// </summary>
        /// <param name="bulletParam">小改造された弾のパラメータ</param>
        /// <param name="generator">生成者</param>
        /// <param name="target">攻撃対象</param>
        /// <param name="pos">位置</param>
        /// <returns>弾</returns>
        public Bullet Create(ModifiedBulletParameter bulletParam, ITargetObject generator, ITargetObject target, Vector3D pos)
        {
            // A ModifiedBulletParameter built from a null value has ParamValue null, so it also
            // yields null here.
            if (bulletParam == null)
            {
                return null;
            }
            var param = bulletParam.ParamValue;
            if (param == null)
            {
                return null;
            }
            return this._Create(bulletParam, param, generator, target, pos);
        }

        /// <summary>
        /// 弾生成
        /// </summary>
        /// <param name="bulletParam">小改造された弾のパラメータ</param>
        /// <param name="generator">生成者</param>
        /// <param name="target">攻撃対象</param>
        /// <param name="pos">位置</param>
        /// <returns>弾</returns>
        private Bullet _Create(BulletParameter bulletParam, BulletParameterValue param, ITargetObject generator, ITargetObject target, Vector3D pos)
        {
            var lastPos = new Vector3D(0, 0, 0);
            // Without a target, the range is the parameter's MaxRange and the velocity stays zero.
            // With a target, both are recomputed below, so this value only survives for
            // target-less shots.
            float maxRange = target != null
                ? Math.Max(bulletParam.MaxRange, Utl.GetDistance(target.Pos.X, target.Pos.Y, pos.X, pos.Y)) // 届いて欲しい距離
                : bulletParam.MaxRange;
            float originalMaxRange = maxRange;
            var lastVec = new Vector3D(0, 0, 0);

            if (target != null)
            {
                lastPos = target.Pos;

                float dx = lastPos.X - pos.X;
                float dy = lastPos.Y - pos.Y;
                float dz = lastPos.Z - pos.Z;
                float dist = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);

                var building = target as Building;
                // Arcing shots (Gravity above 0.5) at buildings more than 10 away are aimed at a
                // random point around the target. range works out to Size * 8, and x and y map
                // NextRandDouble values in [0,1) to [-1,1). A Size 3 building therefore shifts the
                // aim by up to 24 either way on X and on Y.
                if (building != null && dist > 10 && bulletParam.Gravity > 0.5f)
                {
                    float range = building.Size * 32f * 0.125f * 2f; // 頂面のgrid値の1/8
                    float x = (float)this.World.NextRandDouble() * 2f - 1;
                    float y = (float)this.World.NextRandDouble() * 2f - 1;
                    dx += x * range;
                    dy += y * range;
                    dist = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
                }

                // Caps the aimed distance at MaxRange + 160. With MaxRange 200 and a target 500
                // away, dist becomes 360, which limits the turn count and the range below.
                dist = Math.Min(dist, bulletParam.MaxRange + 160);

                if (bulletParam.Speed > 0)
                {
                    var targetUnit = target as Unit;
                    if (targetUnit != null && bulletParam.Ballistics > 0)
                    {
                        if (targetUnit.Vel.X != 0 || targetUnit.Vel.Y != 0)
                        {
                            // Lead takes two passes. t is the flight frames for the current
                            // distance, and a trial point is shifted by the target's velocity
                            // times t times Ballistics. t is then recomputed from that point's
                            // clamped distance, and that t moves the aim. Example: dist 300 and
                            // Speed 10 give t 30, and with Vel.X 2 and Ballistics 1 the trial
                            // point lies 60 further on X.
                            float t = dist / bulletParam.Speed;
                            float dx2 = dx + t * bulletParam.Ballistics * targetUnit.Vel.X;
                            float dy2 = dy + t * bulletParam.Ballistics * targetUnit.Vel.Y;
                            dist = (float)Math.Sqrt(dx2 * dx2 + dy2 * dy2 + dz * dz);
                            dist = Math.Min(dist, bulletParam.MaxRange + 160);
                            t = dist / bulletParam.Speed;
                            dx += t * bulletParam.Ballistics * targetUnit.Vel.X;
                            dy += t * bulletParam.Ballistics * targetUnit.Vel.Y;
                            if (targetUnit.FlyingState == FlyingState.Ground)
                            {
                                // A ground target's height is replaced by the map height at the
                                // predicted point, so dz becomes that height minus the shooter's
                                // Z.
                                dz -= lastPos.Z;
                                dz += this.World.Map_.GetHeightOnPoint(pos.X + dx, pos.Y + dy);
                            }
                            dist = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
                        }
                    }
                    if (dist > 0)
                    {
                        // Dividing by dist turns the offsets into a direction; the dist > 0 guard
                        // stops a zero offset from producing NaN.
                        dx /= dist;
                        dy /= dist;
                        dz /= dist;
                    }
                    float gap = 0;
                    lastVec.X = dx * (bulletParam.Speed + gap);
                    lastVec.Y = dy * (bulletParam.Speed + gap);
                    lastVec.Z = dz * (bulletParam.Speed + gap);
                    // turn is the whole number of frames needed to cover dist, and half of it
                    // times Gravity is added to the Z speed. Example: dist 300 and Speed 10 give
                    // turn 30, so Z speed rises by 15 * Gravity.
                    int turn = (int)Math.Floor(dist / bulletParam.Speed);
                    lastVec.Z += (turn / 2f) * bulletParam.Gravity;
                }

                // Flat shots fly at least MaxRange; arcing shots get exactly the aimed distance as
                // their range.
                if (bulletParam.Gravity <= 0.5f)
                {
                    maxRange = Math.Max(bulletParam.MaxRange, dist);
                }
                else
                {
                    maxRange = dist;
                }
            }

            int remainHit = 0;
            switch (bulletParam.AttackType)
            {
                default:
                    break;
            }

            var b = new Bullet(this.World, param, bulletParam, pos, lastVec, maxRange, generator, target, remainHit);
            b.posTargetFirst = lastPos;

            if (this.emptyIndex.Count > 0)
            {
                // Freed slots are reused oldest first, because emptyIndex is a queue filled in
                // order by Update.
                int ind = this.emptyIndex.Dequeue();
                this.bullets[ind] = b;
            }
            else
            {
                this.bullets.Add(b);
            }

            // 生成フレーム以後に参照されなくなる（撃ったらすっきり忘れたも）
            if (param.Parameter.OnCreated != null)
            {
                // OnCreated comes from the base parameter in param, not from the modified one. It
                // runs after the bullet already sits in its slot.
                param.Parameter.OnCreated(b);
            }

            return b;
        }

        /// <summary>
        /// 弾生成
        /// </summary>
        /// <param name="parameter">弾のパラメータ</param>
        /// <param name="generator">生成者</param>
        /// <param name="targetPos">攻撃対象の座標</param>
        /// <param name="initPos">生成位置</param>
        /// <returns>弾</returns>
        public Bullet Create(string parameter, ITargetObject generator, Vector3D targetPos, Vector3D initPos)
        {
            // Uses the same parameter lookup as the target overload, except that the faction comes
            // from the generator's Faction property. The shot aims at a fixed point with no lead,
            // no scatter and a null target, and OnCreated is not called on this path.
            Faction faction = null;
            var unit = generator as Unit;
            var building = generator as Building;
            BulletParameter bulletParam = null;
            if (unit != null)
            {
                faction = unit.Faction as Faction;
                bulletParam = unit.GetModifiedBulletParameter(parameter);
            }
            if (building != null)
            {
                faction = building.Faction as Faction;
                bulletParam = building.GetModifiedBulletParameter(parameter);
            }
            var param = faction.GetBulletParameterValue(parameter);
            if (param == null)
            {
                return null;
            }
            if (bulletParam == null)
            {
                bulletParam = param.Parameter;
            }
            float maxRange = Math.Max(bulletParam.MaxRange, Utl.GetDistance(targetPos.X, targetPos.Y, initPos.X, initPos.Y)); // 届いて欲しい距離
            float originalMaxRange = maxRange;

            var lastVec = new Vector3D(0, 0, 0);

            float dx = targetPos.X - initPos.X;
            float dy = targetPos.Y - initPos.Y;
            float dz = targetPos.Z - initPos.Z;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);

            if (bulletParam.SpaceType == BulletSpaceType.Lowed)
            {
                // Lowed bullets get only the horizontal distance as their range. Offsets 30, 40
                // and 50 give range 50, where the full distance is about 70.7.
                maxRange = (float)Math.Sqrt(dx * dx + dy * dy);
            }

            if (bulletParam.Speed > 0)
            {
                if (dist > 0)
                {
                    dx /= dist;
                    dy /= dist;
                    dz /= dist;
                }
                float gap = 0;
                lastVec.X = dx * (bulletParam.Speed + gap);
                lastVec.Y = dy * (bulletParam.Speed + gap);
                lastVec.Z = dz * (bulletParam.Speed + gap);
                int turn = (int)Math.Floor(dist / bulletParam.Speed);
                // turn / 2f keeps the half turn, so an odd turn such as 31 adds 15.5 * Gravity
                // rather than 15.
                lastVec.Z += (turn / 2f) * bulletParam.Gravity;
            }

            int remainHit = 0;
            switch (bulletParam.AttackType)
            {
                default:
                    break;
            }

            var b = new Bullet(this.World, param, bulletParam, initPos, lastVec, maxRange, generator, null, remainHit);
            b.posTargetFirst = targetPos;

            if (this.emptyIndex.Count > 0)
            {
                int ind = this.emptyIndex.Dequeue();
                this.bullets[ind] = b;
            }
            else
            {
                this.bullets.Add(b);
            }

            return b;
        }
    }
}
