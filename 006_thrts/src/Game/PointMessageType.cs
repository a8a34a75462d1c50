/*
 * Public enum of point message kinds; Warning is the zero default.
 */
namespace thrts.Game
{
    public enum PointMessageType
    {
        Warning,
        Research,
        Move,
        Flare,
        Worker,
    }
}
