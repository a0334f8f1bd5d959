using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    /// <summary>
    /// This class is used for situations where we want to rename a outer 
    /// table node, so that the node we get back use the aliased name instead of the real name
    /// 
    /// For example
    /// select * from TableOfLength4Name as T where T.[my item name] = 4
    /// 
    /// If wer for some reason didnt wrap the TableNode in this class, you couldn inside the WHERE clause reference 
    /// TableOfLength4Name... but we really would not want that
    /// </summary>
    [DoNotUseOutsideAssembly]
	internal class WrappedTableNode : TableNode 
	{
		private readonly string aliasName;
		private readonly TableNode underlyingTable;

        /// <summary>
        /// Container class for renaming inner <see cref="TableNode"/>s, and adding an alias to them
        /// </summary>
		public WrappedTableNode(string tableName, TableNode tableNode)
		{
			// The alias given in the query, not the underlying table's name. Only the alias is
			// exposed through TableName, so the real name cannot be used to reference this table.
			this.aliasName = tableName;
			this.underlyingTable = tableNode;
		}

        /// <summary>
        /// Returns the alias used for the inner <see cref="underlyingTable"/>
        /// </summary>
		internal override string TableName
		{
		    get { return aliasName; }
		}   
			
        /// <summary>
        /// Tries to solve and determine the types of the inner <see cref="underlyingTable"/>
        /// </summary>
        /// <param name="suggestedType">A suggestion of what type the type expression should be. Can be null</param>
        /// <param name="typeArbiter">Object used to deduce what type the type expression can result at</param>
        /// <param name="resultType">The type of the expression</param>
        /// <param name="explicitCastDataType">If not null an explicit cast to this data type might be required</param>
        /// <returns>True if we found a usable type</returns>
		internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			// The alias changes only the name. Type solving and column lookup are passed straight
			// to the wrapped table, so columns resolve exactly as for the real table.
			return underlyingTable.TrySolve(suggestedType, typeArbiter, out resultType, out explicitCastDataType);
		}

        /// <summary>
        /// Find the type of a particular column in the inner <see cref="underlyingTable"/>
        /// </summary>
        /// <param name="columnName">The column to find the expression type for. Placed in inner <see cref="underlyingTable"/></param>
        /// <returns>The expression type for the column given</returns>
		internal override TypeExpressionNode LookupColumnType(string columnName)
		{
			return underlyingTable.LookupColumnType(columnName);
		}
		
        /// <summary>
        /// Compare the node you called the method on with the right method and figure out what it is.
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

			// Aliases decide first, then the wrapped table, so the same table under two aliases
			// gives two distinct nodes, e.g. alias "A" sorts before "T" whatever tables they wrap.
			return compareValue == 0 ? CompareTo((WrappedTableNode) right) : compareValue;
		}
		
		private int CompareTo(WrappedTableNode right) {
			int compareValue = string.CompareOrdinal(aliasName, right.aliasName);
			return compareValue == 0 ? underlyingTable.CompareTo(right.underlyingTable) : compareValue;
		}
	}
}
