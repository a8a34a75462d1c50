/*
 * Creates the 3D model for an obstacle type on a map. A model that fails to load throws
 * LoadException naming the map, the obstacle and the path; with an empty path, Model just stays
 * null.
 */
using umw;

namespace thrts.Game
{
	class UnselectableObstacleParamaterValue
	{
		public Map Map { get; private set; }
		public UnselectableObstacleParamater Paramater { get; private set; }
		public Model3D Model { get; private set; }
		public UnselectableObstacleParamaterValue(Map map, UnselectableObstacleParamater paramater)
		{
			this.Map = map;
			this.Paramater = paramater;
		}

		public void Load()
		{
			this.Model = GraphicsManager.CreateModel3D(this.Paramater.ObjectPath);
			if (this.Model == null)
			{
				if (this.Paramater.ObjectPath != string.Empty)
				{
					throw new LoadException("{0} : {1} : {2} が見つかりません。", this.Map.Name, this.Paramater.Name, this.Paramater.ObjectPath);
				}
			}
		}
	}
}
