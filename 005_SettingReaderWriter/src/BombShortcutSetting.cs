/*
 * Stores three bomb shortcut keys and converts them to and from XML child elements numbered from
 * 1. The keys are written as enum text and read back with Enum.TryParse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using umw;

namespace Setting_ReaderWriter {
    public class BombShortcutSetting : SettingObject {
        public override string Tag { get { return "ボムショートカットキー設定"; } }
        public KeyCode Bomb0 { get; set; }
        public KeyCode Bomb1 { get; set; }
        public KeyCode Bomb2 { get; set; }

        /// <summary>
        /// Yields Bomb0, Bomb1 and Bomb2 in that order. GetXElement relies on this order to assign
        /// the numbered element names.
        /// </summary>
        public IEnumerable<KeyCode> EnumeSelectUniqueUnitKey {
            get {
                return new[] { this.Bomb0, this.Bomb1, this.Bomb2 };
            }
        }

        /// <summary>
        /// The range gives the names "ボム1", "ボム2", and so on. Zip stops at the shorter sequence, so
        /// exactly three elements come out: Bomb0→ボム1, Bomb1→ボム2, Bomb2→ボム3. A KeyCode value is
        /// written using its enum text.
        /// </summary>
        public override XElement GetXElement() {
            return 
                new XElement(Tag,
                    Enumerable.Range(1, int.MaxValue).Select(@as => "ボム" + @as)
                        .Zip(this.EnumeSelectUniqueUnitKey, Tuple.Create)
                        .Select(@as => new XElement(@as.Item1, @as.Item2)));
        }
        
        /// <summary>
        /// The element names are 1-based while the properties are 0-based. If parsing fails, temp
        /// holds default(KeyCode), and that value is still assigned rather than the old key being
        /// kept. An absent element leaves its key unchanged.
        /// </summary>
        public override void SetValue(XElement xElement) {
            if (xElement.Element("ボム1") != null) { KeyCode temp;
                Enum.TryParse<KeyCode>(xElement.Element("ボム1").Value, out temp); this.Bomb0 = temp; }
            if (xElement.Element("ボム2") != null) { KeyCode temp;
                Enum.TryParse<KeyCode>(xElement.Element("ボム2").Value, out temp); this.Bomb1 = temp; }
            if (xElement.Element("ボム3") != null) { KeyCode temp;
                Enum.TryParse<KeyCode>(xElement.Element("ボム3").Value, out temp); this.Bomb2 = temp; }
        }
    }
}
