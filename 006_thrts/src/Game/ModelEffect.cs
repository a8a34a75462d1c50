/*
 * Wraps a 3D model effect that is spawned at a position with a velocity, ages it each game frame
 * and adds it to or removes it from the field scene as its visibility changes. Update does nothing
 * while the world cannot progress; otherwise it moves the effect by its velocity, recomputes its
 * screen position and clears Exists once the elapsed frames reach Parameter.Time. Draw hides the
 * model when it is off screen, in an area the current player cannot see, or ally-only and seen by
 * another team, and keeps entered in step with whether the model is in the scene. Once Exists is
 * false Draw returns early, so removing a model that is still shown is left to Destroy.
 */
using umw;

namespace thrts.Game
{
	/// <summary>
	/// ユニットを撃ったときやユニットが他のユニットに被弾したときなどに追加されるモデルエフェクトを制御するオブジェクトのラッパークラス。
	/// </summary>
	internal class ModelEffect : IModelEffect
	{
		#region プロパティ

		/// <summary>
		/// 味方にしか見えないかどうかを取得、設定します。
		/// </summary>
		/// <value><c>true</c> if is shown to only ally; otherwise, <c>false</c>.</value>
		public bool IsShownToOnlyAlly
		{
			get; set;
		}

		/// <summary>
		/// モデルエフェクトの描画優先度。単位は整数。
		/// </summary>
		/// <value>モデルエフェクトの描画優先度。</value>
		private int drawPriority;

		/// <summary>
		/// モデルエフェクトのモデル
		/// </summary>
		umw.ModelObject3D model;

		/// <summary>
		/// このオブジェクトが存在するかどうかを表す bool 値を取得します。
		/// </summary>
		/// <value>このオブジェクトが存在するかどうかを表す bool 値。</value>
		public bool Exists
		{
			get; private set;
		}
		
		/// <summary>
		/// モデルエフェクトのパラメータ
		/// </summary>
		/// <value>モデルエフェクトのパラメータ</value>
		public ModelEffectParameter Parameter
		{
			get; private set;
		}
		
		/// <summary>
		/// モデルエフェクトが表示されているかどうか
		/// </summary>
		bool entered;
		
		/// <summary>
		/// マップチップのポジション
		/// </summary>
		umw.Point2D maptipPos;
		
		#endregion
		
		#region インターフェースメンバー
		
		/// <summary>
		/// Frames elapsed, counted up in UpdateGame.
		/// </summary>
		int time;
		Vector3D pos;
		Vector3D velocity;
		Vector3D rot;
		/// <summary>
		/// Starts at unit scale, so an effect with no SetScale call draws at model size.
		/// </summary>
		Vector3D scale = new Vector3D(1f, 1f, 1f);
		/// <summary>
		/// The screen-space position derived from pos, used by Draw for culling.
		/// </summary>
		umw.Vector2D position;
		IFaction faction;
		public World World
		{
			get; private set;
		}
		/// <summary>
		/// Set only by the constructor from a nonzero velocity; SetPosition can still move a still
		/// effect.
		/// </summary>
		bool isPositionChanged;
		
		#endregion

		//仮にエフェクトの回転としておく
		float rotation;

		public ModelEffect(World world, ModelEffectParameterValue parameter, Vector3D pos, Vector3D velocity, IFaction faction)
		{
			this.World = world;

			this.Parameter = parameter.Parameter;
			this.model = GraphicsManager.CreateModelObject3D(parameter.Model);
			this.Exists = true;
			this.pos = pos;
			float x, y;
			Utl.MapPostoScreenPos(out x, out y, pos.X, pos.Y, pos.Z);
			this.position.X = x;
			this.position.Y = y;
			this.faction = faction;
			this.velocity = velocity;
			if (velocity.X != 0 || velocity.Y != 0 || velocity.Z != 0)
			{
				this.isPositionChanged = true;
			}
			this.IsShownToOnlyAlly = false;
		}

		public void Update()
		{
			if (this.World.CanProgressGames() == true)
			{
				UpdateGame();
			}
		}

