/*
 * Parses a command-line token into a member of enum type T by name, optionally ignoring case. The
 * constructor rejects a non-enum T up front, and a bad token becomes a CommandLineParseException
 * that lists every valid name.
 */
using System;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class EnumParser<T> : IParser<T>
	{
		private readonly bool ignoreCase;
		private readonly Type type;

		internal EnumParser( bool ignoreCase )
		{
			this.type = typeof( T );
			this.ignoreCase = ignoreCase;
			if ( !type.IsEnum )
			{
				throw new System.ArgumentException(Localization.Format("The provided type {0} is not an enum.", type));
			}
		}

		public T Parse( string str )
		{
			T result = default(T);
			try
			{
				// Enum.Parse also accepts numeric text such as "2" and comma-separated names.
				result = (T)System.Enum.Parse( type, str, ignoreCase );
			}
			catch ( System.ArgumentException )
			{
				throw new CommandLineParseException(Localization.Format("Illegal argument '{0}'.", str) + Environment.NewLine + Localization.Format("Expected values is either of: {0}.", string.Join(", ", System.Enum.GetNames(type))));
			}
			return result;
		}
	}
}
