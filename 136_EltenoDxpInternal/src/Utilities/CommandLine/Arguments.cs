namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// Abstract base class for command line arguments
	/// </summary>
	internal abstract class Arguments
	{
		/// <summary>
		/// Parse any arguments for a switch and if successful write tham into the commandLineDatabase object
		/// </summary>
		internal abstract void Parse(ParseState parseState);

		/// <summary>
		/// Infrastructure for help generation
		/// </summary>
		internal abstract string Usage();
	}
}
