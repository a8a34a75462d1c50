using System;
using System.Collections.Generic;

namespace thrts
{
	public enum UnitAction
	{
		/// <summary>
		/// IUnit.ActualActionを指定することで該当状態になる。
		/// </summary>
		Free,
		/// <summary>
		/// IUnit.ActualActionを指定することで該当状態になる。
		/// </summary>
		Move,
		/// <summary>
		/// IUnit.ActualActionを指定することで該当状態になる。
		/// </summary>
		Attack,
		/// <summary>
		/// IUnit.ActualActionを指定は不可。
		/// IUnit.SetPrivilegeModeか、
		/// AbilityManager.SetPrivilegeModeを使用する。
		/// </summary>
		Privilege,
		PrivilegeMode = Privilege
	}

	public interface IUnit : ITargetObject
	{
		#region ### ITargetObj internal members ###
		IFaction Faction { get; }
		UnitParameter Parameter { get; }
		#endregion######################

		#region ### to GameEvent ###	
		event Action Updating;
		event Action<IUnit> Vanishing; //消えるときのイベント
		event Action<IUnit> Escaping; //逃げるときのイベント
		
		event Action<IUnit> Vanished; //消えたときのイベント
		/// <summary>
		///  現在の状態が変化したとき呼び出されます
		/// </summary>
		event Action<IUnit> ChangedActualAction; //状態が変化したときのイベント
		/// <summary>
		/// 建設を完遂したときに呼び出されます
		/// </summary>
		event Action<IUnit, IBuilding> CompletedBuilding; //建設完了時のイベント
		/// <summary>
		/// 建設をキャンセルしたときに呼び出されます
		/// </summary>
		event Action<IUnit, IBuilding> CanceledBuilding; //建設キャンセル時のイベント
		#endregion###############

		#region ### member ###
		/// <summary>
		/// enum変数へのアクセス
		/// </summary>
		UnitAction ActualAction { get; }
		/// <summary>
		/// ユニットの名前（エディタ用）
		/// </summary>
		string Name { get; }
		/// <summary>
		/// 空中飛行している状態
		/// </summary>
		FlyingState FlyingState { get; }
		/// <summary>
		/// 怖くて逃げております
		/// </summary>
		bool IsEscaping { get; }
		bool InNeetFarmer { get; }
		bool IsTransparent { get; set; }
		bool IsSemitransparent { get; set; }
		bool IsSummon { get; set; }
		bool IsDetector { get; set; }

		#endregion###########

		#region ### インターフェース上で定義できない定数 ###
		/// <summary>
		/// 移動速度
		/// </summary>
		float Speed{get;set;}
		/// <summary>
		/// プレイヤーに見える画面の距離
		/// </summary>
		float ViewRange{get;set;}
		/// <summary>
		/// HP
		/// </summary>
		int HP{get;set;}
		/// <summary>
		/// HPの最大値
		/// </summary>
		int MaxHP {get;set;}
		/// <summary>
		/// 防御している状態のときのダメージ減少の値
		/// </summary>
		int Armor{get;set;}

		/// <summary>
		/// ダメージ倍率。
		/// </summary>
		float DamageRatio { get; set; }

		/// <summary>
		/// 経験値倍率。
		/// </summary>
		float ExpBonusRatio { get; set; }

		/// <summary>
		/// 経験値。
		/// </summary>
		float Exp { get; set; }

		/// <summary>
		/// ユニット単位で値を保存できます
		/// </summary>
		Dictionary<string, object> UserValues { get; }
		/// <summary>
		/// いくつかのプロパティを改変した弾丸のパラメータを返すよ！
		/// </summary>
		BulletParameter[] ModifiedBulletParameters { get; }

