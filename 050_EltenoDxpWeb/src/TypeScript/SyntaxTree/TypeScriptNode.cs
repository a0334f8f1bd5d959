namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Base class for TypeScript nodes.
	/// </summary>
	internal abstract class TypeScriptNode
	{
		/// <summary>
		/// Every concrete node must implement Accept and call the visitor overload for its own
		/// type.
		/// </summary>
		protected TypeScriptNode()
		{
		}

		/// <summary>
		/// Provides an implementation of the visitor pattern to the node.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		public abstract void Accept(ITypeScriptVisitor visitor);
	}
}
