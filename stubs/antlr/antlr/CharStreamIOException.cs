// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;
	using System.IO;

	/// <summary>Reading the lexer's character input failed; io is the failure.</summary>
	[Serializable]
	public class CharStreamIOException : CharStreamException
	{
		public IOException io;

		public CharStreamIOException(IOException io_) : base(io_.Message, io_)
		{
			io = io_;
		}
	}
}
