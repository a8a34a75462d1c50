/*
 * Pairs an auto-cast parameter with the faction that owns it; both are set once in the constructor
 * and read-only afterwards.
 */
namespace thrts.Game
{
	class AutoCastParamaterValue<ButtonHolder>
	{
		public AutoCastParamater<ButtonHolder> Paramater { get; private set; }
		public Faction Faction { get; private set; }

		public AutoCastParamaterValue(AutoCastParamater<ButtonHolder> param, Faction fact)
		{
			this.Paramater = param;
			this.Faction = fact;
		}

		public void load()
		{

		}
	}
}
