// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;
	using System.Text;
	using AST = antlr.collections.AST;
	using BitSet = antlr.collections.impl.BitSet;

	/// <summary>
	/// The token (parser) or node (tree parser) found is not the one the grammar expects there:
	/// expecting holds the expected type, or set the expected types.
	/// </summary>
	[Serializable]
	public class MismatchedTokenException : RecognitionException
	{
		public IToken token;
		public AST node;
		public int expecting;
		public BitSet set;
		public bool matchNot;
		internal string[] tokenNames;

		public MismatchedTokenException(string[] tokenNames_, IToken token_, int expecting_, bool matchNot_, string fileName_)
			: base("Mismatched Token", fileName_, token_.getLine(), token_.getColumn())
		{
			tokenNames = tokenNames_;
			token = token_;
			expecting = expecting_;
			matchNot = matchNot_;
		}

		public MismatchedTokenException(string[] tokenNames_, AST node_, int expecting_, bool matchNot_)
			: base("Mismatched Token", "<AST>", -1, -1)
		{
			tokenNames = tokenNames_;
			node = node_;
			expecting = expecting_;
			matchNot = matchNot_;
		}

		private string tokenName(int t)
		{
			if (t == Token.EOF_TYPE)
			{
				return "<EOF>";
			}
			if (tokenNames != null && t >= 0 && t < tokenNames.Length)
			{
				return tokenNames[t];
			}
			return "<" + t + ">";
		}

		private string found()
		{
			if (token != null)
			{
				return token.Type == Token.EOF_TYPE ? "<EOF>" : "'" + token.getText() + "'";
			}
			if (node == null || node == TreeParser.ASTNULL)
			{
				return "<empty tree>";
			}
			return "'" + node.getText() + "'";
		}

		public override string Message
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				if (set != null)
				{
					sb.Append(matchNot ? "expecting NOT one of (" : "expecting one of (");
					for (int t = 0; t < (tokenNames == null ? 0 : tokenNames.Length); t++)
					{
						if (set.member(t))
						{
							sb.Append(' ').Append(tokenName(t));
						}
					}
					sb.Append(" ), found ");
				}
				else
				{
					sb.Append(matchNot ? "expecting anything but " : "expecting ").Append(tokenName(expecting)).Append(", found ");
				}
				sb.Append(found());
				return sb.ToString();
			}
		}
	}
}