		/// <summary>
		/// いくつかのプロパティを改変した弾丸のパラメータを返すよ！
		/// </summary>
		/// <param name="kindName">弾丸の種類を表す名前（targetParam.Nameになってる）</param>
		BulletParameter GetModifiedBulletParameter(string kindName);
		/// <summary>
		/// いくつかのプロパティを改変した弾丸のパラメータを返すよ！
		/// </summary>
		/// <param name="target">発射対象</param>
		/// <param name="distance">距離</param>
		BulletParameter GetModifiedBulletParameter(ITargetObject target=null,float distance=-1.0f);



		/// <summary>
		/// 自動的に発射するかどうかを指定する。
		/// IsPreventedFromFindingEnemy が true
		/// の場合、falseに設定される。
		/// </summary>
		bool DoFindEnemyAutomatically { get; set; }
		/// <summary>
		/// 敵自動攻撃を防ぐ。人間の兵士は賢いので、
		/// ターゲットを攻撃している間には、
		/// 別の敵ユニットを逐一探して見つけ出してくる。
		/// 何らかの理由で、それを防ぎたい場合はTrueを設定すること。
		/// </summary>
		bool IsPreventedFromFindingEnemy { get; set; }


		int DeniningAcceptingNextOrderCount { get; set; }

		bool CanStateNow { get; set; }

		/// <summary>
		/// 敵ユニットに発見されない場合はTrueをセットしておく。
		/// 生成直後に存在している非表示なオブジェクトに使用する。
		/// </summary>
		bool IsntFoundByEnemy { get; set; }

		bool IsntHitWithBullet { get; set; }

		/// <summary>
		/// 半径。
		/// </summary>
		float Radius { get; }

		/// <summary>
		/// 移動しないにチェックを入れているとき、
		/// SetPrivilegeModeなどで指定された場所以外に移動する際にtrueになる。
		/// </summary>
		bool IsHoldPosition { get; }

		IAbilityManager AbilityManager {get;}
		#endregion###################

		#region ### 攻撃関連メソッド ###
		/// <summary>
        /// 自身にダメージを与える処理。
        /// </summary>
        /// <param name="src">攻撃をしてきた攻撃側のオブジェクト</param>
		/// <param name="damage">受けるダメージ</param>
		/// <param name="dmgType">ダメージタイプ</param>
		/// <param name="ignoreArmor">装甲を無視するか</param>
		/// <returns>実際に受けたダメージ</returns>
		int BeDamaged(ITargetObject src, int damage, float[] dmgType, bool ignoreArmor=false);
		#endregion#######################

		#region ### to internal events ###
		/// <summary>
		/// 弾に貫かれた時に実行する関数。
		/// 引数は(IBullet bullet, IUnit unit, int 貫かれた最初の位置, int 最後の位置)。
		/// </summary>
		event Action<IBullet,IUnit,int,int> TakeBullet;

		/// <summary>
		/// 使用弾丸を選択する際に実行する関数。
		/// 引数は(IUnit unit, ITargetObject target, float 相手との距離)
		/// 戻り値は使用弾丸のインデックス。
		/// </summary>
		Func<IUnit, ITargetObject, float, int> SelectBullet { get; set; }

		/// <summary>
		/// パラメータを設定する。ユニットは、ステートを即座に設定し直す。
		/// </summary>
		/// <param name="parameter">設定するパラメータ</param>
		void SetParameter(UnitParameter parameter);

		#endregion#################

		#region ### action or function ###
		bool CanStationNow();
		bool Enter();
		bool Enter(Vector2D position);
		void Escape();
		void StartLoadCutin();
		void ShowCutin();
		#endregion#######################

