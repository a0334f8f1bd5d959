// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr.collections
{
	/// <summary>
	/// The same array of tree nodes as antlr.collections.impl.ASTArray, under the name some of the
	/// generated parsers use.
	/// </summary>
	public class ASTArray : antlr.collections.impl.ASTArray
	{
		public ASTArray(int capacity) : base(capacity)
		{
		}
	}
}
