/*
 * Keeps one faction's sight contribution on the map as a counted value. Construction adds +1 for
 * the given range and position, Change moves the contribution by subtracting at the stored values
 * and adding at the new ones, and Remove subtracts it.
 */
using umw;
namespace thrts.Game
{
	using Point2D = umw.Point2D;
	/// <summary>
	/// 視界のような高機能なトグル型の情報の管理を行います
	/// </summary>
	/// <remarks>
	/// 永続的に一定のコストがかかる代わりに高速な計算を行います
	/// </remarks>
	class ViewRangeController
	{
		/// <summary>
		/// Chooses between the ChangeSight overload that takes a size and the one that does not,
		/// consistently for add and subtract.
		/// </summary>
		private bool hasSize;
		private IFaction camp;
		private float range;
		private Point2D pos;
		private int size;
		private World world;
		private bool sky;

		public ViewRangeController(World world, IFaction faction, float range, Point2D pos, bool sky)
		{
			this.world = world;
			camp = faction;
			this.range = range;
			this.pos = pos;
			this.sky = sky;
			hasSize = false;
			// With a null faction, this constructor adds nothing to the map.
			if (faction != null)
			{
				world.Map_.ChangeSight(faction, pos.X, pos.Y, range, 1, sky);
			}
		}


		public ViewRangeController(World world, IFaction camp, float range, Point2D pos, int size, bool sky)
		{
			this.world = world;
			this.camp = camp;
			this.range = range;
			this.pos = pos;
			this.size = size;
			this.sky = sky;
			hasSize = true;
			world.Map_.ChangeSight(camp, pos.X, pos.Y, size, range, 1, sky);
		}

		/// <summary>
		/// パラメータの変更処理を行います
		/// </summary>
		/// <param name="range">変更先の視界範囲</param>
		/// <param name="pos">視界の変更が発生する座標</param>
		public void Change(float range, Point2D pos, bool sky = false)
		{
			// Nothing happens unless range, position or sky actually changes.
			if (this.range != range || this.pos.X != pos.X || this.pos.Y != pos.Y || this.sky != sky)
			{
				if (hasSize)
				{
					// Subtracts using the stored old values before they are overwritten, so the -1
					// exactly cancels the earlier +1.
					world.Map_.ChangeSight(camp, this.pos.X, this.pos.Y, size, this.range, -1, this.sky);
				}
				else
				{
					world.Map_.ChangeSight(camp, this.pos.X, this.pos.Y, this.range, -1, this.sky);
				}

				this.range = range;
				this.pos = pos;
				this.sky = sky;
				if (hasSize)
				{
					world.Map_.ChangeSight(camp, this.pos.X, this.pos.Y, size, this.range, 1, this.sky);
				}
				else
				{
					world.Map_.ChangeSight(camp, this.pos.X, this.pos.Y, this.range, 1, this.sky);
				}
			}

		}

		/// <summary>
		/// 視界情報を削除します
		/// </summary>
		public void Remove()
		{
			// Subtracts once with the current stored values; each call subtracts again, so
			// balancing the count needs one Remove per registration.
			if (hasSize)
			{
				world.Map_.ChangeSight(camp, pos.X, pos.Y, size, range, -1, sky);
			}
			else
			{
				world.Map_.ChangeSight(camp, pos.X, pos.Y, range, -1, sky);
			}
		}
	}
}
