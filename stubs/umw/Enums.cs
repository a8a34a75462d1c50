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

    /// <summary>The slope of an easing curve at its start, in tenths (0 starts slowly, 10 is linear,
    /// 20 starts fast).</summary>
    public enum EasingStart
    {
        StartSlowly1 = 0, In = 0, InSine = 0, Slow = 0,
        Liner = 10, LinerStart = 10, Constant = 10, Start_As_Straight = 10, Start = 10, Power10 = 10, Five = 10,
        StartFast3 = 20, Decay = 20,
    }

    /// <summary>The slope of an easing curve at its end, in tenths (0 ends slowly, 10 is linear).</summary>
    public enum EasingEnd
    {
        EndSlow3 = 0, EndSlowly3 = 0, EndSlowly4 = 0, Out = 0, End_As_EaseOut = 0, Quint = 0,
        PowerMinus30 = 0, PowerMinus40 = 0, FastSweet = 0,
        Liner = 10, LinerEnd = 10, LinerFastStart = 10, Constant = 10, Power0 = 10, End = 10, InSine = 10,
    }

    public enum Actor2DReasonForVanished { CalledBeVanished, SceneVanished }

    public enum SpriteRenderer3DStage { DrawMesh, BeforeTransparentBackGroundSprite, BeforeParticleRendering, PostEffect }

    public enum Scene3DStage { Main }
}
