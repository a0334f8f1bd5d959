// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>
	/// A lexer's input and position: the line and column of the next character (both from 1) and
	/// where the token being scanned started.
	/// </summary>
	public class LexerSharedInputState
	{
		public InputBuffer input;
		public int line = 1;
		public int column = 1;
		public int tokenStartLine = 1;
		public int tokenStartColumn = 1;
		public string filename;

		public LexerSharedInputState(InputBuffer inbuf)
		{
			input = inbuf;
		}
	}
}
