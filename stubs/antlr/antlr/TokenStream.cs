// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>A source of tokens: a lexer, or a filter over one.</summary>
	public interface TokenStream
	{
		IToken nextToken();
	}
}
