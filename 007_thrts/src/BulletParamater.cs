/*
 * Static definition of a projectile: type, attack and collision kinds, damage, range, timing,
 * shape, splash rates, per-target-type damage multipliers and callbacks for hit, splash hit, miss,
 * update and vanish. DPS and RoughDamage derive figures from these fields without changing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts
{
    public class BulletParamater
    {
        public const float BasisSpeed = 1.2f;

        public BulletType Type;
        public int Attack;
        public BulletAttackType AttackType;
        public BulletCollisionType CollisionType;
        public BulletHitType HitType;
        public BulletSpaceType SpaceType;
        public bool HitAlly;
        public bool IgnoreArmor;
        public bool HasSplash;
        public bool IsSplashMissHit;
        public float Speed;
        public float Gravity = 1.8f;
        public float MinRange;
        public float MaxRange;
        public int AttackDelay;
        public int AttackRigor;
        public int AttackSpeed = 1;
        /// <summary>
        /// Attack times 30, divided by AttackSpeed as a float; e.g. Attack 10 with AttackSpeed 15
        /// gives 300 / 15 = 20.
        /// </summary>
        public float DPS { get { return Attack * 30 / (float)AttackSpeed; } private set { } }
        public int Again;
        public float Radius = 10; //当たり半径
        public float Ballistics = 1; //くうきていこう
        public float LengthX = 10; //長さ
        public float LengthY = 10;
        public float RotateCenterX = 5;
        public bool UseRot;
        public int Duration;
        public TextureAnimation TextureAnimation;
        /// <summary>
        /// Six multipliers, all 1, indexed by the integer value of a TargetObjectType.
        /// </summary>
        public float[] DamageBonus = new[] { 1f, 1f, 1f, 1f, 1f, 1f };
        public bool HitEnemy = true;
        public bool DoesHitOnlyTarget;
        public bool DoesHitSplashMyself = true;
        public Dictionary<float, float> SplashDamageRates = new Dictionary<float, float>();
        public Action<IBullet, ITargetObject> OnHit;
        public Func<IBullet, ITargetObject, int, int> OnHitSplash;
        public Action<IBullet> OnMiss;
        public Action<IBullet> Updating;
        public Action<IBullet> Vanished;

        /// <summary>
        /// Accepts every level unless overridden.
        /// </summary>
        public virtual bool OnTech(int level)
        {
            return true;
        }

        /// <summary>
        /// Multiplies one DamageBonus factor per target type, skipping types whose index is past
        /// the array. A repeated type is applied twice. The product is rounded up, with a floor of
        /// 1. E.g. Attack 10 with factors 1.5 and 0.5 gives 10 * 0.75 = 7.5, then 8. An empty
        /// sequence leaves Attack unchanged, and Attack 0 still returns 1.
        /// </summary>
        public int RoughDamage(IEnumerable<TargetObjectType> targetType)
        {
            var dmgbase = this.Attack;
            var dmgrate = 1f;
            foreach (var type in targetType)
            {
                if (DamageBonus.Length > (int)type) dmgrate *= DamageBonus[(int)type];
            }
            return (int)Math.Max(Math.Ceiling((float)(dmgbase * dmgrate)), 1);
        }
    }
}
