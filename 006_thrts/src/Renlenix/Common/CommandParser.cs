/*
 * Parses the program's command line (Environment.GetCommandLineArgs) against the arguments declared
 * with Argument: "-n value" or "--long value" (or "--long=value") calls the argument's action with the
 * value; a flag without TakesParameter calls it with an empty string. Words it does not know (such as
 * --statistictest) are passed over. Parse returns false, and writes the usage, when a Required
 * argument is missing or an argument lacks its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renlenix.Common
{
	public class CommandParser
	{
		List<CommandArgument> arguments = new List<CommandArgument>();

		public void Argument(string name, string longName, string description, uint flags, Action<CommandParser, string> action)
		{
			var argument = new CommandArgument
			{
				Name = name,
				LongName = longName,
				Description = description,
				Flags = flags,
				ParameterName = CommandArgumentFlags.FlagEnabled(flags, CommandArgumentFlags.TakesParameter) ? longName.ToUpper() : string.Empty,
				Action = action
			};
			if (!arguments.Contains(argument))
				arguments.Add(argument);
		}

		public bool Parse()
		{
			return Parse(Environment.GetCommandLineArgs().Skip(1).ToArray());
		}

		bool Parse(string[] args)
		{
			var found = new HashSet<CommandArgument>();
			bool success = true;
			for (int i = 0; i < args.Length; ++i)
			{
				string word = args[i];
				string value = null;
				CommandArgument argument = null;
				if (word.StartsWith("--"))
				{
					string name = word.Substring(2);
					int equal = name.IndexOf('=');
					if (equal >= 0)
					{
						value = name.Substring(equal + 1);
						name = name.Substring(0, equal);
					}
					argument = arguments.FirstOrDefault(a => a.LongName == name);
				}
				else if (word.StartsWith("-") && word.Length > 1)
				{
					argument = arguments.FirstOrDefault(a => a.Name == word.Substring(1));
				}
				if (argument == null)
					continue;

				if (CommandArgumentFlags.FlagEnabled(argument.Flags, CommandArgumentFlags.TakesParameter))
				{
					if (value == null)
					{
						if (i + 1 >= args.Length)
						{
							success = false;
							continue;
						}
						value = args[++i];
					}
				}
				else
				{
					value = string.Empty;
				}
				found.Add(argument);
				argument.Action(this, value);
			}

			if (arguments.Any(a => CommandArgumentFlags.FlagEnabled(a.Flags, CommandArgumentFlags.Required) && !found.Contains(a)))
				success = false;
			if (!success)
				Console.Error.Write(Usage());
			return success;
		}

		string Usage()
		{
			var usage = new System.Text.StringBuilder();
			foreach (var argument in arguments.Where(a => CommandArgumentFlags.FlagDisabled(a.Flags, CommandArgumentFlags.HideInUsage)))
			{
				usage.AppendFormat("  -{0}, --{1} {2}\t{3}{4}", argument.Name, argument.LongName, argument.ParameterName, argument.Description,
					CommandArgumentFlags.FlagEnabled(argument.Flags, CommandArgumentFlags.Required) ? " (required)" : string.Empty);
				usage.AppendLine();
			}
			return usage.ToString();
		}
	}
}
