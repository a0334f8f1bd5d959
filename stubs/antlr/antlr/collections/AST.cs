// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr.collections
{
	/// <summary>
	/// A node of a child/sibling tree: each node points at its first child and its next sibling.
	/// Parsers build these trees and tree parsers walk them.
	/// </summary>
	public interface AST
	{
		/// <summary>The token type of the node.</summary>
		int Type { get; set; }

		string getText();

		void setText(string text);

		AST getFirstChild();

		void setFirstChild(AST c);

		AST getNextSibling();

		void setNextSibling(AST n);

		/// <summary>Appends a node (with its siblings) to the end of this node's children.</summary>
		void addChild(AST c);

		void initialize(int t, string txt);

		void initialize(AST t);

		void initialize(IToken t);
	}
}
