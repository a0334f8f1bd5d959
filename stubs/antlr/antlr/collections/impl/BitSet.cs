// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr.collections.impl
{
	/// <summary>
	/// A set of token types or characters, held as 64 bits a word. The generated recognizers build
	/// their lookahead sets from word arrays and test them with member.
	/// </summary>
	public class BitSet
	{
		protected internal long[] dataBits;

		public BitSet(long[] bits)
		{
			dataBits = bits;
		}

		/// <summary>True when bit el is set; values outside the words held are not members.</summary>
		public virtual bool member(int el)
		{
			if (el < 0)
			{
				return false;
			}
			int n = el >> 6;
			if (n >= dataBits.Length)
			{
				return false;
			}
			return (dataBits[n] & (1L << (el & 63))) != 0;
		}
	}
}
