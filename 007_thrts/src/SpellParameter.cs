/*
 * Abstract base describing a spell for a unit or building. It is generic over the holder type, and
 * IButtonHolder here is a type parameter, not an interface. Per-level data sits in four-entry
 * arrays: required levels 1, 3, 5 and 7, max and min ranges, and cool times. DefaultSpellButton
 * and DefaultAutoCast pick the entry at DefaultLevel from the optional button and autocast arrays.
 * Subclasses set the protected-set properties and override OnUpdate, OnLvUp and CanExec, which by
 * default does nothing, does nothing, and returns true.
 */
namespace thrts
{
	/// <summary>ビルディング/ユニットの、スペルボタン／オートキャストボタンパラメータ</summary>
	public abstract class SpellParameter<IButtonHolder>
	{
		/// <summary>初期設定のレベル</summary>
		public int DefaultLevel { get; protected set; }

		/// <summary>最大レベル</summary>
		public int MaxLevel { get; protected set; }

		/// <summary>呪文の名前</summary>
		public string Name { get; protected set; }
		/// <summary>呪文のレベル情報</summary>
		public static string LevelHolderName = "スペルポイント";
		/// <summary>呪文の説明</summary>
		public string Description = string.Empty;
		/// <summary>呪文の効果説明</summary>
		public string[] EffectDescriptions { get; protected set; }

		/// <summary>この呪文を習得するに確保するべき、呪文ポイントのレベル</summary>
		public int[] RequireLevels = { 1, 3, 5, 7 };

		/// <summary>呪文の最大の射程</summary>
		public float[] MaxRanges = new float[4];
		/// <summary>呪文の最小の射程</summary>
		public float[] MinRanges = new float[4];

		/// <summary>呪文クールタイム</summary>
		public int[] CoolTimes = { 0, 0, 0, 0 };

		/// <summary>パッシブ呪文かどうか</summary>
		public bool IsPassive;

		/// <summary>地点指定型の呪文かどうか</summary>
		public bool IsPointIndicator = false;

		/// <summary>UI上の呪文ボタンの位置</summary>
		public ButtonPosition ButtonPosX { get; protected set; }
		public ButtonPosition ButtonPosY { get; protected set; }

		/// <summary>UI上のレベルアップボタンの位置</summary>
		public ButtonPosition LvUpButtonPosX { get; protected set; }

		/// <summary>UI上のレベルアップボタンの位置</summary>
		public ButtonPosition LvUpButtonPosY { get; protected set; }

		/// <summary>呪文のボタン効果描写用</summary>
		public ButtonParameter<IButtonHolder>[] SpellButtons { get; set; }
		/// <summary>
		/// Returns null when the array is missing or too short. Example: with DefaultLevel 0 and
		/// three buttons, entry 0 is returned. With DefaultLevel 3, Length 3 is not greater than 3,
		/// so the result is null.
		/// </summary>
		public ButtonParameter<IButtonHolder> DefaultSpellButton { get { return this.SpellButtons != null && this.SpellButtons.Length > this.DefaultLevel ? this.SpellButtons[this.DefaultLevel] : null; } }

		/// <summary>スペルのレベルを上げるボタン</summary>
		public ButtonParameter<IButtonHolder> LevelUpSpellButton { get; set; }

		/// <summary>自動スペル用パラメータ</summary>
		public AutoCastParameter<IButtonHolder>[] SpellAutoCasts { get; set; }
		/// <summary>
		/// Same bounds rule as DefaultSpellButton, applied to SpellAutoCasts.
		/// </summary>
		public AutoCastParameter<IButtonHolder> DefaultAutoCast { get { return this.SpellAutoCasts != null && this.SpellAutoCasts.Length > this.DefaultLevel ? this.SpellAutoCasts[this.DefaultLevel] : null; } }

		/// <summary>
		/// Protected, so only subclasses can be constructed.
		/// </summary>
		protected SpellParameter() { }

		/// <summary>毎フレーム呼び出される</summary>
		public virtual void OnUpdate(IButtonHolder holder){ }

		/// <summary>呪文レベルが上がったときに呼び出されます。</summary>
		public virtual void OnLvUp(IFaction faction, int lv) { }

		/// <summary>実行できるか返す</summary>
		public virtual bool CanExec(IUnit unit) { return true; }
	}
}
