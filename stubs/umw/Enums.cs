// Stand-in for the umw engine, not the engine: its enums. Names the code spells several ways
// share one value.
namespace umw
{
    /// <summary>How a sprite blends; drawing is not done here, so the value is only carried.</summary>
    public enum AlphaBlend
    {
        Opaque = 0,
        Alpha = 1, Transparent = 1, Trans = 1, AlphaBlend = 1, ALPHABLEND_ENABLE = 1, Normal = 1, Default = 1,
        Linear = 1, Interpolation = 1,
        PremultipliedAlphaBlend = 2,
        ALPHABLEND_EFFECT = 3,
        Inverse = 4,
    }

    /// <summary>Which point of a sprite or text its position names.</summary>
    public enum CenterPosition
    {
        UpperLeft = 0, LeftUp = 0, LeftTop = 0, TopLeft = 0, Left_Top = 0, LeftUpper = 0, Upper_Left = 0,
        UpperCenter = 1, Up = 1,
        UpperRight = 2, RightUp = 2,
        CenterLeft = 3, Left = 3,
        Center = 4, Middle = 4, MiddleCenter = 4, CENTER_CENTER = 4, Middle_Middle = 4, Position_It_IsCenter = 4,
        CenterRight = 5, Right = 5,
        LowerLeft = 6, LeftDown = 6,
        LowerMiddle = 7, Down = 7, DownCenter = 7, CENTER_BOTTOM = 7,
        RightDown = 8,
    }

    /// <summary>How an easing curve starts, as a power in tenths: 0 is linear, above 0 starts slowly,
    /// below 0 starts fast (the code also casts numbers to it).</summary>
    public enum EasingStart
    {
        Liner = 0, LinerStart = 0, Constant = 0, Start_As_Straight = 0, Start = 0,
        Power10 = 10, StartSlowly1 = 10, In = 10, InSine = 10, Slow = 10,
        Five = 50,
        StartFast3 = -30, Decay = -30,
    }

    /// <summary>How an easing curve ends, as a power in tenths: 0 is linear, below 0 ends slowly,
    /// above 0 ends fast (PowerMinus40 is -40; the code also casts numbers to it).</summary>
    public enum EasingEnd
    {
        Liner = 0, LinerEnd = 0, LinerFastStart = 0, Constant = 0, Power0 = 0, End = 0,
        Out = -10, End_As_EaseOut = -10,
        EndSlow3 = -30, EndSlowly3 = -30, PowerMinus30 = -30,
        EndSlowly4 = -40, PowerMinus40 = -40,
        Quint = -50,
        InSine = 10, FastSweet = 10,
    }

    public enum Actor2DReasonForVanished { CalledBeVanished, SceneVanished }

    public enum SpriteRenderer3DStage { DrawMesh, BeforeTransparentBackGroundSprite, BeforeParticleRendering, PostEffect }

    public enum Scene3DStage { Main }
}
