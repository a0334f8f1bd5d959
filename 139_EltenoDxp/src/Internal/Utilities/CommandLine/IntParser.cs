/*
 * Converts a command-line string into an int using invariant culture. Format and overflow errors
 * are turned into CommandLineParseException messages for the user.
 */
using System;
using System.Globalization;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
    /// <summary>
    /// A parser that parses the command line into an int.
    /// </summary>
    internal sealed class IntParser : IParser<int>
    {
        public int Parse(string str)
        {
            try
            {
                // Using invariant culture means the result does not depend on the machine's number
                // formatting.
                return Convert.ToInt32(str, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                throw new CommandLineParseException(Localization.Format("Provided argument '{0}' should be an integer.", str));
            }
            catch (OverflowException)
            {
                // Reached for values outside the Int32 range, for example "3000000000".
                throw new CommandLineParseException(Localization.Format("The integer argument '{0}' is too large.", str));
            }
        }
    }
}
