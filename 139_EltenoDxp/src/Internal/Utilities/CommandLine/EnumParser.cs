/*
 * Converts a command-line string into a value of the enum type T. The type is checked once in the
 * constructor, and a failed parse becomes a CommandLineParseException that lists the allowed
 * names.
 */
using System;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
    /// <summary>
    /// A parser that parses the commandline into an enum
    /// </summary>
    /// <typeparam name="T">An enum type</typeparam>
    internal class EnumParser<T> : IParser<T>
    {
        private readonly bool ignoreCase;
        private readonly Type type;

        internal EnumParser(bool ignoreCase)
        {
            type = typeof(T);
            this.ignoreCase = ignoreCase;
            // The check runs at construction, so a wrong T fails when the parser is set up rather
            // than on first use.
            if (!type.IsEnum)
            {
                throw new ArgumentException(Localization.Format("The provided type {0} is not an enum.", type));
            }
        }

        public T Parse(string str)
        {
            T result = default(T);

            try
            {
                // Enum.Parse accepts member names and numeric strings, and ignores case when
                // ignoreCase is set.
                result = (T)Enum.Parse(type, str, ignoreCase);
            }
            catch (ArgumentException)
            {
                // The message shows the rejected text followed by every name defined in the enum,
                // separated by commas.
                throw new CommandLineParseException(
                Localization.Format("Illegal argument '{0}'.", str) + Environment.NewLine +
                Localization.Format("Expected values is either of: {0}.", string.Join(", ", Enum.GetNames(type))));
            }

            return result;
        }
    }
}
