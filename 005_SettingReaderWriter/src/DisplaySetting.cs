/*
 * Holds the display resolution and window mode and writes them as one XML element. It reads them
 * back from that element and raises a change event whenever either property is set, including
 * during loading.
 */
using System;
using System.Xml.Linq;

namespace Setting_ReaderWriter
{
    public class DisplaySetting : SettingObject
    {
		Resolution resolution;
		WindowMode windowMode;

		public override string Tag { get { return "ディスプレイ"; } }

		public Resolution Resolution
		{
			get { return this.resolution; }
			set
			{
				// The event fires before the field changes, so a handler that reads Resolution
				// still sees the old value.
				ResolutionChanged(value);
				this.resolution = value;
			}
		}
		public event System.Action<Resolution> ResolutionChanged = delegate { };


		public WindowMode WindowMode
		{
			get { return this.windowMode; }
			set
			{
				WindowModeChanged(value);
				this.windowMode = value;
			}
		}
		public event System.Action<WindowMode> WindowModeChanged = delegate { };


		public override XElement GetXElement()
		{
			return new XElement(this.Tag,
				new XElement("解像度", this.Resolution),
				new XElement("画面モード", this.WindowMode));
		}

		public override void SetValue(XElement xElement)
		{
			if (xElement.Element("解像度") != null)
			{
				// TryParse writes the field first, leaving the enum's default on failure; the
				// assignment after it raises ResolutionChanged with whatever was stored.
				Enum.TryParse(xElement.Element("解像度").Value, out this.resolution);
				this.Resolution = this.resolution;
			}

			if (xElement.Element("画面モード") != null)
			{
				Enum.TryParse(xElement.Element("画面モード").Value, out this.windowMode);
				this.WindowMode = this.windowMode;
			}
		}
    }
}
