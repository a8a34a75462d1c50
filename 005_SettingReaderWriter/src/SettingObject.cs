using System.Xml.Linq;

namespace Setting_ReaderWriter {
    /// <summary>
    /// 設定ツリーの一要素. Tag の名前の XElement に書き出し、同じ形の XElement から値を読み込みます.
    /// </summary>
    public abstract class SettingObject {
        public abstract string Tag { get; }

        public abstract XElement GetXElement();

        public abstract void SetValue(XElement xElement);
    }
}
