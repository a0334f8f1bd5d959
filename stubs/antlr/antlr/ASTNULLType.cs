// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using AST = antlr.collections.AST;

	/// <summary>
	/// The node a tree parser looks at in place of a missing one (TreeParser.ASTNULL): its type is
	/// NULL_TREE_LOOKAHEAD, which no rule matches, so running out of nodes ends in a recognition
	/// error instead of a null dereference.
	/// </summary>
	public class ASTNULLType : AST
	{
		public int Type
		{
			get { return Token.NULL_TREE_LOOKAHEAD; }
			set { }
		}

		public string getText()
		{
			return "<ASTNULL>";
		}

		public void setText(string text)
		{
		}

		public AST getFirstChild()
		{
			return this;
		}

		public void setFirstChild(AST c)
		{
		}

		public AST getNextSibling()
		{
			return this;
		}

		public void setNextSibling(AST n)
		{
		}

		public void addChild(AST c)
		{
		}

		public void initialize(int t, string txt)
		{
		}

		public void initialize(AST t)
		{
		}

		public void initialize(IToken t)
		{
		}

		public override string ToString()
		{
			return getText();
		}
	}
}
