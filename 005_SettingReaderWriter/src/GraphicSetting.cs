/*
 * Keeps the rendering options, six on/off switches and four integer quality levels, and maps each
 * one to a child of a single XML element for saving and loading. GetXElement writes every value.
 * SetValue reads back only the children that are present, so absent ones keep their current
 * values. No change events are raised here.
 */
using System.Xml.Linq;

namespace Setting_ReaderWriter
{
    public class GraphicSetting : SettingObject
    {
		bool useNormalMap;
		bool useSpecura;
		bool useGlare;
		bool useHDR;
		bool useFrameSkip;
		bool fastestRendering;
		int shadowQuality;
		int ssaoQuality;
		int fogOfWarQuality;
		int effectQuality;

		public override string Tag { get { return "描画"; } }

		public bool UseNormalMap
		{
			get { return this.useNormalMap; }
			set { this.useNormalMap = value; }
		}

		public bool UseSpecura
		{
			get { return this.useSpecura; }
			set { this.useSpecura = value; }
		}

		public bool UseGlare
		{
			get { return this.useGlare; }
			set { this.useGlare = value; }
		}

		public bool UseHDR
		{
			get { return this.useHDR; }
			set { this.useHDR = value; }
		}

		public bool UseFrameSkip
		{
			get { return this.useFrameSkip; }
			set { this.useFrameSkip = value; }
		}

		public bool FastestRendering
		{
			get { return this.fastestRendering; }
			set { this.fastestRendering = value; }
		}

		public int ShadowQuality
		{
			get { return this.shadowQuality; }
			set { this.shadowQuality = value; }
		}

		public int SSAOQuality
		{
			get { return this.ssaoQuality; }
			set { this.ssaoQuality = value; }
		}

		public int FogOfWarQuality
		{
			get { return this.fogOfWarQuality; }
			set { this.fogOfWarQuality = value; }
		}

		public int EffectQuality
		{
			get { return this.effectQuality; }
			set { this.effectQuality = value; }
		}

		/// <summary>
		/// XElement writes bools as lowercase true/false and ints in invariant form, which the
		/// bool.TryParse and int.TryParse calls in SetValue read back unchanged.
		/// </summary>
		public override XElement GetXElement()
		{
			return new XElement(this.Tag,
				new XElement("法線マップ", this.UseNormalMap),
				new XElement("スペキュラ", this.UseSpecura),
				new XElement("グレア", this.UseGlare),
				new XElement("HDR", this.UseHDR),
				new XElement("フレームスキップ", this.UseFrameSkip),
				new XElement("特殊な軽量描画", this.FastestRendering),
				new XElement("影の品質", this.ShadowQuality),
				new XElement("SSAOの品質", this.SSAOQuality),
				new XElement("霧の品質", this.FogOfWarQuality),
				new XElement("エフェクトの品質", this.EffectQuality));
		}

		/// <summary>
		/// Each TryParse writes straight into the backing field, so an unreadable value such as
		/// "yes" or "high" leaves false or 0 rather than the previous setting, while a missing
		/// element leaves the field untouched.
		/// </summary>
		public override void SetValue(XElement xElement)
		{
			if (xElement.Element("法線マップ") != null)
			{
				bool.TryParse(xElement.Element("法線マップ").Value, out this.useNormalMap);
			}
			if (xElement.Element("スペキュラ") != null)
			{
				bool.TryParse(xElement.Element("スペキュラ").Value, out this.useSpecura);
			}
			if (xElement.Element("グレア") != null)
			{
				bool.TryParse(xElement.Element("グレア").Value, out this.useGlare);
			}
			if (xElement.Element("HDR") != null)
			{
				bool.TryParse(xElement.Element("HDR").Value, out this.useHDR);
			}
			if (xElement.Element("フレームスキップ") != null)
			{
				bool.TryParse(xElement.Element("フレームスキップ").Value, out this.useFrameSkip);
			}
			if (xElement.Element("特殊な軽量描画") != null)
			{
				bool.TryParse(xElement.Element("特殊な軽量描画").Value, out this.fastestRendering);
			}
			// No range is enforced on the quality levels; any int, e.g. -5 or 100, is stored as
			// written.
			if (xElement.Element("影の品質") != null)
			{
				int.TryParse(xElement.Element("影の品質").Value, out this.shadowQuality);
			}
			if (xElement.Element("SSAOの品質") != null)
			{
				int.TryParse(xElement.Element("SSAOの品質").Value, out this.ssaoQuality);
			}
			if (xElement.Element("霧の品質") != null)
			{
				int.TryParse(xElement.Element("霧の品質").Value, out this.fogOfWarQuality);
			}
			if (xElement.Element("エフェクトの品質") != null)
			{
				int.TryParse(xElement.Element("エフェクトの品質").Value, out this.effectQuality);
			}
		}
    }
}
