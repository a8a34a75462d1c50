/*
 * Describes a command-line argument by its names, description, flag bits, parameter name and
 * handler, and provides helpers that test those flag bits.
 */
using System;

namespace Renlenix.Common
{
	class CommandArgument : IEquatable<CommandArgument>
	{
		public string Name { get; set; }
		public string LongName { get; set; }
		public string Description { get; set; }
		public uint Flags { get; set; }
		public string ParameterName { get; set; }
		public Action<CommandParser, string> Action { get; set; }

		/// <summary>
		/// Compares every property except Action, so two arguments with different handlers still
		/// count as equal.
		/// </summary>
		public bool Equals(CommandArgument other)
		{
			var Comparison = false;
			if (Name.Equals(other.Name) &&
				LongName.Equals(other.LongName) &&
				Description.Equals(other.Description) &&
				Flags == other.Flags &&
				ParameterName.Equals(other.ParameterName))
				Comparison = true;

			return Comparison;
		}
	}

	public class CommandArgumentFlags
	{
		public const uint None = 0x00;
		public const uint TakesParameter = 0x01;
		public const uint Required = 0x02;
		public const uint HideInUsage = 0x04;

		/// <summary>
		/// Returns true if any bit is shared; for example, 0x03 tested against Required (0x02)
		/// gives true. FlagDisabled is the exact inverse.
		/// </summary>
		public static bool FlagEnabled(uint f0, uint f1)
		{
			return ((f0 & f1) != 0) ? true : false;
		}

		public static bool FlagDisabled(uint f0, uint f1)
		{
			return (f0 & f1) == 0 ? true : false;
		}
	}
}
