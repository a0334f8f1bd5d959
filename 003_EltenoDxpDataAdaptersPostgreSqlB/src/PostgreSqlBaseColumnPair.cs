using System.ComponentModel;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
	/// <summary>
	/// One column mapping inside a foreign key: the referencing column and the column it points to.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class PostgreSqlBaseColumnPair
	{
		/// <summary>Initializes a new instance of <see cref="PostgreSqlBaseColumnPair"/>.</summary>
		/// <param name="foreignKeyColumn">The foreign key column.</param>
		/// <param name="primaryKeyColumn">The primary key column.</param>
		public PostgreSqlBaseColumnPair(string foreignKeyColumn, string primaryKeyColumn)
		{
			this.ForeignKeyColumn = foreignKeyColumn;
			this.PrimaryKeyColumn = primaryKeyColumn;
		}

		/// <summary>Gets the foreign key column.</summary>
		/// <value>The foreign key column.</value>
		public string ForeignKeyColumn { get; private set; }

		/// <summary>Gets the primary key column.</summary>
		/// <value>The primary key column.</value>
		public string PrimaryKeyColumn { get; private set; }
	}
}
