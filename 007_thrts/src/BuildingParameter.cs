/*
 * Definition data for one building type: click and display size, durability, supply, armor,
 * vision, stationed-unit rules, costs, build time, prerequisites, buttons, spells, autocasts,
 * models and animations. Every field has a default, so a definition sets only what differs. The
 * empty virtual hooks let a subclass run code on load, after buttons load, when a site is planned,
 * when construction starts, on completion and when the building vanishes. Collections start as
 * empty arrays or sequences rather than null, so code that reads them can enumerate without a null
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts
{
    /// <summary>ビルディング用のパラメータ</summary>
    public class BuildingParameter
    {
        /// <summary>
        /// Key strings exposed as constants so any code using them shares exactly the same text.
        /// </summary>
        public const string ReactorKey = "reactor_key";
        public const string WaitAutoProductionKey = "wait_enqueue_auto_production_key";

        /// <summary>操作用のキーワード</summary>
        public string ShortcutKeyword = null;

        /// <summary>このパラメータを持つ勢力</summary>
        private IFaction __faction = null;

        /// <summary>このパラメータを持つ勢力</summary>
        public IFaction Faction { get { return this.__faction; } }

        ///<summary>建物の横幅の大きさ</summary>
        public int ClickedWidth = 0;
        ///<summary>建物の縦の大きさ</summary>
        public int ClickedHeight = 0;

        /// <summary>建物の主に表示上の高さ</summary>
        public float Height = 0.0f;

        /// <summary>
        /// Size defaults to 1, and SelectPriority below defaults to 0.
        /// </summary>
        public int Size = 1;
        public int SelectPriority = 0;

        /// <summary>
        /// Off by default.
        /// </summary>
        public bool IsBuildedInOnlyFieldOfVision = false;

        /// <summary>ビルディングの耐久値</summary>
        public int HP = 0;

        /// <summary>どれだけ供給できるか</summary>
        public int Supply = 0;

        /// <summary>
        /// Both image paths default to empty strings, not null.
        /// </summary>
        public string IconPath = "";
        public string ThumbnailPath = "";

        /// <summary>単位が通れるかどうか</summary>
        public bool PathThrough = false;
        /// <summary>
        /// Off by default, alongside PathThrough, which is also false by default.
        /// </summary>
        public bool PathThroughOnlyAlly = false;

		/// <summary>
		/// Empty by default, so no unit names are listed.
		/// </summary>
		public string [] StationableUnits = new string [] { };
		/// <summary>宿営した時、単位に与えるボーナス射程</summary>
		public float StayedUnitBonusRange = 32.0f;

        /// <summary>
        /// Armor and ViewRange both start at zero.
        /// </summary>
        public int Armor = 0;
        public float ViewRange = 0;

        /// <summary>建築完了時に与えられる経験値</summary>
        public int Exp = 100;
        /// <summary>
        /// Zero by default.
        /// </summary>
        public int Capacity = 0;

        /// <summary>
        /// Base crenelle value; CrenelleByStayedUnit below is a separate per-unit amount.
        /// </summary>
        public int Crenelle = 0;

        /// <summary>滞在させたユニットが攻撃できるか</summary>
        public bool CanStayedUnitsAttack = false;

        /// <summary>滞在したユニットによって加算されるクレネル</summary>
        public int CrenelleByStayedUnit = 0;

        /// <summary>
        /// These four flags default to attacked automatically, no worker required to stay or touch,
        /// and not built on ramps.
        /// </summary>
        public bool IsAttackedAutomatically = true;
        public bool DoesRequireWorkerToStay = false;
        public bool DoesRequireWorkerToTouch = false;
        public bool IsBuiltOnRamp = false;

        /// <summary>そのカテゴリが発展したときにもらえるテクノロジー</summary>
        public IEnumerable<TechnologyParameter<ITargetObject>> TechnologyParams = new TechnologyParameter<ITargetObject>[] { };

        /// <summary>ユニット作成・研究・アップグレードボタン用パラメータ</summary>
        public ButtonParameterHolder<IBuilding>[] ButtonParams = new ButtonParameterHolder<IBuilding>[] { };

        /// <summary>スペル効果ボタン用データ</summary>
        public SpellParameter<IBuilding>[] SpellParams = new SpellParameter<IBuilding>[] { };

        /// <summary>建物の立っている地面の地形により建てられる建物を制限できる</summary>
        public IEnumerable<int> EnableBuildingOnResourceKindSequence = Enumerable.Empty<int>();

        /// <summary>
        /// No autocasters by default.
        /// </summary>
        public AutoCastParameter<IBuilding>[] AutocasterParams = new AutoCastParameter<IBuilding>[] { };

        /// <summary>建物のビルディングアニメーション用パラメータ</summary>
        public TextureAnimation Animation = new TextureAnimation();

        /// <summary >工事中のアニメーション用パラメータ</summary>
        public TextureAnimation BuildingAnimation = new TextureAnimation();

        /// <summary>モデルパス</summary>
        public string ObjectPath = string.Empty;
        /// <summary>
        /// Pairs of an integer and a Color, empty by default.
        /// </summary>
        public Tuple<int, Color>[] ObjectEmissionColors = new Tuple<int, Color>[] { };

        /// <summary>工事中モデルパス</summary>
        public string BuildingObjectPath = string.Empty;

        /// <summary>予定地モデルパス</summary>
        public string ConstructionPlannedObjectPath = string.Empty;

        /// <summary>アクティブスキルで使われる弾丸名</summary>
        public string[] Bullets = new string[] { };

        /// <summary>建物を建てるのに必要な時間</summary>
        public int MakingTime = 1;

        /// <summary>建てるために必要なリソースの数</summary>
        public int[] Costs = new int[4];

        /// <summary>
        /// Defaults to int.MaxValue, the largest count an int can hold.
        /// </summary>
        public int MaximumExists = int.MaxValue;

        /// <summary>建てるために必要な建物</summary>
        public string[] RequireBuildings = new string[] { };

        /// <summary>建物の名前</summary>
        public string Name = string.Empty;

        /// <summary>建物を作成するときに表示する説明文</summary>
        public Func<IBuilding, IEnumerable<ColorTextLine>> Description = building => Enumerable.Empty<ColorTextLine>();

        /// <summary>
        /// Empty by default, separate from the Description function above.
        /// </summary>
        public string ButtonDescription = string.Empty;

        /// <summary>
        /// Defaults to 2.
        /// </summary>
        public int ReactNum = 2;

        /// <summary>パラメータを読み込んだときに呼び出される</summary>
        public virtual void OnLoad(IFaction faction)
        {
        }

        /// <summary>ボタンを読み込んだ後に呼び出される</summary>
        public virtual void OnLoadAfterLoadingButton(IFaction faction)
        {
        }

        /// <summary>建築予定地が決まったときに呼び出される</summary>
        public virtual void OnDecidePlan(IBuilding building)
        {
        }

        /// <summary>工事が始まったときに呼び出される</summary>
        public virtual void OnStartConstruction(IBuilding building)
        {
        }

        /// <summary>建築が完了したときに呼び出される</summary>
        public virtual void OnCompleted(IBuilding building)
        {
        }

        /// <summary>建物が消えたときに呼び出される</summary>
        public virtual void OnVanish(IBuilding building)
        {
        }
    }
}
