/*
 * Represents one bomb slot of a faction. It is constructed with the world, its parameter and its
 * slot index. Load then binds it to a faction, picks the cut-in texture that matches the display
 * width, and builds its button. ShowCutin plays the cut-in sound and adds a cut-in actor to the UI
 * scene, and does nothing when no texture was loaded. Faction and Button are set only by Load, so
 * Load must run before either is used.
 */
using System;

using umw;

namespace thrts.Game
{
	/// <summary>
	/// 爆弾クラス
	/// </summary>
	internal class Bomb : IBomb
	{
		//World property は IUnitContainer との競合を防ぐために付けています

		public IWorld World { get; private set; }

		public IFaction Faction { get; private set; }
		public BombParameter Parameter { get; private set; }
		public bool IsRandom { get; private set; /* ランダム爆弾か否か / Is this bomb random bomb */ }

		public ButtonCoreMember<IBomb> Button { get; private set; }

		/// <summary>
		/// Slot position; Load places the button at x = Index * width + width / 2.
		/// </summary>
		public int Index { get; private set; /* インデックス / index */ }

		/// <summary>爆弾を使用した時のカットテクスチャ / Cutin texture when use a bomb</summary>
		public Texture CutinTexture { get; private set; }

		public Bomb( IWorld world, BombParameter param, int index, bool isRandom = false )
		{
			this.World = world;
			this.Parameter = param;
			this.Index = index;
			this.IsRandom = isRandom;
		}

		/// <summary>
		/// カットインを表示する
		/// </summary>
		public void ShowCutin()
		{
			// CutinTexture stays null when there is no entry for the faction's parameter type or
			// when the display width is neither 1280 nor 800.
			if( CutinTexture == null )
			{
				return;
			}

			( this.World as World ).InternalSoundEffect[ "Cutin" ].Play();

			var actor = new BombCutinActor( this.World as World, this.CutinTexture, 100 );
			( this.World as World ).UIScene.AddActor( actor );
		}

		/// <summary>
		/// 爆弾を読込み
		/// </summary>
		/// <exception cref="LoadException"></exception>
		public void Load( IFaction faction )
		{
			this.Faction = faction;

			// Cut-in tables are keyed by the full type name of the faction's parameter.
			if( Core.DisplaySize.X == 1280 && this.Parameter.BombCutin1280.ContainsKey( faction.Parameter.GetType().FullName ) )
			{
				var path = this.Parameter.BombCutin1280[ faction.Parameter.GetType().FullName ];
				this.CutinTexture = Utls.LoadTextureDDSorPNG( path );

				// ファイルが見つかるはずなのに見つからない場合、エラーを吐く
				if( this.CutinTexture == null )
				{
					// An entry that exists but whose texture cannot be loaded is a load error, not
					// a silent skip.
					throw new LoadException( "{0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Parameter.GetType().FullName, path );
				}
			}

			// 画面解像度が800wなら選ばれる
			if( Core.DisplaySize.X == 800 && this.Parameter.BombCutin800.ContainsKey( faction.Parameter.GetType().FullName ) )
			{
				var path = this.Parameter.BombCutin800[ faction.Parameter.GetType().FullName ];
				this.CutinTexture = Utls.LoadTextureDDSorPNG( path );

				// ファイルが見つかるはずなのに見つからない場合、エラーを吐く
				if( this.CutinTexture == null )
				{
					throw new LoadException( "{0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Parameter.GetType().FullName, path );
				}
			}

			// ボタンパラメータ読込
			var temp = new NotUseUniqueIDUserButtonParameter<IBomb>();
			temp.SetParameter( this.Parameter.ButtonParameter, null );	// このパラメータは GenerateCreate 命令しか使用しない
			temp.Load( path => Utls.LoadTextureDDSorPNG( path ) );

			// ボタンコア読込
			this.Button = new ButtonCoreMember<IBomb>( temp );

			// ボタン座標設定
			switch( Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution )
			{
				case Setting_ReaderWriter.Resolution.NORMAL:
					// For example, a 64×64 button with Index 2 is centered at (160, 32), the third
					// slot along the top edge; resolutions other than these two cases leave
					// Position unset.
					this.Button.Position = new Point2D( this.Index * this.Button.Size.Width + this.Button.Size.Width / 2, this.Button.Size.Height / 2 );
					break;

				case Setting_ReaderWriter.Resolution.SMALL:
					this.Button.Position = new Point2D( this.Index * this.Button.Size.Width + this.Button.Size.Width / 2, this.Button.Size.Height / 2 );
					break;
			}
		}
	}
}
