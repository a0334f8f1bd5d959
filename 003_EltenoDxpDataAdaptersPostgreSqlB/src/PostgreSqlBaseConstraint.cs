using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
	/// <summary>
	/// A table constraint with its type, the two tables involved and the column pairs linking them.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class PostgreSqlBaseConstraint
	{
		/// <summary>Initializes a new instance of <see cref="PostgreSqlBaseConstraint"/>.</summary>
		/// <param name="constraintName">Name of the constraint.</param>
		/// <param name="constraintType">Type of the constraint.</param>
		/// <param name="foreignKeyTable">The foreign key table.</param>
		/// <param name="primaryKeyTable">The primary key table.</param>
		/// <param name="columns">The columns.</param>
		public PostgreSqlBaseConstraint(
				TableIdentifier constraintName,
				string constraintType,
				TableIdentifier foreignKeyTable,
				TableIdentifier primaryKeyTable,
				IEnumerable<PostgreSqlBaseColumnPair> columns)
		{
			this.ConstraintName = constraintName;
			this.ConstraintType = constraintType;
			this.ForeignKeyTable = foreignKeyTable;
			this.PrimaryKeyTable = primaryKeyTable;
			// The columns are copied into a new list, so later changes to the caller's sequence do
			// not reach this object. A null sequence throws here.
			this.Columns = columns.ToList();
		}

		/// <summary>Gets the foreign key table.</summary>
		/// <value>The foreign key table.</value>
		public TableIdentifier ForeignKeyTable { get; private set; }

		/// <summary>Gets the primary key table.</summary>
		/// <value>The primary key table.</value>
		public TableIdentifier PrimaryKeyTable { get; private set; }

		/// <summary>Gets the name of the constraint.</summary>
		/// <value>The name of the constraint.</value>
		public TableIdentifier ConstraintName { get; private set; }

		/// <summary>Gets the type of the constraint.</summary>
		/// <value>The type of the constraint.</value>
		public string ConstraintType { get; private set; }

		/// <summary>Gets the columns.</summary>
		/// <value>The columns.</value>
		internal List<PostgreSqlBaseColumnPair> Columns { get; private set; }
	}
}
