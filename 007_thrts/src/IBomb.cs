/*
 * A bomb in play: its world, faction and BombParameter, plus ShowCutin.
 * ButtonParameter.BombButtonEvent receives one.
 */
namespace thrts
{
    /// <summary>
    /// BOMB です。
    /// </summary>
    public interface IBomb
    {
        IWorld World { get; }
        IFaction Faction { get; }
        BombParameter Parameter { get; }
        void ShowCutin();
    }
}
