// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using AST = antlr.collections.AST;

	/// <summary>Makes the tree nodes an ASTFactory hands out (see ASTFactory.setASTNodeCreator).</summary>
	public abstract class ASTNodeCreator
	{
		public abstract string ASTNodeTypeName { get; }

		public abstract AST Create();
	}
}
