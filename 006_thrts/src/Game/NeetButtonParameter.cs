/*
 * Sets up a system button whose position depends on the screen resolution. When pressed for a
 * unit, the button makes that unit's faction switch to its next neet farmer and then move the
 * screen position.
 */
using System.Windows.Forms;

namespace thrts.Game
{
    using Setting_ReaderWriter;

    internal class NeetButtonParameter : SystemButtonParameter<IUnit>
    {
        public NeetButtonParameter()
        {
            // Resolutions other than the two listed leave ButtonPosition unchanged.
            switch (Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution)
            {
                case Resolution.Resolution1024_768:
                    this.ButtonPosition = new Point2D(18, 346);
                    break;
                case Resolution.Resolution1280_960:
                    this.ButtonPosition = new Point2D(20, 453);
                    break;
            }

            this.PushButtonEvent = delegate(IUnit u)
            {
                var faction = (Faction)u.Faction;
                faction.FactionStatus.ChangeNextNeetFarmer();
                faction.FactionStatus.MoveScreenPosition();
            };
        }
    }
}
