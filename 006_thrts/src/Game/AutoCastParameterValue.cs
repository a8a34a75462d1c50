/*
 * Pairs an auto-cast parameter with the faction that owns it. Both are set once by the constructor
 * and are read-only from outside.
 */
using thrts.Game ;
namespace thrts.Game
{
	/// <summary>
	/// ボタンに保持させるオブジェクトです。
	/// </summary>
	class AutoCastParameterValue<ButtonHolder>
	{
		// プロパティ //

		/// <summary>
		/// 起動後のパラメータです。
		/// </summary>
		public AutoCastParameter<ButtonHolder> Parameter { get; private set; }
		public Faction Faction { get; private set; }

		// メソッド //

		public AutoCastParameterValue(AutoCastParameter<ButtonHolder> param, Faction fact)
		{
			this.Parameter = param;
			this.Faction = fact;
		}
		public void load()
		{
		}
	}
}
