using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{	
    /// <summary>
    /// Class defining a type variable. This will be determined by the solver
    /// </summary>
    [DoNotUseOutsideAssembly]
	internal class TypeVariableNode : TypeExpressionNode {
		/// <summary>
		/// Static, shared by all instances and never reset, so ids stay unique for the life of the
		/// process. The increment is not synchronized.
		/// </summary>
		private static int nextUniqueNumber;

		private readonly int id;
		private readonly DataValueType expectedDataValueType;
		
        /// <summary>
        /// Constructs a typevariable, it can be restricted to a type category
        /// </summary>
        /// <param name="expectedDataValueType">Restriction on what type the variable should deduce to 
        /// <value>Null</value> means no type restriction</param>
		public TypeVariableNode(DataValueType expectedDataValueType)
		{
			// The id makes each variable distinct: two variables with the same restriction still
			// compare unequal.
			this.id = nextUniqueNumber++;
			this.expectedDataValueType = expectedDataValueType;
		}
		
        /// <summary>
        /// Tries to solve the resulttype and if necessary explicit cast of the type variable
        /// </summary>
        /// <param name="suggestedType">A suggestion of what type the type variable should deduce to 
        /// <value>Null</value> means that you can do whatever</param>
        /// <param name="typeArbiter">Object used to deduce what type the type variable should get</param>
        /// <param name="resultType">The type that the type variable will deduce to</param>
        /// <param name="explicitCastDataType">Used to determine if the type variable wants or needs a explicit cast</param>
        /// <returns>True if the type variable has found a usable resulttype</returns>
		internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType) {
			// Without a suggestion the variable takes the default type for its category. This path
			// never fails, and no cast is needed.
			if (suggestedType == null) {
				ResultType = resultType = typeArbiter.ProvideDefaultTypeFor(expectedDataValueType);
			    ExplicitCastDataType = explicitCastDataType = null;
				return true;
			} 

			ExternalTypeInfo tmpResultType;
			string tmpExplicitCastDataType;
			// With a suggestion the arbiter picks a type within the category, possibly with an
			// explicit cast; if it refuses, the variable stays unsolved and false is returned.
			if (typeArbiter.ChooseConstantType(expectedDataValueType, suggestedType, out tmpResultType, out tmpExplicitCastDataType)) {
				ResultType = resultType = tmpResultType;
				ExplicitCastDataType = explicitCastDataType = tmpExplicitCastDataType;
				return true;
			}

			ResultType = resultType = null;
			ExplicitCastDataType = explicitCastDataType = null;
			return false;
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
			int compareValue = LexicalCompareTypeWith(right);

			return compareValue != 0 ? compareValue :  CompareTo((TypeVariableNode) right);
		}

		private int CompareTo(TypeVariableNode right)
		{
			// Subtraction is enough here since ids start at zero and only grow; two ids more than
			// int.MaxValue apart would overflow. Ids differ for any two distinct instances, so the
			// restriction below only breaks ties for the same variable.
			int compareValue= id - right.id;

			if (compareValue != 0)
			{
				return compareValue;
			}

			// A missing restriction sorts before any named one; two missing restrictions are
			// equal.
			if (expectedDataValueType == null)
			{
				return right.expectedDataValueType == null ? 0 :  - 1;
			}
			return right.expectedDataValueType == null ? 1 : 
			       string.CompareOrdinal(expectedDataValueType.TypeName, right.expectedDataValueType.TypeName);
		}
	}
}
