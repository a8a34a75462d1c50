/*
 * Tracks the research of one technology for a holder: a remaining time that each UpdateProgress
 * counts down, a percentage progress, and the work done on completion. When the time reaches zero,
 * OnCompleteTech records completion in the faction's TechnologyManager, runs OnComplete and any
 * unit, building, bullet and free actions on the matching targets, and reloads the faction's
 * parameters if any of those actions ran. It then upgrades or hides the command button at the
 * technology's position, on the holder alone or on every object of the same kind. For target-only
 * technologies the holder's UniqueID is appended to Name, so research on different objects is
 * stored under different names.
 */
using System;
using System.Linq;

namespace thrts.Game
{
	internal class Technology<IHolder>
		where IHolder : ITargetObject
	{
		/// <summary>
		/// リサーチした技術を保有するオブジェクトを取得します。
		/// </summary>
		/// <value>リサーチした技術を保有するオブジェクト。</value>
		public IHolder Holder
		{
			get; private set;
		}

		/// <summary>
		/// リサーチする技術を定義する TechnologyParameter&lt;IHolder&gt; オブジェクトを取得します。
		/// </summary>
		/// <value>リサーチする技術を定義する TechnologyParameter&lt;IHolder&gt; オブジェクト。</value>
		public TechnologyParameter<IHolder> Parameter
		{
			get; private set;
		}

		/// <summary>
		/// リサーチする技術の名前を取得します。
		/// </summary>
		/// <value>リサーチする技術の名前。</value>
		public string Name
		{
			get; private set;
		}

		/// <summary>
		/// リサーチする技術の残り調査時間を取得します。
		/// </summary>
		/// <value>リサーチする技術の残り調査時間。</value>
		public int TechTime
		{
			get; private set;
		}

		/// <summary>
		/// この技術の調査の進み具合を 0～100 で表した値を取得します。
		/// </summary>
		/// <value>この技術の調査の進み具合を 0～100 で表した値。</value>
		public float Progress
		{
			get; private set;
		}

		/// <summary>
		/// この技術が現時点でリサーチされている状態である場合 true、そうでない場合 false を取得します。
		/// </summary>
		/// <value>この技術が現時点でリサーチされている状態である場合 true、そうでない場合 false。</value>
		public bool InProgress
		{
			// Depends only on TechTime, so a parameter with TechTime 0 is complete from creation
			// and its completion work never runs.
			get { return TechTime > 0; }
		}

		/// <summary>
		/// この技術が現時点でリサーチされている状態でない場合 true、そうでない場合 false を取得します。
		/// </summary>
		/// <value>この技術が現時点でリサーチされている状態でない場合 true、そうでない場合 false。</value>
		public bool IsComplete
		{
			get { return !InProgress; }
		}

		/// <summary>
		/// この技術が現在勉強さている状態であるか
		/// </summary>
		public bool CurrentStuding
		{
			// Set by Run and Cansel only; progress does not read it.
			get; private set;
		}

		/// <summary>
		/// ターゲットオブジェクトを指定して、Technologyクラスの初期化を行います。
		/// </summary>
		/// <param name="param">TechnologyParameter</param>
		/// <param name="holder">ターゲットオブジェクト</param>
		public Technology(TechnologyParameter<IHolder> param, IHolder holder)
		{
			this.Parameter = param;
			this.Name = param.Name;
			this.Holder = holder;
			
			/* 技術の名称を生成する */
			if (param.DoesOnlyTarget && this.Holder != null)
			{
				// For example, a name Armor on a holder with UniqueID 12 becomes Armor12.
				this.Name += this.Holder.UniqueID;	//パラメータがユニーク属性で保持されているとき、ユニークIDを加算
			}
			
			//技術の調査時間を取得
			this.TechTime = this.Parameter.TechTime;
		}

		public void Run()
		{
			this.CurrentStuding = true;
		}
		
		public bool ReplaceButton()
		{
			// With no holder, or a faction that is not a Faction, no button changes yet true is
			// still returned.
			if (this.Holder != null && this.Holder.Faction is Faction)
			{
				Faction owner = this.Holder.Faction as Faction;
				/* 置き換え処理 */
				/* ユニットの場合 */
				if (this.Holder is Unit)
				{
					Unit unit = this.Holder as Unit;
					
					/* 置き換え地点にあるボタンが技術革新前のボタンと同じであった場合、そのボタンを入れ替える */
					if (this.Parameter.DoesOnlyTarget)
					{
						// A target-only technology changes just this unit's button; otherwise
						// every unit of the owner with the same kind ID is changed.
						this.ReplaceButton(unit);
					}
					else
					{
						foreach (Unit alluni in owner.World_.UnitManager_.GetUnitsWithFactionIDAndKindID(owner.Index, owner.GetUnitKindID(unit.Parameter.GetType().FullName)))
						{
							this.ReplaceButton(alluni);
						}
					}
				}
				/* 建物製造の場合 */
				if (this.Holder is Building)
				{
					Building build = this.Holder as Building;
					
					/* 置き換え地点にあるボタンが技術革新前のボタンと同じであった場合、そのボタンを入れ替える */
					if (this.Parameter.DoesOnlyTarget)
					{
						this.ReplaceButton(build);
					}
					else
					{
						foreach (Building allbui in owner.World_.BuildingManager_.GetBuildingsWithFactionIDAndKindID(owner.Index, owner.GetBuildingKindID(build.Parameter.GetType().FullName)))
						{
							this.ReplaceButton(allbui);
						}
					}
				}
			}
			return true;
		}
		
		public bool ReplaceButton(Unit u)
		{
			if(u == null)
			{
				return false;
			}
			
			UserButtonParameterHolder<IUnit> button = u.TryGetButtonParameterHolder(this.Parameter.ButtonPosX, this.Parameter.ButtonPosY);
			if (button != null)
			{
				// With NextLevel 2 and three upgrade entries, entry 2 becomes current and is
				// shown; with two entries, or NextLevel 0, the button is hidden.
				if(this.Parameter.NextLevel > 0 && button.UpgradeButtonParameterList.Count > this.Parameter.NextLevel)
				{
					button.Current = button.UpgradeButtonParameterList[this.Parameter.NextLevel];
					button.Visible = true;
				}
				else
				{
					button.Visible = false;
				}
			}
			return true;
		}
		
		public bool ReplaceButton(Building b)
		{
			if(b == null)
			{
				return false;
			}
			
			// A building with no button at this position is left unchanged but still returns true.
			UserButtonParameterHolder<IBuilding> button = b.TryGetButtonParameterHolder(this.Parameter.ButtonPosX, this.Parameter.ButtonPosY);
			if (button != null)
			{
				if(this.Parameter.NextLevel > 0 && button.UpgradeButtonParameterList.Count > this.Parameter.NextLevel)
				{
					button.Current = button.UpgradeButtonParameterList[this.Parameter.NextLevel];
					button.Visible = true;
				}
				else
				{
					button.Visible = false;
				}
			}
			return true;
		}

		/// <summary>
		/// 技術革新を完了させます。
		/// </summary>
		public void OnCompleteTech()
		{
			// Completion is recorded in the manager before any actions run.
			if (this.Holder.Faction is Faction)
			{
				(this.Holder.Faction as Faction).TechnologyManager.CompleteTech(this.Name);
			}
			
			this.Parameter.OnComplete(this.Holder);

			// Makes ReloadParameters run once even when several actions ran.
			bool is_fact_invalid = false;
			if (this.Parameter.UnitTechAction != null)
			{
				// Only target names this faction holds as a unit kind are passed to the action;
				// the building and bullet loops filter the same way.
				foreach (string UnitKindName in this.Parameter.TechTargets.Where(a => this.Holder.Faction.ContainsUnitgKind(a)))
				{
					this.Parameter.UnitTechAction(this.Holder.Faction.GetUnitParameter(UnitKindName));
				}
				
				is_fact_invalid = true;
			}
			if (this.Parameter.BuildingTechAction != null)
			{
				foreach (string BuildingKindName in this.Parameter.TechTargets.Where(a => this.Holder.Faction.ContainsBuildingKind(a)))
				{
					this.Parameter.BuildingTechAction(this.Holder.Faction.GetBuildingParameter(BuildingKindName));
				}
				
				is_fact_invalid = true;
			}
			
			if (this.Parameter.BulletTechAction != null)
			{
				foreach(string bulletKindName in this.Parameter.TechTargets.Where(a => this.Holder.Faction.ContainsBulletKind(a)))
				{
					this.Parameter.BulletTechAction(this.Holder.Faction.GetBulletParameter(bulletKindName));
				}
				
				is_fact_invalid = true;
			}

			if (this.Parameter.FreeTechAction != null)
			{
				// Runs once for the whole faction and does not use TechTargets.
				this.Parameter.FreeTechAction(this.Holder.Faction.World, this.Holder.Faction);
				
				is_fact_invalid = true;
			}
			
			if (is_fact_invalid)
			{
				this.Holder.Faction.ReloadParameters();
			}
			
			// Buttons are changed after the parameters have been reloaded.
			this.ReplaceButton();
		}
		
		public void UpdateProgress()
		{
			if (!this.IsComplete)
			{
				this.TechTime --;
				// With TechTime 4 the calls give 3, 2, 1, 0 and progress 25, 50, 75, 100; the
				// fourth call then runs OnCompleteTech.
				this.Progress = (1F - (float)this.TechTime / (float)this.Parameter.TechTime) * 100F;
			}
			else
			{
				// Calls after completion return here, so the completion work runs only once.
				return;
			}
			
			// Completion runs in the same call that brings TechTime to zero.
			if (this.IsComplete)
			{
				this.OnCompleteTech();
			}
		}
		
		public void Cansel()
		{
			// Only clears the study flag; TechTime and Progress stay as they were.
			this.CurrentStuding = false;
		}
	}
}
