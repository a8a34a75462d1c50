/*
 * Holds one targeting session that commands share. SetSource records the issuing units and
 * buildings, an obstacle filter and a gate, then turns targeting mode on. SetTarget stores the
 * picked units, buildings or position. While the mode is on and the gate agrees, SetTarget also
 * runs the set callback. Leaving targeting mode through the property, Reset or Cansel runs the
 * cancel callback. Reset clears targets, callbacks, filter, gate, size and user data but not the
 * sources. The obstacle queries turn a cursor point into a field position and return nearby
 * obstacles limited by Size and the session's filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace thrts.Game
{
	/// <summary>
	/// エキスパートが対象物を設定する為に使用されるコンテキストオブジェクトです。
	/// このオブジェクトは他のエキスパートにも使用される為、最終的に元に戻す必要があります。
	/// </summary>
	internal class EventTarget
	{
		#region フィールド
		private int          size;              // ターゲットなどの範囲
		private bool         isTargetingMode;   // ターゲット待機モード
		private Action<EventTarget> onCanselEventTarget;             // 元に戻す処理
		private Action<EventTarget> onSetEventTarget;             // 対象を設定した時に行う処理   
		private Func<ITargetObject,bool> obstacleFilter; // 障害物の判定に使用される条件式
		private Func<EventTarget,bool> doRunSetEventTarget;    // ターゲットが設定された時に呼ばれ、対象を設定可能かを判定する
		private IEnumerable<Unit> sourceUnit;        // 部隊を設定した側のオブジェクト
		private IEnumerable<Building> sourceBuilding; // 建物を設定した側のオブジェクト
		private IEnumerable<Unit> targetUnit;        // 設定された部隊
		private IEnumerable<Building> targetBuilding; // 設定された建物
		private Vector3D? targetPosition; // 設定された座標
		#endregion


		#region プロパティ
		/// <summary>
		/// ターゲットなどの範囲を取得、設定します。
		/// </summary>
		public int Size
		{
			get { return this.size;  }
			set
			{
				// Zero and negative values clamp to 0, so -3 stores 0 while 5 stores 5; the stored
				// value is the range later handed to GetObstacle.
				if( 0 < value ) this.size = value;
				else this.size            = 0;
			}
		}

		/// <summary>
		/// ターゲット待機モードか否かを取得、設定します。
		/// </summary>
		public bool IsTargetingMode
		{
			get{ return this.isTargetingMode; }

			set
			{
				// Only a true-to-false change fires the cancel callback, and the flag is cleared
				// before the call so the callback sees the mode as off; any other change is
				// silent.
				if( this.isTargetingMode && !value )
				{
					this.isTargetingMode = false;
					this.OnCanselEventTarget( this );
				}
				else this.isTargetingMode = value;
			}
		}
			

		/// <summary>
		/// 対象が追加か否かを取得します。
		/// </summary>
		public bool IsAppend
		{
			get; private set;
		}


		/// <summary>
		/// 元に戻す処理を取得、設定します。
		/// </summary>
		public Action<EventTarget> OnCanselEventTarget
		{
			get{ return this.onCanselEventTarget; }

			set
			{
				// Null is replaced with a no-op, so after construction the callback can be invoked
				// without a null check.
				if( value != null ) this.onCanselEventTarget = value;
				else this.onCanselEventTarget = _ => {};
			}
		}


		/// <summary>
		/// 対象を設定した時に行う処理を取得、設定します。
		/// </summary>
		public Action<EventTarget> OnSetEventTarget
		{
			get{ return this.onSetEventTarget; }

			set
			{
				if( value != null ) this.onSetEventTarget = value;
				else this.onSetEventTarget = _ => {};
			}
		}

			
		/// <summary>
		/// 部隊を設定した側のオブジェクトを取得、設定します。
		/// </summary>
		public IEnumerable<Unit> SourcetUnit
		{
			get{ return this.sourceUnit; }
			// ToList copies the sequence, so later changes to the caller's collection or query do
			// not reach the stored sources; null becomes an empty sequence.
			private set { this.sourceUnit = value != null ? value.ToList() : Enumerable.Empty<Unit>(); }
		}


		/// <summary>
		/// 建物を設定した側のオブジェクトを取得、設定します。
		/// </summary>
		public IEnumerable<Building> SourceBuilding
		{
			get { return this.sourceBuilding; }
			private set { this.sourceBuilding = value != null ? value.ToList() : Enumerable.Empty<Building>(); }
		}


		/// <summary>
		/// 設定された部隊を取得、設定します。
		/// </summary>
		public IEnumerable<Unit> TargetUnit
		{
			get { return this.targetUnit; }
			// Same copy rule as the sources: null clears the target to an empty sequence rather
			// than leaving null.
			private set { this.targetUnit = value != null ? value.ToList() : Enumerable.Empty<Unit>(); }
		}


		/// <summary>
		/// 設定された建物を取得、設定します。
		/// </summary>
		public IEnumerable<Building> TargetBuilding
		{
			get { return this.targetBuilding; }
			private set { this.targetBuilding = value != null ? value.ToList() : Enumerable.Empty<Building>(); }
		}


		/// <summary>
		/// 設定された座標を取得、設定します。
		/// </summary>
		public Vector3D? TargetPosition
		{
			get { return this.targetPosition; }
			private set { this.targetPosition = value; }
		}


		/// <summary>
		/// 障害物の判定に使用される条件式を取得、設定します。
		/// </summary>
		public Func<ITargetObject, bool> ObstacleFilter
		{
			get { return this.obstacleFilter; }
			
			private set
			{
				// A null filter becomes one that lets every obstacle pass.
				this.obstacleFilter = value != null ? value : _ => true;
			}
		}


		/// <summary>
		/// ターゲットが設定された時に呼ばれ、対象を設定可能かを判定する処理を取得、設定します。
		/// </summary>
		public Func<EventTarget, bool> DoRunSetEventTarget
		{
			get { return this.doRunSetEventTarget; }

			private set 
			{
				// A null gate becomes one that always allows OnSetEventTarget, as long as
				// targeting mode is on.
				this.doRunSetEventTarget = value != null ? value : _ => true;
			}
		}


		/// <summary>
		/// 利用者が自由に使うデータを取得、設定します。
		/// </summary>
		public object UserData
		{
			get; private set;
		}
		#endregion


		#region メソッド
		/// <summary>
		/// EventTarget クラスの新しいインスタンスを初期化します。
		/// </summary>
		public EventTarget()
		{
			Reset();
		}
			

		/// <summary>
		/// Unit を設定した側のオブジェクトを設定します。
		/// </summary>
		/// <param name="sourceUnit">設定した側のオブジェクト</param>
		/// <param name="obstacleFilter">障害物の判定に使用される条件式</param>
		/// <param name="doRunSetEventTarget">ターゲットが設定された時に実行される処理が実行可能かの条件式</param>
		public void SetSource(IEnumerable<Unit> sourceUnit, IEnumerable<Building> sourceBuilding, Func<ITargetObject,bool> obstacleFilter = null, Func<EventTarget,bool> doRunSetEventTarget = null)
		{
			this.SourcetUnit        = sourceUnit;
			this.SourceBuilding     = sourceBuilding;
			this.ObstacleFilter     = obstacleFilter;
			this.DoRunSetEventTarget = doRunSetEventTarget;
			// Targets are not cleared here, so an earlier SetTarget's values stay until Reset or
			// the next SetTarget; if the mode was already on, switching it on again fires nothing.
			this.IsTargetingMode    = true;
		}


		/// <summary>
		/// 利用者が自由に使うデータを設定します。
		/// </summary>
		/// <param name="data">データ</param>
		public void SetUserData( object data )
		{
			this.UserData = data;
		}
			

		/// <summary>
		/// Unit を設定します。値 NULL は消去します。
		/// </summary>
		/// <param name="targetUnit">Unit 情報</param>
		/// <param name="isAppend">追加か否か</param>
		public void SetTarget( Unit targetUnit, Building targetBuilding, Vector3D? targetPosition, bool isAppend = false )
		{
			// Each non-null object is wrapped in a one-element array and null passes through as
			// null, which the collection overload turns into an empty sequence; a building with no
			// unit gives an empty TargetUnit and a one-item TargetBuilding.
			this.SetTarget(
				targetUnit     != null ? new Unit[]     { targetUnit }     : null,
				targetBuilding != null ? new Building[] { targetBuilding } : null,
				targetPosition,
				isAppend );
		}

			
		/// <summary>
		/// 部隊を設定します。値 NULL は消去します。
		/// </summary>
		/// <param name="targetUnit">部隊情報</param>
		/// <param name="targetBuilding">建物情報</param>
		/// <param name="isAppend">追加か否か</param>
		public void SetTarget( IEnumerable<Unit> targetUnit, IEnumerable<Building> targetBuilding, Vector3D? targetPosition, bool isAppend = false )
		{
			this.TargetUnit     = targetUnit;
			this.TargetBuilding = targetBuilding;
			this.TargetPosition = targetPosition;
			this.IsAppend       = isAppend;

			// Targets are stored even outside targeting mode. The set callback runs only when the
			// mode is on and the gate returns true, and the mode stays on afterwards, so further
			// picks can fire it again.
			if( this.IsTargetingMode && this.DoRunSetEventTarget( this ) )
			{
				this.OnSetEventTarget( this );
			}
		}


		/// <summary>
		/// 情報をリセットします。
		/// </summary>
		public void Reset()
		{
			// Clearing the mode first lets an active session's current cancel callback run before
			// the callbacks are swapped for no-ops; during construction the mode is already false,
			// so nothing runs.
			this.IsTargetingMode    = false;
			this.OnCanselEventTarget = _ => {};
			this.OnSetEventTarget    = _ => {};
			this.TargetUnit         = Enumerable.Empty<Unit>();
			this.TargetBuilding     = Enumerable.Empty<Building>();
			this.TargetPosition     = null;
			this.ObstacleFilter     = null;
			this.DoRunSetEventTarget = null;
			this.Size                = 0;
			this.UserData            = null;
		}


		/// <summary>
		/// キャンセルします。
		/// </summary>
		public void Cansel()
		{
			// The cancel callback is invoked here when targeting mode is off; otherwise Reset runs
			// it once when it clears the mode.
			if( !this.IsTargetingMode ) this.OnCanselEventTarget( this );
			this.Reset();
		}
			

		/// <summary>
		/// 障害物になる周囲のオブジェクトの一覧を取得します。
		/// </summary>
		/// <param name="map">マップ</param>
		/// <param name="faction">派閥</param>
		/// <param name="screen">スクリーン座標</param>
		/// <returns>障害物になるオブジェクトの一覧</returns>
		public IEnumerable<ITargetObject> GetObstacleThroughFilter( Map map, Faction faction, Point2D screen )
		{
			umw.Vector2D screen_ = new umw.Vector2D( screen.X, screen.Y );
			umw.Vector3D intersection;
			// A successful ray cast uses the hit point's X and Y and drops its Z; otherwise
			// Utl.ScreenPostoMapPos converts the screen point, so a field position is always
			// produced.
			Vector2D     mouseField = map.RayCastFromScreen( ref screen_, out intersection ) ?
				new Vector2D( intersection.X, intersection.Y ) :
				Utl.ScreenPostoMapPos( screen.X, screen.Y );

			return this.GetObstacleThroughFilter( map, faction, mouseField );
		}


		/// <summary>
		/// 障害物になる周囲のオブジェクトの一覧を取得します。
		/// </summary>
		/// <param name="map">マップ</param>
		/// <param name="faction">派閥</param>
		/// <param name="field">フィールド座標(中心)</param>
		/// <returns>障害物になるオブジェクトの一覧</returns>
		public IEnumerable<ITargetObject> GetObstacleThroughFilter( Map map, Faction faction, Vector2D field )
		{
			// Size is passed as the search range and the current ObstacleFilter delegate is
			// captured now. Where is deferred, so the filter runs only when the caller enumerates
			// the result.
			return faction.World_.GetObstacle( map, field, this.Size )
				.Where( this.ObstacleFilter );
		}
		#endregion
	}
}
