// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;

	/// <summary>A semantic check of a grammar action failed.</summary>
	[Serializable]
	public class SemanticException : RecognitionException
	{
		public SemanticException(string s) : base(s)
		{
		}

		public SemanticException(string s, string fileName_, int line_, int column_) : base(s, fileName_, line_, column_)
		{
		}
	}
}
