namespace thrts {
	public interface ISpell {
		/// <summary>
		/// スペルのレベル
		/// </summary>
		int Level { get; }

		/// <summary>
		/// スペルの最大レベル
		/// </summary>
		int MaxLevel { get; }

		/// <summary>
		/// スペルの最大レンジ
		/// </summary>
		float MaxRange { get; }

		/// <summary>
		/// スペルの最小レンジ
		/// </summary>
		float MinRange { get; }

		/// <summary>
		/// スペルを覚えるために必要なレベル
		/// </summary>
		int RequireLevel { get; }

		/// <summary>
		/// スペルが発動できるかどうか。
		/// </summary>
		bool CanExec { get; }

		/// <summary>
		/// クールタイム減少のイベントを起こすかどうか。
		/// </summary>
		bool BeDecCooltime { get; set; }

		/// <summary>
		/// クールタイムのカウンタ
		/// </summary>
		int CoolTimeCounter { get; set; }

		/// <summary>
		/// クールタイムをリセットする
		/// </summary>
		/// <param name="cooltime">リセットする値。0の場合はParameter.CoolTimeが代入される</param>
		void ResetCoolTime(int cooltime=0);

		/// <summary>
		/// クールタイムの現値/最大
		/// </summary>
		/// <returns>クールタイムの現値/最大</returns>
		float GetCoolTimeRate();

		/// <summary>
		/// レベルを上げる。
		/// </summary>
		/// <param name="inc">増減する値。負数だとレベルが下がるよ</param>
		/// <returns>結果。最大レベルに達してたり、下がりすぎて0以下になってるとfalse</returns>
		bool LvUp(int inc=1);
    }
}
