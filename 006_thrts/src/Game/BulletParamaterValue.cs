/*
 * BulletParamaterValue keeps a bullet parameter with its faction and loads the bullet's texture.
 * ModifiedBulletParamater is a separate BulletParamater whose fields are copied from such a value.
 * ReloadParameter can copy them again, which overwrites any changes made on the copy.
 */
using umw;

namespace thrts.Game
{
	class BulletParamaterValue
	{
		public BulletParamater Paramater { get; private set; }
		public Texture Texture { get; private set; }
		public Faction Faction { get; private set; }

		public BulletParamaterValue(BulletParamater paramater, Faction camp)
		{
			this.Paramater = paramater;
			this.Faction = camp;
		}

		public void Load()
		{
			// Without a texture animation, Texture stays null and no error is raised.
			if ( this.Paramater.TextureAnimation != null)
			{
				this.Texture = Utls.LoadTextureDDSorPNG(Paramater.TextureAnimation.Path);
				if (this.Texture == null)
				{
					if (Paramater.TextureAnimation.Path != string.Empty)
					{
						throw new LoadException("{0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Paramater.GetType().FullName, Paramater.TextureAnimation.Path);
					}
				}
			}
		}
	}

	class ModifiedBulletParamater : BulletParamater
	{
		/// <summary>
		/// The new modifier hides the base field of the same name. Code reading through a
		/// BulletParamater reference sees the base field, not this one.
		/// </summary>
		public new string bulletKindName;
		public BulletParamater Param { get; private set; }
		public BulletParamaterValue ParamValue { get; private set; }

		public ModifiedBulletParamater(BulletParamaterValue paramater)
		{
			// For a null source, Param and ParamValue stay null and no fields are copied, so the
			// object keeps the base class defaults.
			if (paramater == null)
			{
				return;
			}

			this.ParamValue = paramater;
			if (paramater.Paramater != null)
			{
				this.bulletKindName = paramater.Paramater.GetType().FullName;
			}
			this.Param = paramater.Paramater;
			if (this.Param != null)
			{
				this.TextureAnimation = this.Param.TextureAnimation;
				if (this.Param.DamageBonus != null)
				{
					// The array is allocated once, at the source's length. ReloadParameter fills
					// it element by element, so the copy never shares the source's array.
					this.DamageBonus = new float[this.Param.DamageBonus.Length];
				}
			}
			this.ReloadParameter();
		}

		/// <summary>
		/// Every listed field is overwritten from Param. TextureAnimation and bulletKindName are
		/// not part of this list; they are set only in the constructor.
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
				// The loop length comes from this object's array, which was sized when it was
				// constructed.
				for (int i = 0; i < this.DamageBonus.Length; i++)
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
