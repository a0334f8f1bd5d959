// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;
	using System.IO;

	/// <summary>Reading the lexer's input failed; io is the failure.</summary>
	[Serializable]
	public class TokenStreamIOException : TokenStreamException
	{
		public IOException io;

		public TokenStreamIOException(IOException e) : base(e.Message, e)
		{
			io = e;
		}
	}
}
