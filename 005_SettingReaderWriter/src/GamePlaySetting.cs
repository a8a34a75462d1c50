/*
 * Holds three gameplay flags, two of which raise change events, and writes them as child elements
 * of one XML element. SetValue parses the stored text and pushes each value back through its
 * property, so subscribers are notified on load.
 */
using System.Xml.Linq;

namespace Setting_ReaderWriter
{
    public class GamePlaySetting : SettingObject
    {
		bool imeAutoON;
		bool showDetailResources;

		bool withinWindows;


		public override string Tag { get { return "ゲームプレイ"; } }

		public bool IMEAutoON
		{
			get { return this.imeAutoON; }
			// The field is set before the event fires, so handlers reading IMEAutoON see the new
			// value. WithinWindows below does the reverse.
			set
			{
				this.imeAutoON = value;
				IMEAutoOnChanged(value);
			}
		}

		public bool ShowDetailResources
		{
			get { return this.showDetailResources; }
			set
			{
				this.showDetailResources = value;
			}
		}
		public event System.Action<bool> IMEAutoOnChanged = delegate { };



		public bool WithinWindows
		{
			get { return this.withinWindows; }
			set
			{
				WithinWindowsChanged(value);
				this.withinWindows = value;
			}
		}
		public event System.Action<bool> WithinWindowsChanged = delegate { };


		public override XElement GetXElement()
		{
			return new XElement(this.Tag,
				new XElement("IME自動ON", this.imeAutoON),
				new XElement("カーソルをウィンドウに制限", this.WithinWindows),
				new XElement("資源収集の詳細な数値の表示", this.showDetailResources));
		}

		public override void SetValue(XElement xElement)
		{
			if (xElement.Element("IME自動ON") != null)
			{
				// TryParse writes straight into the field, false on failure, and the
				// self-assignment then raises the event with that value.
				bool.TryParse(xElement.Element("IME自動ON").Value, out this.imeAutoON);
				this.IMEAutoON = this.imeAutoON;
			}

			if (xElement.Element("カーソルをウィンドウに制限") != null)
			{
				bool.TryParse(xElement.Element("カーソルをウィンドウに制限").Value, out this.withinWindows);
				this.WithinWindows = this.withinWindows;
			}

			if (xElement.Element("資源収集の詳細な数値の表示") != null)
			{
				bool.TryParse(xElement.Element("資源収集の詳細な数値の表示").Value, out this.showDetailResources);
				this.ShowDetailResources = this.showDetailResources;
			}
		}


    }
}
