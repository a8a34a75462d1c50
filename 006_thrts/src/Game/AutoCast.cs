/*
 * Repeats an action from the parameter on a unit or building at a fixed frame interval while it is
 * enabled. The constructor and SetParameter copy the interval, the default on/off state and the
 * spell flag from the parameter. Update is called each frame: it counts the interval down and
 * fires CastAction when the counter reaches zero. The toggles turn the cast on only if an action
 * exists and report the new state through OnToggle, and InitButtonStatus links this instance to
 * the holder's button at the parameter's position.
 */
using System;

namespace thrts.Game
{
	/// <summary>
	/// ユニット/建物の自動実行処理を制御するためのクラスです。
	/// CastActionで、指定した処理を一定時間ごとに行い続けます。
	/// プレイヤーがオン/オフを決定することができます。
	/// コアクラスとしてAutoCastCoreMemberがあります
	/// </summary>
	internal class AutoCast<IButtonHolder> : IAutoCast<IButtonHolder>
	{
		/// <summary>
		/// Autocastが有効かどうか
		/// パラメータに依存しない値です。
		/// </summary>
		private bool isEnable;
		
		/// <summary>
		/// Autocastを所有している陣営
		/// </summary>
		/// <value>The faction.</value>
		public IFaction Faction
		{
			get
			{
				return Faction_;
			}
		}
		
		public Faction Faction_
		{
			get;
			private set;
		}

		/// <summary>
		/// AutoCastを保持するUnit or Building
		/// </summary>
		public IButtonHolder Holder
		{
			get; private set;
		}

		/// <summary>
		/// AutoCastの引数情報
		/// </summary>
		public AutoCastParameter<IButtonHolder> Parameter
		{
			get; private set;
		}

		/// <summary>
		/// AutoCastの名前
		/// </summary>
		public string Name
		{
			get
			{
				// Null until a parameter is set, which lets the first SetParameter accept any
				// name.
				if (this.Parameter == null)
				{
					return null;
				}
				return this.Parameter.Name;
			}
		}

		/// <summary>
		/// Autocastを呼ぶ時間感覚。単位はフレームです。
		/// </summary>
		public int CastInterval
		{
			get; private set;
		}
		
		/// <summary>
		/// Autocastが有効かどうか
		/// </summary>
		public bool IsEnable
		{
			get { return this.isEnable; }
			set { this.isEnable = value; }
		}
		
		/// <summary>
		/// スペルオートキャストで、発動に魔力を必要とするか
		/// </summary>
		public bool IsSpellAutocast
		{
			get;
			set;
		}
		
		/// <summary>
		/// 次に動作を行うまでのカウンタ。単位はフレーム。
		/// </summary>
		/// <value>The counter.</value>
		private int autoCastCounter
		{
			get;
			set;
		}

		public AutoCast(World world, AutoCastParameter<IButtonHolder> parameter, IButtonHolder holder)
		{
			// With a null parameter the instance stays disabled, with interval 0 and no name.
			this.IsEnable = false;
			this.IsSpellAutocast = false;
			this.Holder = holder;
			if (parameter != null)
			{
				this.Parameter = parameter;
				this.CastInterval = this.Parameter.CastInterval;
				this.IsEnable = this.Parameter.DefaultAutoCastEnable;
				this.IsSpellAutocast = this.Parameter.IsSpellAutocast;
			}
			// Starting at 0 makes the first enabled Update fire straight away.
			this.autoCastCounter = 0;
		}

		/// <summary>
		/// Parameter nullチェック、Nameの同一チェック、現在のトグル状態の反映 *値の設定*
		/// </summary>
		/// <returns><c>true</c>, if parameter was set, <c>false</c> otherwise.</returns>
		/// <param name="parameter">Parameter.</param>
		public bool SetParameter(AutoCastParameter<IButtonHolder> parameter)
		{
			if (parameter == null)
			{
				return false;
			}
			// Once this has a name, a parameter with a different name is rejected and nothing
			// changes.
			if (this.Name != null && !parameter.Name.Equals(this.Name))
			{
				return false;
			}

			// XML切り替え時: 状態とパラメータの初期値のトグルが一致していないときは、現在のトグル値のみを反映したままにする
			if (this.Parameter == null || this.Parameter.DefaultAutoCastEnable == this.IsEnable)
			{
				// The new default is taken only while the current state still equals the old
				// default. If the old default was off and the player turned it on, it stays on
				// even when the new default is off.
				this.IsEnable = parameter.DefaultAutoCastEnable;
			}
			this.CastInterval = parameter.CastInterval; // 間隔は随時更新
			this.Parameter = parameter;
			// Resetting the counter makes the next enabled Update fire at once under the new
			// parameter.
			this.autoCastCounter = 0;
			return true;
		}
		
