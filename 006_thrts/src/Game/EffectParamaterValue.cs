/*
 * Creates a scene effect for an effect parameter, picking the full or light file by the configured
 * effect quality. TextureEffectParamaterValue loads a texture for a texture effect in the same
 * way. Either one throws LoadException when a non-empty path fails to load.
 */
using umw;

namespace thrts.Game
{
	class EffectParamaterValue
	{
		public EffectParamater Paramater { get; private set; }
		public Effect Effect { get; private set; }
		public Faction Faction { get; private set; }

		public EffectParamaterValue( EffectParamater paramater, Faction faction)
		{
			this.Paramater = paramater;
			this.Faction = faction;
		}




		public void Load(FieldScene fs)
		{
			string path = "";
			// High quality always uses EffectPath. Any other quality uses LightEffectPath when it
			// is non-empty and falls back to EffectPath otherwise.
			if (Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.EffectQuality == Setting_ReaderWriter.EffectQuality.High)
			{
				path = Paramater.EffectPath;
			}
			else if (Paramater.LightEffectPath != string.Empty)
			{
				path = Paramater.LightEffectPath;
			}
			else
			{
				path = Paramater.EffectPath;
			}

			// A null path skips creation entirely, leaving Effect null without an error.
			if (path != null)
			{
				this.Effect = fs.CreateEffect(path, false);
				if (this.Effect == null)
				{
					if (path != string.Empty)
					{
						throw new LoadException("{0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Paramater.GetType().FullName, path);
					}
				}
			}
		}
	}

	class TextureEffectParamaterValue
	{
		public TextureEffectParamater Paramater { get; private set; }
		public Texture Texture { get; private set; }

		public TextureEffectParamaterValue(TextureEffectParamater paramater)
		{
			this.Paramater = paramater;
		}

		public void Load()
		{
			// With no animation, Texture stays null and nothing is thrown.
			if (this.Paramater.Animation != null)
			{
				this.Texture = Utls.LoadTextureDDSorPNG(Paramater.Animation.Path);
				if (this.Texture == null)
				{
					if (Paramater.Animation.Path != string.Empty)
					{
						throw new LoadException("{0} : {1} が見つかりません。", this.Paramater.GetType().FullName, Paramater.Animation.Path);
					}
				}
			}
		}
	}
}
