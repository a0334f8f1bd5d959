/*
 * Converts a token to an int using the invariant culture. Unlike the parsers that return null, it
 * reports malformed text and values outside the int range as a CommandLineParseException.
 */
using System;
using System.Globalization;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal sealed class IntParser : IParser<int>
	{
		public int Parse(string str)
		{
			try
			{
				return Convert.ToInt32(str, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				throw new CommandLineParseException(Localization.Format("Provided argument '{0}' should be an integer.", str));
			}
			catch (OverflowException)
			{
				throw new CommandLineParseException(Localization.Format("The integer argument '{0}' is too large.", str));
			}
		}
	}
}
