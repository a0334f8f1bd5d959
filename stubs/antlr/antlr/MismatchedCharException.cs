// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;
	using BitSet = antlr.collections.impl.BitSet;

	/// <summary>
	/// The character found (foundChar) is not the one a lexer rule expects: expecting holds the
	/// expected character (or the low end of a range up to upper), set the expected characters.
	/// </summary>
	[Serializable]
	public class MismatchedCharException : RecognitionException
	{
		public char foundChar;
		public int expecting;
		public int upper;
		public BitSet set;
		public bool matchNot;

		public MismatchedCharException(char c, char expecting_, bool matchNot_, CharScanner scanner)
			: base("Mismatched char", scanner.getFilename(), scanner.getLine(), scanner.getColumn())
		{
			foundChar = c;
			expecting = expecting_;
			upper = expecting_;
			matchNot = matchNot_;
		}

		public MismatchedCharException(char c, char lower, char upper_, bool matchNot_, CharScanner scanner)
			: base("Mismatched char", scanner.getFilename(), scanner.getLine(), scanner.getColumn())
		{
			foundChar = c;
			expecting = lower;
			upper = upper_;
			matchNot = matchNot_;
		}

		public MismatchedCharException(char c, BitSet set_, bool matchNot_, CharScanner scanner)
			: base("Mismatched char", scanner.getFilename(), scanner.getLine(), scanner.getColumn())
		{
			foundChar = c;
			set = set_;
			matchNot = matchNot_;
		}

		private static string show(int c)
		{
			return c == CharScanner.EOF_CHAR ? "<EOF>" : "'" + (char) c + "'";
		}

		public override string Message
		{
			get
			{
				string expected;
				if (set != null)
				{
					expected = matchNot ? "a character not in a set" : "a character in a set";
				}
				else if (upper != expecting)
				{
					expected = (matchNot ? "a character out of range " : "a character in range ") + show(expecting) + ".." + show(upper);
				}
				else
				{
					expected = (matchNot ? "anything but " : "") + show(expecting);
				}
				return "expecting " + expected + ", found " + show(foundChar);
			}
		}
	}
}
