// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;

	/// <summary>The token stream failed (a lexer error or an input error underneath).</summary>
	[Serializable]
	public class TokenStreamException : ANTLRException
	{

		public TokenStreamException(string s) : base(s)
		{
		}

		public TokenStreamException(string s, Exception inner) : base(s, inner)
		{
		}
	}
}
