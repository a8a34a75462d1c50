/*
 * Holds a scroll on/off flag and mouse and keyboard scroll speeds. It raises an event on each
 * change and maps all three to child elements of one XML element.
 */
using System.Xml.Linq;

namespace Setting_ReaderWriter
{
    public class ScreenScrollSetting : SettingObject
    {
		bool enableScroll;
		int mouseScrollSpeed;
		int keyboardScrollSpeed;

		public override string Tag { get { return "画面スクロール"; } }

		public bool EnableScroll
		{
			get { return this.enableScroll; }
			set
			{
				// Handlers run before the field changes, so reading EnableScroll inside one
				// returns the old state. The exception is during SetValue, where the field is
				// already overwritten.
				EnableScrollChanged(value);
				this.enableScroll = value;
			}
		}
		public event System.Action<bool> EnableScrollChanged = delegate { };


		public int MouseScrollSpeed
		{
			get { return this.mouseScrollSpeed; }
			set
			{
				MouseScrollSpeedChanged(value);
				this.mouseScrollSpeed = value;
			}
		}
		public event System.Action<int> MouseScrollSpeedChanged = delegate { };


		public int KeyboardScrollSpeed
		{
			get { return this.keyboardScrollSpeed; }
			set
			{
				KeyboardScrollSpeedChanged(value);
				this.keyboardScrollSpeed = value;
			}
		}
		public event System.Action<int> KeyboardScrollSpeedChanged = delegate { };

		public override XElement GetXElement()
		{
			return new XElement(this.Tag,
				new XElement("スクロールを有効", this.EnableScroll),
				new XElement("マウススクロール速度", this.MouseScrollSpeed),
				new XElement("キーボードスクロール速度", this.KeyboardScrollSpeed));
		}

		public override void SetValue(XElement xElement)
		{
			if (xElement.Element("スクロールを有効") != null)
			{
				bool.TryParse(xElement.Element("スクロールを有効").Value, out this.enableScroll);
				this.EnableScroll = this.enableScroll;
			}

			if (xElement.Element("マウススクロール速度") != null)
			{
				// A non-numeric value sets the speed to 0 before the event fires. A missing
				// element leaves the speed and its listeners untouched.
				int.TryParse(xElement.Element("マウススクロール速度").Value, out this.mouseScrollSpeed);
				this.MouseScrollSpeed = this.mouseScrollSpeed;
			}

			if (xElement.Element("キーボードスクロール速度") != null)
			{
				int.TryParse(xElement.Element("キーボードスクロール速度").Value, out this.keyboardScrollSpeed);
				this.KeyboardScrollSpeed = this.keyboardScrollSpeed;
			}
		}

    }
}
