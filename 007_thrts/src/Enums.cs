/*
 * Enumerations shared across the game's types. Each has explicit underlying values, all int except
 * ButtonPosition, which is byte.
 */
namespace thrts
{
    /// <summary>
    /// 描画のブレンドモード
    /// </summary>
    public enum AlphaBlend : int
    {
        /// <summary>
        /// Used by Cutin for its background and foreground, which both default to Blend (1), and by
        /// IEffectManager.DrawLine.
        /// </summary>
        Opacity = 0,
        Blend = 1,
        Add = 2,
        AddAlphaDisable = 3,
        Sub = 4,
        SubAlphaDisable = 5,
        Mul = 6,
        Screen = 7
    }

    /// <summary>
    /// 建物の建設様式
    /// </summary>
    public enum BuildType : int
    {
        /// <summary>
        /// UnitParameter.BuildType defaults to Pointing, value 2.
        /// </summary>
        WorkAt = 0,
        Sacrifice = 1,
        Pointing = 2,
        // ゲーム側の呼び名（建築者がその場で建てる／建物に取り込まれて消える）
        Normal = WorkAt,
        Consume = Sacrifice
    }

    public enum BulletAttackType : int
    {
        Relative = 0,
        Absolute = 1
    }

    public enum BulletCollisionType : int
    {
        Circle = 0,
        Square = 1,
        Rectangle = Square
    }

    /// <summary>
    /// Chosen per bullet through BulletParameter.HitType, whose default is Once, the zero value.
    /// </summary>
    public enum BulletHitType : int
    {
        Once = 0,
        Pierce = 1,
        Multi = 2,
        // ゲーム側の呼び名（0:first時のみ 1:同じ物はヒットしない 2:同じ物はAgain間隔でヒット）
        First = Once,
        Penetrate = Pierce,
        Again = Multi
    }

    /// <summary>
    /// BulletParameter.SpaceType defaults to Earth, the zero value.
    /// </summary>
    public enum BulletSpaceType : int
    {
        Earth = 0,
        Sky = 1,
        Both = 2,
        // ゲーム側の呼び名（地上か、空か、両方か）
        Ground = Earth,
        Lowed = Earth,
        Air = Sky,
        All = Both,
        Any = Both
    }

    /// <summary>
    /// BulletParameter.Type defaults to ShortRange, the zero value.
    /// </summary>
    public enum BulletType : int
    {
        ShortRange = 0,
        LongRange = 1,
        // 建物に駐留したユニットの射程補正での呼び名
        Straight = ShortRange,
        Parabola = LongRange
    }

    public enum ButtonEffectAroundTargetType : int
    {
        Circle = 0,
        Rectangle = 1
    }

    /// <summary>
    /// ボタンの種類
    /// </summary>
    public enum ButtonKind : int
    {
        /// <summary>
        /// Stored in ButtonParameter.Kind, which is set only by derived button classes.
        /// </summary>
        Normal = 0,
        CreateUnit = 1,
        CreateBuilding = 2,
        SelectEnemy = 3,
        SelectFriend = 4,
        SelectObject = 5,
        SelectPlace = 6,
        SelectObjectOrPlace = 7,
        Bomb = 8,
        Dummy = 9,
        // ゲーム側（UI・ネットワーク）の呼び名
        Unit = Normal,
        Building = CreateUnit,
        Order = CreateUnit,
        Create = CreateBuilding,
        ObjectTarget = SelectEnemy,
        ObjectTargetAlly = SelectFriend,
        SelectUnitBuilding = SelectObject,
        PositionTarget = SelectPlace,
        ObjectOrPositionTarget = SelectObjectOrPlace,
        Nop = Dummy,
        Info = Dummy,
        Passive = Dummy,
        Blank = Dummy,
        // 上のどれとも意味の重ならないゲーム側の種類
        ObjectTargetAllyBuildingOnly = 10,
        Toggle = 11,
        SelectAll = 12,
        CreateMove = 13
    }

    /// <summary>
    /// ボタンのUI上の位置
    /// </summary>
    public enum ButtonPosition : byte
    {
        /// <summary>
        /// Five values, 0 to 4, so a Position pair or a TryGetButtonParameter column and row
        /// address a five-by-five grid.
        /// </summary>
        _0 = 0,
        _1 = 1,
        _2 = 2,
        _3 = 3,
        _4 = 4,
        // 5×5の外にある個別のボタン位置
        Indivisual5 = 5,
        Indivisual6 = 6,
        // 選択中オブジェクト一覧（メインウィンドウ）に並ぶボタン
        MainWindow_From = 7
    }

    /// <summary>
    /// COMの難易度
    /// </summary>
    public enum COMDifficulty : int
    {
        /// <summary>
        /// ICOMController.Difficulty reports one of these.
        /// </summary>
        Practice = 0,
        Easy = 1,
        Normal = 2,
        Hard = 3,
        Lunatic = 4,
        聡い = Normal
    }

    /// <summary>
    /// Nine values laid out row by row over a three-by-three grid, so value = row × 3 + column:
    /// MiddleRight is 1 × 3 + 2 = 5.
    /// </summary>
    public enum CenterPosition : int
    {
        UpperLeft = 0,
        UpperMiddle = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleMiddle = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerMiddle = 7,
        LowerRight = 8
    }

    /// <summary>
    /// カットインの種類
    /// </summary>
    public enum CutinType : int
    {
        /// <summary>
        /// Cutin.Type defaults to SlidinFromRight, the zero value.
        /// </summary>
        SlidinFromRight = 0,
        SlidinFromLeft = 1,
        FadeIn = 2,
        // CutinActorでの呼び名
        FromRight = SlidinFromRight,
        FromLeft = SlidinFromLeft,
        FromCenter = FadeIn
    }

    /// <summary>
    /// 勢力の状態
    /// </summary>
    public enum FactionState : int
    {
        Normal = 0,
        Win = 1,
        Lose = 2,
        // 勝ち負けが決まっていない状態
        Alive = Normal,
        Neutral = Normal
    }

    /// <summary>
    /// 飛行状態
    /// </summary>
    public enum FlyingState : int
    {
        TouchGround = 0,
        Fly = 1,
        ToTouchGround = 2,
        ToFly = 3,
        // ゲーム側の呼び名（地上→離陸中→飛行→着陸中→地上）
        Ground = TouchGround,
        Landed = TouchGround,
        NotFlying = TouchGround,
        Flying = Fly,
        FLYING = Fly,
        High = Fly,
        Landing = ToTouchGround,
        LANDING = ToTouchGround,
        Low = ToTouchGround,
        TakingOff = ToFly,
        Under = ToFly
    }
}
