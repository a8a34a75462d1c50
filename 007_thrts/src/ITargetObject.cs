namespace thrts
{
	/// <summary>
	/// 戦場中に配置されてる戦況を演じる者達全員が持つプロパティ
	/// </summary>
	public interface ITargetObject
	{
		/// <summary>
		/// ゲーム上で戦況を演じるすべての者達の中で一意な値を保持する
		/// </summary>
		int UniqueID { get; }
		/// <summary>
		/// 所属している陣営
		/// </summary>
		IFaction Faction { get; }
		/// <summary>
		/// IDで階級分けっぽい感じに分ける
		/// </summary>
		int KindID { get; }
		string Name { get; }
		/// <summary>
		/// 今の座標
		/// </summary>
		Vector3D Pos { get; }
		bool IsForbiddenSpelling { get; set; }
		bool IsForbiddenAttacking { get; set; }
		bool Exists();

		/// <summary>
		/// あの警告ウィンド用を表示してくれるすごいプロパティ
		/// </summary>
		int[] Warnedtime { get; }
		int[] DamageStore { get; set; }

        bool IsStationableObject();
        bool IsNowStationable(IUnit u);

        bool IsHit(float posX, float posY, float radius);
    }
}