		#region ### SetPrivilegeMode系 ###
		bool SetPrivilegeMode(Func<System.Collections.Generic.IEnumerable<object>> func, bool isAppend);
		bool SetPrivilegeMode(Func<System.Collections.Generic.IEnumerable<object>> func, Action finished, bool isAppend);
		bool SetPrivilegeMode(Func<System.Collections.Generic.IEnumerable<object>> func,
							  ITargetObject target, float minRadius, float maxRadius, bool isAppend);
		bool SetPrivilegeMode(Func<System.Collections.Generic.IEnumerable<object>> func, Action finished,
							  ITargetObject target, float minRadius, float maxRadius, bool isAppend);
		bool SetPrivilegeMode(Func<System.Collections.Generic.IEnumerable<object>> func,
							  Vector2D target, float minRadius, float maxRadius, bool isAppend);
		bool SetPrivilegeMode(Func<System.Collections.Generic.IEnumerable<object>> func, Action finished,
							  Vector2D target, float minRadius, float maxRadius, bool isAppend);
		#endregion#####################

		ISpell GetSpellWithName(string name);

		/// <param name="name">スペルの名前</param>
		/// <param name="inc">レベルを上げる。</param>
		bool LvUpSpellWithName(string name,int inc=1);

		ISpell GetSpellWithParameterName(string parameterName);

		/// <summary>
		/// 指定したスペルの待機時間を減らす。
		/// </summary>
		/// <param name="name">スキルの名前</param>
		void DecSpellCoolTimeWithName(string name,int dec=1);

		/// <summary>
		/// すべてのスキルの待機時間を減らす。
		/// </summary>
		void DecSpellCoolTime(int dec=1);

		/// <summary>
		/// 名前を指定して IAutoCast を取得する。
		/// </summary>
		/// <param name="name">名前</param>
		/// <returns>IAutoCast型</returns>
		IAutoCast<IUnit> GetIAutoCastWithName(string name);

		/// <summary>
		/// レベルを返すよ！
		/// </summary>
		/// <returns>１以上の数を返してね！</returns>
		int GetLevel();

		/// <summary>
		/// 自身に経験値付与するよ！
		/// </summary>
		/// <param name="exp">追加する経験値量よ！</param>
		void AddExperience(int exp);


		int GetExperiencePoint();


		/// <summary>
		/// じっとしてます
		/// </summary>
		void Stop(bool isAppend);

		/// <summary>
		/// 現在いる場所から動かないよ
		/// </summary>
		void HoldPosition(bool isAppend);

		/// <summary>
		/// ユニットの種類で仕分けして弾を射出するよ
		/// </summary>
		/// <param name="param">parameterが持つ名前</param>
		/// <param name="target">追尾対象</param>
		/// <param name="x">追いかけない場合の目標地点x</param>
		/// <param name="y">追いかけない場合の目標地点y</param>
		/// <param name="z">追いかけない場合の目標地点z</param>
		/// <returns>射出した弾丸が帰るよ</returns>
		IBullet CreateBullet(string param, ITargetObject target, float x, float y, float z);

		/// <summary>
		/// 射出したい場所からピューって出すよ
		/// </summary>
		/// <param name="param">parameterが持つ名前</param>
		/// <param name="target">追尾対象</param>
		/// <param name="initPos">射出場所</param>
		/// <returns>射出した弾丸が帰るよ</returns>
		IBullet CreateBullet(string param, ITargetObject target, Vector3D initPos);

		/// <summary>
		/// ユニットの種類で仕分けして弾を射出するよ
		/// </summary>
		/// <param name="param">parameterが持つ名前</param>
		/// <param name="tx">追いかけない場合の目標地点x</param>
		/// <param name="ty">追いかけない場合の目標地点y</param>
		/// <param name="tz">追いかけない場合の目標地点z</param>
		/// <returns>射出した弾丸が帰るよ</returns>
		IBullet CreateBullet(string param, float tx, float ty, float tz, float x, float y, float z);

		/// <summary>
		/// ユニットの種類で仕分けして弾を射出するよ
		/// </summary>
		/// <param name="param">parameterが持つ名前</param>
		/// <param name="targetPos">追いかけない場合の目標地点</param>
		/// <param name="initPos">射出場所</param>
		/// <returns>射出した弾丸が帰るよ</returns>
		IBullet CreateBullet(string param, Vector3D targetPos, Vector3D initPos);

