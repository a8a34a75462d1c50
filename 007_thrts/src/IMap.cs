namespace thrts {
	public interface IMap {
		int Count { get; }
		float GetHeightOnPoint(float x,float y);
		/// <summary>
		/// 敵ユニットから見えているか
		/// </summary>
		/// <param name="faction">敵のこと</param>
		/// <param name="tipX">x座標</param>
		/// <param name="tipY">y座標</param>
		bool BeSeen(IFaction faction,int tipX, int tipY);

		/// <summary>
		/// プレイヤー視点で公開しているか
		/// </summary>
		/// <param name="faction">プレイヤーたちのこと</param>
		/// <param name="tipX">x座標</param>
		/// <param name="tipY">y座標</param>
		bool BeOpened(IFaction faction, int tipX, int tipY);
		Point2D GetMapTipIndex(float fieldX, float fieldY);
		/// <param name="faction">プレイヤーたちのこと</param>
		void OpenAll(IFaction faction);
		bool IsSpecialArea(int mapTipX, int mapTipY);
		void AddSpecialArea(int mapTipX, int mapTipY, int lifeTime);
		void AddSpecialArea(int mapTipX, int mapTipY);
		void DecreaseSpecialArea(int mapTipX, int mapTipY);
		void RemoveSpecialArea(int mapTipX, int mapTipY);
	}
}
