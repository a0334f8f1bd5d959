// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;

	/// <summary>A lexer error passed up through the token stream; recog is the lexer's error.</summary>
	[Serializable]
	public class TokenStreamRecognitionException : TokenStreamException
	{
		public RecognitionException recog;

		public TokenStreamRecognitionException(RecognitionException re) : base(re.Message, re)
		{
			recog = re;
		}

		public override string ToString()
		{
			return recog.ToString();
		}
	}
}
