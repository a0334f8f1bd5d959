/*
 * Argument spec that needs exactly one value token. The next non-switch token goes through the
 * parser and is stored in the database under this spec. If that token is missing or is a switch,
 * parsing fails with a caret at the current position.
 */
namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class RequiredSwitchArgument<T> : Arguments<T>
	{
		private readonly IParser<T> parser;
		private readonly string usage;

		internal RequiredSwitchArgument( string usage, IParser<T> parser )
		{
			this.parser = parser;
			this.usage = usage;
		}

		internal override string Usage()
		{
			return "<" + usage + ">";
		}

		internal override void Parse( ParseState parseState )
		{
			if ( parseState.IsArgument() )
			{
				T arg = parser.Parse( parseState.Next() );
				// Whatever the parser returns is stored as is, including null from parsers such as
				// FileInfoParser.
				parseState.CommandLineDataBase.Add<T>(this, arg);
				parseState.Advance();
			}
			else
			{
				throw new CommandLineParseException(Localization.Format("The required argument <{0}> is not present.", usage) + System.Environment.NewLine + parseState.ErrorPos());
			}
		}
	}
}
