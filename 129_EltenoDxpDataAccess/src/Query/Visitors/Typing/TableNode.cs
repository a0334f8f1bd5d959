using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    /// <summary>
    /// A <see cref="TableNode"/> is a special <see cref="TypeExpressionNode"/> that stores the type of a table,
    /// and allows you to look up the types of columns of that table. This is sole purpose of this class. This allows us
    /// to defer type resolution of a referenced table until we actually know what that table is.
    /// </summary>
    [DoNotUseOutsideAssembly]
	internal abstract class TableNode : TypeExpressionNode {
		/// <summary>
		/// The name this table is referenced by in the query; for a wrapped node this is the alias,
		/// not the real name.
		/// </summary>
		internal abstract string TableName { get; }

        /// <summary>
        /// Look up the type of a particular column in the table.
        /// </summary>
        /// <param name="columnName">The name of the column. Case insensitive.</param>
        /// <returns>The type of the column, as a <see cref="TypeExpressionNode"/>, if the column exists, <c>null</c> otherwise.</returns>
		internal abstract TypeExpressionNode LookupColumnType(string columnName);
	}
}
