// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System.Collections.Generic;

	/// <summary>
	/// Gives a parser k tokens of lookahead over a token stream: tokens are pulled from the stream
	/// as LA/LT look ahead and dropped as they are consumed.
	/// </summary>
	public class TokenBuffer
	{
		protected internal TokenStream input;
		private readonly List<IToken> queue = new List<IToken>();

		public TokenBuffer(TokenStream input)
		{
			this.input = input;
		}

		private void fill(int amount)
		{
			while (queue.Count < amount)
			{
				queue.Add(input.nextToken());
			}
		}

		/// <summary>The type of the i-th token ahead (1 is the next one).</summary>
		public int LA(int i)
		{
			return LT(i).Type;
		}

		/// <summary>The i-th token ahead (1 is the next one).</summary>
		public IToken LT(int i)
		{
			fill(i);
			return queue[i - 1];
		}

		public void consume()
		{
			fill(1);
			queue.RemoveAt(0);
		}
	}
}