		/// <summary>
		/// Autocastの更新処理
		/// </summary>
		/// <returns></returns>
		public bool Update()
		{
			// Autocastが無効の場合
			if (!this.IsEnable)
			{
				// While disabled the counter is not decremented, so the countdown pauses rather
				// than running on.
				return false;
			}
			// Autocastが有効だがカウンタが0以下の場合に、CastActionを呼び出す
			if (autoCastCounter <= 0)
			{
				if (this.Parameter.CastAction != null)
				{
					this.Parameter.CastAction(this.Holder);
				}
				
				// With interval 3 the action fires on update 1, the counter goes 3 to 2, updates 2
				// and 3 bring it to 0, and update 4 fires again, so it fires every third update.
				// Interval 0 fires on every update.
				this.autoCastCounter = this.Parameter.CastInterval;
			}

			this.autoCastCounter--; //ここで、インターバルタイムを処理する
			return true;
		}

		/// <summary>
		/// Autocastをトグルする
		/// </summary>
		/// <returns></returns>
		public bool ToggleAutoCast(IButtonHolder holder, UserButtonParameter<IButtonHolder> button)
		{
			// With no CastAction the cast is forced off instead of flipped.
			if (this.Parameter.CastAction != null)
			{
				this.IsEnable = !this.IsEnable;
			}
			else
			{
				this.IsEnable = false;
			}
			// Reports the holder that was passed in, not the stored Holder.
			this.Parameter.OnToggle(holder, this.IsEnable);

			return this.IsEnable;
		}
		
		/// <summary>
		/// Autocastをトグルする
		/// </summary>
		/// <returns></returns>
		public bool ToggleAutoCast()
		{
			if (this.Parameter.CastAction != null)
			{
				this.IsEnable = !this.IsEnable;
			}
			else
			{
				this.IsEnable = false;
			}
			this.Parameter.OnToggle(this.Holder, this.IsEnable);
			
			return this.IsEnable;
		}

		/// <summary>
		/// Autocastの状態を返す
		/// </summary>
		/// <returns><c>true</c>, if auto cast state was gotten, <c>false</c> otherwise.</returns>
		public bool GetAutoCastState()
		{
			return this.IsEnable;
		}
		
		/// <summary>
		/// Autocastを無効化する
		/// </summary>
		public void DisableAutoCast()
		{
			// Unlike the toggles, this does not call OnToggle.
			this.IsEnable = false;
		}
		
		/// <summary>
		/// Autocastのステータスを初期状態にもどす処理
		/// </summary>
		public void InitButtonStatus()
		{
			// Nothing is bound without a parameter or when the parameter has no button set up.
			if (this.Parameter == null)
			{
				return;
			}
			if (!this.Parameter.IsButtonSetup)
			{
				return;
			}

			if(this.Holder is ITargetObject)
			{
				if (this.Holder is Unit)
				{
					Unit unit = this.Holder as Unit;
					UserButtonParameterHolder<IUnit> button = unit.GetButtonParameterHolder(this.Parameter.ButtonPosX, this.Parameter.ButtonPosY);
					if (button != null)
					{
						// The lambda gives this instance only when its type argument is exactly
						// IUnit; for any other type argument the as-cast gives null.
						button.SetAutoCast(unit, _ => this as AutoCast<IUnit>);
					}
				}
				// A separate check rather than else-if, so the unit and building branches are
				// tested on their own.
				if (this.Holder is Building)
				{
					Building build = this.Holder as Building;
					UserButtonParameterHolder<IBuilding> button = build.GetButtonParameterHolder(this.Parameter.ButtonPosX, this.Parameter.ButtonPosY);
					if (button != null)
					{
						button.SetAutoCast(build, holder => this as AutoCast<IBuilding>);
					}
				}
			}
		}
	}
}
