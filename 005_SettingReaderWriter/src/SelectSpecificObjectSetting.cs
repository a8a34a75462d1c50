/*
 * Stores six unique-unit selection keys and writes them as numbered child elements, ユニークユニット1 to
 * ユニークユニット6, under one XML element, reading them back by the same names. Property index n maps to
 * element number n+1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using umw;

namespace Setting_ReaderWriter
{
	public class SelectSpecificObjectSetting : SettingObject
	{
		public override string Tag { get { return "特定オブジェクト選択キー設定"; } }

		public KeyCode SelectUniqueUnitKey0 { get; set; }
		public KeyCode SelectUniqueUnitKey1 { get; set; }
		public KeyCode SelectUniqueUnitKey2 { get; set; }
		public KeyCode SelectUniqueUnitKey3 { get; set; }
		public KeyCode SelectUniqueUnitKey4 { get; set; }
		public KeyCode SelectUniqueUnitKey5 { get; set; }


		/// <summary>
		/// Builds a fresh array on each call, in index order 0 to 5, which fixes the element
		/// numbering in GetXElement.
		/// </summary>
		public IEnumerable<KeyCode> EnumeSelectUniqueUnitKey
		{
			get
			{
				return new KeyCode[]
				{
					SelectUniqueUnitKey0,
					SelectUniqueUnitKey1,
					SelectUniqueUnitKey2,
					SelectUniqueUnitKey3,
					SelectUniqueUnitKey4,
					SelectUniqueUnitKey5,
				};
			}
		}

		public override XElement GetXElement()
		{
			// Each position i becomes the name ユニークユニット(i+1) and is zipped with the key at that
			// position, so SelectUniqueUnitKey3 is written as ユニークユニット4.
			return new XElement(this.Tag, this.EnumeSelectUniqueUnitKey
				.Select((key, i) => "ユニークユニット" + (i + 1))
				.Zip(this.EnumeSelectUniqueUnitKey, Tuple.Create)
				.Select(t => new XElement(t.Item1, t.Item2)));
		}

		public override void SetValue(XElement xElement)
		{
			// Reused by all six branches. An unparsable name stores the default KeyCode, and an
			// absent element keeps the current key.
			KeyCode enumResult;
			if (xElement.Element("ユニークユニット1") != null)
			{
				Enum.TryParse(xElement.Element("ユニークユニット1").Value, out enumResult);
				this.SelectUniqueUnitKey0 = enumResult;
			}
			if (xElement.Element("ユニークユニット2") != null)
			{
				Enum.TryParse(xElement.Element("ユニークユニット2").Value, out enumResult);
				this.SelectUniqueUnitKey1 = enumResult;
			}
			if (xElement.Element("ユニークユニット3") != null)
			{
				Enum.TryParse(xElement.Element("ユニークユニット3").Value, out enumResult);
				this.SelectUniqueUnitKey2 = enumResult;
			}
			if (xElement.Element("ユニークユニット4") != null)
			{
				Enum.TryParse(xElement.Element("ユニークユニット4").Value, out enumResult);
				this.SelectUniqueUnitKey3 = enumResult;
			}
			if (xElement.Element("ユニークユニット5") != null)
			{
				Enum.TryParse(xElement.Element("ユニークユニット5").Value, out enumResult);
				this.SelectUniqueUnitKey4 = enumResult;
			}
			if (xElement.Element("ユニークユニット6") != null)
			{
				Enum.TryParse(xElement.Element("ユニークユニット6").Value, out enumResult);
				this.SelectUniqueUnitKey5 = enumResult;
			}
		}
	}
}
