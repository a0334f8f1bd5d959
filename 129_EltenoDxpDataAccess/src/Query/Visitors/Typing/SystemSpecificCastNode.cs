using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    /// <summary>
    /// Class defining a node that uses a specific system cast
    /// </summary>
    [DoNotUseOutsideAssembly]
	internal class SystemSpecificCastNode : TypeExpressionNode
	{
        /// <summary>
        /// Construct a node that does a system specific cast
        /// </summary>
        /// <param name="expression">The expression needed for the cast</param>
        /// <param name="dataType">The dataType to cast the expression to</param>
		public SystemSpecificCastNode(TypeExpressionNode expression, string dataType)
        {
            Expression = expression;
            DataType = dataType;
        }

        /// <summary>
        /// Try to solve the type of the result. The type that this node will produce. A system specific node will try to cast
        /// an expression.
        /// </summary>
        /// <param name="suggestedType">A suggestion of what type the type node should be. Can be null</param>
        /// <param name="typeArbiter">Object used to deduce what type the node can result at</param>
        /// <param name="resultType">The type produced by the node</param>
        /// <param name="explicitCastDataType">If not null an explicit cast to this data type is required</param>
        /// <returns>True if there is an accepted resulting type</returns>
		internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			// Solve the inner expression first only when nothing else constrains it: no suggestion
			// and no type yet. If it cannot be solved, its outputs are stored and passed on
			// unchanged and the cast fails.
			if (suggestedType == null && Expression.ResultType == null &&
			    Expression.TrySolve(null, typeArbiter, out resultType, out explicitCastDataType) == false)
			{
				ResultType = resultType;
				ExplicitCastDataType = explicitCastDataType;
				return false;
			}

            // The cast target string decides the node's own type, whatever the inner expression
            // solved to. It is computed once; later calls reuse the stored ResultType.
            if (ResultType == null)
            {
                ResultType = typeArbiter.ProvideTypeFor(DataType);
                ExplicitCastDataType = null;
            }

			// A suggestion is honoured only if the cast result can be converted to it. On failure
			// both stored and returned values are cleared, so a failed attempt leaves no stale
			// type behind.
			if (suggestedType != null)
			{
				ExternalTypeInfo tmpResultType;
				string tmpExplicitCast;

				if (! typeArbiter.TryConvert(ResultType, suggestedType, out tmpResultType, out tmpExplicitCast))
				{
					ResultType = resultType = null;
					ExplicitCastDataType = explicitCastDataType = null;
					return false;
				}

				ResultType = tmpResultType;
				ExplicitCastDataType = tmpExplicitCast;
			}

			resultType = ResultType;
			explicitCastDataType = ExplicitCastDataType;
			return true;
		}
		
        /// <summary>
        /// Compare the node you called the method on with the right node and figure out what it is.
        /// </summary>
        /// <param name="right">The node to compare this node to.</param>
        /// <returns>
		/// Lexigraphically sorting:
		/// Returns a value less than zero if this node precedes the <paramref name="right"/> node, zero if the nodes are equivalent,
		/// and a value greater than zero if this node follows the <paramref name="right"/> node.
		/// </returns>
		internal override int CompareTo(TypeExpressionNode right)
		{
			// Nodes of different classes are ordered by class name first, which also makes the
			// cast below safe: it only runs when both nodes are the same class.
			int compareValue = LexicalCompareTypeWith(right);

			return compareValue != 0 ? compareValue : CompareTo((SystemSpecificCastNode) right);
		}

		private int CompareTo(SystemSpecificCastNode right)
		{
			// Same class: order by target type string, then by the inner expression, so two casts
			// are equal only if both match.
			int compareValue = string.CompareOrdinal(DataType, right.DataType);
			return compareValue == 0 ? Expression.CompareTo(right.Expression) : compareValue;
		}

        /// <summary>
        /// The expression needed for the cast
        /// </summary>
		public TypeExpressionNode Expression { get; private set; }

        /// <summary>
        /// The data type to cast <see cref="Expression"/> to
        /// </summary>
		public string DataType { get; private set; }
	}
}
