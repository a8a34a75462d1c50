/*
 * Groups a button's current parameter, its upgrade list, a progress callback and an auto-cast
 * lookup. The constructor makes the button visible by default.
 */
using System;
using System.Collections.Generic;

namespace thrts.Game
{
	class UserButtonParamaterHolder<ButtonHolder>
	{
		public Func<float> Progress;
		public bool Visible { get; set; }
		public UserButtonParamater<ButtonHolder> Current { get; set; }
		public List<UserButtonParamater<ButtonHolder>> UpgradeButtonParamaterList { get; set; }
		public Func<ButtonHolder, AutoCast<ButtonHolder>> GetAutoCast { get; set; }

		public UserButtonParamaterHolder()
		{
			Visible = true;
		}
	}
}
