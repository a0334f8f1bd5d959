// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;
	using AST = antlr.collections.AST;

	/// <summary>
	/// No alternative of a rule starts with the token (parser) or node (tree parser) found; token
	/// or node holds it.
	/// </summary>
	[Serializable]
	public class NoViableAltException : RecognitionException
	{
		public IToken token;
		public AST node;

		public NoViableAltException(AST t) : base("NoViableAlt", "<AST>", -1, -1)
		{
			node = t;
		}

		public NoViableAltException(IToken t, string fileName_) : base("NoViableAlt", fileName_, t.getLine(), t.getColumn())
		{
			token = t;
		}

		public override string Message
		{
			get
			{
				if (token != null)
				{
					if (token.Type == Token.EOF_TYPE)
					{
						return "unexpected end of file";
					}
					return "unexpected token: " + token.getText();
				}
				if (node == null || node == TreeParser.ASTNULL)
				{
					return "unexpected end of subtree";
				}
				return "unexpected AST node: " + node.ToString();
			}
		}
	}
}
