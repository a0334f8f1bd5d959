// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using AST = antlr.collections.AST;

	/// <summary>
	/// The base of the generated tree parsers, which walk a tree by getFirstChild/getNextSibling
	/// and leave the node after the part they walked in retTree_.
	/// </summary>
	public class TreeParser
	{
		/// <summary>Stands for a missing node, so that running out of nodes fails to match.</summary>
		public static readonly ASTNULLType ASTNULL = new ASTNULLType();

		/// <summary>Where the walk goes on after the last rule: the node after the ones it took.</summary>
		protected internal AST retTree_;

		protected internal string[] tokenNames;

		public TreeParser()
		{
		}

		/// <summary>Throws MismatchedTokenException unless t is a node of type ttype.</summary>
		protected internal virtual void match(AST t, int ttype)
		{
			if (t == null || t == ASTNULL || t.Type != ttype)
			{
				throw new MismatchedTokenException(tokenNames, t, ttype, false);
			}
		}
	}
}
