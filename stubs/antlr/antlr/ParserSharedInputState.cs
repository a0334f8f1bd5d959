// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>A parser's input: the token buffer it reads, and the file name for messages.</summary>
	public class ParserSharedInputState
	{
		public TokenBuffer input;
		public string filename;

		public ParserSharedInputState()
		{
		}
	}
}
