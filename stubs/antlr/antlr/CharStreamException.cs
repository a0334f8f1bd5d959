// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;

	/// <summary>The lexer's character input failed.</summary>
	[Serializable]
	public class CharStreamException : ANTLRException
	{

		public CharStreamException(string s, Exception inner) : base(s, inner)
		{
		}
	}
}
