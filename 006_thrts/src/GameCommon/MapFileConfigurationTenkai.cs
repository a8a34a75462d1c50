/*
 * Adds the Tenkai top and side materials, each a color and normal texture pair with an empty third
 * path, to the inherited map lists. It then adds the tip shapes and the cloud fog material that
 * every other configuration shares.
 */
namespace thrts.GameCommon
{
	public class MapFileConfigurationTenkai : MapFileConfiguration
	{
		public MapFileConfigurationTenkai()
		{
			this.MapTipTop.Add(new Material("LotusCraft/3D/Map/Tenkai/material1_color", "LotusCraft/3D/Map/Tenkai/material1_normal", ""));
			this.MapTipTop.Add(new Material("LotusCraft/3D/Map/Tenkai/material2_color", "LotusCraft/3D/Map/Tenkai/material2_normal", ""));
			this.MapTipTop.Add(new Material("LotusCraft/3D/Map/Tenkai/material3_color", "LotusCraft/3D/Map/Tenkai/material3_normal", ""));
			this.MapTipSide.Add(new Material("LotusCraft/3D/Map/Tenkai/side1_color", "LotusCraft/3D/Map/Tenkai/side1_normal", ""));

			// Only natureTip.tip is added to both shape lists; natureTip2.tip goes to MapTipShape0
			// alone.
			this.MapTipShape0.Add("LotusCraft/3D/Map/natureTip.tip");
			this.MapTipShape0.Add("LotusCraft/3D/Map/natureTip2.tip");

			this.MapTipShape1.Add("LotusCraft/3D/Map/natureTip.tip");

			this.ShallowFog = new Material("LotusCraft/3D/Map/cloud01", "", "");
		}
	}
}
