// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>Makes the token objects a lexer hands out (see CharScanner.setTokenCreator).</summary>
	public abstract class TokenCreator
	{
		public abstract string TokenTypeName { get; }

		public abstract IToken Create();
	}
}