		void StartBuilding(BuildingParameter buildingParam, Point2D targetTip, bool isAppend = false);

		void StartBuilding(BuildingParameter buildingParam, Point2D targetTip, out IBuilding newBuilding, bool isAppend = false);

		void StartBuildingIgonorePrerequisite(BuildingParameter buildingParam, Point2D targetTip, out IBuilding newBuilding, bool isAppend = false);


		void AddOnVanishEvent(Action<IUnit> onVanish);

		void RemoveOnVanishEvent(Action<IUnit> onVanish);

		/// <summary>
		/// ユニットが持つ button 列から特定のボタンを取得する。
		/// </summary>
		/// <param name="column"> ボタンの列 </param>
		/// <param name="row"> ボタンの行 </param>
		/// <returns>検索したボタン</returns>
		ButtonParameter<IUnit>
			TryGetButtonParameter(ButtonPosition column, ButtonPosition row);

		void GetAttackableSpace(out bool ground, out bool sky);

		bool Station(ITargetObject o);


		/// <summary>
		/// 現在搭乗しているユニットのUniqueIDを受け取り
		/// そのIDがある場合に限り追い出す
		/// </summary>
		/// <param name="ID">ユニットのUniqueID</param>
		void ReleaseSelectedUnit(int ID);

		int ReleaseAllUnit();


		IUnit[] StayedUnits { get; }




		/// <summary>
		/// A methodto perform move process.
		/// </summary>
		/// <param name="dx">X coordinate to alter.</param>
		/// <param name="dy">Y coordinate to alter.</param>
		/// <param name="push">Whether you encounter yet a unit, Setting you move it.</param>
		/// <returns>Success or failure of behavior.</returns>
		bool TryMove(float dx, float dy, bool push);

		/// <summary>
		/// 前の方向を取得する。
		/// </summary>
		Vector2D GetFrontDirection();
		float GetFrontAngle();

		bool ChangeFaction(IFaction faction);

		/// <summary>
		/// 上昇させる.
		/// </summary>
		bool Fly();

		/// <summary>
		/// 地上に向けて降下する。
		/// </summary>
		bool TouchGround();

		bool JumpPosition(Vector2D pos);

		bool Warp(Vector2D pos, bool isForced);

		/// <summary>
		/// 次の命令があるか
		/// </summary>
		bool HasNextOrder();

		/// <summary>
		/// 命令をキャンセルする。
		/// </summary>
		void StopOrder();

		void ChangeActionToPrivilegeMode(Func<System.Collections.Generic.IEnumerable<object>> func, Action finished);

		void ChangeDirection(Vector2D target);

		ITargetObject GetTarget();

		bool IsAlcoholIconShowing { get; set; }

		bool IsReiryokuIconShowing { get; set; }

		bool IsBuildingIconShowing { get; set; }

		/// <summary>
		/// MP Bar的なね。
		/// </summary>
		bool IsMPBarShown { get; set; }

		/// <summary>
		/// Bar現値。
		/// </summary>
		float MPBarCurrent { get; set; }

		/// <summary>
		/// Bar最大値。
		/// </summary>
		float MPBarMax { get; set; }

		// 在籍数
		int StayedUnitCount { get; }
		event Action<IUnit, IUnit> UnitStayed; //積み込み時のイベント
		event Action<IUnit, IUnit> UnitReleased;


		string GetBulletParamStr(ITargetObject target = null, float distance = -1);

        /// <summary>
        /// かぶることによるスタック防止フラグ
        /// 立ってると判定が無視される。
        /// </summary>
        bool ThroughOthers { get; set; }

		int TimeAfterCreated { get; }
		/// <summary>
		/// 命令キューをクリアする。
		/// </summary>
		void ClearOrderQueue();
	}

	public enum TargetKind {
		Resource = 134217728,
		Building = 268435456,
		Unit = 536870912,
	}
}
