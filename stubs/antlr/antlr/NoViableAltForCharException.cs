// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;

	/// <summary>No lexer rule starts with the character found (foundChar).</summary>
	[Serializable]
	public class NoViableAltForCharException : RecognitionException
	{
		public char foundChar;

		public NoViableAltForCharException(char c, string fileName, int line, int column)
			: base("NoViableAlt", fileName, line, column)
		{
			foundChar = c;
		}

		public override string Message
		{
			get
			{
				if (foundChar == CharScanner.EOF_CHAR)
				{
					return "unexpected end of file";
				}
				return "unexpected char: '" + foundChar + "'";
			}
		}
	}
}
