/*
 * Holds nine child setting objects and maps them to and from one XML element named by Tag. Only
 * the constructor assigns the children, so the same instances are kept for the object's whole
 * life. GetXElement nests each child's own element in a fixed order. SetValue finds each child's
 * element by that child's Tag and passes it on.
 */
using System.Xml.Linq;

namespace Setting_ReaderWriter {
    public class BasicSetting : SettingObject {
        public override string Tag { get { return "基本設定"; } }
        public WholeSetting WholeSetting { get; private set; }
        public DisplaySetting DisplaySetting { get; private set; }
        public GraphicSetting GraphicSetting { get; private set; }
        public MusicSetting MusicSetting { get; private set; }
        public GamePlaySetting GamePlaySetting { get; private set; }
        public ScreenScrollSetting ScreenScrollSetting { get; private set; }
        public GroupingSetting GroupingSetting { get; private set; }
        public SelectSpecificObjectSetting SelectSpecificObjectSetting { get; private set; }
        public EtceteraShortcut EtceterShortcutSetting { get; private set; }

        /// <summary>
        /// Creating every child here means GetXElement and SetValue never meet a null child, even
        /// before any XML has been read.
        /// </summary>
        public BasicSetting() {
            this.WholeSetting = new WholeSetting();
            this.DisplaySetting = new DisplaySetting();
            this.GraphicSetting = new GraphicSetting();
            this.MusicSetting = new MusicSetting();
            this.GamePlaySetting = new GamePlaySetting();
            this.ScreenScrollSetting = new ScreenScrollSetting();
            this.GroupingSetting = new GroupingSetting();
            this.SelectSpecificObjectSetting = new SelectSpecificObjectSetting();
            this.EtceterShortcutSetting = new EtceteraShortcut();
        }

        /// <summary>
        /// The child elements are written in this argument order. SetValue looks them up by name,
        /// so the order does not matter when reading.
        /// </summary>
        public override XElement GetXElement() {
            return new XElement(Tag,
                this.WholeSetting.GetXElement(),
                this.DisplaySetting.GetXElement(),
                this.GraphicSetting.GetXElement(),
                this.MusicSetting.GetXElement(),
                this.GamePlaySetting.GetXElement(),
                this.ScreenScrollSetting.GetXElement(),
                this.GroupingSetting.GetXElement(),
                this.SelectSpecificObjectSetting.GetXElement(),
                this.EtceterShortcutSetting.GetXElement());
        }

        /// <summary>
        /// Each child is updated only if its element exists, so a missing section leaves that
        /// child's current values unchanged. Elements with no matching child Tag are ignored.
        /// XElement.Element returns the first match, so any later duplicate element is skipped.
        /// </summary>
        public override void SetValue(XElement xElement) {
            if (xElement.Element(this.WholeSetting.Tag) != null) { this.WholeSetting.SetValue(xElement.Element(this.WholeSetting.Tag)); }
            if (xElement.Element(this.DisplaySetting.Tag) != null) { this.DisplaySetting.SetValue(xElement.Element(this.DisplaySetting.Tag)); }
            if (xElement.Element(this.GraphicSetting.Tag) != null) { this.GraphicSetting.SetValue(xElement.Element(this.GraphicSetting.Tag)); }
            if (xElement.Element(this.MusicSetting.Tag) != null) { this.MusicSetting.SetValue(xElement.Element(this.MusicSetting.Tag)); }
            if (xElement.Element(this.GamePlaySetting.Tag) != null) { this.GamePlaySetting.SetValue(xElement.Element(this.GamePlaySetting.Tag)); }
            if (xElement.Element(this.ScreenScrollSetting.Tag) != null) { this.ScreenScrollSetting.SetValue(xElement.Element(this.ScreenScrollSetting.Tag)); }
            if (xElement.Element(this.GroupingSetting.Tag) != null) { this.GroupingSetting.SetValue(xElement.Element(this.GroupingSetting.Tag)); }
            if (xElement.Element(this.SelectSpecificObjectSetting.Tag) != null) { this.SelectSpecificObjectSetting.SetValue(xElement.Element(this.SelectSpecificObjectSetting.Tag)); }

            if (xElement.Element(this.EtceterShortcutSetting.Tag) != null) { this.EtceterShortcutSetting.SetValue(xElement.Element(this.EtceterShortcutSetting.Tag)); }
        }
    }
}
