/*
 * Runs one texture effect on the map. The constructor fixes its start position, color and
 * per-frame velocity, Update advances it only while the world lets games progress, and Draw
 * renders it through World.FieldScene. The map position pos is the source of truth, and position
 * holds its screen projection, refreshed whenever pos changes. Exists goes false when the lifetime
 * runs out or Stop is called, and Draw then does nothing.
 */
using umw;

namespace thrts.Game {
	class TextureEffect : ITextureEffect, IEffectCommon {
		Texture texture;

		umw.Vector2D position = new umw.Vector2D();
		umw.Color color = umw.Color.White;
		int drawPriority;
		umw.Point2D maptipPos;

		// エフェクトのパラメータ
		public bool Exists { get; private set; }
		public TextureEffectParameter Parameter { get; private set; }
		public World World { get; private set; }

		int time; // エフェクトを経過させた回数、描画にも利用

		Vector3D pos; // マップ上の現在の位置

		Vector3D velocity; // 毎フレーム加える変化量（0ならカラー変化のみ）
		IFaction faction;

		bool isColorChanged; // 色変化を使用するかどうか
		bool isPositionChanged;
		float rotation;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="world"></param>
		/// <param name="parameter"></param>
		/// <param name="pos"></param>
		/// <param name="velocity"></param>
		/// <param name="faction"></param>
		public TextureEffect(World world, TextureEffectParameterValue parameter, Vector3D pos, Vector3D velocity,
			IFaction faction) {

			World = world;
			Parameter = parameter.Parameter;
			this.texture = parameter.Texture;

			// エフェクトを生存状態にする
			Exists = true;

			// 位置は貰って変換する
			this.pos = pos;
			float x, y;
			Utl.MapPostoScreenPos(out x, out y, pos.X, pos.Y, pos.Z);
			position.X = x;
			position.Y = y;

			// 色変化をするならフラグを立てる
			if (parameter.Parameter.ColorVelocity.R != 0
				|| parameter.Parameter.ColorVelocity.G != 0
				|| parameter.Parameter.ColorVelocity.B != 0
				|| parameter.Parameter.ColorVelocity.A != 0) {
				// A color velocity of all zeros skips the per-frame color step entirely.
				isColorChanged = true;
			}

			// 引数をもとに作った色を流し込む
			color = new umw.Color(
				parameter.Parameter.Color.R,
				parameter.Parameter.Color.G,
				parameter.Parameter.Color.B,
				parameter.Parameter.Color.A);

			// 引数を流し込む（1フレームの動き量）
			this.faction = faction;
			this.velocity = velocity;

			// 移動させるかどうか
			if (velocity.X != 0.0f || velocity.Y != 0.0f || velocity.Z != 0.0f) {
				// With zero velocity, the effect stays where it was placed unless SetPosition
				// moves it.
				isPositionChanged = true;
			}
		}

		/// <summary>
		/// 毎フレームの算出・成長処理
		/// </summary>
		public void Update() {
			// While CanProgressGames returns false, time does not advance, so the lifetime, color
			// change and rotation all pause.
			if (World.CanProgressGames()) {
				UpdateGame();
			}
		}

		private void UpdateGame() {
			// エフェクトの発生と成長（大きさ、色）

			if (Parameter.Time <= time) Exists = false;

			if (isColorChanged) {
				// The velocity is added once per Update, so the color drifts linearly: an A
				// velocity of -0.1 starting from 1.0 reaches 0.7 after three steps.
				color.R += Parameter.ColorVelocity.R;
				color.G += Parameter.ColorVelocity.G;
				color.B += Parameter.ColorVelocity.B;
				color.A += Parameter.ColorVelocity.A;
			}

			if (isPositionChanged) {
				pos.X += velocity.X;
				pos.Y += velocity.Y;
				pos.Z += velocity.Z;
				float x, y;
				Utl.MapPostoScreenPos(out x, out y, pos.X, pos.Y, pos.Z);
				position.X = x;
				position.Y = y;
			}

			time++;
		}

		/// <summary>
		/// Replaces the map position and reprojects it, which lets a caller move an effect that has
		/// no velocity of its own.
		/// </summary>
		public void SetPosition(Vector3D pos) {
			this.pos = pos;
			float x, y;
			Utl.MapPostoScreenPos(out x, out y, pos.X, pos.Y, pos.Z);
			position.X = x;
			position.Y = y;
		}

		/// <summary>
		/// エフェクトを次のフレームで消します
		/// </summary>
		public void Stop() {
			Exists = false;
		}

		/// <summary>
		/// 描画
		/// </summary>
		public void Draw() {
			if (!Exists) return;

			// スクリーン外チェック
			umw.Vector2D drawPoint;
			drawPoint.X = position.X - World.UIScene.ViewStatus.ScreenPosition.X;
			drawPoint.Y = position.Y - World.UIScene.ViewStatus.ScreenPosition.Y;

			// Skips effects more than 256 pixels beyond any screen edge, measured after
			// subtracting the view's scroll offset.
			if (drawPoint.X < -256 || drawPoint.X > ScreenConfiguration.ScreenWidth + 256 ||
				drawPoint.Y < -256 || drawPoint.Y > ScreenConfiguration.ScreenHeight + 256) return;



			// 表示先がきちんと見えているかどうかの判定
			World.Map_.GetMapTipIndex(out maptipPos, pos.X, pos.Y);
			// The test uses the map tip under pos and the faction of the current player.
			if (!World.Map_.BeSeen(World.Factions[World.UIScene.CurrentPlayerID], maptipPos.X, maptipPos.Y)) return; // 完全に見えていなかったら描画しない

			//描画優先順位
			drawPriority = Utls.GetObjectDrawingPriority(drawPoint.Y, pos.Z) ;

			// 回転アニメーション
			rotation = time * this.Parameter.RotationVelocity;

			// 描画
			var drawPos = new umw.Vector3D(pos.X, pos.Y, pos.Z);
			// Is3DMode picks the path that takes rotation and Scale. The other path takes
			// Animation and IsHorizontal and passes a literal 0.
			if (Parameter.Is3DMode) {
				World.FieldScene.Draw3DTextureEffect(ref drawPos, texture, time, rotation, Parameter.Scale, ref color, Parameter);
			} else {
				World.FieldScene.DrawTextureEffect(ref drawPos, Parameter.Animation, texture, time, ref color, 0, Parameter.IsHorizontal);
			}
		}
	}
}
