// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr.collections.impl
{
	using AST = antlr.collections.AST;

	/// <summary>
	/// The nodes of a tree to build, root first, filled in by chained add calls and handed to
	/// ASTFactory.make.
	/// </summary>
	public class ASTArray
	{
		public int size = 0;
		public AST[] array;

		public ASTArray(int capacity)
		{
			array = new AST[capacity];
		}

		public ASTArray add(AST node)
		{
			array[size++] = node;
			return this;
		}
	}
}
