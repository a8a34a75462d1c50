/*
 * Holds the player name, the chat icon path and whether to use the Twitter icon. They are written
 * as one XML element and read back child by child, and absent children leave the current values in
 * place.
 */
using System.Xml.Linq;

namespace Setting_ReaderWriter
{
    public class WholeSetting : SettingObject
    {
		string playerName = "";
		string iconPath = "";
		bool useTwitterIcon;

		public override string Tag { get { return "全般設定"; } }

		public string PlayerName
		{
			get { return this.playerName; }
			set { this.playerName = value; }
		}

		public string IconPath
		{
			get { return this.iconPath; }
			set { this.iconPath = value; }
		}

		public bool UseTwitterIcon
		{
			get { return this.useTwitterIcon; }
			set { this.useTwitterIcon = value; }
		}

		public override XElement GetXElement()
		{
			return new XElement(this.Tag,
				new XElement("プレイヤー名", this.PlayerName),
				new XElement("チャットアイコン", this.IconPath),
				new XElement("Twitterのアイコンを使用", this.UseTwitterIcon));
		}

		public override void SetValue(XElement xElement)
		{
			if (xElement.Element("プレイヤー名") != null)
			{
				this.PlayerName = xElement.Element("プレイヤー名").Value;
			}

			if (xElement.Element("チャットアイコン") != null)
			{
				this.IconPath = xElement.Element("チャットアイコン").Value;
			}

			if (xElement.Element("Twitterのアイコンを使用") != null)
			{
				// Text that bool.TryParse rejects, e.g. "1" or "yes", sets the flag to false; the
				// property assignment after it only stores the same value again.
				bool.TryParse(xElement.Element("Twitterのアイコンを使用").Value, out this.useTwitterIcon);
				this.UseTwitterIcon = this.useTwitterIcon;
			}
		}
    }
}
