namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// A list of anonymous arguments.
	/// </summary>
	internal class ArgumentList<T> : Arguments<System.Collections.Generic.List<T>>
	{
		private readonly IParser<T> parser;

		/// <summary>
		/// The argument text
		/// <para>This text is used in the switch description</para>
		/// </summary>
		private readonly string usage;
		private readonly bool isRequired = false;

		/// <summary>
		/// Construct a list of arguments
		/// </summary>
		internal ArgumentList(string usage, IParser<T> parser)
		{
			this.parser = parser;
			this.usage = usage;
		}

		internal ArgumentList(string usage, IParser<T> parser, bool isRequired)
			: this(usage, parser)
		{
			this.isRequired = isRequired;
		}

		/// <summary>
		/// Infrastructure for help generation
		/// </summary>
		internal override string Usage()
		{
			// A required list shows as "<x> ...". An optional list is wrapped in brackets.
			return isRequired ? "<" + usage + "> ..." : "[<" + usage + "> ...]";
		}

		/// <summary>
		/// Parse arguments for a switch and if successful write them into the commandLineDatabase object
		/// </summary>
		internal override void Parse(ParseState parseState)
		{
			System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
			// Takes every token up to the next switch or the end. An empty list is still stored,
			// so IsProvided is true even when no values were given.
			while (parseState.IsArgument())
			{
				list.Add(this.parser.Parse(parseState.Next()));
				parseState.Advance();
			}
			if (isRequired && list.Count == 0)
			{
				throw new CommandLineParseException(Localization.Format("The required argument <{0}> is not present.", usage) +
					System.Environment.NewLine + parseState.ErrorPos());
			}

			parseState.CommandLineDataBase.Add(this, list);
		}
	}
}
