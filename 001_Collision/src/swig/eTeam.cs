namespace Collision.swig
{
    /// <summary>
    /// The native module's team bits; Collision.Team is cast to it one to one.
    /// </summary>
    public enum eTeam
    {
        None = 0,
        Team1 = 1,
        Team2 = 2,
        Team3 = 4,
        Team4 = 8,
        Team5 = 16,
        Team6 = 32,
        Team7 = 64,
        Team8 = 128,
        TeamAll = 255,
    }

    /// <summary>
    /// The shape of a native collision object.
    /// </summary>
    public enum ObjectType
    {
        Circle = 0,
        Rectangle = 1,
    }
}
