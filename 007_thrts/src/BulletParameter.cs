/*
 * Holds the tuning values of one kind of projectile: damage and bonus multipliers, range, speed,
 * collision shape, splash settings and what it may hit, plus delegate hooks for points in a
 * bullet's life. Only DPS and RoughDamage compute anything, and both start from Attack. IBullet
 * exposes its BulletParameter, IBuilding keeps arrays of them, and
 * TechnologyParameter.BulletTechAction receives one. The hook delegates are null unless assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts
{
    /// <summary>
    /// 弾（発射体）のパラメータです。
    /// とりあえず主要なパラメータしか実装していません。
    /// </summary>
    public class BulletParameter
    {
        /// <summary>
        /// A class constant, so it is shared by every instance and cannot differ per bullet.
        /// </summary>
        public const float BasisSpeed = 1.2f;

        /// <summary>
        /// 弾丸のタイプ。
        /// </summary>
        public BulletType Type;

        /// <summary>
        /// 弾丸の攻撃力。
        /// </summary>
        public int Attack;

        /// <summary>
        /// 弾丸のDPSを返します。
        /// </summary>
        public float DPS
        {
            // Multiplies Attack by 30 as an int, then divides as float by AttackSpeed: Attack 10
            // with AttackSpeed 15 gives 300 / 15 = 20. Because the division is floating-point,
            // AttackSpeed 0 yields infinity (NaN when Attack is also 0) instead of throwing.
            get { return Attack * 30 / (float)AttackSpeed; }
            private set { }
        }

        /// <summary>
        /// ダメージボーナスです。<br />
        /// ダメージボーナスのある相手には、ダメージボーナス比であるこの値*Attackのダメージを与えます。<br />
        /// ダメージボーナスのタイプは TargetObjectType に従います。<br />
        /// </summary>
        public float[] DamageBonus = new float[] { 1f, 1f, 1f, 1f, 1f, 1f };

        /// <summary>
        /// 農民に対するダメージ比率です。
        /// </summary>
        public float FarmerDamageRatio = 1f;

        /// <summary>
        /// The base version accepts every level by returning true; a derived parameter class can
        /// override it to answer per level.
        /// </summary>
        public virtual bool OnTech(int level)
        {
            return true;
        }

        /// <summary>
        /// カーソルに表示するためのダメージ（きわめてラフで大雑把でもいい）を算定するメソッド
        /// </summary>
        public int RoughDamage(IEnumerable<TargetObjectType> targetType)
        {
            // Starts from raw Attack and a neutral ratio of 1, so an empty target list returns
            // Attack unchanged, subject to the floor of 1 below.
            int damage = Attack;
            float ratio = 1f;
            // Multiplies in the DamageBonus entry at each type's index; a type whose index lies
            // past the end of the array is skipped and leaves the ratio alone.
            foreach (var n in targetType)
                if (DamageBonus.Length > (int)n)
                    ratio *= DamageBonus[(int)n];
            // Rounds up and never returns less than 1: Attack 10 against types with bonuses 1.5
            // and 0.5 gives ratio 0.75, so 7.5 is shown as 8, and Attack 0 still shows 1.
            return (int)Math.Max(Math.Ceiling(damage * ratio), 1);
        }

        /// <summary>
        /// 攻撃できる対象か否かのインジケータ
        /// </summary>
        public bool HitEnemy = true;

        /// <summary>
        /// 自分に対してスプラッシュダメージが当たるか
        /// </summary>
        public bool DoesHitSplashMyself = true;

        /// <summary>
        /// 弾の衝突タイプ。
        /// </summary>
        public BulletCollisionType CollisionType;

        /// <summary>
        /// A float-keyed map of float values that starts empty; nothing in this class reads or
        /// fills it.
        /// </summary>
        public Dictionary<float, float> SplashDamageRates = new Dictionary<float, float>();

        /// <summary>
        /// 射線での敵の衝突判定タイプです。
        /// </summary>
        public BulletHitType HitType;

        /// <summary>
        /// 攻撃が味方に当たるか
        /// </summary>
        public bool HitAlly;

        /// <summary>
        /// 重力の強さ
        /// </summary>
        public float Gravity = 1.8f;

        public bool IgnoreArmor;

        /// <summary>
        /// 計算処理をするタイミングの間隔<br />
        /// 攻撃速度の基本を示す単位（攻撃時間）を示す。
        /// </summary>
        public int AttackSpeed = 1;

        public bool IsSplashMissHit;

        public bool HasSplash;

        /// <summary>
        /// 弾丸の飛翔速度。<br />
        /// ベクトルと同じ。大きければ大きいほど速い。
        /// </summary>
        public float Speed;

        /// <summary>
        /// 射程その1.
        /// </summary>
        public float MinRange = 0f;

        /// <summary>
        /// 向きを行列で回転させるか
        /// </summary>
        public bool UseRot;

        /// <summary>
        /// 弾丸の射程距離。
        /// </summary>
        public float MaxRange = 0;

        public int AttackDelay = 0;

        public int AttackRigor;

        public int Again = 0;

        public BulletAttackType AttackType;

        /// <summary>
        /// 攻撃のターゲットとなりうるエリア。（地上か、空か、両方か。）
        /// </summary>
        public BulletSpaceType SpaceType;

        /// <summary>
        /// 弾丸の衝突判定です。<br />
        /// Bulletとしての計算に用いられるべき半径です。
        /// </summary>
        public float Radius = 10;

        public float Ballistics = 1;

        public float LengthX = 10;

        /// <summary>
        /// 弾丸の高さのパラメータです。
        /// </summary>
        public float LengthY = 10;

        public float RotateCenterX = 5f;

        public int Duration = 0;

        /// <summary>
        /// テクスチャアニメーションのパラメータ。
        /// </summary>
        public TextureAnimation TextureAnimation;

        /// <summary>
        /// OnHit takes the bullet and a target object; OnHitSplash takes the same pair plus an int
        /// and returns an int. Invoking either while it is still null throws.
        /// </summary>
        public Action<IBullet, ITargetObject> OnHit;
        public Func<IBullet, ITargetObject, int, int> OnHitSplash;

        /// <summary>
        /// These hooks get only the bullet; IBullet also has Updating and Vanished events of the
        /// same Action&lt;IBullet&gt; shape.
        /// </summary>
        public Action<IBullet> OnMiss;
        public Action<IBullet> OnCreated;
        public Action<IBullet> Updating;
        public Action<IBullet> Vanished;

        /// <summary>
        /// ターゲットタイプの物しか当たらない弾丸ならば、True。
        /// </summary>
        public bool DoesHitOnlyTarget = false;
    }
}
