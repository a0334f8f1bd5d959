/*
 * Identity parser: the token is returned unchanged as the value.
 */
namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal sealed class StringParser : IParser<string>
	{
		public string Parse(string str)
		{
			return str;
		}
	}
}
