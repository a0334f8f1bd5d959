namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// Turns the text of one command line argument into a value of type <typeparamref name="T"/>;
	/// throws <see cref="CommandLineParseException"/> when the text is not a valid value.
	/// </summary>
	internal interface IParser<T>
	{
		/// <summary>
		/// Parses the argument text <paramref name="str"/>.
		/// </summary>
		T Parse(string str);
	}
}
