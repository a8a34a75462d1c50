/*
 * SystemButtonParamater is a button with a fixed screen point and an action to run on push.
 * NeetButtonParamater places its button according to the display resolution. When pushed, it calls
 * ChangeNextNeetFarmer and then MoveScreenPosition on the pushing unit's faction status.
 */
using System;
using umw;
using thrts.GameCommon;
namespace thrts.Game
{
	class SystemButtonParamater<ButtonHolder> : ButtonParamater<ButtonHolder>
	{
		public Action<ButtonHolder> PushButtonEvent { get; protected set; }
		public Point2D ButtonPosition { get; protected set; }
		public SystemButtonParamater()
		{
			// Position is set to a pair of default ButtonPosition values.
			this.Position = new Tuple<ButtonPosition, ButtonPosition>(default(ButtonPosition), default(ButtonPosition));
		}
	}

	class NeetButtonParamater : SystemButtonParamater<IUnit>
	{
		public NeetButtonParamater()
		{
			// Only these two resolutions set a point; any other resolution leaves ButtonPosition
			// at its default.
			switch (Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution)
			{
				case Setting_ReaderWriter.Resolution.D960_720:
					this.ButtonPosition = new Point2D(18, 346);
					break;
				case Setting_ReaderWriter.Resolution.D1280_960:
					this.ButtonPosition = new Point2D(20, 453);
					break;
			}
			this.PushButtonEvent = u =>
				{
					// The cast throws InvalidCastException if the unit's faction is not a Faction.
					var faction = (Faction)u.Faction;
					faction.FactionStatus.ChangeNextNeetFarmer();
					faction.FactionStatus.MoveScreenPosition();
				};
		}
	}
}