		private void UpdateGame()
		{
			// Checked before time is incremented. With Time 2, the third UpdateGame sees time 2
			// and clears Exists, but that frame still moves the effect and counts up.
			if (this.Parameter.Time <= this.time)
			{
				this.Exists = false;
			}

			if (this.isPositionChanged)
			{
				this.pos.X += this.velocity.X;
				this.pos.Y += this.velocity.Y;
				this.pos.Z += this.velocity.Z;

				float x, y;
				Utl.MapPostoScreenPos(out x, out y, this.pos.X, this.pos.Y, this.pos.Z);
				this.position.X = x;
				this.position.Y = y;
			}

			this.time ++;
		}
		
		/// <summary>
		/// このエフェクトのポジションを`pos'で指定した座標に設定します。
		/// </summary>
		/// <param name="pos">The position.</param>
		public void SetPosition(Vector3D pos)
		{
			this.pos = pos;
			float x, y;
			Utl.MapPostoScreenPos(out x, out y, pos.X, pos.Y, pos.Z);
			this.position.X = x;
			this.position.Y = y;
		}
		
		public void SetRotation(Vector3D rot)
		{
			this.rot = rot;
		}
		
		public void SetScale(Vector3D scale)
		{
			this.scale = scale;
		}

		/// <summary>
		/// 更新処理を止めます。
		/// </summary>
		public void Stop()
		{
			this.Exists = false;
		}

		/// <summary>
		/// インスタンスを描画します
		/// </summary>
		public void Draw()
		{
			if (!this.Exists)
			{
				return;
			}

			umw.Vector2D point;
			point.X = this.position.X - this.World.UIScene.ViewStatus.ScreenPosition.X;
			point.Y = this.position.Y - this.World.UIScene.ViewStatus.ScreenPosition.Y;
			// Keeps a 256-pixel margin past each screen edge so an effect near the edge is not
			// dropped too early.
			if (point.X < -256 || point.X > ScreenConfiguration.ScreenWidth + 256 ||
				point.Y < -256 || point.Y > ScreenConfiguration.ScreenHeight + 256)
			{	//画面外に来ていたら
				if (this.entered)
				{
					this.World.FieldScene.RemoveObject(this.model);
					this.entered = false;
				}
				return;
			}

			// Converts the map position to a tile index for the fog-of-war check against the
			// current player's faction.
			World.Map_.GetMapTipIndex(out this.maptipPos, this.pos.X, this.pos.Y);
			if (!this.World.Map_.BeSeen(World.Factions[World.UIScene.CurrentPlayerID], this.maptipPos.X, this.maptipPos.Y))
			{	//プレイヤーが見れないエリアなら
				if (this.entered)
				{
					this.World.FieldScene.RemoveObject(this.model);
					this.entered = false;
				}
				return;
			}
			
			// A null faction skips the team check, so the effect shows to every player.
			if (this.IsShownToOnlyAlly && this.faction != null && !World.IsSameTeam(faction, World.Factions[World.UIScene.CurrentPlayerID]))
			{	//味方専用のエフェクトで、味方陣営でないなら
				if (this.entered)
				{
					this.World.FieldScene.RemoveObject(this.model);
					this.entered = false;
				}
				return;
			}

			// Y and Z are swapped, so the game's height Z becomes the model's second axis;
			// rotation and scale follow the same order.
			umw.Vector3D positionVector = new umw.Vector3D(this.pos.X, this.pos.Z, this.pos.Y);
			this.model.SetPosition(ref positionVector);
			umw.Vector3D rotationVector = new umw.Vector3D(this.rot.X, this.rot.Z, this.rot.Y);
			this.model.SetRotation(ref rotationVector);
			umw.Vector3D scaleVector = new umw.Vector3D(this.scale.X, this.scale.Z, this.scale.Y); //umwにバグがあるのでizを指定しておく
			this.model.SetScale(ref scaleVector);

			// The model is added only on entering view, so it is not added twice to the scene.
			if (!this.entered)
			{
				this.World.FieldScene.AddObject(this.model);
				this.entered = true;
			}
		}
		
		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public void Destroy()
		{
			// Removes the model only if it is shown, so calling this more than once is harmless.
			if (this.entered)
			{
				this.World.FieldScene.RemoveObject(this.model);
				this.entered = false;
			}
		}
	}
}
