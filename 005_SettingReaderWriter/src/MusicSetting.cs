/*
 * Keeps three volume levels and two playback flags, each with a change event, and maps them to
 * child elements of one XML element. SetValue reassigns each parsed value through its property, so
 * listeners hear loaded values as they hear other changes.
 */
using System.Xml.Linq;

namespace Setting_ReaderWriter
{
    public class MusicSetting : SettingObject
    {
        int mainVolume;
        int bgmVolume;
        int seVolume;
		
        bool playBGM;
        bool playGameMusic;


		public override string Tag { get { return "音声"; } }

		public int MainVolume
		{
			get { return this.mainVolume; }
			set
			{
				// The event fires before the field is stored, so a handler reading MainVolume gets
				// the previous value. The other setters here follow the same order.
				MainVolumeChanged(value);
				this.mainVolume = value;
			}
		}
		public event System.Action<int> MainVolumeChanged = delegate { };


		public bool PlayBGM
		{
			get { return this.playBGM; }
			set
			{
				PlayBGMChanged(value);
				this.playBGM = value;
			}
		}
		public event System.Action<bool> PlayBGMChanged = delegate { };


		public int BGMVolume
		{
			get { return this.bgmVolume; }
			set
			{
				BGMVolumeChanged(value);
				this.bgmVolume = value;
			}
		}
		public event System.Action<int> BGMVolumeChanged = delegate { };


		public bool PlayGameMusic
		{
			get { return this.playGameMusic; }
			set
			{
				PlayGameMusicChanged(value);
				this.playGameMusic = value;
			}
		}
		public event System.Action<bool> PlayGameMusicChanged = delegate { };


		public int SEVolume
		{
			get { return this.seVolume; }
			set
			{
				SEVolumeChanged(value);
				this.seVolume = value;
			}
		}
		public event System.Action<int> SEVolumeChanged = delegate { };



		public override XElement GetXElement()
		{
			// SetValue finds each child by name, so the order written here is not needed when
			// reading.
			return new XElement(this.Tag,
				new XElement("主音声", this.MainVolume),
				new XElement("BGM再生", this.PlayBGM),
				new XElement("BGM音量", this.BGMVolume),
				new XElement("ゲーム音を再生", this.PlayGameMusic),
				new XElement("SE音量", this.SEVolume));
		}

		public override void SetValue(XElement xElement)
		{
			if (xElement.Element("主音声") != null)
			{
				// TryParse fills the field directly, with 0 for unparsable text. So by the time
				// the setter raises the event, the getter already returns the loaded value.
				// Volumes are stored as parsed, with no range applied here.
				int.TryParse(xElement.Element("主音声").Value, out this.mainVolume);
				this.MainVolume = this.mainVolume;
			}

			if (xElement.Element("BGM再生") != null)
			{
				bool.TryParse(xElement.Element("BGM再生").Value, out this.playBGM);
				this.PlayBGM = this.playBGM;
			}

			if (xElement.Element("BGM音量") != null)
			{
				int.TryParse(xElement.Element("BGM音量").Value, out this.bgmVolume);
				this.BGMVolume = this.bgmVolume;
			}


			if (xElement.Element("ゲーム音を再生") != null)
			{
				bool.TryParse(xElement.Element("ゲーム音を再生").Value, out this.playGameMusic);
				this.PlayGameMusic = this.playGameMusic;
			}

			if (xElement.Element("SE音量") != null)
			{
				int.TryParse(xElement.Element("SE音量").Value, out this.seVolume);
				this.SEVolume = this.seVolume;
			}
		}
    }
}
