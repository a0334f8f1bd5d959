// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using AST = antlr.collections.AST;

	/// <summary>The tree node parsers build by default: a token type and the token's text.</summary>
	public class CommonAST : BaseAST
	{
		protected int ttype = Token.INVALID_TYPE;
		protected string text;

		public CommonAST()
		{
		}

		public override int Type
		{
			get { return ttype; }
			set { ttype = value; }
		}

		public override string getText()
		{
			return text;
		}

		public override void setText(string text_)
		{
			text = text_;
		}

		public override void initialize(int t, string txt)
		{
			Type = t;
			setText(txt);
		}

		/// <summary>Takes the type and text of another node (its links are not copied).</summary>
		public override void initialize(AST t)
		{
			setText(t.getText());
			Type = t.Type;
		}

		public override void initialize(IToken tok)
		{
			setText(tok.getText());
			Type = tok.Type;
		}
	}
}
