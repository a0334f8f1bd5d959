// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;

	/// <summary>The base of every error the lexers, parsers and tree parsers throw.</summary>
	[Serializable]
	public class ANTLRException : Exception
	{

		public ANTLRException(string s) : base(s)
		{
		}

		public ANTLRException(string s, Exception inner) : base(s, inner)
		{
		}
	}
}
