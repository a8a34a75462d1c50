/*
 * Holds one spell whose parameter and level are shared by every holder, while each holder's own
 * state lives in a SpellValue kept in spellValues. Holders must be registered with AppendHolder
 * before Update, DecCoolTime and InitSpellButtonStatus act on them. Passing null to Update or
 * DecCoolTime applies the call to every registered holder. Range and required-level properties
 * index the parameter arrays by the current Level, and LvUp refreshes each holder's spell buttons
 * after a level change.
 */
namespace thrts.Game {
	using System.Linq;

	/// <summary>魔法を格納するクラス</summary>
	/// <typeparam name="SpellHolder">魔法持つやつの型</typeparam>
	public class Spell<SpellHolder> : ISpell
		where SpellHolder : ITargetObject {
		/// <summary>魔法のレベル</summary>
		public int Level { get; private set; }
		/// <summary>魔法のパラメータインスタンス</summary>
		public SpellParameter<SpellHolder> Parameter { get; private set; }
		/// <summary>魔法の名前</summary>
		public string Name {
			get {
				if ( this.Parameter == null ) {
					return null;
				}
				return this.Parameter.Name;
			}
		}
		/// <summary>魔法の最大レベル</summary>
		public int MaxLevel {
			get {
				if ( this.Parameter == null ) {
					return 0;
				}
				return this.Parameter.MaxLevel;
			}
		}
		/// <summary>魔法の最大射程</summary>
		public float MaxRange {
			get {
				// Returns 0 instead of throwing when there is no parameter, no array, or Level is
				// past the array's end; for example, Level 3 with a three-element array gives 0.
				if ( this.Parameter == null || this.Parameter.MaxRanges == null || this.Parameter.MaxRanges.Length <= this.Level ) {
					return 0;
				}
				return this.Parameter.MaxRanges[ this.Level ];
			}
		}
		/// <summary>魔法の最小射程</summary>
		public float MinRange {
			get {
				if ( this.Parameter == null || this.Parameter.MinRanges == null || this.Parameter.MinRanges.Length <= this.Level ) {
					return 0;
				}
				return this.Parameter.MinRanges[ this.Level ];
			}
		}
		/// <summary>魔法を撃つのに必要なレベル</summary>
		public int RequireLevel {
			get {
				if ( this.Parameter == null || this.Parameter.RequireLevels == null || this.Parameter.RequireLevels.Length <= this.Level ) {
					return 0;
				}
				return this.Parameter.RequireLevels[ this.Level ];
			}
		}
		/// <summary>魔法が使えるかどうか</summary>
		public bool CanExec { get { return false; } }
		/// <summary>魔法のクールタイムが減っていくかどうか</summary>
		public bool BeDecCooltime { get { return this.beDecCooltime; } set { this.beDecCooltime = value; } }
		/// <summary>魔法のクールタイムのカウンタ</summary>
		public int CoolTimeCounter { get { return int.MaxValue; } set { } }
		/// <summary>Holderを指定してそのSpellValueを得る</summary>
		/// <param name="holder">得たいHolder</param>
		/// <returns>指定したHolderのSpellValue</returns>
		public SpellValue<SpellHolder> GetSpellValue( SpellHolder holder ) {
			// Unregistered holders give null rather than throwing.
			if ( !this.spellValues.ContainsKey( holder ) ) {
				return null;
			}
			return this.spellValues[ holder ];
		}
		/// <summary>Holderを指定してそのSpellValueを削除する</summary>
		/// <param name="holder">削除したいHolder</param>
		/// <returns>削除が成功したかどうか</returns>
		public bool RemoveSpellValue( SpellHolder holder ) {
			if ( !this.spellValues.ContainsKey( holder ) ) {
				return false;
			}
			return this.spellValues.Remove( holder );
		}
		/// <summary>
		/// Keyed by holder using the holder type's equality; each SpellValue is built with a
		/// reference back to this spell.
		/// </summary>
		protected System.Collections.Generic.Dictionary<SpellHolder, SpellValue<SpellHolder>> spellValues = new System.Collections.Generic.Dictionary<SpellHolder, SpellValue<SpellHolder>>();
		public bool beDecCooltime = true;
		/// <summary>コンストラクタ</summary>
		/// <param name="param">魔法のパラメータインスタンス</param>
		public Spell( SpellParameter<SpellHolder> param = null ) {
			// Without a parameter, Parameter stays null and Level stays 0, so the property getters
			// above return their defaults.
			if ( param != null ) {
				this.Parameter = param;
				this.Level = this.Parameter.DefaultLevel;
			}
		}
		/// <summary>SpellValueを登録する</summary>
		/// <param name="holder">SpellValueを持つや</param>
		/// <returns>登録に成功したかどうか</returns>
		public bool AppendHolder( SpellHolder holder ) {
			// Null and already-registered holders are rejected, so each holder has at most one
			// SpellValue.
			if ( holder == null ) {
				return false;
			}
			if ( this.spellValues.ContainsKey( holder ) ) {
				return false;
			}
			this.spellValues.Add( holder, new SpellValue<SpellHolder>( holder, this ) );
			return true;
		}
		/// <summary>このSpellをupdateする</summary>
		/// <param name="decTime">経過時間</param>
		/// <param name="h">Updateするユニット</param>
		public void Update( int decTime, SpellHolder h ) {
			// A non-null holder that was never registered is ignored.
			if ( h != null && this.spellValues.ContainsKey( h ) ) {
				this.spellValues[ h ].Update( decTime );
			} else if ( h == null ) {
				//nullが着たらすべてのやつをUpdateする
				this.spellValues.Values.ForEach( a => a.Update( decTime ) );
			}
		}
		/// <summary>クールタイムを減少させる</summary>
		/// <param name="h">減少させるやつ</param>
		/// <param name="decTime">減少量、通常１</param>
		public void DecCoolTime( SpellHolder h, int decTime ) {
			if ( h != null ) {
				// A named holder that no longer exists or is forbidden from spelling keeps its
				// cooldown. The null path below skips this check and decrements every entry.
				if ( !h.Exists() || h.IsForbiddenSpelling ) {
					return;
				}
			}
			if ( h != null && this.spellValues.Keys.Contains( h ) ) {
				this.spellValues[ h ].DecCoolTime( decTime );
			} else if ( h == null ) {
				//nullが着たらすべてのやつをクールタイムを減少させる
				this.spellValues.Values.ForEach( a => a.DecCoolTime( decTime ) );
			}
		}
		/// <summary>クールタイムを再設定する</summary>
		/// <param name="coolTime">デフォルトのクールタイムの%</param>
		public void ResetCoolTime( int coolTime = 0 ) {
			// Applies the same percentage to every registered holder.
			this.spellValues.Values.ForEach( a => a.ResetCoolTime( coolTime ) );
		}
		/// <summary>クールタイムの割合を得る</summary>
		/// <returns></returns>
		public float GetCoolTimeRate() { return 1; }
		/// <summary>にぎられるレベルのアップ</summary>
		/// <param name="inc">加算量</param>
		/// <returns>アップできたかどうか</returns>
		public bool LvUp( int inc = 1 ) {
			// The check compares only against MaxLevel. For example, Level 2, MaxLevel 3 and inc 2
			// gives 4 > 3, so nothing changes and false is returned.
			if ( this.Level + inc > this.Parameter.MaxLevel ) { return false; };
			this.Level += inc;
			this.spellValues.Values.ForEach( a => a.SetSpellButtons() );
			return true;
		}
		/// <summary>にぎられるレベルのダウン</summary>
		/// <param name="dec">減算量</param>
		/// <returns>ダウンできたかどうか</returns>
		public bool LvDown( int dec ) {
			// Reuses LvUp with a negative step, so the same MaxLevel check and button refresh
			// apply.
			return this.LvUp( -dec );
		}
		/// <summary>SpellButtonの状態初期化</summary>
		/// <param name="Holder">初期化するSpellの持ち主</param>
		public void InitSpellButtonStatus( SpellHolder Holder ) {
			if ( this.spellValues.Keys.Contains( Holder ) ) {
				this.spellValues[ Holder ].SetSpellButtons();
			}
		}
	}
}
