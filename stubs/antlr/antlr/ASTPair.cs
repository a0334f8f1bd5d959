// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using AST = antlr.collections.AST;

	/// <summary>
	/// The tree a parser rule is building: root is its first node (or its root once one is made),
	/// child the last node added at the current level, where the next one is attached.
	/// </summary>
	public class ASTPair
	{
		public AST root;
		public AST child;

		/// <summary>Moves child to the last of its siblings.</summary>
		public void advanceChildToEnd()
		{
			if (child != null)
			{
				while (child.getNextSibling() != null)
				{
					child = child.getNextSibling();
				}
			}
		}
	}
}
