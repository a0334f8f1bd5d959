/*
 * Argument spec for switches that take no value: it consumes no tokens and prints nothing.
 */
namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class NoArgument : Arguments
	{
		internal override void Parse( ParseState parseState )
		{
		}

		internal override string Usage()
		{
			return "";
		}
	}
}
