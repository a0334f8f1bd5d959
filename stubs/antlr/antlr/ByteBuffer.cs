// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System.IO;

	/// <summary>Lexer input read from a Stream, one byte a character.</summary>
	public class ByteBuffer : InputBuffer
	{
		protected internal Stream input;

		public ByteBuffer(Stream input_)
		{
			input = input_;
		}

		protected override int read()
		{
			return input.ReadByte();
		}
	}
}
