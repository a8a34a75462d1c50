/*
 * Stores ten group key bindings and writes them as numbered child elements of one XML element.
 * Reading looks up each numbered name, so property index n pairs with element number n+1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using umw;

namespace Setting_ReaderWriter
{
    public class GroupingSetting : SettingObject
    {
		public override string Tag { get { return "グルーピング設定"; } }

		public KeyCode GroupingKey0 { get; set; }
		public KeyCode GroupingKey1 { get; set; }
		public KeyCode GroupingKey2 { get; set; }
		public KeyCode GroupingKey3 { get; set; }
		public KeyCode GroupingKey4 { get; set; }
		public KeyCode GroupingKey5 { get; set; }
		public KeyCode GroupingKey6 { get; set; }
		public KeyCode GroupingKey7 { get; set; }
		public KeyCode GroupingKey8 { get; set; }
		public KeyCode GroupingKey9 { get; set; }


		/// <summary>
		/// Builds a new array on each call in index order 0 to 9. GetXElement relies on this order
		/// to number the elements.
		/// </summary>
		public IEnumerable<KeyCode> EnumeGroupingKey
		{
			get
			{
				return new KeyCode[]
				{
					GroupingKey0,
					GroupingKey1,
					GroupingKey2,
					GroupingKey3,
					GroupingKey4,
					GroupingKey5,
					GroupingKey6,
					GroupingKey7,
					GroupingKey8,
					GroupingKey9,
				};
			}
		}

		public override XElement GetXElement()
		{
			// The first Select turns each position into a name, グループ設定1 through グループ設定10, and Zip
			// pairs it with the key at the same position. So GroupingKey0 becomes グループ設定1 and
			// GroupingKey9 becomes グループ設定10. Both sequences come from the same property, so
			// neither is cut short.
			return new XElement(this.Tag, this.EnumeGroupingKey
				.Select((key, i) => "グループ設定" + (i+1))
				.Zip(this.EnumeGroupingKey, Tuple.Create)
				.Select(t => new XElement(t.Item1, t.Item2)));
		}

		public override void SetValue(XElement xElement)
		{
			// Shared by every branch, and each TryParse overwrites it. When the text is no valid
			// name it outputs the default KeyCode, and that default is then stored. Missing
			// elements leave their key untouched.
			KeyCode enumResult;
			if (xElement.Element("グループ設定1") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定1").Value, out enumResult);
				this.GroupingKey0 = enumResult;
			}
			if (xElement.Element("グループ設定2") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定2").Value, out enumResult);
				this.GroupingKey1 = enumResult;
			}
			if (xElement.Element("グループ設定3") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定3").Value, out enumResult);
				this.GroupingKey2 = enumResult;
			}
			if (xElement.Element("グループ設定4") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定4").Value, out enumResult);
				this.GroupingKey3 = enumResult;
			}
			if (xElement.Element("グループ設定5") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定5").Value, out enumResult);
				this.GroupingKey4 = enumResult;
			}
			if (xElement.Element("グループ設定6") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定6").Value, out enumResult);
				this.GroupingKey5 = enumResult;
			}
			if (xElement.Element("グループ設定7") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定7").Value, out enumResult);
				this.GroupingKey6 = enumResult;
			}
			if (xElement.Element("グループ設定8") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定8").Value, out enumResult);
				this.GroupingKey7 = enumResult;
			}
			if (xElement.Element("グループ設定9") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定9").Value, out enumResult);
				this.GroupingKey8 = enumResult;
			}
			if (xElement.Element("グループ設定10") != null)
			{
				Enum.TryParse(xElement.Element("グループ設定10").Value, out enumResult);
				this.GroupingKey9 = enumResult;
			}
		}
    }
}
