/*
 * Top of the settings tree, holding the GameInfo, BasicSetting and Shortcuts sections. GetXElement
 * and SetValue delegate to each section by its Tag. Defaults are loaded by parsing built-in XML
 * text through the same SetValue path.
 */
using System.Xml.Linq;

namespace Setting_ReaderWriter {
    public class SettingRoot : SettingObject {
        public BasicSetting BasicSetting { get; private set; }
        public Shortcuts ObjectAndCommandHolder { get; private set; }
        public GameInfo GameInfo { get; private set; }

        public override string Tag { get { return "Root"; } }

        public SettingRoot() {
            this.BasicSetting = new BasicSetting();
            this.ObjectAndCommandHolder = new Shortcuts();
            this.GameInfo = new GameInfo();
        }

        /// <summary>
        /// Builds a fresh tree and then applies the default XML to it. Any section the defaults do
        /// not mention keeps its constructor state.
        /// </summary>
        public static SettingRoot GetDefaultSetting() {
            var result = new SettingRoot();
            result.SetDefaultSetting();

            return result;
        }

        /// <summary>
        /// The parsed root element is passed directly to SetValue, so its children must be named by
        /// the section Tags. SetLineInfo keeps line positions on the parsed nodes.
        /// </summary>
        public void SetDefaultSetting() { SetValue(XElement.Parse(DefaultSetting.Default, LoadOptions.SetLineInfo)); }

        public override XElement GetXElement() {
            return new XElement(Tag,
                GameInfo.GetXElement(),
                BasicSetting.GetXElement(),
                ObjectAndCommandHolder.GetXElement());
        }
        /// <summary>
        /// Uses the same lookup pattern as BasicSetting: absent sections are skipped and left
        /// unchanged, and only the first matching element is used.
        /// </summary>
        public override void SetValue(XElement xElement) {
            if (xElement.Element(this.GameInfo.Tag) != null) { this.GameInfo.SetValue(xElement.Element(this.GameInfo.Tag)); }
            if (xElement.Element(this.BasicSetting.Tag) != null) { this.BasicSetting.SetValue(xElement.Element(this.BasicSetting.Tag)); }
            if (xElement.Element(this.ObjectAndCommandHolder.Tag) != null) { this.ObjectAndCommandHolder.SetValue(xElement.Element(this.ObjectAndCommandHolder.Tag)); }
        }
    }
}
