// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using AST = antlr.collections.AST;

	/// <summary>
	/// Makes tree nodes (CommonAST, or what the node creator makes) and joins them into trees the
	/// way the generated parser rules ask: as children at the current level, as a new root over the
	/// nodes so far, or as one root with a list of children.
	/// </summary>
	public class ASTFactory
	{
		private ASTNodeCreator nodeCreator;
		private int maxNodeType = Token.MIN_USER_TYPE;

		public ASTFactory()
		{
		}

		/// <summary>The highest token type the grammar defines; the parsers set it when they start.</summary>
		public void setMaxNodeType(int NodeType)
		{
			maxNodeType = NodeType;
		}

		/// <summary>From now on every node is made by the given creator.</summary>
		public void setASTNodeCreator(ASTNodeCreator creator)
		{
			nodeCreator = creator;
		}

		public virtual AST create()
		{
			if (nodeCreator != null)
			{
				return nodeCreator.Create();
			}
			return new CommonAST();
		}

		public virtual AST create(int type)
		{
			AST t = create();
			t.initialize(type, "");
			return t;
		}

		public virtual AST create(int type, string txt)
		{
			AST t = create();
			t.initialize(type, txt);
			return t;
		}

		/// <summary>A new node with the type and text of the given one (null for null).</summary>
		public virtual AST create(AST tr)
		{
			if (tr == null)
			{
				return null;
			}
			AST t = create();
			t.initialize(tr);
			return t;
		}

		/// <summary>A new node for the token (null for null).</summary>
		public virtual AST create(IToken tok)
		{
			if (tok == null)
			{
				return null;
			}
			AST t = create();
			t.initialize(tok);
			return t;
		}

		/// <summary>
		/// Adds a node (with any siblings it has) at the current level: the first node becomes the
		/// root, later ones follow as siblings, or as children once a root was made.
		/// </summary>
		public virtual void addASTChild(ref ASTPair currentAST, AST child)
		{
			if (child == null)
			{
				return;
			}
			if (currentAST.root == null)
			{
				currentAST.root = child;
			}
			else if (currentAST.child == null)
			{
				currentAST.root.setFirstChild(child);
			}
			else
			{
				currentAST.child.setNextSibling(child);
			}
			currentAST.child = child;
			currentAST.advanceChildToEnd();
		}

		/// <summary>
		/// Makes root the root of what the rule built so far: the nodes so far become its children
		/// and further nodes are added after them.
		/// </summary>
		public virtual void makeASTRoot(ref ASTPair currentAST, AST root)
		{
			if (root == null)
			{
				return;
			}
			root.addChild(currentAST.root);
			currentAST.child = currentAST.root;
			currentAST.advanceChildToEnd();
			currentAST.root = root;
		}

		/// <summary>
		/// A tree of nodes[0] as root over the other nodes (each with its siblings) as its
		/// children. Null entries are left out; with no root the children stand as a sibling list.
		/// </summary>
		public virtual AST make(params AST[] nodes)
		{
			if (nodes == null || nodes.Length == 0)
			{
				return null;
			}
			AST root = nodes[0];
			AST tail = null;
			if (root != null)
			{
				root.setFirstChild(null);
			}
			for (int i = 1; i < nodes.Length; i++)
			{
				if (nodes[i] == null)
				{
					continue;
				}
				if (root == null)
				{
					root = tail = nodes[i];
				}
				else if (tail == null)
				{
					root.setFirstChild(nodes[i]);
					tail = root.getFirstChild();
				}
				else
				{
					tail.setNextSibling(nodes[i]);
					tail = tail.getNextSibling();
				}
				while (tail.getNextSibling() != null)
				{
					tail = tail.getNextSibling();
				}
			}
			return root;
		}

		public virtual AST make(antlr.collections.impl.ASTArray nodes)
		{
			AST[] used = new AST[nodes.size];
			System.Array.Copy(nodes.array, used, nodes.size);
			return make(used);
		}
	}
}
