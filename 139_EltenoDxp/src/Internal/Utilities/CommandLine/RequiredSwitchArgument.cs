namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// The Required Argument
	/// </summary>
	internal class RequiredSwitchArgument<T> : Arguments<T>
	{
		private readonly IParser<T> parser;
		/// <summary>
		/// The argument text
		/// <para>This text is used in the switch description</para>
		/// </summary>
		private readonly string usage;

		internal RequiredSwitchArgument(string usage, IParser<T> parser)
		{
			this.parser = parser;
			this.usage = usage;
		}

		/// <summary>
		/// Infrastructure for help generation
		/// </summary>
		internal override string Usage()
		{
			// Shown in the usage text as <usage>.
			return "<" + usage + ">";
		}

		/// <summary>
		/// Parse arguments for a switch and if successful write them into the commandLineDatabase object
		/// </summary>
		internal override void Parse(ParseState parseState)
		{
			// The value is required to be the next token. A missing value, or a switch in its
			// place, is a parse error.
			if (parseState.IsArgument())
			{
				T value = this.parser.Parse(parseState.Next());
				// The database Add throws if this same argument object is parsed twice.
				parseState.CommandLineDataBase.Add(this, value);
				parseState.Advance();
				return;
			}
			throw new CommandLineParseException(Localization.Format("The required argument <{0}> is not present.", usage) +
				System.Environment.NewLine + parseState.ErrorPos());
		}
	}
}
