/*
 * Holds the entries of a building's action queue and the one that runs a research. The abstract
 * base keeps the display text, queue ID, owning faction and a four-slot cost array; subclasses
 * fill the costs, advance progress in Update and report completion. TechnologyQueueElement finds
 * its technology by name in the faction's TechnologyManager, copies its four costs, starts it with
 * Run and builds a button that shows the research percentage. Update advances the technology once
 * per speed step, and OnCanceled refunds the costs and removes the technology from the manager.
 */
using System;
using System.Linq;

namespace thrts.Game
{
	internal abstract class  ActionQueueElement
	{
		/* メンバ */
		/// <summary>
		/// 一意番号
		/// </summary>
		/// <value>The unique I.</value>
		public  int				UniqueID{ get; private set; }
		/// <summary>
		/// May be null; ProductDescription then returns an empty string instead.
		/// </summary>
		protected string         representedName;
		public    string         ProductDescription
		{
			get
			{
				if(this.representedName != null)
				{
					return this.representedName;
				}
				else
				{
					return string.Empty;
				}
			}
		}
		/// <summary>
		/// Indexed 0 to 3, the same resource indices that OnCanceled passes to IncResource when it
		/// refunds.
		/// </summary>
		protected int[]          costs = new int[4];
		public    string         Name = string.Empty;
		protected Faction        faction;
		protected IBuilding	     zx;
		public abstract ButtonCoreMember<IBuilding> Button{ get; }
		protected bool 			concurrentlyProduceable;
		/// <summary>
		/// Assignments through this setter are discarded, so the value only changes through the
		/// protected field, which the constructor sets to false.
		/// </summary>
		public bool 			ConcurrentlyProduceable
		{
			get
			{
				return this.concurrentlyProduceable;
			}
			set
			{
				return;
			}
		}

		/* メソッド */
		public ActionQueueElement(string representedName, IBuilding building, string name, int uniqueID)
		{
			this.representedName = representedName;
			this.zx = building;
			this.UniqueID = uniqueID;
			// An explicit cast, so the building's faction must be a Faction instance or
			// construction throws InvalidCastException.
			this.faction = (Faction)building.Faction;
			this.Name = name;
			this.concurrentlyProduceable = false;
		}

		public abstract bool CanAddQueue(ActionQueue willBeQueue);
		public abstract void Update(int speed);
		public abstract bool OnCompleted();
		public abstract void OnCanceled();
		public abstract bool IsCompeted();
		public abstract float GetProgress();
	}
	
	internal class TechnologyQueueElement : ActionQueueElement
	{
		int                  time;
		Building             building;
		Technology<ITargetObject> technology;
		/// <summary>
		/// 技術アクションキュー要素保有クラス
		/// </summary>
		/// <value>The technology.</value>
		public  Technology<ITargetObject>                  Technology
		{
			get
			{
				return technology;
			}

			private set{}
		}

		ButtonCoreMember<IBuilding> button;
		public override ButtonCoreMember<IBuilding> Button
		{
			get
			{
				return this.button;
			}
		}

		public TechnologyQueueElement(string representedName, Building building, string name, int uniqueID)
			: base(representedName, building, name, uniqueID)
		{
			// A name with no technology in the faction's manager makes the constructor throw
			// NotFoundException instead of leaving the field null.
			Technology<ITargetObject> technology = this.faction.TechnologyManager.GetTechnologyWithName(name);
			
			if (technology != null)
			{
				this.technology = technology;
			}
			else
			{
				throw new NotFoundException("{0} : {1} が見つかりません。", building.GetType().FullName, name);
			}
			
			// Parameter.Costs must have at least four entries.
			for (int i = 0; i < 4; i ++)
			{
				this.costs[i] = technology.Parameter.Costs[i];
			}
			
			this.building = building;
			// Replaces the name passed to the constructor with the parameter's type name.
			this.Name  = technology.Parameter.GetType().FullName;

			// Run only marks the technology as being studied; progress still advances through
			// Update.
			technology.Run();

			// Built last because GetButton reads both the technology and the building set above.
			this.button = this.GetButton();
		}
		
		/// <summary>
		/// 技術がキューに登録できるかどうか
		/// </summary>
		/// <returns><c>true</c> if this instance can add queue; otherwise, <c>false</c>.</returns>
		/// <param name="willBeQueue">Will be queue.</param>
		public override bool CanAddQueue(ActionQueue willBeQueue)
		{
			// Keeps the queued elements whose button has the same queue-kind ID as this one and
			// passes that sequence to IsEmpty; an element with a null button, or a null button
			// here, never matches.
			return willBeQueue.Where(queue => queue.Button != null && this.Button != null && queue.Button.Parameter.UniqueIDofQueueKind == this.Button.Parameter.UniqueIDofQueueKind)
				.Skip(0).IsEmpty();
		}
		
		public override void Update(int speed)
		{
			// With speed 3, UpdateProgress runs three times in one frame; zero or a negative speed
			// advances nothing.
			for(int i = 0; i < speed; i ++)
			{
				this.technology.UpdateProgress();
			}
		}

		/// <summary>
		/// Only reports completion; the completion effects already ran inside
		/// Technology.UpdateProgress on the step that reached zero.
		/// </summary>
		public override bool OnCompleted()
		{
			return this.technology.IsComplete;
		}
		
		public override void OnCanceled()
		{
			// Refunds costs[i] to resource i for each of the four slots.
			Enumerable.Range(0, 4).ForEach(i =>
			{
				this.faction.IncResource(i, this.costs[i]);
			});

			this.technology.Cansel();
			// Removes by the technology's Name, which can carry the holder's UniqueID suffix.
			this.building.Faction_.TechnologyManager.RemoveTechnologyWithName(this.technology.Name);

			// Leaves the entry at 0 whether or not it already existed.
			if (this.building.UserValues.ContainsKey("wait_enqueue_auto_production_key"))
			{
				this.building.UserValues["wait_enqueue_auto_production_key"] = 0;
			}
			else
			{
				this.building.UserValues.Add("wait_enqueue_auto_production_key", 0);
			}
		}

		public override bool IsCompeted()
		{
			return this.technology.IsComplete;
		}
		
		public override float GetProgress()
		{
			return this.technology.Progress;
		}

		private ButtonCoreMember<IBuilding> GetButton()
		{
			// The texture comes from the building's button at the technology's grid position; with
			// no texture, no queue button is made.
			umw.Texture texture = building.GetButtonParameterHolder(this.technology.Parameter.ButtonPosX, this.technology.Parameter.ButtonPosY).Current.Texture;
			
			if (texture != null)
			{
				UserButtonParameter<IBuilding> parameter = new NotUseUniqueIDUserButtonParameter<IBuilding>();

				// 技術開発状況
				parameter.SetParameter(
					new QueueButtonParameter<IBuilding>(((OptionalParameter) => { return new ColorTextLine[]{this.representedName + this.GetProgress().ToString("##0.").PadLeft(5) + "%"}; }), this.UniqueID));
				// 技術のボタンの用の画像の設定
				parameter.ChangeTexture(texture);

				// The label lambda runs again each time it is read, so the percentage follows
				// GetProgress live, left-padded to five characters.
				return new ButtonCoreMember<IBuilding>(parameter);
			}
			else
			{
				return null;
			}
		}
	}
}
