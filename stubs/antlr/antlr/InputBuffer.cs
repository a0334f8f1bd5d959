// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System.Collections.Generic;

	/// <summary>
	/// The characters ahead of a lexer: read from the source as LA looks ahead, dropped as they are
	/// consumed. Past the end LA gives CharScanner.EOF_CHAR.
	/// </summary>
	public abstract class InputBuffer
	{
		private readonly List<char> queue = new List<char>();
		private bool atEnd;

		/// <summary>The next character of the source, or -1 at its end.</summary>
		protected abstract int read();

		private void fill(int amount)
		{
			while (queue.Count < amount && !atEnd)
			{
				int c;
				try
				{
					c = read();
				}
				catch (System.IO.IOException io)
				{
					throw new CharStreamIOException(io);
				}
				if (c < 0)
				{
					atEnd = true;
				}
				else
				{
					queue.Add((char) c);
				}
			}
		}

		/// <summary>The i-th character ahead (1 is the next one).</summary>
		public char LA(int i)
		{
			fill(i);
			return i <= queue.Count ? queue[i - 1] : CharScanner.EOF_CHAR;
		}

		public void consume()
		{
			fill(1);
			if (queue.Count > 0)
			{
				queue.RemoveAt(0);
			}
		}
	}
}
