using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    /// <summary>
    /// Class representing a type expression - with unresolved types
    /// </summary>
    [DataAccessApi]
	public abstract class TypeExpressionNode {
		/// <summary>
		/// Returns false when no type fits. Implementations shown here also store the outcome in
		/// ResultType and ExplicitCastDataType, so a later call can reuse it.
		/// </summary>
		internal abstract bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType);

		/// <summary>
		/// Compare the node you called the method on with the right node and figure out what it is.
		/// </summary>
		/// <param name="right">The node to compare this node to.</param>
        /// <returns>
		/// Lexigraphically sorting:
		/// Returns a value less than zero if this node precedes the <paramref name="right"/> node, zero if the nodes are equivalent,
		/// and a value greater than zero if this node follows the <paramref name="right"/> node.
		/// </returns>
		internal abstract int CompareTo(TypeExpressionNode right);

        /// <summary>
        /// The type this expression posseses as its resulttype
        /// </summary>
        internal ExternalTypeInfo ResultType { get; set; }

        /// <summary>
        /// A explicit cast that has to be made to smoothe out the datatypes of the expression
        /// </summary>
        internal string ExplicitCastDataType { get; set; }

        /// <summary>
        /// Lexigraphically compare the types of the nodes
        /// </summary>
        /// <param name="right">The node to compare the type of this node to.</param>
        /// <returns>
        /// Returns a value less than zero if this node precedes the <paramref name="right"/> node, zero if the nodes are equivalent,
        /// and a value greater than zero if this node follows the <paramref name="right"/> node.
        /// </returns>
		protected int LexicalCompareTypeWith(TypeExpressionNode right)
		{
			// Ordinal comparison of full class names gives a stable, culture-independent order
			// across node kinds. Subclasses compare their own fields only when this returns zero.
			return string.CompareOrdinal(GetType().FullName, right.GetType().FullName);
		}
	}
}
