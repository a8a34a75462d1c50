/*
 * Runs one computer-controlled faction. The constructor builds a COMController for the world,
 * faction and difficulty. Initialize and Update each step that controller first, then pass it to
 * the matching callback on the thrts.COM instance.
 */
namespace thrts.Game {
	class COM {
		/// <summary>ワールドのインスタンス</summary>
		World world;
		/// <summary>COMが動かす側</summary>
		Faction faction;
		/// <summary>COMの動くだけの関数を持ったクラス</summary>
		COMController comController;
		/// <summary>こいつ</summary>
		thrts.COM com;

		/// <summary>コンストラクタ</summary>
		/// <param name="world">ワールドのインスタンス</param>
		/// <param name="com">こいつ</param>
		/// <param name="faction">COMが動かす側</param>
		/// <param name="difficulty">難易度</param>
		public COM( World world, thrts.COM com, Faction faction, COMDifficulty difficulty ) {
			this.world = world;
			this.faction = faction;
			this.com = com;
			this.comController = new COMController( world, faction, difficulty );
		}

		/// <summary>初期化処理</summary>
		public void Initialize() {
			this.comController.Initialize();
			this.com.OnInitialize( this.comController );
		}

		/// <summary>毎フレームの処理</summary>
		public void Update() {
			// The controller is stepped before OnUpdate, so the callback sees this frame's state.
			this.comController.Update();
			this.com.OnUpdate( this.comController );
		}
	}
}
