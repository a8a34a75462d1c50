/*
 * Maps two standby-selection key bindings and a nested bomb shortcut group to and from one XML
 * element named by Tag. GetXElement nests the bomb group's own element, and SetValue hands the
 * matching child back to the same BombShortcutSetting instance.
 */
using System.Xml.Linq;
using umw;

namespace Setting_ReaderWriter
{
	public class EtceteraShortcut : SettingObject
	{
		public override string Tag { get { return "その他ショートカットキー設定"; } }

		public BombShortcutSetting BombShortcutSetting { get; private set; }

		public KeyCode SelectNeetFarmerKey { get; set; }

		public KeyCode SelectNeetSoldireKey { get; set; }



		public EtceteraShortcut()
		{
			this.BombShortcutSetting = new BombShortcutSetting();
		}

		public override XElement GetXElement()
		{
			return new XElement(this.Tag,
				new XElement("待機農民選択キー", this.SelectNeetFarmerKey),
				new XElement("待機兵士選択キー", this.SelectNeetSoldireKey),
				this.BombShortcutSetting.GetXElement());
		}

		public override void SetValue(XElement xElement)
		{
			KeyCode enumResult;
			// An absent element leaves the key unchanged. A present but unparsable name still
			// overwrites it with the default KeyCode value, because TryParse outputs default on
			// failure.
			if (xElement.Element("待機農民選択キー") != null)
			{
				KeyCode.TryParse(xElement.Element("待機農民選択キー").Value, out enumResult);
				this.SelectNeetFarmerKey = enumResult;
			}
			if (xElement.Element("待機兵士選択キー") != null)
			{
				KeyCode.TryParse(xElement.Element("待機兵士選択キー").Value, out enumResult);
				this.SelectNeetSoldireKey = enumResult;
			}
			if (xElement.Element(this.BombShortcutSetting.Tag) != null)
			{
				this.BombShortcutSetting.SetValue(xElement.Element(this.BombShortcutSetting.Tag));
			}
		}
	}
}
