/*
 * Stores shortcut commands (name, key, keyword) in file order and keeps a keyword lookup that is
 * rebuilt from that order whenever the sequence is replaced. Loading builds a fresh Command for
 * each child element and assigns the whole list at once, so earlier commands are discarded rather
 * than merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using umw;

namespace Setting_ReaderWriter
{
	/// <summary>
	/// オブジェクトとコマンドのショートカットキー. 読み込むとファイルにある一覧で置き換わります.
	/// </summary>
	public class Shortcuts : SettingObject
	{
		Command[] commandSequence = new Command[0];
		Dictionary<string, Command> objectAndCommandsWithButtonKeywordKey = new Dictionary<string, Command>();

		public override string Tag { get { return "ショートカット"; } }

		public IEnumerable<Command> CommandSequence
		{
			get { return this.commandSequence; }
			set
			{
				// ToArray fixes the sequence once, so a lazy query like the one SetValue passes
				// runs only here. A null keyword is grouped under the empty string, so two
				// commands without keywords share one entry.
				this.commandSequence = value.ToArray();
				// キーワードが重なるときは先にあるものを使う
				this.objectAndCommandsWithButtonKeywordKey = this.commandSequence
					.GroupBy(command => command.Keyword ?? "")
					.ToDictionary(group => group.Key, group => group.First());
			}
		}

		/// <summary>
		/// ボタンのキーワードからコマンドを引く.
		/// </summary>
		public Dictionary<string, Command> ObjectAndCommandsWithButtonKeywordKey
		{
			get { return this.objectAndCommandsWithButtonKeywordKey; }
		}

		public override XElement GetXElement()
		{
			return new XElement(this.Tag, this.CommandSequence.Select(command => command.GetXElement()));
		}

		public override void SetValue(XElement xElement)
		{
			// A temporary Command supplies the child element name, so reading and writing use the
			// same tag.
			this.CommandSequence = xElement.Elements(new Command().Tag)
				.Select(element =>
				{
					var command = new Command();
					command.SetValue(element);
					return command;
				});
		}
	}

	public class Command : SettingObject
	{
		public override string Tag { get { return "コマンド"; } }

		public string Name { get; set; }
		public KeyCode Key { get; set; }
		public string Keyword { get; set; }

		public override XElement GetXElement()
		{
			return new XElement(this.Tag,
				new XElement("名前", this.Name),
				new XElement("キー", this.Key),
				new XElement("キーワード", this.Keyword));
		}

		public override void SetValue(XElement xElement)
		{
			if (xElement.Element("名前") != null)
			{
				this.Name = xElement.Element("名前").Value;
			}
			if (xElement.Element("キー") != null)
			{
				KeyCode enumResult;
				// An unknown key name leaves enumResult at default(KeyCode), and that value
				// replaces the previous Key.
				Enum.TryParse(xElement.Element("キー").Value, out enumResult);
				this.Key = enumResult;
			}
			if (xElement.Element("キーワード") != null)
			{
				this.Keyword = xElement.Element("キーワード").Value;
			}
		}
	}
}
