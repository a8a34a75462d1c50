/*
 * Makes a per-owner copy of a bullet parameter. The constructor records the source
 * BulletParameterValue and its BulletParameter and sizes a private DamageBonus array.
 * ReloadParameter then copies every tunable value from the source into this object's own fields,
 * and calling it again restores them. A null argument leaves the object empty with ParamValue
 * null, which makes BulletManager's Create overload return null.
 */
using System;

using thrts.Extention;

namespace thrts.Game
{
	/// <summary>
	/// 弾の魔改造
	/// </summary>
	class ModifiedBulletParameter : BulletParameter
	{
		/// <summary>
		/// 弾の魔改造
		/// </summary>
		/// <param name="parameter">元パラメータ</param>
		public ModifiedBulletParameter(BulletParameterValue parameter)
		{
			if (parameter == null)
			{
				return;
			}
			this.ParamValue = parameter;
			if (parameter.Parameter != null)
			{
				// Holds the full name of the source parameter's runtime type, so a subclass of
				// BulletParameter yields the subclass name.
				this.bulletKindName = parameter.Parameter.GetType().FullName;
			}
			this.Param = parameter.Parameter;
			if (this.Param != null)
			{
				this.TextureAnimation = this.Param.TextureAnimation;
				// そのコピーはあとで
				if (Param.DamageBonus != null)
				{
					// The array is only allocated here, and ReloadParameter fills its elements, so
					// its length is fixed to the source's length at construction.
					this.DamageBonus = new float[Param.DamageBonus.Length];
				}
			}
			this.ReloadParameter();
		}

		/// <summary>
		/// 元パラメータ
		/// </summary>
		public BulletParameter Param
		{
			get;
			private set;
		}

		/// <summary>
		/// 弾形状（種類）
		/// </summary>
		public string bulletKindName;

		/// <summary>
		/// 大本
		/// </summary>
		public BulletParameterValue ParamValue
		{
			get;
			private set;
		}

		/// <summary>
		/// 再度読み込む
		/// </summary>
		public void ReloadParameter()
		{
			if (this.Param == null)
			{
				return;
			}
			this.Again = Param.Again;
			this.Attack = Param.Attack;
			this.FarmerDamageRatio = Param.FarmerDamageRatio;
			this.AttackDelay = Param.AttackDelay;
			this.AttackRigor = Param.AttackRigor;
			this.AttackSpeed = Param.AttackSpeed;
			this.AttackType = Param.AttackType;
			this.Ballistics = Param.Ballistics;
			this.CollisionType = Param.CollisionType;
			if (Param.DamageBonus != null)
			{
				// The loop is bounded by this array's length, and it copies element by element, so
				// writes to this array never reach the source array.
				for (int i = 0; i < DamageBonus.Length; i++)
				{
					this.DamageBonus[i] = Param.DamageBonus[i];
				}
			}
			this.Duration = Param.Duration;
			this.Gravity = Param.Gravity;
			this.HitAlly = Param.HitAlly;
			this.HitEnemy = Param.HitEnemy;
			this.IgnoreArmor = Param.IgnoreArmor;
			this.HitType = Param.HitType;
			this.LengthX = Param.LengthX;
			this.LengthY = Param.LengthY;
			this.MaxRange = Param.MaxRange;
			this.MinRange = Param.MinRange;
			this.Radius = Param.Radius;
			this.RotateCenterX = Param.RotateCenterX;
			this.SpaceType = Param.SpaceType;
			this.Speed = Param.Speed;
			this.Type = Param.Type;
			this.UseRot = Param.UseRot;
			this.OnHit = Param.OnHit;
			this.OnHitSplash = Param.OnHitSplash;
			this.OnMiss = Param.OnMiss;
			this.Updating = Param.Updating;
			this.Vanished = Param.Vanished;
			this.SplashDamageRates = Param.SplashDamageRates;
			this.HasSplash = Param.HasSplash;
			this.IsSplashMissHit = Param.IsSplashMissHit;
			this.DoesHitOnlyTarget = Param.DoesHitOnlyTarget;
		}
	}
}
