/*
 * Declares the GameInfo section and three enums used as setting values.
 */
using System.Xml.Linq;

namespace Setting_ReaderWriter {
    /// <summary>
    /// ゲームの情報. 今のところ値は持たず、タグだけを書き出します.
    /// </summary>
    public class GameInfo : SettingObject {
        public override string Tag { get { return "GameInfo"; } }

        public override XElement GetXElement() { return new XElement(Tag); }

        /// <summary>
        /// Ignores its input, so reading a GameInfo element never changes state.
        /// </summary>
        public override void SetValue(XElement xElement) { }
    }

    /// <summary>
    /// Only two distinct values exist, 0 and 1, and every other member is an alias. Enum.ToString
    /// on an aliased value may return any of its names, but parsing any alias gives the same value.
    /// </summary>
    public enum Resolution {
        _800x600 = 0,
        _1280x720 = 1,

        // 呼び出し側ごとに違う綴り: 同じ値の別名
        Resolution800x600 = _800x600, Resolution_800 = _800x600, Res800 = _800x600, r_800x600 = _800x600,
        SmallVideo = _800x600, Resolution800x450 = _800x600, Normal = _800x600, SMALL = _800x600,
        W640H360 = _800x600, Resolution1024_768 = _800x600, D960_720 = _800x600,
        Resolution1280x720 = _1280x720, Res1280 = _1280x720, r_1296x730 = _1280x720,
        HDVideo = _1280x720, Wide = _1280x720, NORMAL = _1280x720,
        W1024H576 = _1280x720, Resolution1280_960 = _1280x720, D1280_960 = _1280x720,
    }
    public enum WindowMode { Window = 0, FullScreen = 1, Fullscreen = FullScreen, Render = FullScreen, }
    
    /// <summary>
    /// The values are implicit: 0, 1 and 2, in declaration order.
    /// </summary>
    public enum SelectedUnitsAndMouseOver {
        SelectedUnitsAndMouseOver,
        Default/*デフォのように*/,
        OnlySelecting/*選択中のみ*/,
    }
}
