/*
 * Adds the Chikurin asset set to the inherited map lists: three top-surface materials and one side
 * material, each built from a color and a normal texture with the third path left empty, then two
 * tip shapes for MapTipShape0, one for MapTipShape1, and the cloud fog.
 */
namespace thrts.GameCommon
{
	public class MapFileConfigurationChikurin : MapFileConfiguration
	{
		public MapFileConfigurationChikurin()
		{
			this.MapTipTop.Add(new Material("LotusCraft/3D/Map/Chikurin/material1_color", "LotusCraft/3D/Map/Chikurin/material1_normal", ""));
			this.MapTipTop.Add(new Material("LotusCraft/3D/Map/Chikurin/material2_color", "LotusCraft/3D/Map/Chikurin/material2_normal", ""));
			this.MapTipTop.Add(new Material("LotusCraft/3D/Map/Chikurin/material3_color", "LotusCraft/3D/Map/Chikurin/material3_normal", ""));
			this.MapTipSide.Add(new Material("LotusCraft/3D/Map/Chikurin/side1_color", "LotusCraft/3D/Map/Chikurin/side1_normal", ""));

			// Both tip shape files are shared with the other map configurations; only the top and
			// side materials differ between them.
			this.MapTipShape0.Add("LotusCraft/3D/Map/natureTip.tip");
			this.MapTipShape0.Add("LotusCraft/3D/Map/natureTip2.tip");

			this.MapTipShape1.Add("LotusCraft/3D/Map/natureTip.tip");

			this.ShallowFog = new Material("LotusCraft/3D/Map/cloud01", "", "");
		}
	}
}
