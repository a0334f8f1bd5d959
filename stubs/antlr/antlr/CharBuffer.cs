// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System.IO;

	/// <summary>Lexer input read from a TextReader.</summary>
	public class CharBuffer : InputBuffer
	{
		protected internal TextReader input;

		public CharBuffer(TextReader input_)
		{
			input = input_;
		}

		protected override int read()
		{
			return input.Read();
		}
	}
}
