// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using AST = antlr.collections.AST;

	/// <summary>
	/// The child/sibling links every tree node has; subclasses hold the type and text.
	/// </summary>
	public abstract class BaseAST : AST
	{
		protected BaseAST down;
		protected BaseAST right;

		public abstract int Type { get; set; }

		public abstract string getText();

		public abstract void setText(string text);

		public abstract void initialize(int t, string txt);

		public abstract void initialize(AST t);

		public abstract void initialize(IToken t);

		public virtual AST getFirstChild()
		{
			return down;
		}

		public virtual void setFirstChild(AST c)
		{
			down = (BaseAST) c;
		}

		public virtual AST getNextSibling()
		{
			return right;
		}

		public virtual void setNextSibling(AST n)
		{
			right = (BaseAST) n;
		}

		public virtual void addChild(AST node)
		{
			if (node == null)
			{
				return;
			}
			if (down == null)
			{
				down = (BaseAST) node;
				return;
			}
			BaseAST t = down;
			while (t.right != null)
			{
				t = t.right;
			}
			t.right = (BaseAST) node;
		}

		public override string ToString()
		{
			return getText();
		}
	}
}
