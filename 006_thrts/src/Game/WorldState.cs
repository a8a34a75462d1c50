/*
 * World lifecycle states, from Initialising through Playing to Escaped.
 */
namespace thrts.Game
{
    /// <summary>
    /// 世界のステータス
    /// </summary>
    enum WorldState
    {
        Initialising,
        Loading,
        Playing,
        Escaping,
        Escaped,
    }
}
