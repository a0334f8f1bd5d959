/*
 * Read-only pair of a numeric string with its short formatting symbol removed and a power of ten;
 * RealNumberFormatter parses TrimmedValue and multiplies by ten to the Exponent.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Formatters
{
	[DoNotUseOutsideAssembly]
	internal class ParsedShortFormatting
	{
		public ParsedShortFormatting(string trimmedValue, int exponent)
		{
			this.trimmedValue = trimmedValue;
			this.exponent = exponent;
		}

		private readonly string trimmedValue;

		public string TrimmedValue
		{
			get
			{
				return this.trimmedValue;
			}
		}

		private readonly int exponent;

		public int Exponent
		{
			get
			{
				return this.exponent;
			}
		}
	}
}
